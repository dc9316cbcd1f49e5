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

            Assert.Equal(new[] { "首页", "创建服务器", "原版公益服", "离线版游戏", "MOD管理", "补丁管理", "设置", "一键重连", "聊天系统", "日志系统", "房间加速", "购买卡密" },
                vm.DemoPages.Select(x => x.DisplayName));

            services.GetRequiredService<PageNavigationService>().RequestNavigation<OptionsViewModel>();

            Assert.IsType<OptionsViewModel>(vm.ActivePage);
            Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<OptionsView>().Any()));
            window.Close();
        });
    }

    [Fact]
    public void ThemeChoicesAreSavedOnCloseAndReadBack()
    {
        TestApp.Run(() =>
        {
            var (window, vm, _) = OpenMainWindow();
            var before = new ConfigModel(ChannelOwner.Cui, "2.4").Theme;
            var color = vm.ColorList.Last();

            vm.IsLightTheme = !before.IsLight;
            color.SwitchToColorTheme(color.Color);
            vm.ChangeSiderBarStatus();
            vm.ChangeWindowTopMostStatus();
            window.Close();

            var after = new ConfigModel(ChannelOwner.Cui, "2.4").Theme;
            Assert.Equal((!before.IsLight, color.Color.DisplayName, !before.IsMenuExpanded, !before.IsTopmost),
                (after.IsLight, after.Color, after.IsMenuExpanded, after.IsTopmost));
        });
    }

    [Fact]
    public void SavedCardIpListLastChoiceAndNicknameAreReadBack()
    {
        var manager = new ConfigManager(null!);
        var config = manager.GetConfig();
        manager.SaveCard("ABCDE12345", true, 3600);
        config.LocalIpList = [new IpPortData { IP = "10.1.2.3", Port = 7777 }];
        manager.SaveIPListConfig();
        config.LastChecked = new LastCheckBox { MapName = "峰顶", PlayName = "经典", CheckBoxName = ["模式一"] };
        manager.SaveLastChecked();
        File.WriteAllText(config.NicknameFile, "船长".EncryptString());

        var read = new ConfigModel(ChannelOwner.Cui, "2.4");

        Assert.Equal("ABCDE12345", UtilityTools.DecryptString(File.ReadAllText(read.CardFile)));
        Assert.Null(read.CardInfo);
        Assert.Equal(("10.1.2.3", 7777), (read.LocalIpList.Single().IP, read.LocalIpList.Single().Port));
        Assert.Equal(("峰顶", "经典", "模式一"), (read.LastChecked.MapName, read.LastChecked.PlayName, read.LastChecked.CheckBoxName.Single()));
        Assert.Equal("船长", read.Nickname);
    }
}
