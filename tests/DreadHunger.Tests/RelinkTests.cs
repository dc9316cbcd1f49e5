using Avalonia.Controls;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Xunit;

namespace DreadHunger.Tests;

/// <summary>一键重连: the last game from the game's logs, joining by room number or address, the saved servers, the join helper.</summary>
public class RelinkTests : IClassFixture<BackendFixture>
{
    /// <summary>
    /// The text JoinGame reports when it finds no game. Several tests here wait for a dialog with
    /// this title.
    /// </summary>
    private const string NotRunning = "游戏未运行 或未识别到游戏 请关闭杀毒重试 或 点燃锅炉 向前开船进入游戏";

    public RelinkTests(BackendFixture backend) => Environment.SetEnvironmentVariable(HttpService.ServerVariable, backend.Address);

    private static (RelinkToolsViewModel Page, ISukiDialogManager Dialogs, List<string> Toasts, Window Window) Open()
    {
        var (views, services) = TestApp.Build();
        var toasts = new List<string>();
        // Records each toast's content as text so tests can match it against plain strings.
        services.GetRequiredService<ISukiToastManager>().ToastQueued += (_, t) => toasts.Add($"{t.Content}");
        var view = views.CreateView<RelinkToolsViewModel>(services)!;
        var window = new Window { Content = view };
        window.Show();
        Assert.True(TestApp.Until(() => view.IsLoaded));
        return (services.GetRequiredService<RelinkToolsViewModel>(), services.GetRequiredService<ISukiDialogManager>(), toasts, window);
    }

    /// <summary>
    /// On Unix, .NET places LocalApplicationData under XDG_DATA_HOME. TestApp points that into the
    /// test home, so this folder belongs to the tests alone.
    /// </summary>
    private static string LogsDir() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DreadHunger", "Saved", "Logs");

    /// <summary>
    /// One join line in the game's log format. The timestamp is written in UTC, and RemoteAddr
    /// carries the address the page should pick up.
    /// </summary>
    private static string Log(DateTime utc, string address) =>
        $"[{utc:yyyy.MM.dd-HH.mm.ss}:000][ 13]LogNet: UPendingNetGame::SendInitialJoin: Sending hello. RemoteAddr: {address}, Name: IpConnection\n";

    [Fact]
    public void LastGameIsTheNewestJoinInTheRecentLogs()
    {
        var logs = LogsDir();
        if (Directory.Exists(logs)) Directory.Delete(logs, true);
        Directory.CreateDirectory(Path.Combine(logs, "Old"));
        var now = DateTime.UtcNow;
        // Joins at -40 and -20 minutes. The Browse line at -1 minute is not a join, so it must not
        // count.
        File.WriteAllText(Path.Combine(logs, "DreadHunger.log"), Log(now.AddMinutes(-40), "10.0.0.1:7777") + Log(now.AddMinutes(-20), "10.0.0.2:7778")
            + $"[{now.AddMinutes(-1):yyyy.MM.dd-HH.mm.ss}:000][ 14]LogNet: Browse: 10.0.0.5:7777/Game/Maps\n");
        // A join in a subfolder at -30 minutes; it is older than the -20 one and loses.
        File.WriteAllText(Path.Combine(logs, "Old", "DreadHunger-backup.log"), Log(now.AddMinutes(-30), "10.0.0.3:7777"));
        var old = Path.Combine(logs, "Old", "DreadHunger-old.log");
        File.WriteAllText(old, Log(now.AddMinutes(-5), "10.0.0.9:7777"));
        // Holds the newest join (-5 minutes), but the file was last written three hours ago. The
        // page must skip it by file age. SetLastWriteTime takes local time, hence DateTime.Now.
        File.SetLastWriteTime(old, DateTime.Now.AddHours(-3));

        TestApp.Run(() =>
        {
            var (page, _, _, window) = Open();
            Assert.True(TestApp.Until(() => page.CanRelink));
            // The date is shown in local time as "yyyy MM-dd HH.mm".
            Assert.Equal(("10.0.0.2:7778", now.AddMinutes(-20).ToLocalTime().ToString("yyyy MM-dd HH.mm")), (page.LastIP, page.LastDate));
            window.Close();
        });
    }

    [Fact]
    public void LastGameIsRejoinedThroughTheJoinHelper()
    {
        // With no logs, LastIP stays empty and the first attempt only toasts.
        if (Directory.Exists(LogsDir())) Directory.Delete(LogsDir(), true);
        TestApp.Run(() =>
        {
            var (page, dialogs, toasts, window) = Open();
            page.RelinkLastGameCommand.Execute(null);
            Assert.Contains("没有可以重连的战局", toasts);

            // Sets the address directly, bypassing the logs.
            page.LastIP = "127.0.0.1:7777";
            page.RelinkLastGameCommand.Execute(null);
            Assert.Equal("点击确认尝试进入游戏", dialogs.ActiveDialog!.Title);
            FilterRoomTests.Click(dialogs, "确认");
            // 20 seconds, because the join helper may first have to be fetched.
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog?.Title == NotRunning, 20000));
            FilterRoomTests.Click(dialogs, "关闭");

            // FilterRoomTests.StartGame gives JoinGame a running game to find.
            using var game = FilterRoomTests.StartGame();
            page.RelinkLastGameCommand.Execute(null);
            FilterRoomTests.Click(dialogs, "确认");
            Assert.True(TestApp.Until(() => toasts.Contains("进入成功"), 20000));
            // Killed before the next test, which expects no running game.
            game.Kill();
            game.WaitForExit();
            window.Close();
        });
    }

    /// <summary>
    /// When title is null, text is the expected toast. Otherwise text is the dialog content.
    /// </summary>
    [Theory]
    [InlineData("10001", "房间号 10001", null)]
    [InlineData("127.0.0.1:7778", "点击确认进入服务器", "127.0.0.1:7778")]
    [InlineData("127.0.0.1", "点击确认进入服务器", "127.0.0.1:7777")]
    [InlineData("99", null, "房间不存在")]
    [InlineData("hello", null, "未识别格式  请使用房间号 或者 ip：端口")]
    public void InputIsJoinedAsRoomNumberAddressOrBareIp(string input, string? title, string? text)
    {
        TestApp.Run(() =>
        {
            var (page, dialogs, toasts, window) = Open();
            page.Input = input;
            page.LinkInputGameCommand.Execute(null);
            if (title is null)
            {
                Assert.True(TestApp.Until(() => toasts.Contains(text!)));
            }
            else
            {
                Assert.True(TestApp.Until(() => dialogs.ActiveDialog?.Title == title));
                Assert.Equal(text, dialogs.ActiveDialog!.Content);
                // Clicks the first action button, whatever its label.
                FilterRoomTests.Click(dialogs, dialogs.ActiveDialog.ActionButtons[0].Content as string ?? "");
                Assert.True(TestApp.Until(() => dialogs.ActiveDialog?.Title == NotRunning, 20000));
            }
            window.Close();
        });
    }

    [Fact]
    public void JoinHelperIsFetchedTheFirstTimeAndItsAnswersAreMapped()
    {
        var manager = new ConfigManager(null!);
        // Deleting both helper files forces JoinGame to fetch them.
        File.Delete(manager.GetConfig().DhcFile);
        File.Delete(manager.GetConfig().DhcDllFile);

        // The address is malformed, yet the helper is still fetched first, as the next assertions
        // show.
        Assert.False(UtilityTools.JoinGame(manager, "1.2.3", out var result));
        Assert.Equal("IP及端口格式错误", result);
        Assert.True(File.Exists(manager.GetConfig().DhcFile) && File.Exists(manager.GetConfig().DhcDllFile));
        // The downloaded archive is removed once its files are in place.
        Assert.False(File.Exists(Path.Combine(manager.GetConfig().DirectoryPath, "dhc.zip")));

        Assert.False(UtilityTools.JoinGame(manager, "127.0.0.1:7777", out result));
        Assert.Equal(NotRunning, result);
    }

    [Fact]
    public void SavedServersAreAddedMaskedJoinedDeletedAndKeptEncrypted()
    {
        // Starts with no saved servers.
        File.Delete(new ConfigModel(ChannelOwner.Cui, "2.4").IPConfigFile);
        TestApp.Run(() =>
        {
            var (page, dialogs, toasts, window) = Open();
            page.JoinSavedIPCommand.Execute(null);
            page.DeleteSavedIPCommand.Execute(null);
            // With nothing selected, both commands only toast.
            Assert.Equal(new[] { "请选择一个已经保存的游戏服务器", "请选择要删除的游戏服务器" }, toasts);

            void Add(string ip, string port)
            {
                page.AppSavedIPCommand.Execute(null);
                var add = Assert.IsType<AddIpViewModel>(dialogs.ActiveDialog!.ViewModel);
                (add.Ip, add.Port) = (ip, port);
                add.SaveInputCommand.Execute(null);
                Assert.True(TestApp.Until(() => dialogs.ActiveDialog is null));
            }
            // 300 is not a valid octet.
            Add("300.1.1.1", "7777");
            Add("192.168.10.20", "7778");
            // 77777 is above the highest port, 65535.
            Add("127.0.0.1", "77777");
            Add("127.0.0.1", "7777");
            // Skip(2) passes over the two earlier select-first toasts.
            Assert.Equal(new[] { "保存失败 ip或端口格式错误", "保存失败 ip或端口格式错误" }, toasts.Skip(2));
            window.Close();

            // A second page reads the list back from the file.
            var (again, dialogs2, _, second) = Open();
            Assert.Equal(new[] { "192.*****0.20:7778", "127***0.1:7777" }, again.IpViewList.Select(x => x.Name));
            // The saved file does not hold the address in plain text.
            Assert.DoesNotContain("192.168", File.ReadAllText(again._configManager.GetConfig().IPConfigFile));

            again.IpViewList[1].IsChecked = true;
            again.JoinSavedIPCommand.Execute(null);
            // The confirm dialog shows the masked name, not the address.
            Assert.Equal("127***0.1:7777", dialogs2.ActiveDialog!.Content);
            FilterRoomTests.Click(dialogs2, "确认");
            Assert.True(TestApp.Until(() => dialogs2.ActiveDialog?.Title == NotRunning, 20000));
            FilterRoomTests.Click(dialogs2, "关闭");

            again.DeleteSavedIPCommand.Execute(null);
            Assert.Equal("192.*****0.20:7778", again.IpViewList.Single().Name);
            second.Close();
        });
        // A fresh ConfigModel reads the one remaining server back in full.
        Assert.Equal(("192.168.10.20", 7778), new ConfigModel(ChannelOwner.Cui, "2.4").LocalIpList.Select(x => (x.IP, x.Port)).Single());
    }
}
