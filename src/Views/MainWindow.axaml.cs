/*
 * Does background housekeeping and update work when the main window loads, and keeps the window's
 * size and close behaviour in line with the app configuration. On load it deletes log files older
 * than a day and checks the current user's Windows proxy flag, offering to clear it. It then polls
 * an announcement every minute and compares the server version with the configured one, either
 * launching an updater or re-reading the stored card. Size changes write the dimensions into the
 * config object, which closing persists. Every handler works only when DataContext is a
 * MainWindowViewModel.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;
using Fiddler;
using Microsoft.Win32;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace DreadHunger.Views;

public partial class MainWindow : SukiWindow
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void SukiWindow_Loaded(object? sender, RoutedEventArgs e)
    {
        //保存最近的日志文件 其他的清理
        new Thread(() =>
        {
            // Log folder under the user's local application data; nothing happens if it does not
            // exist.
            var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DreadHunger", "Saved", "Logs");

            if (Directory.Exists(logPath))
            {
                foreach (var file in Directory.GetFiles(logPath))
                {
                    var fileInfo = new FileInfo(file);
                    // Age is measured from the local last-write time: a file written 30 hours ago
                    // gives TotalDays 1.25 and is deleted, while one written 20 hours ago is kept.
                    if ((DateTime.Now - fileInfo.LastWriteTime).TotalDays > 1)
                    {
                        try
                        {
                            // A file that cannot be deleted, for example one still open, is
                            // skipped so the rest of the folder is still processed.
                            File.Delete(file);
                        }
                        catch (Exception) { }
                    }
                }
            }
        })
        { IsBackground = true }.Start();
        if (base.DataContext is MainWindowViewModel viewModel)
        {
            // Opened writable although this block only reads it; the fix below reopens the key
            // because this one is disposed by the time a dialog button is clicked.
            using (var key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true))
            {
                if (key is not null)
                {
                    string keyValue1 = "ProxyEnable"; // 注册表值名称
                    object value = key.GetValue(keyValue1);
                    // The value is unboxed as an int, matching a DWORD; a missing value or any
                    // value other than 1 leaves the window alone.
                    if (value is not null && (int)value == 1)
                    {
                        // The filter page is shown before the dialog so the user lands there while
                        // the proxy question is open.
                        viewModel._nav.RequestNavigation<FilterRoomViewModel>();
                        viewModel.DialogManager.CreateDialog()
                        .WithTitle("检测到已开启代理 无法上网点击 修复 正常上网点击 取消")
                        .WithActionButton("修复", _ =>
                        {
                            // Registry work runs on a background thread, so each toast is posted
                            // back through the UI dispatcher.
                            new Thread(() =>
                            {
                                // While the Fiddler session is running the fix is refused and the
                                // registry is left untouched.
                                if (FiddlerApplication.IsStarted())
                                {
                                    Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        viewModel.ToastManager.CreateSimpleInfoToast()
                                       .WithTitle("通知")
                                       .WithContent("请先关闭加速功能")
                                       .Queue();
                                    });
                                    return;
                                }
                                try
                                {
                                    using (var key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true))
                                    {
                                        if (key is not null)
                                        {
                                            string keyValue1 = "ProxyEnable"; // 注册表值名称
                                            string keyValue2 = "ProxyServer";
                                            object value = key.GetValue(keyValue1);
                                            // Checked again because the setting may have changed
                                            // between opening the dialog and clicking the button.
                                            if (value is not null && (int)value == 1)
                                            {
                                                // Disables the proxy first, then removes the server
                                                // address; if ProxyServer does not exist,
                                                // DeleteValue throws, the catch below shows its
                                                // message, and ProxyEnable stays at 0.
                                                key.SetValue(keyValue1, 0);
                                                key.DeleteValue(keyValue2);
                                                Dispatcher.UIThread.InvokeAsync(() =>
                                                {
                                                    viewModel.ToastManager.CreateSimpleInfoToast()
                                                    .WithTitle("通知")
                                                    .WithContent("代理设置已关闭")
                                                    .Queue();
                                                });
                                            }
                                        }
                                        else
                                        {
                                            Dispatcher.UIThread.InvokeAsync(() =>
                                            {
                                                viewModel.ToastManager.CreateSimpleInfoToast()
                                               .WithTitle("注册表访问失败")
                                               .WithContent("请到 设置中 搜索 代理 手动关闭")
                                               .Queue();
                                            });
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        viewModel.ToastManager.CreateSimpleInfoToast()
                                       .WithTitle("通知")
                                       .WithContent(e.Message)
                                       .Queue();
                                    });
                                }
                            })
                            { IsBackground = true }.Start();
                        }, true)
                         .WithActionButton("取消", _ =>
                         {

                         }, true).TryShow();
                    }
                }
            }
            // The same config object is captured by both background threads below and is written
            // to by the update check.
            var _configModel = viewModel._configManager.GetConfig();
            //更新公告
            new Thread(() =>
            {
                // Runs for the life of the process; as a background thread it does not keep the
                // app alive after the window closes.
                while (true)
                {
                    // Only a successful call with Code 0 replaces the text, so failed polls keep
                    // the previous announcement.
                    if (HttpService.GetAnnouncement(_configModel.Owner, out var response) && response.Code == 0)
                    {
                        viewModel.Announce = response.Message;
                    }
                    Thread.Sleep(60000);
                }
            })
            { IsBackground = true }.Start();
            //检测更新

            new Thread(() =>
            {
                if (HttpService.GetVersion(_configModel.Owner, out var response))
                {
                    _configModel.ShareLink = response.Share_url;
                    // When the share link is blank, the download address is used instead.
                    if (string.IsNullOrWhiteSpace(response.Share_url)) { _configModel.ShareLink = response.Download; }
                    // Any difference triggers an update, not only a newer version: a server
                    // reporting an older version also starts it.
                    if (response.Version != _configModel.Version)
                    {
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.DialogManager.CreateDialog().WithContent("即将自动更新").Dismiss()
                            .ByClickingBackground().TryShow();
                        });
                        // The updater is downloaded only when its file is missing; an existing
                        // file is reused by the else branch.
                        if (!File.Exists(_configModel.UpdateFile))
                        {
                            if (HttpService.GetBytesByUrl(UrlService.GetUrlByChannelName("Update", _configModel.Owner), out var fileData))
                            {
                                File.WriteAllBytes(_configModel.UpdateFile, fileData);
                                // On Unix-like systems the owner execute bit is added to the
                                // existing mode so the file can be started.
                                if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(_configModel.UpdateFile, File.GetUnixFileMode(_configModel.UpdateFile) | UnixFileMode.UserExecute);
                                Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    viewModel.ToastManager.CreateSimpleInfoToast()
                                       .WithTitle("通知")
                                       .WithContent("更新器下载成功 即将自动更新")
                                       .Queue();
                                });
                                // The updater receives this process's id and path plus the
                                // download address and target version, serialized with the
                                // source-generated UpdateInfoContext and passed encrypted as the
                                // only argument.
                                var updateInfo = new UpdateInfo()
                                {
                                    Id = Environment.ProcessId,
                                    ExePath = Environment.ProcessPath,
                                    Download = response.Download,
                                    Version = response.Version
                                };
                                // 将对象序列化为 JSON
                                string json = JsonSerializer.Serialize(updateInfo, typeof(UpdateInfo), UpdateInfoContext.Default);
                                //启动新的更新程序 旧版本停止
                                var psi = new ProcessStartInfo(_configModel.UpdateFile)
                                {
                                    Arguments = UtilityTools.EncryptString(json)
                                };

                                // The updater is only started here; this process keeps running.
                                new Process() { StartInfo = psi }.Start();
                            }
                            else
                            {
                                Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    viewModel.ToastManager.CreateSimpleInfoToast()
                                        .WithTitle("通知")
                                        .WithContent("更新器下载失败 请到QQ群获取最新版本")
                                        .Queue();
                                });
                            }
                        }
                        else
                        {
                            // Same payload as the download branch, built for an updater already on
                            // disk.
                            var updateInfo = new UpdateInfo()
                            {
                                Id = Environment.ProcessId,
                                ExePath = Environment.ProcessPath,
                                Download = response.Download,
                                Version = response.Version
                            };
                            // 将对象序列化为 JSON
                            string json = JsonSerializer.Serialize(updateInfo, typeof(UpdateInfo), UpdateInfoContext.Default);
                            //启动新的更新程序 旧版本停止
                            var psi = new ProcessStartInfo(_configModel.UpdateFile)
                            {
                                Arguments = UtilityTools.EncryptString(json)
                            };

                            new Process() { StartInfo = psi }.Start();
                        }
                    }
                    else
                    {
                        //卡密检测
                        if (File.Exists(_configModel.CardFile))
                        {
                            // The card file holds encrypted text, decrypted before being sent to
                            // the status call.
                            var card = UtilityTools.DecryptString(File.ReadAllText(_configModel.CardFile));
                            if (HttpService.GetCardStatus(card, _configModel.Owner, out var response1) && response1.Code == 0)
                            {
                                // RemainingTime is asserted non-null whenever Code is 0; the card
                                // is stored on the shared config.
                                _configModel.CardInfo = new DreadHunger.Services.Cards() { Card = card, RemainingTime = response1.RemainingTime!.Value };
                                // Only IsActive equal to 1 sets the flag; any other value leaves
                                // it at its default.
                                if (response1.IsActive == 1)
                                {
                                    _configModel.CardInfo.CardIsActive = true;
                                }
                            }
                        }
                    }
                }
            })
            { IsBackground = true }.Start();

        }
    }
    private void SukiWindow_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        if (base.DataContext is MainWindowViewModel viewModel)
        {
            // Recorded on every resize but written to disk only by SaveThemeConfig when the window
            // closes.
            viewModel._configManager.GetConfig().Theme.WindowHeight = Height;
            viewModel._configManager.GetConfig().Theme.WindowWidth = Width;
        }
    }

    private void SukiWindow_Closing(object? sender, WindowClosingEventArgs e)
    {
        if (DataContext is MainWindowViewModel viewModel)
        {
            // Theme settings are saved before the running check, so they are also saved when the
            // close is cancelled.
            viewModel._configManager.SaveThemeConfig();
            if (viewModel._configManager.GetConfig().IsFilterRoom)
            {
                // Closing is cancelled first, and the dialog then decides whether the window
                // really closes.
                e.Cancel = true;
                viewModel.DialogManager.CreateDialog()
                        .WithTitle("大厅加速正在运行中")
                        .WithContent("如果游戏运行中 会导致游戏离线")
                        .WithActionButton("关闭并退出", _ =>
                        {
                            // If the session is not started, this button only dismisses the dialog
                            // and the window stays open.
                            if (FiddlerApplication.IsStarted())
                            {
                                FiddlerApplication.Shutdown();
                                // Cleared before Close so the re-entered Closing handler no longer
                                // cancels, and the window closes.
                                viewModel._configManager.GetConfig().IsFilterRoom = false;
                                Close();
                            }
                        }, true)
                        .WithActionButton("最小化", _ =>
                        {
                            // Minimising keeps the Fiddler session running while the window is out
                            // of the way.
                            WindowState = WindowState.Minimized;

                        }, true)
                        .WithActionButton("取消", _ =>
                        {

                        }, true).TryShow();

            }
        }

    }
}
