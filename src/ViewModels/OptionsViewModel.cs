/*
 * Backs the settings page: it validates and stores a license card, binds or unbinds the game
 * install folder, opens the mod manager, and clears the game's local settings or logs. Every
 * action is a relay command that writes through the shared ConfigManager and reports its result
 * with a toast. Card checks and both bind flows run on background threads, and they marshal back
 * to the UI thread through the Avalonia dispatcher for dialogs, file pickers and toasts. BindGame
 * first looks for a running game process and only falls back to a three-button dialog when none is
 * found. ModManage reuses BindGame when no mod path is configured.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using Material.Icons;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace DreadHunger.ViewModels
{
    public partial class OptionsViewModel : DemoPageBase
    {
        /// <summary>
        /// Visual used to find the top-level window for the manual-bind file picker, so it must be
        /// assigned before that button is used.
        /// </summary>
        public Visual _visual;
        /// <summary>
        /// True while the official bind progress dialog is running; cleared in its completion
        /// callback whether binding succeeds or fails.
        /// </summary>
        [ObservableProperty]
        bool _isBindingGame;
        /// <summary>
        /// Whether a game path is currently bound; set by each successful bind path and cleared by
        /// UnBindGame.
        /// </summary>
        [ObservableProperty]
        bool _isBindGame;
        [ObservableProperty]
        bool _isLoadingRoom;
        [ObservableProperty]
        bool _isHiddenRoom;
        public readonly ConfigManager _configManager;
        public ISukiToastManager ToastManager { get; }
        public ISukiDialogManager DialogManager { get; }
        public ClipboardService ClipboardManager { get; }
        public PageNavigationService NavigationService { get; }
        /// <summary>
        /// Raw card text from the input box; SetCard replaces it with the extracted card and
        /// LogOutCard clears it.
        /// </summary>
        [ObservableProperty]
        string _cardInput;
        public OptionsViewModel(ConfigManager configManager, ISukiToastManager toastManager, ISukiDialogManager dialogManager, ClipboardService clipboardService, PageNavigationService pageNavigationService) : base("设置", MaterialIconKind.Settings, "装MOD前请先到设置里绑定游戏", 8)
        {
            ClipboardManager = clipboardService;
            ToastManager = toastManager;
            DialogManager = dialogManager;
            _configManager = configManager;
            NavigationService = pageNavigationService;
        }


        [RelayCommand]
        public void SetCard()
        {
            // Blank or whitespace-only input is rejected before the regex runs, so no background
            // request is started.
            if (string.IsNullOrWhiteSpace(CardInput))
            {
                ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("请输入卡密").Queue();
                return;
            }
            // The pattern is unanchored, so Match picks the first run of 5 to 30 alphanumerics
            // from anywhere in the text. For example, "卡密: abc12345 时间: 1.50小时" yields "abc12345",
            // and a 40-character run yields only its first 30 characters.
            var regex = new Regex("[0-9a-zA-Z]{5,30}");
            var match = regex.Match(CardInput);
            if (match.Success)
            {
                this.CardInput = match.Value;
                // The card status request runs on a background thread so the UI stays responsive;
                // only the toast is sent back to the dispatcher.
                var task = new Thread(() =>
                {
                    if (HttpService.GetCardStatus(match.Value, _configManager.GetConfig().Owner, out CardStatusResponse cardStatusResponse))
                    {
                        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(cardStatusResponse.Message).Queue();
                        });
                        // The card is saved only when the response code is 0. Any other code shows
                        // the server message without changing the stored card, and a failed
                        // request shows nothing at all.
                        if (cardStatusResponse.Code == 0)
                        {
                            _configManager.SaveCard(match.Value, cardStatusResponse.IsActive == 1, cardStatusResponse.RemainingTime.Value);
                        }
                    }
                })
                {
                    IsBackground = true
                };
                task.Start();
            }
            else
            {
                ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("卡密格式错误").Queue();
            }

        }
        [RelayCommand]
        public void CopyCard()
        {
            if (_configManager.GetConfig().CardInfo != null && !string.IsNullOrWhiteSpace(_configManager.GetConfig().CardInfo.Card))
            {
                // RemainingTime is treated as seconds and shown as hours with two decimals, so
                // 5400 becomes "1.50". Because the label characters are not alphanumeric, pasting
                // this text back into SetCard extracts the card again.
                ClipboardManager.CopyToClipboard("卡密: " + _configManager.GetConfig().CardInfo.Card+ " 时间: " + TimeSpan.FromSeconds(_configManager.GetConfig().CardInfo.RemainingTime).TotalHours.ToString("F2") + "小时");
                ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("复制成功 请妥善保存 ").Queue();
            }
            else
            {
                ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("复制失败 当前未登录 ").Queue();
            }
        }
        [RelayCommand]
        public void LogOutCard()
        {
            // A null card with inactive status and zero time serves as the logged-out state that
            // CopyCard checks for.
            _configManager.SaveCard(null, false, 0);
            CardInput = null;
            ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("已退出").Queue();
        }
        [RelayCommand]
        public void BindGame()
        {
            // The quick path: if the game process is running, its executable folder is bound
            // directly without any dialog.
            if (UtilityTools.GetShippingProcess(out Process process))
            {
                _configManager.GetConfig().SetShippingPath(Path.GetDirectoryName(process.MainModule.FileName));
                IsBindGame = true;
                ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("游戏运行中 绑定成功").Queue();
            }
            else
            {
                // The bool after each button is passed to the dialog library along with the
                // action. Manual bind passes false, so the dialog stays open until that flow calls
                // DismissDialog itself after a successful bind.
                var dialog = DialogManager.CreateDialog()
                .WithContent("正版用户推荐使用正版绑定 非正版用户请使用手动绑定 或者先运行游戏 再点击绑定")
                .WithActionButton("绑定正版", dialog =>
                {
                    IsBindingGame = true;
                    var task = new Thread(() =>
                    {
                        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            // ShowProgressViewModel reports back through (success, path). The path
                            // is stored only on success, and IsBindingGame is reset in both cases.
                            DialogManager.CreateDialog().WithViewModel(dialog => new ShowProgressViewModel(dialog, 60, new Action<bool, string>((x, y) =>
                            {
                                IsBindingGame = false;
                                if (x)
                                {
                                    IsBindGame = true;
                                    _configManager.GetConfig().SetShippingPath(y);
                                    Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("绑定成功").Queue();
                                    });
                                }
                                else
                                {
                                    Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("绑定失败").Queue();
                                    });
                                }
                            }
                            ))).TryShow();
                        });
                    })
                    {
                        IsBackground = true
                    };
                    task.Start();
                }, true)
                .WithActionButton("手动绑定", dialog =>
                {
                    var task = new Thread(() =>
                    {
                        // The picker must be opened on the UI thread. This background thread
                        // blocks on Result until the user picks a file or cancels. A cancel gives
                        // an empty list, so FirstOrDefault returns null.
                        var files = Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            var topLevel = TopLevel.GetTopLevel(_visual);
                            var storageProvider = topLevel.StorageProvider;
                            return storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
                            {
                                FileTypeFilter = [DreadHunger],
                                Title = "请选择【DreadHunger.exe】文件",
                                AllowMultiple = false
                            });
                        }).Result.FirstOrDefault();
                        if (files != null)
                        {
                            // The chosen executable's folder is passed to GetShippingByMainPath to
                            // find the folder that gets bound. If nothing is found, nothing
                            // happens and the dialog stays open.
                            if (UtilityTools.GetShippingByMainPath(Path.GetDirectoryName(files.Path.LocalPath), out string ship))
                            {
                                Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    IsBindGame = true;
                                    DialogManager.DismissDialog();
                                    _configManager.GetConfig().SetShippingPath(ship);
                                    ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("绑定成功").Queue();
                                });
                            }
                        }
                    })
                    {
                        IsBackground = true
                    };
                    task.Start();
                }, false)
                .WithActionButton("取消", dialog =>
                {

                }, true)
                .TryShow();
            }

        }
        [RelayCommand]
        public void UnBindGame()
        {
            // An offline-game binding cannot be removed here; only a normal binding is cleared, by
            // storing an empty path.
            if (!_configManager.GetConfig().IsOfflineGame)
            {
                _configManager.GetConfig().SetShippingPath("");
                IsBindGame = false;
                ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("解绑成功").Queue();
            }
            else
            {
                ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("当前已绑定盗版 请从离线版游戏中解绑").Queue();
            }
        }

        [RelayCommand]
        public void ModManage()
        {
            // When no mod path is configured, the user is sent into the binding flow instead of
            // the manager window.
            if (!string.IsNullOrWhiteSpace(_configManager.GetConfig().ModPath))
            {
                // The manager window is sized at 90% of the configured theme window size, so a
                // 1200×800 setting gives 1080×720.
                var window = new ModManualManageWindow
                {
                    Width = _configManager.GetConfig().Theme.WindowWidth * 0.9,
                    Height = _configManager.GetConfig().Theme.WindowHeight * 0.9,
                    DataContext = new ModManualManageWindowViewModel(_configManager)
                };
                window.Show();
            }
            else
            {
                BindGame();
            }

        }

        [RelayCommand]
        public void ResetSetting()
        {
            DialogManager.CreateDialog()
            .WithContent("如果能听到别人说话 自己无法说话 点击重置按钮" +
            "  然后进游戏设置 重新配置麦克风即可")
            .WithActionButton("重置", dialog =>
            {
                // This deletes the game's whole local-data folder recursively, including the
                // settings the dialog text refers to.
                string settingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DreadHunger");
                if (Directory.Exists(settingPath))
                {
                    try
                    {
                        Directory.Delete(settingPath, true);
                    }
                    catch (Exception ex)
                    {
                        ToastManager.CreateSimpleInfoToast()
                                .WithTitle("通知")
                                .WithContent("重置失败")
                                .Queue();
                        return;
                    }
                }
                // Success is also reported when the folder does not exist, because there was
                // nothing to reset.
                ToastManager.CreateSimpleInfoToast()
                    .WithTitle("通知")
                    .WithContent("重置成功")
                    .Queue();
            }, true)
            .WithActionButton("取消", dialog =>
            {

            }, true)
            .TryShow();
        }

        [RelayCommand]
        public void DeleteLog()
        {
            DialogManager.CreateDialog()
            .WithContent("点击确认会删除游戏在C盘的日志，错误记录等文件")
            .WithActionButton("删除", dialog =>
            {
                // Only the Saved\Logs subfolder is removed; the rest of the game's local data is
                // kept.
                string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DreadHunger","Saved","Logs");
                // Unlike ResetSetting, no toast is shown when the log folder does not exist.
                if (Directory.Exists(logPath))
                {
                    try
                    {
                        Directory.Delete(logPath, true);
                        ToastManager.CreateSimpleInfoToast()
                                .WithTitle("通知")
                                .WithContent("删除成功")
                                .Queue();
                    }
                    catch (Exception ex)
                    {
                        ToastManager.CreateSimpleInfoToast()
                                .WithTitle("通知")
                                .WithContent("删除失败")
                                .Queue();
                    }
                }
            }, true)
            .WithActionButton("取消", dialog =>
            {

            }, true)
            .TryShow();
        }

        /// <summary>
        /// Picker filter that accepts only a file with this exact executable name, not any .exe
        /// file.
        /// </summary>
        public static FilePickerFileType DreadHunger { get; } = new("DreadHunger")
        {
            Patterns = new[] { "DreadHunger.exe" }
        };
    }
}
