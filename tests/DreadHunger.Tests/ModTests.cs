using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Xunit;

namespace DreadHunger.Tests;

/// <summary>MOD管理 and the manual mod window, against the server stand-in, with a stand-in game folder bound.</summary>
public class ModTests : IClassFixture<BackendFixture>, IDisposable
{
    private readonly BackendFixture _backend;

    public ModTests(BackendFixture backend)
    {
        _backend = backend;
        Environment.SetEnvironmentVariable(HttpService.ServerVariable, backend.Address);
    }

    /// <summary>
    /// xUnit disposes each instance after its test, so no test leaves a game bound for the next.
    /// </summary>
    public void Dispose() => new ConfigModel(ChannelOwner.Cui, "2.4").SetShippingPath("");

    /// <summary>A new stand-in game folder, bound as 设置 saves it; returns its shipping folder.</summary>
    internal static string BindNewGame()
    {
        // A unique folder per call (8 hex digits), so tests never share a game. The shipping
        // folder is <game>/DreadHunger/Binaries/Win64.
        var shipping = Path.Combine(TestApp.Home, "game-" + Guid.NewGuid().ToString("N")[..8], "DreadHunger", "Binaries", "Win64");
        Directory.CreateDirectory(shipping);
        // Paks sits two levels up from the shipping folder, at DreadHunger/Content/Paks.
        Directory.CreateDirectory(Path.Combine(shipping, "..", "..", "Content", "Paks"));
        new ConfigModel(ChannelOwner.Cui, "2.4").SetShippingPath(shipping);
        return shipping;
    }

    /// <summary>Puts a mod's pak and sig into a folder: the served bytes, or other bytes for a stale pak.</summary>
    private string Place(string folder, string pak, bool stale = false)
    {
        Directory.CreateDirectory(folder);
        var served = Path.Combine(BackendFixture.Root, "stubs", "Backend", "data", "files", "mods");
        // A stale pak gets other text, so its MD5 differs. The sig is always the served one, so
        // only the pak differs.
        File.WriteAllText(Path.Combine(folder, pak), stale ? "an older pak" : File.ReadAllText(Path.Combine(served, pak)));
        File.Copy(Path.Combine(served, Path.ChangeExtension(pak, ".sig")), Path.Combine(folder, Path.ChangeExtension(pak, ".sig")), true);
        return Path.Combine(folder, pak);
    }

    internal static List<string> Toasts(IServiceProvider services)
    {
        var seen = new List<string>();
        // Subscribed when called. Toasts raised earlier are not in the list.
        services.GetRequiredService<ISukiToastManager>().ToastQueued += (_, toast) => seen.Add($"{toast.Content}");
        return seen;
    }

    /// <summary>The page's card for a mod once the page has loaded it (the page changes its lists on the UI thread).</summary>
    private static ModInfoViewModel Card(SkinManageViewModel page, string name)
    {
        // Polls because the page fills its lists asynchronously.
        Assert.True(TestApp.Until(() => Cards(page).Any(x => x.Mod.ModName == name)));
        return Cards(page).First(x => x.Mod.ModName == name);
    }

    private static IEnumerable<ModInfoViewModel> Cards(SkinManageViewModel page) =>
        page.MainCategories.SelectMany(x => x.CategoryLists).SelectMany(x => x.ModInfoLists).ToList();

    /// <summary>
    /// Install folder: ModInstallPath under ModPath.
    /// </summary>
    private static string Mods(ConfigManager config) => Path.Combine(config.GetConfig().ModPath, config.GetConfig().ModInstallPath);

    [Fact]
    public void PageShowsCategorisedModCardsAndHidesModsWithoutLinkOrCategory()
    {
        TestApp.Run(() =>
        {
            BindNewGame();
            var (window, _, services) = CoreTests.OpenMainWindow();
            var page = services.GetRequiredService<SkinManageViewModel>();
            services.GetRequiredService<PageNavigationService>().RequestNavigation<SkinManageViewModel>();

            // The 皮肤 tab, as the user picks it.
            Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<SkinManageView>().SingleOrDefault()?.FindDescendantOfType<TabControl>()?.ItemCount == 3));
            // Index 0 is the 皮肤 tab.
            window.GetVisualDescendants().OfType<SkinManageView>().Single().FindDescendantOfType<TabControl>()!.SelectedIndex = 0;
            Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<ModInfoView>()
                .Any(x => x.IsEffectivelyVisible && x.DataContext is ModInfoViewModel { Name: "示例角色皮肤", HasVideo: true, CanInstall: true, Background: not null })));
            Assert.True(TestApp.Until(() => page.MainCategories.Count == 3));
            Assert.Equal(new[] { "皮肤", "界面", "玩法" }, page.MainCategories.Select(x => x.Name));
            Assert.Equal(new[] { "角色皮肤", "武器皮肤", "界面美化", "房间人数" }, page.MainCategories.SelectMany(x => x.CategoryLists).Select(x => x.Name));
            // 未分类的示例 has a type no category lists.
            Assert.DoesNotContain("未分类的示例", Cards(page).Select(x => x.Mod.ModName));
            var retired = Card(page, "已下架的界面");
            // A delisted mod can be neither shown nor installed.
            Assert.True(TestApp.Until(() => !retired.CanShow && !retired.CanInstall));
            window.Close();
        });
    }

    [Fact]
    public void AGameFolderThatIsGoneLeavesModsAndPatchesInstallable()
    {
        TestApp.Run(() =>
        {
            // Deletes the whole game root, three levels above the shipping folder, while the
            // binding still names it.
            Directory.Delete(Path.GetFullPath(Path.Combine(BindNewGame(), "..", "..", "..")), true);
            var (window, _, services) = CoreTests.OpenMainWindow();
            var mod = Card(services.GetRequiredService<SkinManageViewModel>(), "示例界面");
            var patches = services.GetRequiredService<PatchManageViewModel>().PatchInfoViewModels;
            Assert.True(TestApp.Until(() => patches.Count == 1));
            // An extra 500 ms, so a scan that would mark them installed has run. They must stay
            // installable.
            TestApp.Until(() => false, 500);
            Assert.True(mod is { CanInstall: true, IsInstalled: false } && patches[0] is { CanInstall: true, IsInstalled: false });
            window.Close();
        });
    }

    [Theory]
    [InlineData("示例界面", true)]
    [InlineData("损坏的示例界面", false)]
    public void InstallDownloadsSigAndPakAndKeepsThemOnlyIfTheMd5Matches(string name, bool matches)
    {
        TestApp.Run(() =>
        {
            BindNewGame();
            var (_, services) = TestApp.Build();
            var toasts = Toasts(services);
            var config = services.GetRequiredService<ConfigManager>();
            var card = Card(services.GetRequiredService<SkinManageViewModel>(), name);
            var progress = 0;
            // Keeps the highest progress seen while downloading. It must reach 100 even when the
            // MD5 check then fails.
            card.PropertyChanged += (_, _) => progress = Math.Max(progress, card.IsDownload ? card.DownloadProgress : 0);

            card.Install(card);

            // Up to 15 s for the download and check.
            Assert.True(TestApp.Until(() => toasts.Count > 0, 15000));
            var pak = Path.Combine(Mods(config), card.Mod.ModPakFileName);
            Assert.Equal(100, progress);
            Assert.False(card.IsDownload);
            if (matches)
            {
                Assert.Equal(name + "安装成功", toasts[0]);
                Assert.Equal(card.Mod.ModPakMd5, UtilityTools.CalculateMD5Checksum(pak));
                Assert.True(File.Exists(Path.ChangeExtension(pak, ".sig")) && card is { IsInstalled: true, CanDisable: true, CanInstall: false });
            }
            else
            {
                Assert.Equal(name + "完整性校验失败 已重置", toasts[0]);
                // A failed check removes both the pak and the sig.
                Assert.False(File.Exists(pak) || File.Exists(Path.ChangeExtension(pak, ".sig")) || card.IsInstalled);
            }
        });
    }

    [Fact]
    public void InstallWithoutABoundGameAsksToBindAndOpensSettings()
    {
        TestApp.Run(() =>
        {
            // No game bound.
            new ConfigModel(ChannelOwner.Cui, "2.4").SetShippingPath("");
            var (_, services) = TestApp.Build();
            Type? opened = null;
            services.GetRequiredService<PageNavigationService>().NavigationRequested += x => opened = x;
            var dialogs = services.GetRequiredService<ISukiDialogManager>();
            var card = Card(services.GetRequiredService<SkinManageViewModel>(), "示例界面");

            card.Install(card);

            // The dialog is shown before Install returns.
            var dialog = dialogs.ActiveDialog!;
            Assert.Equal(("需要绑定游戏", "点击确定按钮 进设置绑定"), (dialog.Title, dialog.Content));
            var ok = dialog.ActionButtons.Single(x => "确定".Equals(x.Content));
            // The handler is run directly, without the host.
            ok.OnClicked(dialog);
            Assert.Equal(typeof(OptionsViewModel), opened);
        });
    }

    [Fact]
    public void ScanFlagsInstalledDisabledAndStaleModsRemovesDelistedOnesAndSetsMaxPlayers()
    {
        TestApp.Run(() =>
        {
            BindNewGame();
            var config = new ConfigModel(ChannelOwner.Cui, "2.4");
            var mods = Path.Combine(config.ModPath, config.ModInstallPath);
            // One installed, one stale, one disabled, the max-players pak and a delisted pak.
            // Game.ini is removed so the scan must write it.
            Place(mods, "SampleUi_P.pak");
            Place(mods, "SampleWeapon_P.pak", stale: true);
            Place(config.DisableModPath, "SampleSkin_P.pak");
            Place(mods, "Maxplayer_p.pak");
            File.WriteAllText(Path.Combine(mods, "Retired_P.pak"), "delisted");
            if (File.Exists(config.GameIni)) File.Delete(config.GameIni);

            var (_, services) = TestApp.Build();
            var page = services.GetRequiredService<SkinManageViewModel>();
            var (ui, weapon, skin, broken) = (Card(page, "示例界面"), Card(page, "示例武器皮肤"), Card(page, "示例角色皮肤"), Card(page, "损坏的示例界面"));

            Assert.True(TestApp.Until(() => ui.IsInstalled && weapon.IsNeedUpdate && skin.IsDisabled && broken.CanInstall
                && !File.Exists(Path.Combine(mods, "Retired_P.pak")) && File.Exists(config.GameIni)));
            Assert.True(ui is { CanDisable: true, IsNeedUpdate: false, IsDisabled: false, CanInstall: false });
            Assert.True(skin is { IsInstalled: true, CanDisable: false, CanInstall: false });
            Assert.True(broken is { IsInstalled: false, IsDisabled: false });
            // Only the stale mod is queued for update.
            Assert.Equal(new[] { "示例武器皮肤" }, services.GetRequiredService<ConfigManager>().GetConfig().UpdataModContents.Select(x => x.Mod.ModName));
            // The max-players pak being present makes the scan write Game.ini with these two
            // lines.
            Assert.Equal(new[] { "[/Script/Engine.GameSession]", "MaxPlayers=64" }, File.ReadAllLines(config.GameIni));
        });
    }

    [Fact]
    public void DisableMovesTheModToTheDisabledFolderAndEnableMovesItBack()
    {
        TestApp.Run(() =>
        {
            BindNewGame();
            var (_, services) = TestApp.Build();
            var config = services.GetRequiredService<ConfigManager>();
            var toasts = Toasts(services);
            var pak = Place(Mods(config), "SampleSkin_P.pak");
            var disabled = Path.Combine(config.GetConfig().DisableModPath, "SampleSkin_P.pak");
            var card = Card(services.GetRequiredService<SkinManageViewModel>(), "示例角色皮肤");
            Assert.True(TestApp.Until(() => card.CanDisable));

            card.Disable(card);
            Assert.True(TestApp.Until(() => toasts.Contains("禁用成功") && card is { IsDisabled: true, CanDisable: false }));
            Assert.True(File.Exists(disabled) && File.Exists(Path.ChangeExtension(disabled, ".sig")) && !File.Exists(pak));

            card.Enable(card);
            Assert.True(TestApp.Until(() => toasts.Contains("开启成功") && card is { IsDisabled: false, CanDisable: true }));
            Assert.True(File.Exists(pak) && File.Exists(Path.ChangeExtension(pak, ".sig")) && !File.Exists(disabled));
            // A mod moved back is not reported as needing an update.
            Assert.DoesNotContain("示例角色皮肤需要更新", toasts);
        });
    }

    [Fact]
    public void UninstallDeletesThePakAndSig()
    {
        TestApp.Run(() =>
        {
            BindNewGame();
            var (_, services) = TestApp.Build();
            var toasts = Toasts(services);
            var pak = Place(Mods(services.GetRequiredService<ConfigManager>()), "SampleSkin_P.pak");
            var card = Card(services.GetRequiredService<SkinManageViewModel>(), "示例角色皮肤");
            Assert.True(TestApp.Until(() => card.IsInstalled));

            card.UnInstall(card);

            Assert.True(TestApp.Until(() => toasts.Contains("示例角色皮肤删除成功")));
            Assert.False(File.Exists(pak) || File.Exists(Path.ChangeExtension(pak, ".sig")));
            Assert.True(card is { IsInstalled: false, CanDisable: false, CanInstall: true });
        });
    }

    [Fact]
    public void UpdateReplacesAStalePak()
    {
        TestApp.Run(() =>
        {
            BindNewGame();
            var (_, services) = TestApp.Build();
            var toasts = Toasts(services);
            var pak = Place(Mods(services.GetRequiredService<ConfigManager>()), "SampleWeapon_P.pak", stale: true);
            var card = Card(services.GetRequiredService<SkinManageViewModel>(), "示例武器皮肤");
            Assert.True(TestApp.Until(() => card.IsNeedUpdate));

            card.Update(card);

            Assert.True(TestApp.Until(() => toasts.Contains("示例武器皮肤安装成功"), 15000));
            Assert.Equal(card.Mod.ModPakMd5, UtilityTools.CalculateMD5Checksum(pak));
            Assert.True(File.Exists(Path.ChangeExtension(pak, ".sig")));
            Assert.True(card is { IsInstalled: true, IsNeedUpdate: false });
        });
    }

    [Fact]
    public void StartUpDialogListsStaleModsUpdatesThemAllAndCloses()
    {
        TestApp.Run(() =>
        {
            BindNewGame();
            var (_, services) = TestApp.Build();
            var toasts = Toasts(services);
            var pak = Place(Mods(services.GetRequiredService<ConfigManager>()), "SampleWeapon_P.pak", stale: true);
            Place(Mods(services.GetRequiredService<ConfigManager>()), "SampleUi_P.pak");
            var dialogs = services.GetRequiredService<ISukiDialogManager>();
            // Resolving the page alone starts the scan that opens the dialog. No view is shown.
            services.GetRequiredService<SkinManageViewModel>();

            Assert.True(TestApp.Until(() => dialogs.ActiveDialog?.ViewModel is ModUpdateViewModel, 15000));
            var update = (ModUpdateViewModel)dialogs.ActiveDialog!.ViewModel!;
            // The up-to-date SampleUi is not listed.
            var listed = Assert.Single(update.Mods);
            Assert.Equal("示例武器皮肤", listed.Name);
            Assert.True(TestApp.Until(() => listed.IsNeedUpdate));

            update.UpdateCommand.Execute(null);
            Assert.True(TestApp.Until(() => toasts.Contains("示例武器皮肤安装成功"), 15000));
            Assert.Equal(listed.Mod.ModPakMd5, UtilityTools.CalculateMD5Checksum(pak));

            update.CloseDialogCommand.Execute(null);
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is null));
        });
    }

    [Fact]
    public void VideoButtonOpensTheVideoLinkThroughTheOpener()
    {
        var path = Environment.GetEnvironmentVariable("PATH");
        var work = Path.Combine(TestApp.Home, "opener-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(work);
        // The opener folder goes first on PATH, with ":" as the separator, so the link is opened
        // through it. PATH is restored in finally.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(BackendFixture.Root, "stubs", "Game", "opener") + ":" + path);
        Environment.SetEnvironmentVariable("DH_STAND_IN_DIR", work);
        try
        {
            TestApp.Run(() =>
            {
                BindNewGame();
                var (_, services) = TestApp.Build();
                var card = Card(services.GetRequiredService<SkinManageViewModel>(), "示例角色皮肤");
                Assert.True(TestApp.Until(() => card.HasVideo));

                card.OpenVideoUrl(card);

                var log = Path.Combine(work, "opened.log");
                Assert.True(TestApp.Until(() => File.Exists(log) && File.ReadAllText(log).Contains(card.Mod.ModVideoUrl)));
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.SetEnvironmentVariable("DH_STAND_IN_DIR", null);
        }
    }

    [Fact]
    public void ManualWindowInstallsADroppedPakWithItsSigAndClosingTheEntryRemovesTheInstalledCopy()
    {
        TestApp.Run(() =>
        {
            BindNewGame();
            var (window, services) = OpenManualWindow();
            var config = services.GetRequiredService<ConfigManager>();
            var vm = (ModManualManageWindowViewModel)window.DataContext!;
            var toasts = new List<string>();
            vm.ToastManager.ToastQueued += (_, toast) => toasts.Add($"{toast.Content}");
            // Dropped from a folder outside the game, so the original can be checked after the
            // entry is closed.
            var dropped = Place(Path.Combine(TestApp.Home, "drop-" + Guid.NewGuid().ToString("N")[..8]), "SampleUi_P.pak");
            var lone = Path.Combine(Path.GetDirectoryName(dropped)!, "Lone_P.pak");
            File.WriteAllText(lone, "a pak without its sig");

            Drop(window, lone);
            // A pak without its sig beside it is refused, and the toast names the missing sig.
            Assert.Equal("没找到对应的Lone_P.sig文件", Assert.Single(toasts));
            Drop(window, dropped);
            // The same file dropped twice still gives one entry, as Assert.Single below shows.
            Drop(window, dropped);
            Assert.Equal("SampleUi_P安装成功", toasts.Last());

            var installed = Path.Combine(Mods(config), "SampleUi_P.pak");
            Assert.Equal(File.ReadAllText(dropped), File.ReadAllText(installed));
            Assert.True(File.Exists(Path.ChangeExtension(installed, ".sig")) && !File.Exists(Path.Combine(Mods(config), "Lone_P.pak")));
            var entry = Assert.Single(vm.ModList);
            Assert.Equal(installed, entry.PakPath);

            // The entry's close button, as the user clicks it.
            Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<Button>().Any(x => x.Name == "PART_CloseButton" && x.FindAncestorOfType<ModManualInfoView>() is not null)));
            var close = window.GetVisualDescendants().OfType<Button>().Single(x => x.Name == "PART_CloseButton" && x.FindAncestorOfType<ModManualInfoView>() is not null);
            var viewer = close.FindAncestorOfType<ScrollViewer>()!;
            // The close button's right edge lies inside the scroll viewer, so the entry is not cut
            // off.
            Assert.True(close.TranslatePoint(new Point(close.Bounds.Width, 0), viewer)!.Value.X <= viewer.Bounds.Width);
            close.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            Assert.Empty(vm.ModList);
            Assert.False(File.Exists(installed) || File.Exists(Path.ChangeExtension(installed, ".sig")));
            // Closing an entry removes only the installed copy. The dropped files stay.
            Assert.True(File.Exists(dropped) && File.Exists(Path.ChangeExtension(dropped, ".sig")));
            window.Close();
        });
    }

    [Fact]
    public void ManualWindowListsTheModsAlreadyInTheInstallFolder()
    {
        TestApp.Run(() =>
        {
            BindNewGame();
            var config = new ConfigModel(ChannelOwner.Cui, "2.4");
            var pak = Place(Path.Combine(config.ModPath, config.ModInstallPath), "SampleSkin_P.pak");

            var (window, _) = OpenManualWindow();

            Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<SukiUI.Controls.InfoBar>().Any(x => x.Message == "SampleSkin_P")));
            Assert.Equal(pak, Assert.Single(((ModManualManageWindowViewModel)window.DataContext!).ModList).PakPath);
            window.Close();
        });
    }

    /// <summary>设置's 手动管理MOD, which opens the manual window; its entries are shown through App's view locator.</summary>
    private static (ModManualManageWindow Window, ServiceProvider Services) OpenManualWindow()
    {
        var (views, services) = TestApp.Build();
        Application.Current!.DataTemplates.Add(new ViewLocator(views));
        ModManualManageWindow? window = null;
        // The class handler is removed when the using ends, so windows opened later are not
        // captured.
        using (Window.WindowOpenedEvent.AddClassHandler<ModManualManageWindow>((opened, _) => window = opened))
            services.GetRequiredService<OptionsViewModel>().ModManage();
        // ModManage opens the window before it returns.
        Assert.NotNull(window);
        return (window!, services);
    }

    /// <summary>A file dragged in from the desktop and dropped on the window.</summary>
    private static void Drop(Window window, string path)
    {
        var data = new DataTransfer();
        data.Add(DataTransferItem.CreateFile(window.StorageProvider.TryGetFileFromPathAsync(path).Result!));
        var point = new Point(window.Bounds.Width / 2, window.Bounds.Height / 2);
        // DragEnter, then Drop, at the window's centre, as the platform sends them.
        window.DragDrop(point, RawDragEventType.DragEnter, data, DragDropEffects.Copy, RawInputModifiers.None);
        window.DragDrop(point, RawDragEventType.Drop, data, DragDropEffects.Copy, RawInputModifiers.None);
    }
}
