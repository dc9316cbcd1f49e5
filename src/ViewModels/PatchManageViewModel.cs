/*
 * Builds and drives a page of game patches: the patch list comes from the owner's channel, and
 * each entry can be installed, uninstalled or updated. PatchManageViewModel creates one
 * PatchInfoViewModel per PatchContent on a background thread and adds each one to an observable
 * collection through the UI dispatcher. Each PatchInfoViewModel starts its own background thread.
 * That thread loads a preview image and scans the shipping folder for the patch's .js file to set
 * IsInstalled, CanInstall and IsNeedUpdate. Install checks the shipping executable's MD5 and then
 * frida.dll's MD5, and downloads whichever is needed before fetching the patch script. Each
 * download callback checks an MD5 and either sets the flags or deletes the file.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using Material.Icons;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace DreadHunger.ViewModels
{
    public partial class PatchInfoViewModel : ObservableObject
    {
        /// <summary>
        /// Each [ObservableProperty] field generates a public property with change notification,
        /// such as Name or IsInstalled. The view binds to those properties, and the code below
        /// writes the generated properties, not the fields.
        /// </summary>
        [ObservableProperty]
        private string _name;
        [ObservableProperty]
        private string _tooltip;
        [ObservableProperty]
        private bool _isInstalled;
        /// <summary>
        /// True when a PatchUrl is present and the script has not been found. The background scan
        /// and each install or uninstall flip it.
        /// </summary>
        [ObservableProperty]
        private bool _canInstall;
        /// <summary>
        /// Set by the scan when the shipping executable, frida.dll or the script hash do not match.
        /// Cleared only by a completed install, an uninstall or a missing game folder.
        /// </summary>
        [ObservableProperty]
        private bool _isNeedUpdate;
        /// <summary>
        /// Marks a running download chain. FlushPatch skips its whole refresh while any item has
        /// this set, so the chain's view model is not replaced mid-download.
        /// </summary>
        [ObservableProperty]
        private bool _isDownload;
        /// <summary>
        /// Only the base archive and DLL downloads report progress here. Every patch script
        /// download passes an empty progress callback.
        /// </summary>
        [ObservableProperty]
        private int _downloadProgress;
        [ObservableProperty]
        private bool _hasVideo;
        [ObservableProperty]
        private Avalonia.Media.ImageBrush _background;
        public ISukiToastManager SukiToastManager { get; }
        public ISukiDialogManager SukiDialogManager { get; }
        public ConfigManager ConfigManager { get; }
        public PageNavigationService NavigationService { get; }
        public PatchManageViewModel PatchManage { get; }
        public PatchContent Patch { get; }
        /// <summary>
        /// IsFirst is true only for the start-up refresh, and it gates the "needs update" toasts so
        /// later refreshes stay silent.
        /// </summary>
        public PatchInfoViewModel(bool IsFirst, PatchContent patch, PatchManageViewModel patchManageViewModel, ISukiToastManager sukiToastManager, ISukiDialogManager sukiDialogManager, ConfigManager configManager, PageNavigationService navigationService)
        {
            SukiToastManager = sukiToastManager;
            SukiDialogManager = sukiDialogManager;
            ConfigManager = configManager;
            NavigationService = navigationService;
            PatchManage = patchManageViewModel;
            Patch = patch;
            IsInstalled = false;
            // Set before the thread starts, so the button reflects the URL at once. The scan may
            // clear it moments later when it finds the file.
            if (!string.IsNullOrWhiteSpace(patch.PatchUrl))
            {
                CanInstall = true;
            }
            // Everything heavy runs on this background thread, and the constructor returns before
            // the scan finishes. The image brush is built on the UI thread, while the plain flags
            // are written from here.
            var thread = new Thread(() =>
            {
                Name = patch.PatchName;
                Tooltip = patch.PatchIntroduce;
                if (!string.IsNullOrWhiteSpace(patch.PatchVideoName)&&!string.IsNullOrWhiteSpace(patch.PatchVideoUrl))
                {
                    HasVideo = true;
                }
                // The brush is assigned only when the image download succeeds; otherwise
                // Background keeps its default.
                if (HttpService.GetBitmapByUrl(patch.PatchImgUrl, out Bitmap bitmap))
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        Background = new Avalonia.Media.ImageBrush(bitmap) { Stretch = Avalonia.Media.Stretch.UniformToFill };
                    });
                }
                // A bound game folder that is gone counts as no game, as an empty path does.
                if (!string.IsNullOrWhiteSpace(configManager.GetConfig().ShippingPath) && Directory.Exists(configManager.GetConfig().ShippingPath))
                {
                    var ext = ".js";
                    // Searches every subfolder of the shipping path, so a file with the patch's
                    // name anywhere under it counts as installed.
                    var filenames = Directory.GetFiles(configManager.GetConfig().ShippingPath, "*" + ext, SearchOption.AllDirectories).ToList();
                    foreach (var filename in filenames)
                    {
                        // Case-sensitive, exact file-name match. Each matching file repeats the
                        // hash checks below.
                        if (patch.PatchFileName == Path.GetFileName(filename))
                        {
                            IsInstalled = true;
                            CanInstall = false;
                            var md5 = UtilityTools.CalculateMD5Checksum(filename);
                            var frida = Path.Combine(ConfigManager.GetConfig().ShippingPath, "frida.dll");
                            var DreadHunger = Path.Combine(ConfigManager.GetConfig().ShippingPath, "DreadHunger-Win64-Shipping.exe");
                            // An update is needed when either check fails: the executable is
                            // missing or its MD5 differs from the configured PatchedShippingMD5,
                            // or frida.dll is missing or differs from the fixed hash. For example,
                            // a matching executable with no DLL still sets IsNeedUpdate.
                            if (!(File.Exists(DreadHunger)&&UtilityTools.CalculateMD5Checksum(DreadHunger)==ConfigManager.GetConfig().PatchedShippingMD5) || !(File.Exists(frida)&&UtilityTools.CalculateMD5Checksum(frida)=="827fd6844d5657ff0b6bf3cdad482c76"))
                            {
                                IsNeedUpdate = true;
                                // The first toast names the patch. The second waits 1000 ms and
                                // then navigates to this page. If the component check and the
                                // script check both fail, both pairs of toasts are queued.
                                if (IsFirst)
                                {
                                    Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        sukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(Name + "需要更新").Queue();
                                        sukiToastManager.CreateSimpleInfoToast().Delay(new(1000), c => { NavigationService.RequestNavigation<PatchManageViewModel>(); });
                                    });
                                }
                            }
                            // The script hash is compared only when both the expected and the
                            // computed MD5 are non-blank, so a patch with no PatchJsMd5 never
                            // needs an update on this ground.
                            if (!string.IsNullOrWhiteSpace(patch.PatchJsMd5)&&!string.IsNullOrWhiteSpace(md5))
                            {
                                if (md5 != patch.PatchJsMd5)
                                {
                                    IsNeedUpdate = true;
                                    if (IsFirst)
                                    {
                                        Dispatcher.UIThread.InvokeAsync(() =>
                                        {
                                            sukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(Name + "需要更新").Queue();
                                            sukiToastManager.CreateSimpleInfoToast().Delay(new(1000), c => { NavigationService.RequestNavigation<PatchManageViewModel>(); });
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no usable game folder, this branch sets CanInstall to true whatever the
                    // PatchUrl check above decided.
                    CanInstall = true;
                    IsInstalled = false;
                    IsNeedUpdate = false;
                }
            })
            { IsBackground = true };
            thread.Start();
        }
        public void GoToOptions()
        {
            // Used by the "bind game" dialog in Install to send the user to the options page.
            NavigationService.RequestNavigation<OptionsViewModel>();
        }
        /// <summary>
        /// The guards run in order: a bound ModPath, an install folder that exists or is created, a
        /// patch name that stays inside that folder, and a closed game. The three branches below
        /// then pick what to download.
        /// </summary>
        [RelayCommand]
        public void Install()
        {
            // The bound-game check looks at ModPath. ShippingPath and PatchInstallPath, used
            // below, are separate config values.
            if (!Directory.Exists(ConfigManager.GetConfig().ModPath))
            {
                SukiDialogManager.CreateDialog().WithTitle("需要绑定游戏").WithContent("点击确定按钮 进设置绑定").WithActionButton("确定", _ => { GoToOptions(); }, true).WithActionButton("取消", _ => { }, true).TryShow();
                return;
            }
            if (!Directory.Exists(ConfigManager.GetConfig().PatchInstallPath))
            {
                Directory.CreateDirectory(ConfigManager.GetConfig().PatchInstallPath);
            }
            // Rejects file names that would resolve outside PatchInstallPath before anything is
            // downloaded.
            if (!IsPatchPathInInstallFolder())
            {
                SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent($"{Name}安装失败").Queue();
                return;
            }
            var frida = Path.Combine(ConfigManager.GetConfig().ShippingPath, "frida.dll");

            var DreadHunger = Path.Combine(ConfigManager.GetConfig().ShippingPath, "DreadHunger-Win64-Shipping.exe");
            // Files in the shipping folder are overwritten below, so a running game process stops
            // the install.
            if (UtilityTools.GetShippingProcess(out _))
            {
                SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("请先关闭游戏").Queue();
                return;
            }
            // First branch: the executable does not match. The chain downloads Win64.zip into
            // DirectoryPath, checks its hash, extracts it over ShippingPath and then downloads the
            // script. The DLL check is not run in this chain.
            if (!(File.Exists(DreadHunger)&&UtilityTools.CalculateMD5Checksum(DreadHunger) == ConfigManager.GetConfig().PatchedShippingMD5))
            {
                IsDownload = true;
                string PatchBaseFullName = Path.Combine(ConfigManager.GetConfig().DirectoryPath, "Win64.zip");
                // Download takes a URL, a target path, an int progress callback and a completion
                // callback. Everything after the download happens in the completion callback.
                UtilityTools.Download(UrlService.GetUrlByChannelName("PatchBase", ConfigManager.GetConfig().Owner), PatchBaseFullName,
                x =>
                {
                    DownloadProgress = x;
                }, y => {
                    if (UtilityTools.CalculateMD5Checksum(PatchBaseFullName) != "bba78617ca3ca2d47b247fd26521a224")
                    {
                        IsDownload = false;
                        try { File.Delete(PatchBaseFullName); SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent($"Win64 安装失败").Queue(); } catch (Exception) { }
                        return;
                    }
                    try
                    {
                        // Extraction overwrites existing files, and any exception from it or from
                        // starting the script download lands in the catch below, which clears
                        // IsDownload.
                        UtilityTools.ExtractWithOverwrite(PatchBaseFullName, ConfigManager.GetConfig().ShippingPath);
                        string PatchFullName = Path.Combine(ConfigManager.GetConfig().PatchInstallPath, Patch.PatchFileName);
                        UtilityTools.Download(Patch.PatchUrl, PatchFullName, x =>
                        {

                        }, a =>
                        {
                            IsDownload = false;
                            // A matching hash marks the patch installed. Unlike the direct path
                            // further down, this chain shows no success toast.
                            if (UtilityTools.CalculateMD5Checksum(PatchFullName) == Patch.PatchJsMd5)
                            {
                                IsInstalled = true;
                                CanInstall = false;
                                IsNeedUpdate = false;
                            }
                            else
                            {
                                try { File.Delete(PatchFullName); } catch (Exception) { }
                                SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent($"{Name}安装失败").Queue();
                            }
                            // The archive is deleted after the script download completes, whether
                            // or not the script hash matched.
                            try { File.Delete(PatchBaseFullName); } catch (Exception) { }
                        });
                    }
                    catch (Exception)
                    {
                        IsDownload = false;
                        SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent($"{Name}安装失败").Queue();
                    }
                });
                return;               
            }
            else
            {
                // Second branch: the executable matches but the DLL does not. The DLL downloads
                // straight to its final place in ShippingPath and is deleted if its hash is wrong.
                if (!(File.Exists(frida)&&UtilityTools.CalculateMD5Checksum(frida)== "827fd6844d5657ff0b6bf3cdad482c76"))
                {
                    IsDownload = true;
                    UtilityTools.Download(UrlService.GetUrlByChannelName("Frida", ConfigManager.GetConfig().Owner), frida,
                    x =>
                    {
                        DownloadProgress = x;
                    }, y => {
                        if(UtilityTools.CalculateMD5Checksum(frida)!="827fd6844d5657ff0b6bf3cdad482c76")
                        {
                            IsDownload= false;
                            try { File.Delete(frida); SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent($"frida组件安装失败").Queue(); } catch (Exception) { }
                            return;
                        }
                        try
                        {
                            string PatchFullName = Path.Combine(ConfigManager.GetConfig().PatchInstallPath, Patch.PatchFileName);
                            UtilityTools.Download(Patch.PatchUrl, PatchFullName, x =>
                            {

                            }, a =>
                            {
                                IsDownload = false;
                                if (UtilityTools.CalculateMD5Checksum(PatchFullName) == Patch.PatchJsMd5)
                                {
                                    IsInstalled = true;
                                    CanInstall = false;
                                    IsNeedUpdate = false;
                                }
                                else
                                {
                                    try { File.Delete(PatchFullName); } catch (Exception) { }
                                    SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent($"{Name}安装失败").Queue();
                                }
                            });
                        }
                        catch (Exception exp)
                        {
                            IsDownload = false;
                            // This catch shows the exception message in the toast, while the
                            // archive branch shows only a generic failure.
                            SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent($"安装失败 异常代码：{exp.Message}").Queue();
                        }
                    });
                    return;
                }
            }
            // Third branch: both components match, so only the script is fetched into
            // PatchInstallPath and checked against PatchJsMd5.
            var patchPath = Path.Combine(ConfigManager.GetConfig().PatchInstallPath, Patch.PatchFileName);
            UtilityTools.Download(Patch.PatchUrl, patchPath, x =>
            {

            }, a =>
            {
                IsDownload = false;
                if (UtilityTools.CalculateMD5Checksum(patchPath) == Patch.PatchJsMd5)
                {
                    IsInstalled = true;
                    CanInstall = false;
                    IsNeedUpdate = false;
                    SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(Name + "安装成功").Queue();
                }
                else
                {
                    try { File.Delete(patchPath); } catch (Exception) { }
                    SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent($"{Name}安装失败").Queue();
                }
            });
        }
        /// <summary>
        /// Deletes every file named like the patch under ShippingPath. Install writes into
        /// PatchInstallPath, so the search reaches that copy only when PatchInstallPath lies under
        /// ShippingPath.
        /// </summary>
        [RelayCommand]
        public void UnInstall()
        {
            try
            {
                // A blank or missing ShippingPath makes GetFiles throw, which leads to the failure
                // toast. A delete that throws part-way leaves the earlier deletions in place.
                var filenames = Directory.GetFiles(ConfigManager.GetConfig().ShippingPath, Patch.PatchFileName,SearchOption.AllDirectories).ToList();
                foreach (var filename in filenames)
                {
                    File.Delete(filename);
                }
                SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(Name+"卸载成功").Queue();
                IsInstalled= false;
                IsNeedUpdate = false;
                // This is a null check, while the constructor tests for whitespace, so an empty
                // PatchUrl also re-enables install here.
                if (Patch.PatchUrl != null)
                {
                    CanInstall = true;
                }
            }
            catch (Exception)
            {
                SukiToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(Name + "卸载失败").Queue();
            }
        }
        /// <summary>
        /// UnInstall catches its own exceptions, so Install always runs afterwards, even when the
        /// uninstall failed.
        /// </summary>
        [RelayCommand]
        public void Update()
        {
            UnInstall();
            Install();
        }
        /// <summary>
        /// Worked example: with PatchInstallPath C:\G\P, "a.js" resolves to C:\G\P\a.js and passes,
        /// while "..\a.js" resolves to C:\G\a.js and fails. The trailing separator keeps
        /// C:\G\P2\a.js from matching C:\G\P. An empty install path falls back to the current
        /// directory, and the comparison ignores case.
        /// </summary>
        private bool IsPatchPathInInstallFolder()
        {
            if (string.IsNullOrWhiteSpace(Patch.PatchFileName))
            {
                return false;
            }
            var installPath = ConfigManager.GetConfig().PatchInstallPath;
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(installPath) ? "." : installPath);
            var root = Path.EndsInDirectorySeparator(baseDir) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            // A rooted PatchFileName replaces baseDir in Path.Combine, so it resolves outside and
            // is rejected.
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, Patch.PatchFileName));
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
    public partial class PatchManageViewModel : DemoPageBase
    {
        public ISukiToastManager SukiToastManager { get; }
        public ISukiDialogManager SukiDialogManager { get; }
        public ConfigManager ConfigManager { get; }
        public PageNavigationService NavigationService { get; }
        [ObservableProperty]
        private ObservableCollection<PatchInfoViewModel> _patchInfoViewModels = new ObservableCollection<PatchInfoViewModel>();
        public PatchManageViewModel(ISukiToastManager sukiToastManager, ISukiDialogManager sukiDialogManager, ConfigManager configManager, PageNavigationService pageNavigationService) : base("补丁管理", MaterialIconKind.Plugin, "一键安装各种游戏组件", 7)
        {
            SukiToastManager = sukiToastManager;
            SukiDialogManager = sukiDialogManager;
            ConfigManager = configManager;
            NavigationService = pageNavigationService;
            // The start-up refresh runs off the UI thread and passes true, so the first scan of
            // each patch may raise update toasts.
            var thread = new Thread(() =>
            {
                FlushPatch(true);
            })
            { IsBackground = true };
            thread.Start();
        }
        // One refresh at a time, the list changed on the UI thread: the start-up refresh and the page's Loaded refresh
        // would otherwise both fill it.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void FlushPatch(bool IsFirst)
        {
            // A refresh is skipped entirely while any item is downloading.
            if (PatchInfoViewModels.FirstOrDefault(x=>x.IsDownload)==null)
            {
                // Invoke is synchronous, so the clear finishes before the new items are added.
                Avalonia.Threading.Dispatcher.UIThread.Invoke(() => PatchInfoViewModels.Clear());
                // If fetching the list fails, the page stays empty after the clear.
                if (HttpService.GetPatchList(ConfigManager.GetConfig().Owner, out List<PatchContent>? patchContents))
                {
                    foreach (PatchContent c in patchContents)
                    {
                        // Each new view model starts its own scan thread and is added as soon as
                        // it is created, so items appear one by one while their flags are still
                        // being worked out.
                        var patch = new PatchInfoViewModel(IsFirst, c, this, SukiToastManager, SukiDialogManager, ConfigManager, NavigationService);
                        Avalonia.Threading.Dispatcher.UIThread.Invoke(() => PatchInfoViewModels.Add(patch));
                    }
                }
            }
        }
    }
}
