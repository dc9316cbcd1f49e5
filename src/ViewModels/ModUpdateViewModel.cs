using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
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
    /// <summary>
    /// The start-up dialog that lists the installed mods whose pak differs from the catalogue, with
    /// install, uninstall and update for each card and for all at once.
    /// </summary>
    public partial class ModUpdateViewModel : ObservableObject
    {
        private readonly ISukiDialog _dialog;
        private readonly ConfigManager _configManager;
        private readonly ISukiToastManager _toastManager;
        private readonly ISukiDialogManager _dialogManager;

        [ObservableProperty]
        private ObservableCollection<UpdateModInfoViewModel> _mods = new ObservableCollection<UpdateModInfoViewModel>();

        public ModUpdateViewModel(ISukiDialog dialog, List<UpdateModInfo> mods, ConfigManager configManager, ISukiToastManager toastManager, ISukiDialogManager dialogManager)
        {
            _dialog = dialog;
            _configManager = configManager;
            _toastManager = toastManager;
            _dialogManager = dialogManager;
            foreach (var mod in mods)
            {
                Mods.Add(new UpdateModInfoViewModel(mod, this));
            }
        }

        //一键更新
        [RelayCommand]
        public void Update()
        {
            foreach (var mod in Mods.Where(x => x.IsNeedUpdate && !x.IsDownload))
            {
                mod.Update();
            }
        }

        [RelayCommand]
        public void CloseDialog()
        {
            _dialog.Dismiss();
        }

        //安装
        public void Install(UpdateModInfoViewModel modInfo)
        {
            var pakFullPath = Path.Combine(_configManager.GetConfig().ModPath, _configManager.GetConfig().ModInstallPath);
            if (!Directory.Exists(pakFullPath))
                Directory.CreateDirectory(pakFullPath);
            var pakFullName = Path.Combine(pakFullPath, Path.GetFileName(modInfo.Mod.ModPakFileName));
            var sigFullName = Path.Combine(pakFullPath, Path.GetFileName(modInfo.Mod.ModSigFileName));
            new Thread(() =>
            {
                modInfo.IsDownload = true;
                UtilityTools.Download(modInfo.Mod.ModSigUrl, sigFullName, (progress) => { }, success =>
                {
                    UtilityTools.Download(modInfo.Mod.ModPakUrl, pakFullName, (progress) =>
                    {
                        modInfo.DownloadProgress = progress;
                    }, success =>
                    {
                        modInfo.IsDownload = false;
                        modInfo.DownloadProgress = 0;
                        if (UtilityTools.CalculateMD5Checksum(pakFullName) == modInfo.Mod.ModPakMd5)
                        {
                            modInfo.CanInstall = false;
                            modInfo.IsInstalled = true;
                            modInfo.IsNeedUpdate = false;
                            Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(modInfo.Mod.ModName + "安装成功").Queue());
                        }
                        else
                        {
                            try
                            {
                                File.Delete(pakFullName);
                                File.Delete(sigFullName);
                            }
                            catch (Exception)
                            {
                            }
                            modInfo.IsInstalled = false;
                            modInfo.CanInstall = !string.IsNullOrWhiteSpace(modInfo.Mod.ModPakUrl);
                            Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(modInfo.Mod.ModName + "完整性校验失败 已重置").Queue());
                        }
                        // The card on the MOD page is re-scanned so it shows the new state.
                        modInfo.ModManager.ReSetMod(modInfo.Mod);
                    });
                });
            })
            {
                IsBackground = true
            }.Start();
        }

        //卸载
        public void UnInstall(UpdateModInfoViewModel modInfo)
        {
            // The files go before Install starts its download, so an update can't delete the new copy.
            try
            {
                var searchRoot = Directory.GetParent(_configManager.GetConfig().ModPath).FullName;
                foreach (var item in Directory.GetFiles(searchRoot, Path.GetFileName(modInfo.Mod.ModPakFileName), SearchOption.AllDirectories)
                    .Concat(Directory.GetFiles(searchRoot, Path.GetFileName(modInfo.Mod.ModSigFileName), SearchOption.AllDirectories)))
                {
                    File.Delete(item);
                }
                modInfo.IsInstalled = false;
                modInfo.IsNeedUpdate = false;
                modInfo.CanInstall = !string.IsNullOrWhiteSpace(modInfo.Mod.ModPakUrl);
                _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(modInfo.Mod.ModName + "删除成功").Queue();
            }
            catch (Exception)
            {
                _toastManager.CreateSimpleInfoToast().WithTitle("请先关闭游戏").WithContent(modInfo.Mod.ModName + "删除失败").Queue();
            }
            modInfo.ModManager.ReSetMod(modInfo.Mod);
        }
    }
}
