using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using DreadHunger.Services;
using DreadHunger.ViewModels;
using Fiddler;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Xunit;

namespace DreadHunger.Tests;

/// <summary>房间加速: keywords, the lobby-filter proxy, the room and player lists, the network repair.</summary>
public class FilterRoomTests : IClassFixture<BackendFixture>
{
    /// <summary>
    /// Per-user proxy settings of Windows. The page writes ProxyEnable and ProxyServer here, and
    /// the tests reset them.
    /// </summary>
    private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
    private readonly BackendFixture _server;

    public FilterRoomTests(BackendFixture server)
    {
        _server = server;
        // xUnit makes a new instance for every test, so each test's services reach this fixture's
        // backend.
        Environment.SetEnvironmentVariable(HttpService.ServerVariable, server.Address);
    }

    /// <summary>The game stand-in, running until disposed.</summary>
    internal static Process StartGame()
    {
        // The game process is found by its name. Its standard output is redirected so the caller
        // can wait for its first line.
        var game = Process.Start(new ProcessStartInfo(Path.Combine(BackendFixture.Root, "stubs", "Game", "Shipping", "bin", "Debug", "net10.0", "DreadHunger-Win64-Shipping"))
        { RedirectStandardOutput = true })!;
        // Blocks until the process prints a line, so it is already running when a test checks for
        // it. The caller must Kill it and WaitForExit.
        game.StandardOutput.ReadLine();
        return game;
    }

    /// <summary>Clicks a button of the dialog on screen, as the dialog host does.</summary>
    internal static void Click(ISukiDialogManager dialogs, string button)
    {
        // Throws when no dialog is open. Single also throws when no button, or more than one, has
        // this text.
        var dialog = dialogs.ActiveDialog!;
        var action = dialog.ActionButtons.Single(x => (string?)x.Content == button);
        // Dismissing first, then running the handler, is the order the host uses.
        if (action.DismissOnClick) dialog.Dismiss();
        action.OnClicked(dialog);
    }

    /// <summary>The page's view in a window of its own, with App's services; its toasts are collected.</summary>
    private static (FilterRoomViewModel Page, ISukiDialogManager Dialogs, List<string> Toasts, Window Window) Open()
    {
        var (views, services) = TestApp.Build();
        // Each call adds one more locator to the application's templates.
        Application.Current!.DataTemplates.Add(new ViewLocator(views));
        var toasts = new List<string>();
        // Subscribed before the view is created, so toasts raised while the page loads are caught
        // too.
        services.GetRequiredService<ISukiToastManager>().ToastQueued += (_, t) => toasts.Add($"{t.Content}");
        var view = views.CreateView<FilterRoomViewModel>(services)!;
        var window = new Window { Content = view };
        window.Show();
        // Work the page starts when it loads has begun once IsLoaded is true.
        Assert.True(TestApp.Until(() => view.IsLoaded));
        return (services.GetRequiredService<FilterRoomViewModel>(), services.GetRequiredService<ISukiDialogManager>(), toasts, window);
    }

    [Fact]
    public void CloudKeywordsLoadAndUserKeywordsAreAddedRemovedAndKept()
    {
        TestApp.Run(() =>
        {
            // Seeds the saved user keyword as a multi-string value before the page reads it.
            Registry.CurrentUser.CreateSubKey(@"Software\DreadHungerTools").SetValue("KeyList", new[] { "旧词" }, RegistryValueKind.MultiString);
            var (page, _, toasts, window) = Open();
            // The toast carries the count of cloud keywords, here 3.
            Assert.True(TestApp.Until(() => toasts.Contains("已从云端 加载了3条数据")));
            Assert.Equal(new[] { "广告", "代练", "收费" }, page.SystemKeyList);
            Assert.Equal("旧词", page.KeyList.Single().KeyString);

            // The spaces around the input are trimmed, as the reopened page shows "VIP".
            page.KeyInput = "  VIP ";
            page.AddKeyCommand.Execute(null);
            // The new word goes after the old one, so index 0 is 旧词.
            page.KeyList[0].DeleteCommand.Execute(null);
            window.Close();

            // New services, so the keyword list comes from what was saved, not from memory.
            var (again, _, _, second) = Open();
            Assert.Equal("VIP", again.KeyList.Single().KeyString);
            second.Close();
        });
    }

    [Fact]
    public void ProxyFiltersTheLobbyAnswerShowsItsRoomsAndPlayersAndStops()
    {
        // Starts with no saved keywords and no proxy values, so the only user keyword is the one
        // added below.
        Registry.CurrentUser.CreateSubKey(@"Software\DreadHungerTools").DeleteValue("KeyList", false);
        using (var key = Registry.CurrentUser.CreateSubKey(InternetSettings))
        {
            key.DeleteValue("ProxyEnable", false);
            key.DeleteValue("ProxyServer", false);
        }
        TestApp.Run(() =>
        {
            var (page, dialogs, toasts, window) = Open();
            // The cloud keywords must be in before the lobby answer is filtered.
            Assert.True(TestApp.Until(() => page.SystemKeyList.Count == 3));
            page.KeyInput = "vip";
            page.AddKeyCommand.Execute(null);

            page.StartupCommand.Execute(null);
            // Nothing starts until the confirmation dialog is answered.
            Assert.Equal("如果出现杀毒软件拦截 请点击 允许", dialogs.ActiveDialog!.Title);
            Click(dialogs, "确认");
            Assert.True(TestApp.Until(() => toasts.Contains("加速功能开启成功")));
            Assert.True(page.IsRunning && FiddlerApplication.IsStarted());
            // The system proxy points at the port the page listens on.
            using (var key = Registry.CurrentUser.OpenSubKey(InternetSettings)!)
                Assert.Equal((1, $"127.0.0.1:{page.NowPort}"), ((int)key.GetValue("ProxyEnable")!, (string)key.GetValue("ProxyServer")!));

            // The game's lobby query through the proxy; the proxy's certificate is trusted through the root the page trusted.
            using var client = new HttpClient(new HttpClientHandler { Proxy = new WebProxy($"http://127.0.0.1:{page.NowPort}") });
            var url = $"https://127.0.0.1:{_server.HttpsPort}/lobby/v1/DEPLOYMENT_ID_PLACEHOLDER/lobbies/filter";
            // The UI thread keeps running meanwhile, as it does while the game asks: the proxy reads the keywords on it.
            var query = Task.Run(() => client.PostAsync(url, new StringContent("{}", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync());
            Assert.True(TestApp.Until(() => query.IsCompleted, 30000));
            var body = query.Result;
            using var answer = JsonDocument.Parse(body);
            var names = answer.RootElement.GetProperty("sessions").EnumerateArray()
                .Select(x => x.GetProperty("attributes").GetProperty("LOBBYNAME_s").GetString()).ToList();
            // Only two rooms pass the keywords, and they keep the order of the answer.
            Assert.Equal(new[] { "满人房", "新手房 欢迎" }, names);
            // count is rewritten to the number of sessions left.
            Assert.Equal(2, answer.RootElement.GetProperty("count").GetInt32());
            Assert.Equal("lobby-3", answer.RootElement.GetProperty("sessions")[0].GetProperty("id").GetString());

            // Both the data and the view must show the rooms: one SessionsView per room.
            Assert.True(TestApp.Until(() => page.RoomList.Select(x => x.LOBBYNAME_s).SequenceEqual(names)
                                            && window.GetVisualDescendants().OfType<SessionsView>().Count() == 2));
            page.RoomList[1].ShowRoomPlayerCommand.Execute(null);
            Assert.True(TestApp.Until(() => page.Players.Count == 2));
            Assert.Equal(new[] { ("Player1", "76561190000000001"), ("Player2", "76561190000000002") }, page.Players.Select(x => (x.PlayerName, x.PlayerId)));
            // The player's link is the Steam profile URL built from the PlayerId.
            Assert.Equal("https://steamcommunity.com/profiles/76561190000000002/", ChatTests.Opened(() => page.Players[1].PlayerClickCommand.Execute(null)));

            using (var game = StartGame())
            {
                // Stop is refused while the game process runs, and the proxy keeps going.
                page.StopCommand.Execute(null);
                Assert.True(TestApp.Until(() => toasts.Contains("游戏运行中 无法关闭服务")));
                Assert.True(FiddlerApplication.IsStarted());
                // WaitForExit makes sure the process is gone before the second Stop looks for it.
                game.Kill();
                game.WaitForExit();
            }
            page.StopCommand.Execute(null);
            Assert.True(TestApp.Until(() => toasts.Contains("加速服务已关闭")));
            Assert.False(page.IsRunning || FiddlerApplication.IsStarted());
            // Stopping removes ProxyEnable rather than setting it to 0.
            using (var key = Registry.CurrentUser.OpenSubKey(InternetSettings)!)
                Assert.Null(key.GetValue("ProxyEnable"));
            window.Close();
        });
    }

    [Fact]
    public void StartIsRefusedWhileTheGameRuns()
    {
        // Started outside the UI run and killed in finally, so a failed assert leaves no process
        // behind.
        using var game = StartGame();
        try
        {
            TestApp.Run(() =>
            {
                var (page, dialogs, toasts, window) = Open();
                page.StartupCommand.Execute(null);
                Click(dialogs, "确认");
                Assert.True(TestApp.Until(() => toasts.Contains("游戏运行中 无法启动服务")));
                // A refused start leaves neither the page nor Fiddler running.
                Assert.False(page.IsRunning || FiddlerApplication.IsStarted());
                window.Close();
            });
        }
        finally
        {
            game.Kill();
            game.WaitForExit();
        }
    }

    [Theory]
    [InlineData(true, "代理设置已关闭")]
    [InlineData(false, "未检测到代理设置")]
    public void NetworkRepairClearsALeftoverProxySetting(bool leftover, string toast)
    {
        // With a leftover, repair sets ProxyEnable to 0 and removes ProxyServer. Without one,
        // ProxyServer is left as it was.
        using (var key = Registry.CurrentUser.CreateSubKey(InternetSettings))
        {
            key.SetValue("ProxyEnable", leftover ? 1 : 0);
            key.SetValue("ProxyServer", "127.0.0.1:9999");
        }
        TestApp.Run(() =>
        {
            var (page, dialogs, toasts, window) = Open();
            page.RepairNetworkCommand.Execute(null);
            Click(dialogs, "确认");
            Assert.True(TestApp.Until(() => toasts.Contains(toast)));
            window.Close();
        });
        // Read after the UI run has returned, so every registry write is done.
        using var after = Registry.CurrentUser.OpenSubKey(InternetSettings)!;
        Assert.Equal((0, leftover ? null : "127.0.0.1:9999"), ((int)after.GetValue("ProxyEnable")!, (string?)after.GetValue("ProxyServer")));
    }
}
