/*
 * Wraps one ModContent entry as a bindable card with install-state flags for the mod update list.
 * The constructor copies the name, tooltip and services from UpdateModInfo. It then starts a
 * background thread that sets the video and installability flags, loads the cover image onto the
 * UI thread, and searches the configured mod folder for a .pak file whose name matches the mod's.
 * A match marks the mod as installed, and differing MD5 checksums mark it as needing an update.
 * The commands hand this instance to the parent ModUpdateViewModel, and Update runs uninstall
 * before install.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Services.Interfaces;
using DreadHunger.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Threading;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Avalonia.Media;

namespace DreadHunger.ViewModels
{
    public partial class UpdateModInfoViewModel : ObservableObject
    {
        /// <summary>
        /// These services are all taken from the mod manager passed in through UpdateModInfo.
        /// </summary>
        private readonly ConfigManager _configManager;
        private readonly ISukiToastManager _toastManager;
        private readonly ISukiDialogManager _dialogManager;

        [ObservableProperty]
        private string _name;
        [ObservableProperty]
        private string _tooltip;

        [ObservableProperty]
        private bool _isInstalled;
        [ObservableProperty]
        private bool _canInstall;
        [ObservableProperty]
        private bool _isNeedUpdate;

        [ObservableProperty]
        private bool _isDownload;
        [ObservableProperty]
        private int _downloadProgress;

        [ObservableProperty]
        private bool _hasVideo;

        [ObservableProperty]
        private ImageBrush _background;

        public IModManager ModManager { get; }

        public ModContent Mod { get; set; }

        /// <summary>
        /// This is the parent list view model that performs the actual install and uninstall work.
        /// </summary>
        private readonly ModUpdateViewModel _viewModel;

        public UpdateModInfoViewModel(UpdateModInfo modInfo, ModUpdateViewModel viewModel)
        {
            lock (this)
            {
                _viewModel = viewModel;
                _configManager = modInfo.ModManager.ConfigManager;
                _toastManager = modInfo.ModManager.SukiToastManager;
                _dialogManager = modInfo.ModManager.SukiDialogManager;

                ModManager = modInfo.ModManager;
                Mod = modInfo.Mod;
                Name = modInfo.Mod.ModName;
                // When the introduction is blank, Tooltip is left unset.
                if (!string.IsNullOrWhiteSpace(modInfo.Mod.ModIntroduce))
                {
                    Tooltip = modInfo.Mod.ModIntroduce;
                }
                // All flags start false, and the background scan below may raise them later, so
                // bindings can see them change after construction.
                IsInstalled = default;
                CanInstall = default;
                IsNeedUpdate = default;

                IsDownload = default;

                var fileExtension = ".pak";

                // The image download and directory scan run off the constructing thread, and
                // IsBackground keeps this thread from holding the process open.
                new Thread(new ThreadStart(() =>
                {
                    if (!string.IsNullOrWhiteSpace(modInfo.Mod.ModVideoName))
                    {
                        HasVideo = true;
                    }

                    if (!string.IsNullOrWhiteSpace(modInfo.Mod.ModPakUrl))
                    {
                        CanInstall = true;
                    }

                    if (HttpService.GetBitmapByUrl(modInfo.Mod.ModImgUrl,out var bitmap))
                    {
                        // The brush is bound to the view, so it is built on the UI thread from the
                        // bitmap fetched here.
                        Dispatcher.UIThread.InvokeAsync(delegate
                        {
                            Background = new ImageBrush(bitmap)
                            {
                                Stretch = Stretch.UniformToFill
                            };
                        });
                    }

                    // If ModPath is empty or missing, no scan happens, so IsInstalled and
                    // IsNeedUpdate stay false.
                    if (!string.IsNullOrWhiteSpace(_configManager.GetConfig().ModPath) && Directory.Exists(_configManager.GetConfig().ModPath))
                    {
                        // Subfolders are searched too, and matching compares only the file name,
                        // case-sensitively, with ModPakFileName.
                        foreach (var path in Directory.GetFiles(_configManager.GetConfig().ModPath, $"*{fileExtension}", SearchOption.AllDirectories).ToList())
                        {
                            if (modInfo.Mod.ModPakFileName == Path.GetFileName(path))
                            {
                                // For this pak, the GameIni file is rewritten with a two-line
                                // MaxPlayers section whenever it is missing or does not have
                                // exactly two lines. Its directory is created first, and write
                                // failures are ignored.
                                if (modInfo.Mod.ModPakFileName == "Maxplayer_p.pak")
                                {
                                    if (!Directory.Exists(Path.GetDirectoryName(_configManager.GetConfig().GameIni)))
                                    {
                                        Directory.CreateDirectory(Path.GetDirectoryName(_configManager.GetConfig().GameIni)!);
                                    }

                                    if (!File.Exists(_configManager.GetConfig().GameIni) || File.ReadAllLines(_configManager.GetConfig().GameIni).Count() != 2)
                                    {
                                        try
                                        {
                                            string[] lines = {
                                                "[/Script/Engine.GameSession]",
                                                "MaxPlayers=64"
                                            };
                                            File.WriteAllLines(_configManager.GetConfig().GameIni, lines);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }

                                // A found file overrides the CanInstall value set from the pak
                                // URL.
                                CanInstall = false;
                                IsInstalled = true;

                                var md5 = path.CalculateMD5Checksum();
                                // An update is flagged only when both checksums are non-empty and
                                // differ, so a missing stored MD5 never triggers one.
                                if (!string.IsNullOrWhiteSpace(Mod.ModPakMd5) && !string.IsNullOrWhiteSpace(md5) && Mod.ModPakMd5 != md5)
                                {
                                    IsNeedUpdate = true;
                                }
                            }
                        }
                    }
                }))
                { IsBackground = true }.Start();
            }
        }

        [RelayCommand]
        public void Install()
        {
            _viewModel.Install(this);
        }

        [RelayCommand]
        public void UnInstall()
        {
            _viewModel.UnInstall(this!);
        }

        [RelayCommand]
        public void Update()
        {
            // The existing pak is removed before the new one is installed.
            UnInstall();
            Install();
        }
    }
}
