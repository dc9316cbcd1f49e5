using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.VisualTree;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DreadHunger.Tests;

/// <summary>补丁管理 against the server stand-in, with a stand-in game folder bound.</summary>
public class PatchTests : IClassFixture<BackendFixture>, IDisposable
{
    private readonly BackendFixture _backend;

    public PatchTests(BackendFixture backend)
    {
        _backend = backend;
        // xUnit builds a new instance for every test, so the backend address is set again before
        // each one.
        Environment.SetEnvironmentVariable(HttpService.ServerVariable, backend.Address);
    }

    /// <summary>
    /// Unbinds the game folder after each test so the next test does not pick up this test's
    /// folder.
    /// </summary>
    public void Dispose() => new ConfigModel(ChannelOwner.Cui, "2.4").SetShippingPath("");

    /// <summary>Binds a new game folder, optionally with the patch's script already in it, and opens the page.</summary>
    private (PatchInfoViewModel Card, List<string> Toasts, string Script) Open(bool installed)
    {
        // A fresh folder per call, so a script copied for one test never marks the patch installed
        // in another.
        var shipping = ModTests.BindNewGame();
        var script = Path.Combine(shipping, "Patches", "sample_patch.js");
        if (installed)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(script)!);
            // The same script the backend serves, so the card finds the patch already present.
            File.Copy(Path.Combine(BackendFixture.Root, "stubs", "Backend", "data", "files", "patches", "sample_patch.js"), script);
        }
        var (views, services) = TestApp.Build();
        Avalonia.Application.Current!.DataTemplates.Add(new ViewLocator(views));
        var toasts = ModTests.Toasts(services);
        var page = services.GetRequiredService<PatchManageViewModel>();
        // The page opened at once, as the start-up jump opens it: both refreshes fill it, one card a patch.
        var window = new Window { Content = new PatchManageView { DataContext = page } };
        window.Show();
        PatchInfoViewModel? card = null;
        Assert.True(TestApp.Until(() =>
        {
            card = page.PatchInfoViewModels.SingleOrDefault();
            // Waits for the installed state as well as the card, because the card can appear
            // before the folder has been checked.
            return card is { Name: "示例补丁" } && card.IsInstalled == installed;
        }));
        // Always waits the full 500 ms, so a late second refresh has time to add a duplicate card
        // before the single-card check.
        TestApp.Until(() => false, 500);
        Assert.Single(window.GetVisualDescendants().OfType<PatchInfoView>());
        return (card!, toasts, script);
    }

    [Fact]
    public void CardShowsAnInstalledPatchNeedsUpdateWhileTheGameIsUnpatched()
    {
        TestApp.Run(() =>
        {
            var (card, toasts, _) = Open(installed: true);
            Assert.True(TestApp.Until(() => card.IsNeedUpdate && toasts.Contains("示例补丁需要更新")));
            Assert.True(card is { Tooltip: "示例补丁脚本", CanInstall: false });
        });
    }

    [Fact]
    public void UninstallRemovesThePatchFile()
    {
        TestApp.Run(() =>
        {
            var (card, toasts, script) = Open(installed: true);

            card.UnInstall();

            Assert.False(File.Exists(script));
            Assert.True(TestApp.Until(() => toasts.Contains("示例补丁卸载成功")));
            Assert.True(card is { IsInstalled: false, IsNeedUpdate: false, CanInstall: true });
        });
    }

    [Fact]
    public void InstallWhileTheGameRunsAsksToCloseIt()
    {
        var game = Process.Start(Path.Combine(BackendFixture.Root, "stubs", "Game", "Shipping", "bin", "Debug", "net10.0", "DreadHunger-Win64-Shipping"))!;
        try
        {
            TestApp.Run(() =>
            {
                var (card, toasts, script) = Open(installed: false);
                // Waits until the program sees the running process; otherwise Install could run
                // before detection and go ahead.
                Assert.True(TestApp.Until(() => UtilityTools.GetShippingProcess()));

                card.Install();

                Assert.True(TestApp.Until(() => toasts.Contains("请先关闭游戏")));
                Assert.False(card.IsDownload || File.Exists(script));
            });
        }
        finally
        {
            // Runs even when an assertion fails, so later tests that expect no running game do not
            // find one.
            game.Kill();
            game.WaitForExit();
        }
    }

    [Fact]
    public void InstallFetchesTheRuntimeFilesAndStopsWhereTheirPinnedChecksumFails()
    {
        TestApp.Run(() =>
        {
            var (card, toasts, script) = Open(installed: false);

            card.Install();

            // The stand-in's runtime zip can't match the checksum the code pins.
            Assert.True(TestApp.Until(() => toasts.Contains("Win64 安装失败"), 15000));
            Assert.False(card.IsDownload || card.IsInstalled || File.Exists(script));
            // The failed download leaves no zip behind in the config folder.
            Assert.False(File.Exists(Path.Combine(new ConfigModel(ChannelOwner.Cui, "2.4").DirectoryPath, "Win64.zip")));
        });
    }

    [Fact]
    public void UpdateUninstallsThenInstalls()
    {
        TestApp.Run(() =>
        {
            var (card, toasts, script) = Open(installed: true);

            card.Update();

            Assert.True(TestApp.Until(() => toasts.Contains("Win64 安装失败"), 15000));
            // The needs-update toast comes from opening the page, not from Update. It is left out
            // so only Update's own toasts are compared, in order: uninstall first, then the failed
            // install.
            Assert.Equal(new[] { "示例补丁卸载成功", "Win64 安装失败" }, toasts.Where(x => x != "示例补丁需要更新"));
            // The uninstall step stays done even though the install that followed it failed.
            Assert.False(File.Exists(script));
        });
    }
}
