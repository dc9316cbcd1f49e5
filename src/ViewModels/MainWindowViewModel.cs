/*
 * Backs the main window: the constructor copies stored theme settings from ConfigManager into
 * observable properties, applies the base and color theme through the SukiUI singleton, and builds
 * the sorted page list and color swatches. Navigation requests arrive as a page Type through
 * PageNavigationService's event and choose the matching page as ActivePage. Commands and the
 * IsLightTheme change hook apply each UI change and then write the new value back into the object
 * GetConfig returns.
 */
using Avalonia;
using Avalonia.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using Material.Icons;
using Microsoft.Extensions.DependencyInjection;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Avalonia.Threading;
using Avalonia.Controls.ApplicationLifetimes;
using SukiUI;
using SukiUI.Dialogs;
using SukiUI.Enums;
using SukiUI.Models;
using SukiUI.Toasts;
using Avalonia.Styling;
using DreadHunger.Views;
using ZXing.SkiaSharp;
using SkiaSharp;

namespace DreadHunger.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    public PageNavigationService _nav;
    public readonly ConfigManager _configManager;
    public IAvaloniaReadOnlyList<DemoPageBase> DemoPages { get; }
    [ObservableProperty]
    private string? _announce;
    [ObservableProperty]
    private bool _isTopMost;
    [ObservableProperty]
    public bool _isMenuExpanded;
    [ObservableProperty]
    private double _windowWidth;
    [ObservableProperty]
    private double _windowHeight;
    [ObservableProperty]
    private ThemeVariant _baseTheme;
    [ObservableProperty]
    private DemoPageBase _activePage;
    [ObservableProperty]
    private bool _isLightTheme;

    public IAvaloniaReadOnlyList<SukiColorTheme> Themes { get; }
    public ISukiToastManager ToastManager { get; }
    public ISukiDialogManager DialogManager { get; }
    public ClipboardService ClipboardManager { get; }
    public readonly SukiTheme _theme;
    
    public IAvaloniaReadOnlyList<SukiColorTheme> AvailableColors { get; }

    [ObservableProperty] private ObservableCollection<ColorInfo> _colorList = new();
    

    public MainWindowViewModel(
        IEnumerable<DemoPageBase> demoPages,
        PageNavigationService pageNavigationService,
        ISukiToastManager toastManager,
        ISukiDialogManager dialogManager,
        ClipboardService clipboardService,
        ConfigManager configManager)
    {
        _nav = pageNavigationService;
        _configManager = configManager;
        var config = _configManager.GetConfig();
        ClipboardManager = clipboardService;
        ToastManager = toastManager;
        DialogManager = dialogManager;
        // Pages are sorted by their Index, so the sidebar order comes from Index and not from the
        // order the container supplies them.
        DemoPages = new AvaloniaList<DemoPageBase>(demoPages.OrderBy(x => x.Index));
        _configManager.GetConfig().DemoPages = DemoPages.ToList();

        _theme = SukiTheme.GetInstance();
        WindowWidth = config.Theme.WindowWidth;
        WindowHeight = config.Theme.WindowHeight;
        IsTopMost = config.Theme.IsTopmost;
        IsMenuExpanded = config.Theme.IsMenuExpanded;
        // Setting this to true fires OnIsLightThemeChanged, which writes the same value back into
        // the config. The ChangeBaseTheme call below also covers the false case, where no change
        // event fires.
        IsLightTheme = config.Theme.IsLight;

        Themes = _theme.ColorThemes;

        _theme.ChangeBaseTheme(IsLightTheme ? ThemeVariant.Light : ThemeVariant.Dark);
        // The saved color is matched by DisplayName. If no theme has that name, FirstOrDefault
        // passes null.
        _theme.ChangeColorTheme(Themes.FirstOrDefault(x => x.DisplayName == config.Theme.Color));
        BaseTheme = _theme.ActiveBaseTheme;

        AvailableColors = _theme.ColorThemes;
        foreach (var c in AvailableColors)
        {
            // Each swatch wraps one SukiUI color theme and gets a reference to this view model.
            ColorList.Add(new ColorInfo(this) { Color = c });
        }

        pageNavigationService.NavigationRequested += pageType =>
        {
            // The lookup uses the exact runtime type, so a request for a base or derived type
            // matches no page and is ignored.
            var page = DemoPages.FirstOrDefault(x => x.GetType() == pageType);
            // A request for the page already shown returns early, so ActivePage raises no change
            // notification.
            if (page is null || ActivePage?.GetType() == pageType) 
                return;

            ActivePage = page;
        };
    }

    [RelayCommand]
    public void SwitchToColorTheme(SukiColorTheme colorTheme)
    {
        _theme.ChangeColorTheme(colorTheme);
        _configManager.GetConfig().Theme.Color = colorTheme.DisplayName;
    }

    [RelayCommand]
    public void Share()
    {
        ClipboardManager.CopyToClipboard(_configManager.GetConfig().ShareLink);
        ToastManager.CreateSimpleInfoToast()
            .WithTitle("分享软件")
            .WithContent($"开服器最新链接已复制到剪贴板 直接发送给好友即可")
            .Queue();
    }

    [RelayCommand]
    public void GoToOptions()
    {
        // The handler in the constructor switches pages only if DemoPages holds a page of this
        // exact type.
        _nav.RequestNavigation<OptionsViewModel>();
    }

    [RelayCommand]
    public void CopyToDesktop()
    {
    }

    /// <summary>
    /// This hook is generated for the IsLightTheme property. It runs after every real change,
    /// including the constructor's assignment.
    /// </summary>
    partial void OnIsLightThemeChanged(bool value)
    {
        _theme.ChangeBaseTheme(value ? ThemeVariant.Light : ThemeVariant.Dark);
        _configManager.GetConfig().Theme.IsLight = value;
    }

    [RelayCommand]
    public void ChangeSideBarStatus()
    {
        // The new state is toggled first, then mirrored into the config, so both always hold the
        // same value.
        IsMenuExpanded = !IsMenuExpanded;
        _configManager.GetConfig().Theme.IsMenuExpanded = IsMenuExpanded;
    }

    [RelayCommand]
    public void ChangeWindowTopMostStatus()
    {
        IsTopMost = !IsTopMost;
        _configManager.GetConfig().Theme.IsTopmost = IsTopMost;
    }

    [RelayCommand]
    private static void OpenUrl( string url)
    {
        UrlService.OpenUrl(url);
    }
}
