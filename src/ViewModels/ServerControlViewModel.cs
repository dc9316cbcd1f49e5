/*
 * Tracks one running game-server room and offers its controls: the first constructor rebuilds
 * state from a server-alive record, and the second builds it from a fresh create-server response
 * plus the modes the user checked. Both constructors copy the room id, address, region, map and
 * log URLs, and raise CanEnd, HasControl and CanRestart only when the matching URL is non-blank.
 * Both then start a background thread running ServerHandler, which polls every three seconds. On a
 * round-over code the handler saves the log, refreshes the card, and sends the parent back to the
 * settings page; otherwise it pings the game IP. Each command that makes a network call first asks
 * for confirmation, does the call on a background thread, and posts the result to the UI thread as
 * a toast or dialog.
 */
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using System.Net.NetworkInformation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Views;
using Material.Icons;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Avalonia.Threading;

namespace DreadHunger.ViewModels;

public partial class ServerControlViewModel : ObservableObject, ICreateServer
{
    /// <summary>
    /// Parent view model shared with the settings page. Every command takes its config manager,
    /// dialog manager and toast manager from here, and ServerHandler replaces its ActiveVm when the
    /// round ends.
    /// </summary>
    public CreateServerViewModel ViewModel { get; }

    /// <summary>
    /// Set true by the second constructor before the wait dialog opens, and cleared by that
    /// dialog's callback whether the server started or not.
    /// </summary>
    [ObservableProperty] private bool _isBusy;

    /// <summary>
    /// Download URL that ServerHandler fetches once the round ends, writing the bytes to a
    /// timestamped local log file.
    /// </summary>
    public string Dhs_log_download { get; set; }

    /// <summary>
    /// Opened in the browser by ShowLog.
    /// </summary>
    public string Dhs_log_preview { get; set; }

    /// <summary>
    /// Passed to HttpService.EndGame by the EndGame command; CanEnd is true only when it is
    /// non-blank.
    /// </summary>
    public string Stop_room_api { get; set; }

    /// <summary>
    /// Opened by ConsoleBtn; HasControl is raised only when this URL is non-blank.
    /// </summary>
    public string Gm_console_url { get; set; }
    /// <summary>
    /// Starts false and becomes true only in a constructor, when a console URL is present.
    /// </summary>
    [ObservableProperty] private bool _hasControl;

    /// <summary>
    /// Passed to the same HttpService.EndGame call by ReStartGame, so restart and end differ only
    /// in the URL they post to.
    /// </summary>
    public string Restart_room_api { get; set; }

    /// <summary>
    /// Set only by the second constructor; the waiting dialog reads the wait time straight from the
    /// response instead.
    /// </summary>
    public int WaitStartTime { get; set; }

    [ObservableProperty] private bool _canRestart;

    [ObservableProperty] private bool _canEnd;

    /// <summary>
    /// Full "host:port" text, used by JoinGame and ShowIP.
    /// </summary>
    [ObservableProperty] private string _ipAndPort;

    [ObservableProperty] private int _roomId;

    /// <summary>
    /// Host part only, used for pinging and in the log file name.
    /// </summary>
    [ObservableProperty] private string _gameIp;


    [ObservableProperty] private string _serverLocation;

    [ObservableProperty] private string _map;

    /// <summary>
    /// Text like "42ms", written from the ServerHandler thread; it keeps its last value when a ping
    /// fails.
    /// </summary>
    [ObservableProperty] private string _pingTime;

    /// <summary>
    /// Names of the checked game modes, joined with spaces into the invite message; the first
    /// constructor leaves it empty.
    /// </summary>
    [ObservableProperty] private List<string> _modeCheckbox;

    /// <summary>
    /// The players the server's session list reports, shown beside the controls.
    /// </summary>
    public ServerSessionsViewModel Sessions { get; }

    /// <summary>
    /// Reconnect path: WaitStartTime stays 0, no waiting dialog is shown, and Stop_room_api is
    /// stored only when it is non-blank.
    /// </summary>
    public ServerControlViewModel(CreateServerViewModel viewModel, ServerAlive serverAlive)
    {
        this.ViewModel = viewModel;
        this.ViewModel.IsActive = true;
        this.ModeCheckbox = new List<string>();
        this.RoomId = serverAlive.Room_id;
        this.IpAndPort = serverAlive.Server_ip;
        this.GameIp = serverAlive.Server_ip.Split(':')[0]; //IP
        this.ServerLocation = serverAlive.Region; //服务器地区
        this.Map = serverAlive.Map; //地图
        this.Dhs_log_download = serverAlive.Dhs_log_download;
        this.Dhs_log_preview = serverAlive.Dhs_log_preview;
        if (!string.IsNullOrWhiteSpace(serverAlive.Stop_room_api))
        {
            this.CanEnd = true;
            this.Stop_room_api = serverAlive.Stop_room_api;
        }

        if (!string.IsNullOrWhiteSpace(serverAlive.Gm_console_url))
        {
            this.HasControl = true;
            this.Gm_console_url = serverAlive.Gm_console_url;
        }

        if (!string.IsNullOrWhiteSpace(serverAlive.Restart_room_api))
        {
            CanRestart = true;
            this.Restart_room_api = serverAlive.Restart_room_api;
        }


        // Created and started last, so ServerHandler already sees GameIp and the log URLs;
        // IsBackground keeps the thread from holding the process open on exit.
        Sessions = new ServerSessionsViewModel(this);
        new Thread(this.ServerHandler) { IsBackground = true }.Start();
    }


    /// <summary>
    /// int.Parse throws if the room_id entry is not integer text, and every Data entry read here
    /// must be non-null for ToString to succeed.
    /// </summary>
    public ServerControlViewModel(CreateServerViewModel viewModel, CreateServerResponse createServerResponse,
        ObservableCollection<ModeListInfo> modeListInfos)
    {
        this.ViewModel = viewModel;

        ViewModel.IsActive = true;
        this.ModeCheckbox = new List<string>();
        this.RoomId = int.Parse(createServerResponse.Data["room_id"].ToString());
        this.IpAndPort = createServerResponse.Data["服务器地址"].ToString();
        this.GameIp = this.IpAndPort.Split(':')[0]; //IP
        this.ServerLocation = createServerResponse.Data["服务器地区"].ToString(); //服务器地区
        this.Map = createServerResponse.Data["地图"].ToString(); //地图
        this.Dhs_log_download = createServerResponse.Dhs_log_download;
        this.Dhs_log_preview = createServerResponse.Dhs_log_preview;
        // Stored even when blank, but CanEnd is raised only by the non-blank check further down.
        this.Stop_room_api = createServerResponse.Stop_room_api;
        this.WaitStartTime = createServerResponse.Wait_start_time;
        // 重新设置一下游戏模式勾选的状态，不然页面状态改变之后就没法获取之前的勾选了
        foreach (var modeListInfo in modeListInfos)
        {
            if (modeListInfo.IsChecked)
            {
                ModeCheckbox.Add(modeListInfo.ModeItem.ModeName);
            }
        }

        if (!string.IsNullOrWhiteSpace(createServerResponse.Gm_console_url))
        {
            this.HasControl = true;
            this.Gm_console_url = createServerResponse.Gm_console_url;
        }

        if (!string.IsNullOrWhiteSpace(createServerResponse.Restart_room_api))
        {
            this.CanRestart = true;
            this.Restart_room_api = createServerResponse.Restart_room_api;
        }

        if (!string.IsNullOrWhiteSpace(createServerResponse.Stop_room_api))
        {
            this.CanEnd = true;
            this.Stop_room_api = createServerResponse.Stop_room_api;
        }


        Sessions = new ServerSessionsViewModel(this);
        new Thread(this.ServerHandler) { IsBackground = true }.Start();
        // Raised after the polling thread starts and before the wait dialog is posted, so the busy
        // state covers the whole wait.
        IsBusy = true;
        // 等待服务器启动完成
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Built inside a UI-thread dispatch. WaitingServerStartViewModel receives the game IP
            // and the wait time, and calls back with true or false when the wait finishes.
            var dialog = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(ViewModel.DialogManager);
            SukiUI.Dialogs.FluentSukiDialogBuilder.WithViewModel(dialog, dialog =>
            {
                return new WaitingServerStartViewModel(dialog, GameIp, createServerResponse.Wait_start_time,
                    (x) =>
                    {
                        // Cleared before the outcome is checked, so a failed start also leaves the
                        // busy state.
                        IsBusy = false;
                        if (!x)
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                                        SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                                            SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(ViewModel
                                                .ToastManager),
                                            "通知"),
                                        "服务器启动失败 请检查网络连接 请勿加速游戏")
                                    .Queue();
                            });
                        }
                    });
            }).TryShow();
        });
    }

    /// <summary>
    /// 这一段代码检查服务器是否活跃。
    /// 服务器不活跃，那么保存日志，当前窗口设置为不可用（ViewModel.IsActive = false），并返回服务器设置页面
    /// </summary>
    private void ServerHandler()
    {
        // The file path is fixed once, when polling begins, from the configured log folder, then a
        // date-time in "yyyy MM-dd HH.mm" form, a space, GameIp and ".log".
        string logFile = Path.Combine(ViewModel._configManager.GetConfig().LogFilePath,
            DateTime.Now.ToString("yyyy MM-dd HH.mm")+" "+GameIp+".log");
        // The loop ends only through the return in the round-over branch; a failed alive check
        // just waits and tries again.
        while (true)
        {
            // The sleep comes before the check, so the first poll happens three seconds after
            // construction.
            Thread.Sleep(3000);
            // is_alive 检查服务器是否存活
            if (HttpService.GetServerIsAlive(ViewModel._configManager.GetConfig().CardInfo.Card,
                    ViewModel._configManager.GetConfig().Owner, out var serverAlive))
            {
                if (serverAlive.Code == 1)
                {
                    // 本局结束
                    // 保存日志
                    if (HttpService.GetBytesByUrl(Dhs_log_download, out var bytes))
                    {
                        // If the write fails no toast appears, and a failed download is skipped
                        // just as quietly; the shutdown steps below run either way.
                        try
                        {
                            File.WriteAllBytes(logFile, bytes);
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                                        SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                                            SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(ViewModel
                                                .ToastManager),
                                            "通知"),
                                        "日志保存成功")
                                    .Queue();
                            });
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Card data is refreshed only when the call succeeds and reports code 0.
                    // IsActive counts as active only when it equals 1, and a missing value counts
                    // as inactive.
                    if (HttpService.GetCardStatus(ViewModel._configManager.GetConfig().CardInfo.Card,
                            ViewModel._configManager.GetConfig().Owner, out var cardResponse) &&
                        cardResponse.Code == 0)
                    {
                        ViewModel._configManager.GetConfig().CardInfo.RemainingTime = cardResponse.RemainingTime.Value;
                        ViewModel._configManager.GetConfig().CardInfo.CardIsActive =
                            cardResponse.IsActive.GetValueOrDefault() == 1;
                    }

                    // The parent is marked inactive before its view is swapped to a new settings
                    // page, and the return then ends this polling thread.
                    ViewModel.IsActive = false;
                    ViewModel.ActiveVm = new ServerSettingsViewModel(ViewModel);
                    return;
                }


                // Ping errors are swallowed, so an unreachable host leaves PingTime unchanged and
                // polling goes on.
                try
                {
                    using Ping pingSender = new Ping();
                    // 发送Ping请求
                    PingReply reply = pingSender.Send(GameIp);
                    // 检查Ping是否成功
                    if (reply.Status == IPStatus.Success)
                    {
                        this.PingTime = reply.RoundtripTime.ToString() + "ms";
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }


    /// <summary>
    /// Opens the GM console URL; the HasControl flag gates this button.
    /// </summary>
    [RelayCommand]
    public void ConsoleBtn()
    {
        UrlService.OpenUrl(this.Gm_console_url);
    }

    /// <summary>
    /// Asks for confirmation first. On confirm, a background thread posts Restart_room_api with the
    /// card code, then shows the server's message or a fixed "not responding" toast. Cancel does
    /// nothing.
    /// </summary>
    [RelayCommand]
    public void ReStartGame()
    {
        var dialog = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(ViewModel.DialogManager);
        SukiUI.Dialogs.FluentSukiDialogBuilder.WithActionButton(
            SukiUI.Dialogs.FluentSukiDialogBuilder.WithActionButton(
                SukiUI.Dialogs.FluentSukiDialogBuilder.WithContent(dialog,
                    $"如果房间已经打完牌 点击确认按钮 自动重置当前战局 请勿随意使用"),
                "确认", _ =>
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        if (HttpService.EndGame(this.Restart_room_api,
                                ViewModel._configManager.GetConfig().CardInfo.Card,
                                out var response))
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                                        SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                                            SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(ViewModel
                                                .ToastManager),
                                            "通知"), response.Message)
                                    .Queue();
                            });
                        }
                        else
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                                        SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                                            SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(ViewModel
                                                .ToastManager),
                                            "通知"), "游戏服务器未响应")
                                    .Queue();
                            });
                        }
                    }))
                    { IsBackground = true }.Start();
                }, true),
            "取消", _ => { }, true).TryShow();
    }


    /// <summary>
    /// After confirmation, UtilityTools.JoinGame runs off the UI thread with IpAndPort. Success
    /// text is shown as a toast, and failure text in a dialog with one close button.
    /// </summary>
    [RelayCommand]
    public void JoinGame()
    {
        var dialog = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(ViewModel.DialogManager);
        SukiUI.Dialogs.FluentSukiDialogBuilder.WithActionButton(
            SukiUI.Dialogs.FluentSukiDialogBuilder.WithActionButton(
                SukiUI.Dialogs.FluentSukiDialogBuilder.WithContent(dialog,
                    $"请确保码头房间内人齐了，方可进入游戏")
                    .WithTitle(
                        "点击确认进入游戏"),
                "确认", (a) =>
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        if (UtilityTools.JoinGame(ViewModel._configManager, this.IpAndPort, out var joinResponse))
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                                        SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                                            SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(ViewModel
                                                .ToastManager),
                                            "通知"), joinResponse)
                                    .Queue();
                            });
                        }
                        else
                        {
                            // Invoke blocks the worker thread until the error dialog has been
                            // queued on the UI thread; the worker has nothing else to do
                            // afterwards.
                            Dispatcher.UIThread.Invoke(() =>
                            {
                                var dialog = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(ViewModel.DialogManager);
                                SukiUI.Dialogs.FluentSukiDialogBuilder.WithActionButton(
                                    SukiUI.Dialogs.FluentSukiDialogBuilder.WithContent(dialog, joinResponse), "关闭",
                                    _ => { }, true).TryShow();
                            });
                        }
                    }))
                    { IsBackground = true }.Start();
                }, true),
            "取消", _ => { }, true).TryShow();
    }

    /// <summary>
    /// Does nothing without a card code. Without a nickname it navigates to the chat page and asks
    /// for one instead of sending.
    /// </summary>
    [RelayCommand]
    public void SendInviteMessage()
    {
        if (ViewModel._configManager.GetConfig().CardInfo != null &&
            !string.IsNullOrWhiteSpace(ViewModel._configManager.GetConfig().CardInfo.Card))
        {
            if (!string.IsNullOrWhiteSpace(ViewModel._configManager.GetConfig().Nickname))
            {
                // With map "M" and modes ["A","B"] the message becomes "M A B" plus the invite
                // suffix; with no modes it is "M" and a space, then the suffix.
                string multipliers = String.Join(" ", this.ModeCheckbox);
                var msg = $"{Map} {multipliers}【来自组队邀请】";
                ChatViewModel.SendMessage(msg, ViewModel._configManager.GetConfig().Nickname,
                    ViewModel._configManager.GetConfig().CardInfo.Card);

                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                    SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                        SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(this.ViewModel.ToastManager),
                        "已发送至聊天频道"), $"发送成功：{msg}").Queue();
            }
            else
            {
                ViewModel._nav.RequestNavigation<ChatViewModel>();
                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                        SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                            SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(this.ViewModel.ToastManager),
                            "通知"), $"请先点击左下角头像设置昵称")
                    .Queue();
            }
        }
    }

    /// <summary>
    /// Opens the log preview URL in the browser.
    /// </summary>
    [RelayCommand]
    public void ShowLog()
    {
        UrlService.OpenUrl(this.Dhs_log_preview);
    }

    /// <summary>
    /// Same confirmation and background flow as ReStartGame, but posts to Stop_room_api.
    /// </summary>
    [RelayCommand]
    public void EndGame()
    {
        var dialog = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(ViewModel.DialogManager);
        SukiUI.Dialogs.FluentSukiDialogBuilder.WithActionButton(
            SukiUI.Dialogs.FluentSukiDialogBuilder.WithActionButton(
                SukiUI.Dialogs.FluentSukiDialogBuilder.WithContent(dialog,
                    $"如果房间已经打完牌 点击确认按钮 自动结束当前战局 请勿随意使用"),
                "确认", _ =>
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        if (HttpService.EndGame(this.Stop_room_api, ViewModel._configManager.GetConfig().CardInfo.Card,
                                out var response))
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                                        SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                                            SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(ViewModel
                                                .ToastManager),
                                            "通知"), response.Message)
                                    .Queue();
                            });
                        }
                        else
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                                        SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                                            SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(ViewModel
                                                .ToastManager),
                                            "通知"), "游戏服务器未响应")
                                    .Queue();
                            });
                        }
                    }))
                    { IsBackground = true }.Start();
                }, true),
            "取消", _ => { }, true).TryShow();
    }

    /// <summary>
    /// Deletes by card code and owner rather than by a room URL. Only success shows a toast; a
    /// failed call gives no feedback.
    /// </summary>
    [RelayCommand]
    public void DeleteServer()
    {
        var dialog = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(ViewModel.DialogManager);
        SukiUI.Dialogs.FluentSukiDialogBuilder.WithActionButton(
            SukiUI.Dialogs.FluentSukiDialogBuilder.WithActionButton(
                SukiUI.Dialogs.FluentSukiDialogBuilder.WithContent(dialog,
                    $"点击确认按钮 删除当前服务器 如果在游戏内 左侧会提示服务器无响应 请勿随意使用"),
                "确认", _ =>
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        if (HttpService.DeleteServer(ViewModel._configManager.GetConfig().CardInfo.Card,
                                ViewModel._configManager.GetConfig().Owner,
                                out var response))
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                SukiUI.Toasts.FluentSukiToastBuilder.WithContent(
                                        SukiUI.Toasts.FluentSukiToastBuilder.WithTitle(
                                            SukiUI.Toasts.FluentSukiToastBuilder.CreateSimpleInfoToast(ViewModel
                                                .ToastManager),
                                            "通知"), response.Message)
                                    .Queue();
                            });
                        }
                    }))
                    { IsBackground = true }.Start();
                }, true),
            "取消", _ => { }, true).TryShow();
    }

    /// <summary>
    /// Shows the address and room id in a dialog that closes when its background is clicked.
    /// </summary>
    [RelayCommand]
    public void ShowIP()
    {
        var dialog = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(ViewModel.DialogManager);
        SukiUI.Dialogs.FluentSukiDialogBuilder.Dismiss(
                SukiUI.Dialogs.FluentSukiDialogBuilder.WithViewModel(
                    dialog, (dialog) => { return new ShowIpViewModel(dialog, this.IpAndPort, this.RoomId); }))
            .ByClickingBackground()
            .TryShow();
    }
}
