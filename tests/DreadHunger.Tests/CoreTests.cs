using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DreadHunger.Tests;

public class CoreTests
{
    /// <summary>Opens the main window as App does and returns it with its view model.</summary>
    internal static (Window Window, MainWindowViewModel Vm, ServiceProvider Services) OpenMainWindow()
    {
        var (views, services) = TestApp.Build();
        // Lets each view model in the window resolve to its view.
        Application.Current!.DataTemplates.Add(new ViewLocator(views));
        var window = (Window)views.CreateView<MainWindowViewModel>(services)!;
        window.Show();
        return (window, (MainWindowViewModel)window.DataContext!, services);
    }

    [Fact]
    public void PagesComeInIndexOrderAndNavigationShowsTheRequestedPage()
    {
        TestApp.Run(() =>
        {
            var (window, vm, services) = OpenMainWindow();

            // Pages are listed in index order.
            Assert.Equal(new[] { "首页", "创建服务器", "原版公益服", "离线版游戏", "MOD管理", "补丁管理", "设置", "一键重连", "聊天系统", "日志系统", "房间加速", "购买卡密" },
                vm.DemoPages.Select(x => x.DisplayName));

            services.GetRequiredService<PageNavigationService>().RequestNavigation<OptionsViewModel>();

            Assert.IsType<OptionsViewModel>(vm.ActivePage);
            // The view appears only after layout, so the test waits for it.
            Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<OptionsView>().Any()));
            window.Close();
        });
    }

    [Fact]
    public void SavedSettingsAreReadBackAtTheNextStart()
    {
        // Everything is saved through a manager, then read back by a fresh ConfigModel, as at the
        // next start.
        var manager = new ConfigManager(null!);
        var config = manager.GetConfig();
        manager.SaveCard("ABCDE12345", true, 3600);
        config.LocalIpList = [new IpPortData { IP = "10.1.2.3", Port = 7777 }];
        manager.SaveIPListConfig();
        config.LastChecked = new LastCheckBox { MapName = "峰顶", PlayName = "经典", CheckBoxName = ["模式一"] };
        manager.SaveLastChecked();
        File.WriteAllText(config.NicknameFile, "船长".EncryptString());
        var game = Path.Combine(TestApp.Home, "read-back-game");
        var shipping = Path.Combine(game, "DreadHunger", "Binaries", "Win64");
        config.IsOfflineGame = true;
        config.SetShippingPath(shipping);
        config.GameSettingsSaved = new GameSettings { Enable = 1, Maxplayers = new IntSetting { Value = 6 }, Hungerrate = new DoubleSetting { Value = 1.5 } };
        manager.SaveGameSettings();
        var time = new DateTime(2024, 5, 6, 7, 8, 9);
        config.AddOnlineGameHistory(new GameHistory { Time = time, Link = "http://127.0.0.1/room/1" });
        try
        {
            var read = new ConfigModel(ChannelOwner.Cui, "2.4");

            Assert.Equal("ABCDE12345", UtilityTools.DecryptString(File.ReadAllText(read.CardFile)));
            // Only the encrypted key is read back. The card's details stay unset until it is
            // checked.
            Assert.Null(read.CardInfo);
            Assert.Equal(("10.1.2.3", 7777), (read.LocalIpList.Single().IP, read.LocalIpList.Single().Port));
            Assert.Equal(("峰顶", "经典", "模式一"), (read.LastChecked.MapName, read.LastChecked.PlayName, read.LastChecked.CheckBoxName.Single()));
            Assert.Equal("船长", read.Nickname);
            // ModPath follows from the shipping path: …/DreadHunger/Binaries/Win64 gives
            // …/DreadHunger/Content/Paks.
            Assert.Equal((shipping, true, Path.Combine(game, "DreadHunger", "Content", "Paks")), (read.ShippingPath, read.IsOfflineGame, read.ModPath));
            Assert.Equal((1, 6, 1.5), (read.GameSettingsSaved!.Enable, read.GameSettingsSaved.Maxplayers.Value, read.GameSettingsSaved.Hungerrate.Value));
            Assert.Contains(read.GameHistories, x => x.Time == time && x.Link == "http://127.0.0.1/room/1");
        }
        finally
        {
            // The shipping path is cleared so that later tests don't see this game folder.
            config.SetShippingPath("");
        }
    }
}
