/*
 * Holds the display and install state of one mod card and runs the file work behind its buttons.
 * Init takes the config, toast, dialog and navigation services from the mod manager, then starts a
 * background thread. That thread sets the flags from the mod's download links, its video fields,
 * its image, and a search for its pak file name, first in the game mod folder and then in the
 * disabled folder. Disable and Enable move the pak and sig files between the install folder under
 * the mod path and the disabled folder. Install downloads the sig and then the pak and checks the
 * pak's MD5, UnInstall deletes every match under the mod path's parent, and Update runs UnInstall
 * and then Install.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Services.Interfaces;
using DreadHunger.Utilities;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DreadHunger.ViewModels;

public partial class ModInfoViewModel : ObservableObject
{
    #region 属性

    [ObservableProperty] private string _name;
    [ObservableProperty] private string _tooltip;
    [ObservableProperty] private bool _isInstalled;
    /// <summary>
    /// Set when the mod has neither a pak nor a sig URL; if the scan then finds the pak installed,
    /// it removes it through UnInstall.
    /// </summary>
    [ObservableProperty] private bool _needDelete;
    [ObservableProperty] private bool _canInstall;
    [ObservableProperty] private bool _isDisabled;
    [ObservableProperty] private bool _canDisable;
    [ObservableProperty] private bool _isNeedUpdate;
    [ObservableProperty] private bool _isDownload;
    /// <summary>
    /// Holds the last value passed to the pak download's progress callback, and goes back to 0
    /// after a successful install.
    /// </summary>
    [ObservableProperty] private int _downloadProgress;
    [ObservableProperty] private ImageBrush _background;
    /// <summary>
    /// Starts true and is cleared when the mod has nothing to download, but the video check in the
    /// scan can set it back to true.
    /// </summary>
    [ObservableProperty] private bool _canShow = true;
    [ObservableProperty] private bool _hasVideo;

    public ModContent Mod { get; set; }

    private IModManager _modManager;
    private ConfigManager _configManager;
    private ISukiToastManager _toastManager;
    private ISukiDialogManager _dialogManager;
    private PageNavigationService _pageNavigationService;
    /// <summary>
    /// Only when this is true does the scan add an outdated mod to the config's update list.
    /// </summary>
    private bool IsFirst;

    /// <summary>
    /// Init runs at once, so the mod manager's services and the mod must already be set when the
    /// view model is built.
    /// </summary>
    public ModInfoViewModel(IModManager modManager, ModContent mod, bool isFirst)
    {
        _modManager = modManager;
        Mod = mod;
        IsFirst = isFirst;
        Init();
    }

    /// <summary>
    /// Each call resets six flags to false (NeedDelete, CanShow and HasVideo are left as they are)
    /// and starts a new scan thread, so the flags change later, once that thread has run.
    /// </summary>
    public void Init()
    {
        _pageNavigationService = _modManager.NavigationService;
        _configManager = _modManager.ConfigManager;
        _toastManager = _modManager.SukiToastManager;
        _dialogManager = _modManager.SukiDialogManager;

        Name = Mod.ModName;
        if (!string.IsNullOrWhiteSpace(Mod.ModIntroduce)) { Tooltip = Mod.ModIntroduce; }

        IsInstalled = false;
        CanInstall = false;
        IsDisabled = false;
        CanDisable = false;
        IsNeedUpdate = false;
        IsDownload = false;
        // The image fetch, folder search and MD5 hashing run on this thread rather than in the
        // caller.
        var thread = new Thread(() =>
        {
            var Extension = ".pak";
            // Either URL is enough to offer install; for example, an empty pak URL with a set sig
            // URL still gives CanInstall = true.
            if (!string.IsNullOrWhiteSpace(Mod.ModPakUrl) || !string.IsNullOrWhiteSpace(Mod.ModSigUrl))
                CanInstall = true;
            else
            {
                NeedDelete = true;
                CanShow = false;
            }
            // A mod with no download links but with both a video name and a video URL is still
            // shown, so it can offer its video.
            if (!string.IsNullOrWhiteSpace(Mod.ModVideoName) && !string.IsNullOrWhiteSpace(Mod.ModVideoUrl))
            {
                HasVideo = true;
                CanShow = true;
            }

            // The brush is built on the UI thread; if the fetch fails, the card keeps its current
            // background.
            if (HttpService.GetBitmapByUrl(Mod.ModImgUrl, out var bitmap))
                Dispatcher.UIThread.InvokeAsync(() => Background = new ImageBrush(bitmap) { Stretch = Stretch.UniformToFill });

            // With no game mod folder set, or one that is gone, the scan stops here and the
            // disabled folder is not checked either.
            if (string.IsNullOrWhiteSpace(_configManager.GetConfig().ModPath) || !Directory.Exists(_configManager.GetConfig().ModPath)) return;

            // Takes the first file at any depth under the mod path whose name equals the pak file
            // name exactly; the == comparison is case-sensitive.
            var targetFile = Directory.GetFiles(_configManager.GetConfig().ModPath, "*" + Extension, SearchOption.AllDirectories).ToList().FirstOrDefault(x => Path.GetFileName(x) == Mod.ModPakFileName);
            if (targetFile is not null)
            {
                // UnInstall starts its own thread, so the deletion finishes after this scan goes
                // on.
                if (NeedDelete)
                    UnInstall(this);
                else
                {
                    // This pak also needs the game ini. Its folder is created if missing, and the
                    // two lines are written when the file is absent or does not have exactly two
                    // lines. A failed write is ignored.
                    if (Mod.ModPakFileName == "Maxplayer_p.pak")
                    {
                        //补充修改
                        if (!Directory.Exists(Path.GetDirectoryName(_configManager.GetConfig().GameIni))) Directory.CreateDirectory(Path.GetDirectoryName(_configManager.GetConfig().GameIni));

                        if (!File.Exists(_configManager.GetConfig().GameIni) || File.ReadAllLines(_configManager.GetConfig().GameIni).Count() != 2)
                        {
                            string[] lines = ["[/Script/Engine.GameSession]", "MaxPlayers=64"];

                            try
                            {
                                File.WriteAllLines(_configManager.GetConfig().GameIni, lines);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }

                    // Found in the mod folder means installed and enabled; the update check below
                    // may add IsNeedUpdate.
                    CanInstall = false;
                    IsInstalled = true;
                    CanDisable = true;
                    var modmd5 = UtilityTools.CalculateMD5Checksum(targetFile);
                    // A mismatch counts only when both the expected and the computed checksum are
                    // non-empty.
                    if (!string.IsNullOrWhiteSpace(Mod.ModPakMd5) && !string.IsNullOrWhiteSpace(modmd5) && Mod.ModPakMd5 != modmd5)
                    {
                        IsNeedUpdate = true;
                        // The update list is kept free of duplicates by mod name, so the same mod
                        // is added at most once.
                        if (IsFirst && _configManager.GetConfig().UpdataModContents.FirstOrDefault(x => x.Mod.ModName == Mod.ModName) is null)
                        {
                            _configManager.GetConfig().UpdataModContents.Add(new UpdateModInfo(_modManager, Mod));
                        }
                    }
                }
            }

            // The disabled folder matters only when the mod folder had no match; a pak found in
            // both places is treated as installed and enabled.
            if (!string.IsNullOrWhiteSpace(_configManager.GetConfig().DisableModPath) && Directory.Exists(_configManager.GetConfig().DisableModPath))
            {
                var disabledFiles = Directory.GetFiles(_configManager.GetConfig().DisableModPath, "*" + Extension, SearchOption.AllDirectories).ToList();
                if (!IsInstalled && disabledFiles.FirstOrDefault(x => Path.GetFileName(x) == Mod.ModPakFileName) is not null)
                {
                    CanInstall = false;
                    IsDisabled = true;
                    IsInstalled = true;
                    CanDisable = false;
                }
            }

        })
        {
            // A background thread does not keep the process alive when the app closes.
            IsBackground = true
        };
        thread.Start();
    }
    #endregion

    #region 指令

    /// <summary>
    /// Used by the dialog in Install when no game mod folder is set.
    /// </summary>
    public void GoToOptions()
    {
        _pageNavigationService.RequestNavigation<OptionsViewModel>();
    }

    /// <summary>
    /// Strips any folder part, so a name such as "sub/x.pak" becomes "x.pak" and every search and
    /// target path uses the bare name.
    /// </summary>
    private static string ModFileName(string name)
    {
        return Path.GetFileName(name);
    }

    //禁用
    [RelayCommand]
    public void Disable(ModInfoViewModel modInfoViewModel)
    {
        // Finds the pak and sig by name at any depth under the mod path and moves each of them to
        // one fixed path in the disabled folder, creating that folder if needed.
        var thread = new Thread(() =>
        {
            if (!Directory.Exists(_configManager.GetConfig().DisableModPath)) { Directory.CreateDirectory(_configManager.GetConfig().DisableModPath); }

            var targetPakFiles = Directory.GetFiles(_configManager.GetConfig().ModPath, ModFileName(modInfoViewModel.Mod.ModPakFileName), SearchOption.AllDirectories);
            var targetSigFiles = Directory.GetFiles(_configManager.GetConfig().ModPath, ModFileName(modInfoViewModel.Mod.ModSigFileName), SearchOption.AllDirectories);
            var disPakPath = Path.Combine(_configManager.GetConfig().DisableModPath, ModFileName(modInfoViewModel.Mod.ModPakFileName));
            var disSigPath = Path.Combine(_configManager.GetConfig().DisableModPath, ModFileName(modInfoViewModel.Mod.ModSigFileName));
            try
            {
                foreach (var item in targetPakFiles)
                {
                    // File.Move throws when the target exists, so an older disabled copy is
                    // deleted first; with several matches, the one moved last is the one kept.
                    if (File.Exists(disPakPath)) File.Delete(disPakPath);
                    File.Move(item, disPakPath);
                }
                foreach (var item in targetSigFiles)
                {
                    if (File.Exists(disSigPath)) File.Delete(disSigPath);
                    File.Move(item, disSigPath);
                }
                Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("禁用成功").Queue());
                // These flags change only after every move has succeeded; any failure resets the
                // mod through the mod manager instead.
                modInfoViewModel.CanDisable = false;
                modInfoViewModel.IsDisabled = true;
                modInfoViewModel.IsInstalled = true;
                modInfoViewModel.IsNeedUpdate = false;
            }
            catch (Exception)
            {
                _modManager.ReSetMod(Mod);
                Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("禁用失败 请检查游戏是否运行").Queue());
            }

        })
        {
            IsBackground = true
        };
        thread.Start();
    }

    [RelayCommand]
    public void OpenVideoUrl(ModInfoViewModel modInfoViewModel)
    {
        UrlService.OpenUrl(modInfoViewModel.Mod.ModVideoUrl);
    }

    //开启
    [RelayCommand]
    public void Enable(ModInfoViewModel modInfoViewModel)
    {
        // Moves the pak and sig back from the disabled folder into the install folder under the
        // mod path, and only when both files are present; otherwise the mod's state is reset.
        var thread = new Thread(() =>
        {
            var pakFullPath = Path.Combine(_configManager.GetConfig().ModPath, _configManager.GetConfig().ModInstallPath);
            if (!Directory.Exists(pakFullPath))
                Directory.CreateDirectory(pakFullPath);
            var disPakPath = Path.Combine(_configManager.GetConfig().DisableModPath, ModFileName(modInfoViewModel.Mod.ModPakFileName));
            var disSigPath = Path.Combine(_configManager.GetConfig().DisableModPath, ModFileName(modInfoViewModel.Mod.ModSigFileName));
            var pakFullName = Path.Combine(pakFullPath, ModFileName(modInfoViewModel.Mod.ModPakFileName));
            var sigFullName = Path.Combine(pakFullPath, ModFileName(modInfoViewModel.Mod.ModSigFileName));

            if (File.Exists(disPakPath) && File.Exists(disSigPath))
            {
                try
                {
                    // If the pak moves and the sig move then throws, the catch below resets the
                    // mod while the pak stays in the install folder.
                    File.Move(disPakPath, pakFullName);
                    File.Move(disSigPath, sigFullName);
                    var nowPakMd5 = UtilityTools.CalculateMD5Checksum(pakFullName);
                    // As in the scan in Init, an empty expected checksum is no mismatch.
                    if (!string.IsNullOrWhiteSpace(modInfoViewModel.Mod.ModPakMd5) && nowPakMd5 != modInfoViewModel.Mod.ModPakMd5)
                    {
                        //校验不通过
                        modInfoViewModel.IsNeedUpdate = true;
                        Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(modInfoViewModel.Name + "需要更新").Queue());
                    }
                    // A checksum mismatch still leaves the mod enabled; it only marks it for
                    // update and tells the user.
                    modInfoViewModel.IsInstalled = true;
                    modInfoViewModel.IsDisabled = false;
                    modInfoViewModel.CanDisable = true;
                    Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("开启成功").Queue());
                }
                catch (Exception)
                {
                    _modManager.ReSetMod(Mod);
                    Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("MOD状态已重置").Queue());
                }
            }
            else
            {
                _modManager.ReSetMod(Mod);
                Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("MOD状态已重置").Queue());
            }

        })
        {
            IsBackground = true
        };
        thread.Start();
    }

    //安装
    [RelayCommand]
    public void Install(ModInfoViewModel modInfoViewModel)
    {
        // Without a mod path there is nowhere to install, so the user is offered a jump to the
        // options page instead.
        if (!string.IsNullOrWhiteSpace(_configManager.GetConfig().ModPath))
        {
            // The install folder is created here on the calling thread, before the download thread
            // starts.
            var pakFullPath = Path.Combine(_configManager.GetConfig().ModPath, _configManager.GetConfig().ModInstallPath);
            if (!Directory.Exists(pakFullPath))
                Directory.CreateDirectory(pakFullPath);
            var pakFullName = Path.Combine(pakFullPath, ModFileName(modInfoViewModel.Mod.ModPakFileName));
            var sigFullName = Path.Combine(pakFullPath, ModFileName(modInfoViewModel.Mod.ModSigFileName));
            // The sig downloads first with its progress ignored, and the pak download starts from
            // the sig's completion callback.
            var thread = new Thread(() =>
            {
                modInfoViewModel.IsDownload = true;
                //下载签名文件
                UtilityTools.Download(modInfoViewModel.Mod.ModSigUrl, sigFullName, (progress) =>
                {

                }, success =>
                {
                    //下载Pak文件
                    UtilityTools.Download(modInfoViewModel.Mod.ModPakUrl, pakFullName, (progress) =>
                    {
                        // Each progress report pauses the download thread for 100 ms after
                        // updating the bound value.
                        modInfoViewModel.DownloadProgress = progress;
                        Thread.Sleep(100);
                    }, success =>
                    {
                        //睡两秒钟
                        Thread.Sleep(2000);
                        //结束下载
                        if (UtilityTools.CalculateMD5Checksum(pakFullName) == modInfoViewModel.Mod.ModPakMd5)
                        {
                            // Here the pak's MD5 must equal the expected value exactly, with no
                            // exception for an empty expected value.
                            modInfoViewModel.IsDownload = false;
                            modInfoViewModel.DownloadProgress = 0;
                            // These four flags are set on this instance, while the download flags
                            // and the message use the passed view model.
                            CanInstall = false;
                            IsInstalled = true;
                            CanDisable = true;
                            IsDisabled = false;
                            Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(modInfoViewModel.Mod.ModName + "安装成功").Queue());
                        }
                        else
                        {
                            // On a checksum failure both downloaded files are deleted, and any
                            // error while deleting is ignored.
                            modInfoViewModel.IsDownload = false;
                            Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(modInfoViewModel.Mod.ModName + "完整性校验失败 已重置").Queue());
                            try
                            {
                                File.Delete(pakFullName);
                                File.Delete(sigFullName);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    });
                });

            })
            {
                IsBackground = true
            };
            thread.Start();
        }
        else
        {
            // Both buttons close the dialog; only the confirm button navigates to options.
            _dialogManager.CreateDialog()
            .WithTitle("需要绑定游戏")
            .WithContent("点击确定按钮 进设置绑定")
            .WithActionButton("确定", _ => { GoToOptions(); }, true)
            .WithActionButton("取消", _ => { }, true)
            .TryShow();
        }
    }

    //卸载
    [RelayCommand]
    public void UnInstall(ModInfoViewModel modInfoViewModel)
    {
        // Searches the parent of the mod path at all depths, so matching pak and sig files in any
        // folder under that parent are deleted too.
        var thread = new Thread(() =>
        {
            var targetPakFiles = Directory.GetFiles(Directory.GetParent(_configManager.GetConfig().ModPath).FullName, ModFileName(modInfoViewModel.Mod.ModPakFileName), SearchOption.AllDirectories);
            var targetSigFiles = Directory.GetFiles(Directory.GetParent(_configManager.GetConfig().ModPath).FullName, ModFileName(modInfoViewModel.Mod.ModSigFileName), SearchOption.AllDirectories);
            try
            {
                foreach (var item in targetPakFiles)
                {
                    File.Delete(item);
                }
                foreach (var item in targetSigFiles)
                {
                    File.Delete(item);
                }
                // Flags are reset only after every delete has succeeded; if a delete throws, the
                // flags stay as they were and the user is asked to close the game.
                modInfoViewModel.IsDisabled = false;
                modInfoViewModel.IsInstalled = false;
                modInfoViewModel.CanDisable = false;
                modInfoViewModel.IsNeedUpdate = false;
                // The mod is offered for install again only when it has a pak URL.
                if (!string.IsNullOrWhiteSpace(modInfoViewModel.Mod.ModPakUrl))
                {
                    modInfoViewModel.CanInstall = true;
                }
                Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(modInfoViewModel.Mod.ModName + "删除成功").Queue());
            }
            catch (Exception)
            {
                Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("请先关闭游戏").WithContent(modInfoViewModel.Mod.ModName + "删除失败").Queue());
            }
        })
        {
            IsBackground = true
        };
        // Stored before the thread starts, so a following Join in Update always finds this thread.
        _unInstallThread = thread;
        thread.Start();
    }

    /// <summary>The last uninstall's thread, which an update waits for before it installs.</summary>
    private Thread? _unInstallThread;

    //更新
    [RelayCommand]
    public void Update(ModInfoViewModel modInfoViewModel)
    {
        // The uninstall finishes before the install starts, so it can't delete the new files.
        UnInstall(modInfoViewModel);
        // Blocks the calling thread until the deletion ends; Install then starts its own download
        // thread and returns at once.
        _unInstallThread?.Join();
        Install(modInfoViewModel);
    }
    #endregion

}
