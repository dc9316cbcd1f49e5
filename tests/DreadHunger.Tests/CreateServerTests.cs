using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.VisualTree;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Xunit;

namespace DreadHunger.Tests;

/// <summary>The server stand-in on a private copy of its data files; a test may rewrite one (each request reads it).</summary>
public sealed class OwnDataBackend : BackendFixture
{
    public string Data { get; }

    public OwnDataBackend() : this(CopyData()) { }

    private OwnDataBackend(string data) : base($"--data \"{data}\"") => Data = data;

    private static string CopyData()
    {
        var data = Directory.CreateTempSubdirectory("dh-servers-").FullName;
        var source = Path.Combine(Root, "stubs", "Backend", "data");
        foreach (var file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        // The files folder is a link to the shared folder, so tests never rewrite it.
        Directory.CreateSymbolicLink(Path.Combine(data, "files"), Path.Combine(source, "files"));
        return data;
    }

    /// <summary>Rewrites a data file for the action's length.</summary>
    public void With(string file, string text, Action action)
    {
        var path = Path.Combine(Data, file);
        var saved = File.ReadAllText(path);
        File.WriteAllText(path, text);
        // The saved text is written back even when the action fails, since the copy serves the
        // whole test class.
        try { action(); }
        finally { File.WriteAllText(path, saved); }
    }

    public override void Dispose()
    {
        // The server is stopped before its data is deleted.
        base.Dispose();
        // The link is removed first, so the recursive delete below only meets the copied files.
        Directory.Delete(Path.Combine(Data, "files"));
        Directory.Delete(Data, true);
    }
}

/// <summary>
/// 创建服务器: the form runs against the server stand-in up to the card check, which refuses here (no card is bound).
/// </summary>
[TestCaseOrderer("DreadHunger.Tests.AutoCreatePipeTestFirst", "DreadHunger.Tests")]
public class CreateServerTests : IClassFixture<OwnDataBackend>
{
    private readonly OwnDataBackend _backend;

    public CreateServerTests(OwnDataBackend backend)
    {
        _backend = backend;
        Environment.SetEnvironmentVariable(HttpService.ServerVariable, backend.Address);
    }

    internal static T Find<T>(Window window, Func<T, bool> match) where T : Control =>
        window.GetVisualDescendants().OfType<T>().First(x => x.IsEffectivelyVisible && match(x));

    internal static Button Button(Window window, string text) => Find<Button>(window, x => Equals(x.Content, text));

    internal static void Click(Window window, string text) => TestApp.Click(window, Button(window, text));

    /// <summary>The main window at 1400×900 on the page TPage; toasts as "title|content".</summary>
    internal static (Window Window, ServiceProvider Services, List<string> Toasts) OpenPage<TPage>()
    {
        var (window, _, services) = CoreTests.OpenMainWindow();
        window.Width = 1400;
        window.Height = 900;
        var toasts = new List<string>();
        services.GetRequiredService<ISukiToastManager>().ToastQueued += (_, t) => toasts.Add($"{t.Title}|{t.Content}");
        services.GetRequiredService<PageNavigationService>().RequestNavigation<TPage>();
        return (window, services, toasts);
    }

    /// <summary>
    /// The main window on 创建服务器 once the form shows its modes (after the default choice unless a last choice is
    /// kept); toasts as "title|content".
    /// </summary>
    internal static (Window Window, CreateServerViewModel Page, ServiceProvider Services, List<string> Toasts) Open(bool keepLastChoice = false)
    {
        // With no last choice saved, the form checks its defaults.
        if (!keepLastChoice) File.Delete(new ConfigModel(ChannelOwner.Cui, "2.4").LastCheckedFile);
        var (window, services, toasts) = OpenPage<CreateServerViewModel>();
        var page = services.GetRequiredService<CreateServerViewModel>();
        // The form is ready once a mode checkbox is in the visual tree.
        Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<CheckBox>().Any(x => x.DataContext is ModeListInfo)));
        return (window, page, services, toasts);
    }

    /// <summary>Waits for the 购买卡密 page's loaders, so that no thread of theirs outlives the test.</summary>
    private static void BuyCardLoaded(ServiceProvider services)
    {
        var buy = services.GetRequiredService<BuyCardViewModel>();
        Assert.True(TestApp.Until(() => buy.TimeCardList.Count > 0 && buy.NowCard == "" && buy.Announce is not null));
        // A short pause lets the loaders' last updates land.
        TestApp.Until(() => false, 100);
    }

    /// <summary>
    /// Joins the contents of the toggle buttons whose item matches. onlyChecked keeps only the
    /// checked ones.
    /// </summary>
    private static string Listed(Window window, Func<object?, bool> item, bool onlyChecked = false) => string.Join(" ", window
        .GetVisualDescendants().OfType<ToggleButton>().Where(x => item(x.DataContext) && (!onlyChecked || x.IsChecked == true)).Select(x => x.Content));

    [Fact]
    public void BannerWithoutACardOffersToBindOrBuy()
    {
        TestApp.Run(() =>
        {
            var (window, page, services, _) = Open();
            var dialogs = services.GetRequiredService<ISukiDialogManager>();
            var nav = services.GetRequiredService<MainWindowViewModel>();

            Assert.False(page.IsLogin);
            Click(window, "点击跳转绑定卡密或购买卡密");
            Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<TextBlock>().Any(x => x.Text == "当前未登录卡密，请选择绑定或者购买")));
            Click(window, "绑定");
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is null && nav.ActivePage is OptionsViewModel));

            nav.ActivePage = page;
            Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<CreateServerView>().Any()));
            Click(window, "点击跳转绑定卡密或购买卡密");
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is not null));
            Click(window, "购买");
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is null && nav.ActivePage is BuyCardViewModel));
            BuyCardLoaded(services);
            window.Close();
        });
    }

    [Theory]
    [InlineData(null, null, null, "峰顶", "经典玩法", "安静模式", "")]
    [InlineData("Expanse_Persistent", "quick", "short_days", "代价", "快速玩法", "安静模式 短昼模式", "短昼模式")]
    public void ListsLoadWithTheDefaultOrTheLastChoiceChecked(string? map, string? play, string? mode,
        string shownMap, string shownPlay, string modes, string checkedModes)
    {
        var manager = new ConfigManager(null!);
        File.Delete(manager.GetConfig().LastCheckedFile);
        if (map is not null)
        {
            manager.GetConfig().LastChecked = new LastCheckBox { MapName = map, PlayName = play, CheckBoxName = [mode!] };
            manager.SaveLastChecked();
        }
        TestApp.Run(() =>
        {
            var (window, _, _, _) = Open(true);

            string Shown() => string.Join("/", Listed(window, x => x is MapListInfo, true), Listed(window, x => x is PlayListInfo, true),
                Listed(window, x => x is ModeListInfo), Listed(window, x => x is ModeListInfo, true));
            TestApp.Until(() => Shown() == string.Join("/", shownMap, shownPlay, modes, checkedModes));
            // The assert repeats after the wait so that a failure shows the text actually listed.
            Assert.Equal(string.Join("/", shownMap, shownPlay, modes, checkedModes), Shown());
            window.Close();
        });
    }

    [Fact]
    public void ChangingThePlayReloadsItsModes()
    {
        TestApp.Run(() =>
        {
            var (window, _, _, _) = Open();

            Click(window, "快速玩法");
            Assert.True(TestApp.Until(() => Listed(window, x => x is ModeListInfo) == "安静模式 短昼模式"));
            Click(window, "经典玩法");
            Assert.True(TestApp.Until(() => Listed(window, x => x is ModeListInfo) == "安静模式"));
            window.Close();
        });
    }

    [Fact]
    public void CheckingAModeWithAPromptShowsIt()
    {
        TestApp.Run(() =>
        {
            var (window, _, _, toasts) = Open();
            Click(window, "快速玩法");
            Assert.True(TestApp.Until(() => Listed(window, x => x is ModeListInfo) == "安静模式 短昼模式"));

            Click(window, "短昼模式");
            // 安静模式 is clicked twice and ends unchecked. Of the three clicks only one raises a
            // prompt toast.
            Click(window, "安静模式");
            Click(window, "安静模式");
            // Gives any late toast time to arrive.
            TestApp.Until(() => false, 200);

            Assert.Equal(new[] { "通知|示例模式一的提示" }, toasts);
            Assert.Equal("短昼模式", Listed(window, x => x is ModeListInfo, true));
            window.Close();
        });
    }

    [Fact]
    public void CustomExpeditionKeepsItsRulesInTheServersLimitsAndSavesThemForTheNextStart()
    {
        File.Delete(new ConfigModel(ChannelOwner.Cui, "2.4").GameSettingsFile);
        TestApp.Run(() =>
        {
            var (window, _, services, _) = Open();
            var dialogs = services.GetRequiredService<ISukiDialogManager>();
            Click(window, "自定义远征");
            Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<CustomSettingsView>().Any()));
            var rules = Assert.IsType<CustomSettingsViewModel>(dialogs.ActiveDialog!.ViewModel);
            var sliders = window.GetVisualDescendants().OfType<CustomSettingsView>().Single().GetVisualDescendants().OfType<Slider>().ToList();

            sliders[0].Value = 20;
            sliders[1].Value = -1;
            // The sliders keep values in range: 20 players gives 8, and -1 thralls gives 0.
            Assert.Equal((8, 0), (rules.Maxplayers, rules.Thralls));
            sliders[0].Value = 5;
            rules.Coldintensity = 1.234;
            Click(window, "重置设置");
            // Reset restores the server's defaults of 8 players, 2 thralls and cold intensity 1.0.
            Assert.Equal((8, 2, 1.0), (rules.Maxplayers, rules.Thralls, rules.Coldintensity));

            sliders[0].Value = 5;
            rules.Coldintensity = 1.234;
            rules.Coalburnrate = 1.996;
            Click(window, "保存并退出");
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is null));
            Assert.True(Find<CheckBox>(window, x => Equals(x.Content, "自定义远征")).IsChecked);
            window.Close();
        });

        var saved = new ConfigModel(ChannelOwner.Cui, "2.4").GameSettingsSaved!;
        // Values are saved at two decimals: 1.234 gives 1.23 and 1.996 gives 2.0.
        Assert.Equal((5, 2, 1.23, 2.0), (saved.Maxplayers.Value, saved.Thralls.Value, saved.Coldintensity.Value, saved.Coalburnrate.Value));
        TestApp.Run(() =>
        {
            var (window, _, services, _) = Open();
            Click(window, "自定义远征");
            Assert.True(TestApp.Until(() => services.GetRequiredService<ISukiDialogManager>().ActiveDialog is not null));
            var rules = (CustomSettingsViewModel)services.GetRequiredService<ISukiDialogManager>().ActiveDialog!.ViewModel!;
            // The saved rules come back while the defaults stay at the server's 8 players.
            Assert.Equal((5, 1.23, 8), (rules.Maxplayers, rules.Coldintensity, rules.DefaultSettings.Maxplayers.Value));
            window.Close();
        });
    }

    [Fact]
    public void CustomExpeditionIsRefusedWhenTheServerHasItOff()
    {
        // Replace needs the file's exact "Enable":1 text; otherwise the file is rewritten
        // unchanged.
        _backend.With("limits.json", File.ReadAllText(Path.Combine(_backend.Data, "limits.json")).Replace("\"Enable\":1", "\"Enable\":0"), () =>
            TestApp.Run(() =>
            {
                var (window, _, services, toasts) = Open();
                Click(window, "自定义远征");

                // The toast has a title and empty content.
                Assert.True(TestApp.Until(() => toasts.Contains("该功能未开启|")));
                Assert.False(Find<CheckBox>(window, x => Equals(x.Content, "自定义远征")).IsChecked);
                Assert.Null(services.GetRequiredService<ISukiDialogManager>().ActiveDialog);
                window.Close();
            }));
    }

    [Theory]
    [InlineData("服务器设置", "购买", typeof(BuyCardViewModel))]
    [InlineData("开启服务器", "绑定", typeof(OptionsViewModel))]
    public void ServerSettingsAndStartWithoutACardOfferToBuyOrBind(string command, string choice, Type target)
    {
        TestApp.Run(() =>
        {
            var (window, page, services, _) = Open();
            var dialogs = services.GetRequiredService<ISukiDialogManager>();

            Click(window, command);
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is not null));
            Assert.Equal("当前功能需要绑定时长卡", dialogs.ActiveDialog!.Content);
            Assert.Equal(new object[] { "购买", "绑定", "取消" }, dialogs.ActiveDialog.ActionButtons.Select(x => x.Content));
            // The card check refuses before the settings form becomes busy.
            Assert.False(((ServerSettingsViewModel)page.ActiveVm).IsBusy);
            Click(window, choice);

            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is null && services.GetRequiredService<MainWindowViewModel>().ActivePage?.GetType() == target));
            Assert.IsType<ServerSettingsViewModel>(page.ActiveVm);
            if (target == typeof(BuyCardViewModel)) BuyCardLoaded(services);
            window.Close();
        });
    }

    /// <summary>
    /// The pipe listener serves the first settings form of the process (so this test runs first, see
    /// <see cref="AutoCreatePipeTestFirst"/>): with 自动开服 off a message does nothing; on, it starts 开启服务器, which
    /// without a card offers to buy or bind one.
    /// </summary>
    [Fact]
    public void AutoCreatePipeMessageStartsTheServerOnlyWhenAutoCreateIsOn()
    {
        TestApp.Run(() =>
        {
            var (window, _, services, _) = Open();
            var dialogs = services.GetRequiredService<ISukiDialogManager>();
            var theme = services.GetRequiredService<ConfigManager>().GetConfig().Theme;
            foreach (var on in new[] { false, true })
            {
                theme.AutoCreateServer = on;
                using (var client = new NamedPipeClientStream(".", "DHCreateServer", PipeDirection.Out))
                {
                    // The listener pauses 10 seconds after each message.
                    client.Connect(15000);
                    using var writer = new StreamWriter(client);
                    writer.Write("DreadHunger");
                }
                // When off, no dialog may appear within 1.5 s.
                Assert.Equal(on, TestApp.Until(() => dialogs.ActiveDialog?.Content as string == "当前功能需要绑定时长卡", 1500));
            }
            // Switched back off after the loop.
            theme.AutoCreateServer = false;
            window.Close();
        });
    }
}
