using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.ViewModels;
using DreadHunger.Views;
using Microsoft.Extensions.DependencyInjection;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace DreadHunger;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Services and the main window are set up only for the classic desktop lifetime; under any
        // other lifetime the app starts with neither.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var services = new ServiceCollection();
            // Provide IClassicDesktopStyleApplicationLifetime.
            services.AddSingleton<IClassicDesktopStyleApplicationLifetime>(desktop);

            // Views must be added before the provider is built, because AddView writes into the
            // same collection and a built provider does not see later registrations.
            var sukiViews = ConfigureViews(services);
            var serviceProvider = ConfigureServices(services);

            // Hands the view/view-model pairs to the data templates, so a view model used as
            // content can be shown with its paired view.
            DataTemplates.Add(new ViewLocator(sukiViews));

            // This is null if the view made for MainWindowViewModel is not a Window, which leaves
            // the app with no main window.
            desktop.MainWindow = sukiViews.CreateView<MainWindowViewModel>(serviceProvider) as Window;
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Each AddView call receives services, so these pairs go into the same collection the provider
    /// is later built from.
    /// </summary>
    internal static SukiViews ConfigureViews(ServiceCollection services)
    {
        return new SukiViews()
            .AddView<MainWindow, MainWindowViewModel>(services)
            .AddView<HomeView, HomeViewModel>(services)
            .AddView<CreateServerView, CreateServerViewModel>(services)
            .AddView<FreeServerView, FreeServerViewModel>(services)
            .AddView<OfflineGameView, OfflineGameViewModel>(services)
            .AddView<SkinManageView, SkinManageViewModel>(services)
            .AddView<PatchManageView, PatchManageViewModel>(services)
            .AddView<OptionsView, OptionsViewModel>(services)
            .AddView<BuyCardView, BuyCardViewModel>(services)
            .AddView<ShowIpView, ShowIpViewModel>(services)
            .AddView<ModInfoView, ModInfoViewModel>(services)
            .AddView<MainCategoriesView, MainCategoriesViewModel>(services)
            .AddView<SubCategoriesView, SubCategoriesViewModel>(services)
            .AddView<ModUpdateView, ModUpdateViewModel>(services) 
            .AddView<PatchInfoView, PatchInfoViewModel>(services) 
            .AddView<BuyCardOrderView, BuyCardOrderViewModel>(services)
            .AddView<ShowProgressView, ShowProgressViewModel>(services)
            .AddView<GameAnnounceProtocolView, GameAnnounceProtocolViewModel>(services) 
            .AddView<ModManualManageWindow, ModManualManageWindowViewModel>(services)
            .AddView<ModManualInfoView, ModManualInfoViewModel>(services) 
            .AddView<GetCardView, GetCardViewModel>(services) 
            .AddView<PageIntroduceView, PageIntroduceViewModel>(services)
            .AddView<ChatView, ChatViewModel>(services) 
            .AddView<MessageView,MessageViewModel>(services)
            .AddView<ReadyToOfflineGameView, ReadyToOfflineGameViewModel>(services)
            .AddView<FlushSteamIdView,FlushSteamIdViewModel>(services)
            .AddView<BindOfflineGameView, BindOfflineGameViewModel>(services)
            .AddView<OfflineGameManageView, OfflineGameManageViewModel>(services)
            .AddView<UpdateSteamIdView, UpdateSteamIdViewModel>(services)
            .AddView<SetNicknameView, SetNicknameViewModel>(services)
            .AddView<ServerSettingsView, ServerSettingsViewModel>(services)
            .AddView<ServerControlView, ServerControlViewModel>(services)
            .AddView<RelinkToolsView, RelinkToolsViewModel>(services)
            .AddView<IpInfoView, IpInfoViewModel>(services)
            .AddView<AddIpView, AddIpViewModel>(services)
            .AddView<OnlineGameHistoriesView, OnlineGameHistoriesViewModel>(services)
            .AddView<LocalGameHistoriesView, LocalGameHistoriesViewModel>(services)
            .AddView<PlayerInfoView, PlayerInfoViewModel>(services)
            .AddView<ReportView, ReportViewModel>(services)
            .AddView<WaitingServerStartView, WaitingServerStartViewModel>(services)
            .AddView<WhiteListIntroduceView, WhiteListIntroduceViewModel>(services)
            .AddView<CustomSettingsView, CustomSettingsViewModel>(services)
            .AddView<SettingsView, SettingsViewModel>(services)
            .AddView<FilterRoomView, FilterRoomViewModel>(services)
            .AddView<KeyInfoView, KeyInfoViewModel>(services)
            .AddView<SessionsView,SessionsViewModel>(services)
            .AddView<SessionsPlayerView, SessionsPlayerViewModel>(services)
            .AddView<UpdateModInfoView, UpdateModInfoViewModel>(services);
    }

    /// <summary>
    /// Each service here is one instance shared for the whole run, so configuration, toasts and
    /// dialogs are common to every page.
    /// </summary>
    internal static ServiceProvider ConfigureServices(ServiceCollection services)
    {
        services
            .AddSingleton<ClipboardService>()
            .AddSingleton<PageNavigationService>();
        
        services.AddSingleton<ConfigManager>();
        
        // Toasts
        services.AddSingleton<ISukiToastManager, SukiToastManager>();
        // Dialogs
        services.AddSingleton<ISukiDialogManager, SukiDialogManager>();

        return services.BuildServiceProvider();
    }
}
