using System.Diagnostics;
using System.Net.Sockets;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;
using Fiddler;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using SukiUI;
using SukiUI.Controls;
using Xunit;

namespace DreadHunger.Tests;

public class MainWindowTests : IClassFixture<BackendFixture>
{
    /// <summary>
    /// Per-user proxy settings of Windows that the start-up check reads.
    /// </summary>
    private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
    private readonly BackendFixture _backend;

    public MainWindowTests(BackendFixture backend)
    {
        _backend = backend;
        // Each test's services reach this class's backend.
        Environment.SetEnvironmentVariable(HttpService.ServerVariable, backend.Address);
    }

    /// <summary>Opens the main window as App does (its lifetime's main window set) and collects the toasts it shows.</summary>
    internal static (Window Window, MainWindowViewModel Vm, ConfigModel Config, List<string?> Toasts) Open()
    {
        var (window, vm, services) = CoreTests.OpenMainWindow();
        ((ClassicDesktopStyleApplicationLifetime)services.GetRequiredService<IClassicDesktopStyleApplicationLifetime>()).MainWindow = window;
        var toasts = new List<string?>();
        // A toast whose content is not a string is recorded as null.
        vm.ToastManager.ToastQueued += (_, toast) => toasts.Add(toast.Content as string);
        return (window, vm, services.GetRequiredService<ConfigManager>().GetConfig(), toasts);
    }

    /// <summary>Clicks the button of the dialog on screen that reads the given text.</summary>
    internal static void ClickDialogButton(Window window, string text)
    {
        Button? button = null;
        // Polls until the button is visible and has width, so a button still being laid out is not
        // clicked.
        Assert.True(TestApp.Until(() => (button = window.GetVisualDescendants().OfType<SukiDialogHost>().SelectMany(x => x.GetVisualDescendants())
            .OfType<Button>().FirstOrDefault(x => x.Content as string == text && x.IsEffectivelyVisible && x.Bounds.Width > 0)) != null));
        TestApp.Click(window, button!);
        // Gives the UI thread 50 ms to run what the click queued.
        TestApp.Until(() => false, 50);
    }

    /// <summary>The game's local data folder (LocalApplicationData/DreadHunger), its parent created as on a desktop.</summary>
    internal static string GameData()
    {
        // Create makes LocalApplicationData if it does not exist yet.
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        return Path.Combine(local, "DreadHunger");
    }

    [Fact]
    public void StartUpDeletesOldLogsShowsTheAnnouncementSetsTheShareLinkAndLeavesARefusedCardUnset()
    {
        TestApp.Run(() =>
        {
            var logs = Directory.CreateDirectory(Path.Combine(GameData(), "Saved", "Logs")).FullName;
            File.WriteAllText(Path.Combine(logs, "old.log"), "");
            // old.log is two days old and new.log is new, so start-up deletes only old.log.
            File.SetLastWriteTime(Path.Combine(logs, "old.log"), DateTime.Now.AddDays(-2));
            File.WriteAllText(Path.Combine(logs, "new.log"), "");
            var saved = new ConfigModel(ChannelOwner.Cui, "2.4");
            // A saved card file. The assert below shows CardInfo stays unset for it.
            File.WriteAllText(saved.CardFile, "ABCDE12345".EncryptString());
            var announcement = File.ReadAllText(Path.Combine(BackendFixture.Root, "stubs", "Backend", "data", "announcement.txt")).Trim();

            var (window, vm, config, _) = Open();

            Assert.True(TestApp.Until(() => vm.Announce == announcement && config.ShareLink != "" && !File.Exists(Path.Combine(logs, "old.log"))));
            Assert.True(File.Exists(Path.Combine(logs, "new.log")));
            // The share link is the backend address followed by "download/Update".
            Assert.Equal(_backend.Address + "download/Update", config.ShareLink);
            Assert.False(TestApp.Until(() => config.CardInfo != null, 1500));
            // Removed so later tests start without a saved card.
            File.Delete(saved.CardFile);
            window.Close();
        });
    }

    [Fact]
    public void AnotherServerVersionFetchesTheUpdaterAndStartsItWithTheUpdateInformation()
    {
        var work = Directory.CreateTempSubdirectory("dh-update").FullName;
        // A second backend that reports version 9.9, so the app sees a different version. The
        // updater writes updater.log in the DH_STAND_IN_DIR folder.
        var server = BackendFixture.Start("--version 9.9");
        Environment.SetEnvironmentVariable("DH_STAND_IN_DIR", work);
        try
        {
            TestApp.Run(() =>
            {
                // No update file, so the first start downloads the updater.
                File.Delete(new ConfigModel(ChannelOwner.Cui, "2.4").UpdateFile);
                var log = Path.Combine(work, "updater.log");

                var (window, vm, _, toasts) = Open();

                Assert.True(TestApp.Until(() => File.Exists(log) && File.ReadAllText(log).Trim() != "" && toasts.Contains("更新器下载成功 即将自动更新")));
                Assert.Equal("即将自动更新", vm.DialogManager.ActiveDialog?.Content);
                // Each log line is the encrypted JSON of UpdateInfo: this process's id, its path
                // and the new version.
                var info = JsonSerializer.Deserialize(UtilityTools.DecryptString(File.ReadAllText(log).Trim()), UpdateInfoContext.Default.UpdateInfo)!;
                Assert.Equal((Environment.ProcessId, Environment.ProcessPath, "9.9"), (info.Id, info.ExePath, info.Version));
                vm.DialogManager.DismissDialog();
                window.Close();

                // At the next start the updater already there is started again, without a download.
                var (again, _, _, later) = Open();
                // The second start only adds a second line to the log.
                Assert.True(TestApp.Until(() => File.ReadAllLines(log).Length == 2));
                Assert.DoesNotContain("更新器下载成功 即将自动更新", later);
                again.Close();
            });
        }
        finally
        {
            // Restores the variables so the other tests in this class reach the shared backend
            // again.
            server.Dispose();
            Environment.SetEnvironmentVariable("DH_STAND_IN_DIR", null);
            Environment.SetEnvironmentVariable(HttpService.ServerVariable, _backend.Address);
        }
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void LeftoverSystemProxyOpensTheFilterPageAndRepairGivesItsOutcome(bool proxyRunning, bool withServer)
    {
        TestApp.Run(() =>
        {
            // Opened writable, to seed the leftover and reset it in finally.
            using var key = Registry.CurrentUser.OpenSubKey(InternetSettings, true)!;
            string expected;
            if (proxyRunning)
            {
                // Fiddler registered as the system proxy. Repair refuses while it runs.
                FiddlerApplication.Startup(new FiddlerCoreStartupSettingsBuilder().ListenOnPort((ushort)BackendFixture.FreePort()).RegisterAsSystemProxy().Build());
                expected = "请先关闭加速功能";
            }
            else
            {
                key.SetValue("ProxyEnable", 1);
                key.DeleteValue("ProxyServer", false);
                if (withServer) key.SetValue("ProxyServer", "127.0.0.1:8888");
                // With ProxyEnable on and no ProxyServer, the expected toast is the message
                // DeleteValue throws for a missing value. Assert.Throws both checks that and
                // captures the message.
                expected = withServer ? "代理设置已关闭" : Assert.Throws<ArgumentException>(() => key.DeleteValue("ProxyServer")).Message;
            }
            try
            {
                var (window, vm, _, toasts) = Open();
                Assert.True(TestApp.Until(() => vm.ActivePage is FilterRoomViewModel));
                Assert.Equal("检测到已开启代理 无法上网点击 修复 正常上网点击 取消", vm.DialogManager.ActiveDialog?.Title);

                ClickDialogButton(window, "修复");

                Assert.True(TestApp.Until(() => toasts.Contains(expected)));
                // Repair turns ProxyEnable off and removes ProxyServer, except while the proxy
                // runs.
                Assert.Equal(proxyRunning ? 1 : 0, key.GetValue("ProxyEnable"));
                Assert.Equal(proxyRunning, key.GetValue("ProxyServer") != null);
                window.Close();
            }
            finally
            {
                // Leaves no running proxy and no enabled proxy setting for the tests that follow.
                FiddlerApplication.Shutdown();
                key.SetValue("ProxyEnable", 0);
            }
        });
    }

    [Fact]
    public void HomeShowsACardForEveryOtherPageAndACardClickOpensItsPage()
    {
        TestApp.Run(() =>
        {
            var (window, vm, _, _) = Open();
            vm._nav.RequestNavigation<HomeViewModel>();
            var cards = new List<PageIntroduceView>();
            // Waits until the last card is laid out, so every card has its texts.
            Assert.True(TestApp.Until(() => (cards = window.GetVisualDescendants().OfType<PageIntroduceView>().ToList()).Count > 0 && cards[^1].Bounds.Width > 0));

            var shown = cards.Select(x => ((PageIntroduceViewModel)x.DataContext!).PageBase).ToList();
            // One card for every page except home, in the menu's order.
            Assert.Equal(vm.DemoPages.Where(x => x is not HomeViewModel), shown);
            foreach (var (card, page) in cards.Zip(shown))
            {
                var texts = card.GetVisualDescendants().OfType<TextBlock>().Select(x => x.Text).ToList();
                Assert.Equal((page.DisplayName, page.Description), (texts[0], texts[1]));
                Assert.Equal(page.Icon, card.GetVisualDescendants().OfType<Material.Icons.Avalonia.MaterialIcon>().Single().Kind);
            }

            TestApp.Click(window, cards.Single(x => ((PageIntroduceViewModel)x.DataContext!).PageBase is ChatViewModel));

            Assert.IsType<ChatViewModel>(vm.ActivePage);
            window.Close();
        });
    }

    [Fact]
    public void TitleBarChoicesTakeEffectAreSavedOnCloseShareCopiesTheLinkAndTheWindowSizeSurvivesARestart()
    {
        TestApp.Run(() =>
        {
            var (window, vm, config, toasts) = Open();
            // The saved theme before the changes, read from disk, to compare after close.
            var before = new ConfigModel(ChannelOwner.Cui, "2.4").Theme;
            // A color other than the current one, so the change can be seen.
            var color = vm.ColorList.First(x => x.Color.DisplayName != config.Theme.Color);

            vm.IsLightTheme = !vm.IsLightTheme;
            color.SwitchToColorTheme(color.Color);
            vm.ChangeSideBarStatus();
            vm.ChangeWindowTopMostStatus();

            var theme = SukiTheme.GetInstance();
            Assert.Equal((vm.IsLightTheme ? ThemeVariant.Light : ThemeVariant.Dark, color.Color.Primary),
                (theme.ActiveBaseTheme, ((ISolidColorBrush)theme.Resources["SukiPrimaryBrush"]!).Color));
            Assert.Equal((vm.IsMenuExpanded, vm.IsTopMost), (window.GetVisualDescendants().OfType<SukiSideMenu>().Single().IsMenuExpanded, window.Topmost));

            Assert.True(TestApp.Until(() => config.ShareLink != ""));
            vm.Share();
            Assert.Equal("开服器最新链接已复制到剪贴板 直接发送给好友即可", toasts.Single());
            Assert.Equal(config.ShareLink, window.Clipboard!.TryGetTextAsync().GetAwaiter().GetResult());

            window.Width = 1234;
            window.Height = 777;
            // Size changes are written to the config while the window is open, not only on close.
            Assert.True(TestApp.Until(() => config.Theme.WindowWidth == 1234 && config.Theme.WindowHeight == 777));
            window.Close();
            // Read from disk after close, so only saved values count.
            var after = new ConfigModel(ChannelOwner.Cui, "2.4").Theme;
            Assert.Equal((!before.IsLight, color.Color.DisplayName, !before.IsMenuExpanded, !before.IsTopmost),
                (after.IsLight, after.Color, after.IsMenuExpanded, after.IsTopmost));

            var (again, reopened, _, _) = Open();
            Assert.Equal((1234d, 777d), (reopened.WindowWidth, reopened.WindowHeight));
            Assert.Equal((1234d, 777d), (again.Width, again.Height));
            again.Close();
        });
    }

    [Fact]
    public void ClosingWhileTheLobbyFilterRunsAsks()
    {
        TestApp.Run(() =>
        {
            var (window, vm, config, _) = Open();
            // Not the system proxy here. IsFilterRoom alone makes closing ask.
            FiddlerApplication.Startup(new FiddlerCoreStartupSettingsBuilder().ListenOnPort((ushort)BackendFixture.FreePort()).Build());
            config.IsFilterRoom = true;
            var closed = false;
            window.Closed += (_, _) => closed = true;
            try
            {
                window.Close();
                Assert.Equal(("大厅加速正在运行中", "如果游戏运行中 会导致游戏离线"), (vm.DialogManager.ActiveDialog?.Title, vm.DialogManager.ActiveDialog?.Content));
                ClickDialogButton(window, "取消");
                // Cancel neither closes nor minimises the window, and the proxy keeps running.
                Assert.Equal((false, false, true), (closed, window.WindowState == WindowState.Minimized, FiddlerApplication.IsStarted()));

                window.Close();
                ClickDialogButton(window, "最小化");
                Assert.Equal((false, true, true), (closed, window.WindowState == WindowState.Minimized, FiddlerApplication.IsStarted()));

                window.Close();
                ClickDialogButton(window, "关闭并退出");
                // Exit stops Fiddler and clears IsFilterRoom.
                Assert.Equal((true, false, false), (closed, FiddlerApplication.IsStarted(), config.IsFilterRoom));
            }
            finally
            {
                // Runs even on failure, so no listener or flag outlives the test.
                FiddlerApplication.Shutdown();
                config.IsFilterRoom = false;
            }
        });
    }
}
