/*
 * Drives a page for hosting a game server room tied to the user's card. It holds the game
 * settings, sends the create request and keeps the resulting room in FreeServerControl, which the
 * join, delete and invite commands then use. Network calls run on background threads, and dialogs
 * and toasts are posted back through Dispatcher.UIThread. Once a room is adopted,
 * FreeServerHandler polls the server's alive check every five seconds, then downloads the room's
 * log into the configured log folder and clears the room if it is still the current one.
 */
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
using System.Text.Json;
using System.Threading;

namespace DreadHunger.ViewModels
{
    public partial class FreeServerViewModel : DemoPageBase
    {
        /// <summary>
        /// Null means no room is held; JoinGame and SendInviteMessage refuse to act until a create
        /// or a kept existing room sets it.
        /// </summary>
        [ObservableProperty]
        private FreeServerControls? _freeServerControl;

        /// <summary>
        /// Passes the page title, icon, subtitle and a number to DemoPageBase.
        /// </summary>
        public FreeServerViewModel(PageNavigationService nav, ConfigManager configManager, ISukiDialogManager dialogManager, ISukiToastManager toastManager)
            : base("原版公益服", MaterialIconKind.HeartCircle, "官方原版玩法服务器 不限时 不限次数", 2)
        {
            _configManager = configManager;
            _nav = nav;
            _dialogManager = dialogManager;
            _toastManager = toastManager;
            
            // Sets the default settings and builds the map list, so the page opens with one map
            // already checked.
            ResetValue();
        }

        private readonly ConfigManager _configManager;
        private readonly PageNavigationService _nav;
        private readonly ISukiDialogManager _dialogManager;
        private readonly ISukiToastManager _toastManager;

        /// <summary>
        /// These eight settings go positionally into GameSettings in CreateFreeServer and are
        /// listed in the invite text; ResetValue sets their defaults.
        /// </summary>
        [ObservableProperty]
        private int _maxplayers;

        [ObservableProperty]
        private int _thralls;

        [ObservableProperty]
        private int _daysbeforeblizzard;

        [ObservableProperty]
        private int _dayminutes;

        [ObservableProperty]
        private double _coldintensity;

        [ObservableProperty]
        private double _predatordamage;

        [ObservableProperty]
        private double _hungerrate;

        [ObservableProperty]
        private double _coalburnrate;

        /// <summary>
        /// Radio options for the map; CreateFreeServer and SendInviteMessage both take the first
        /// entry whose IsChecked is true.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<FreeMapList> _freeMapListRadioButton=[];

        [RelayCommand]
        public void ResetValue()
        {
            // Clearing first keeps the list at exactly three entries across repeated resets and
            // returns the selection to the first map.
            FreeMapListRadioButton.Clear();
            Maxplayers = 8;
            Thralls = 2;
            Daysbeforeblizzard = 3;
            Dayminutes = 9;
            Coldintensity = 1;
            Predatordamage = 1;
            Hungerrate = 1;
            Coalburnrate = 1;

            // The third argument marks this entry as checked, so after a reset only the first map
            // is selected.
            FreeMapListRadioButton.Add(new FreeMapList("峰顶", "Departure_Persistent", true));//峰顶
            FreeMapListRadioButton.Add(new FreeMapList("入口", "Approach_Persistent", false));//入口
            FreeMapListRadioButton.Add(new FreeMapList("代价", "Expanse_Persistent", false));//代价
        }

        /// <summary>
        /// Runs on its own background thread and blocks it with sleeps until the server reports
        /// code 1 for the card.
        /// </summary>
        private void FreeServerHandler()
        {
            // A local copy lets the final check tell whether a different room replaced this one
            // while the thread waited.
            var control = FreeServerControl;
            // The log URL is built from the room's server IP, a fixed port 99, and the room name
            // followed directly by the room id.
            string url = $"http://{control!.GameServerIp}:99/{control.RoomName}{control.RoomId}.log";
            // The name holds the local time down to the minute, so two handlers finishing work
            // under the same name write to one file and the later write replaces the earlier.
            string fileName = $"{DateTime.Now:yyyy MM-dd HH.mm} 127.0.0.1.log";
            string logpath = Path.Combine(_configManager.GetConfig()!.LogFilePath, fileName);
            Response response;
            do
            {
                // Sleeps before every check, so the first poll comes five seconds after start; the
                // loop has no limit and exits only when the call succeeds and Code is 1.
                Thread.Sleep(5000);
            }
            while (!(HttpService.GetFreeServerIsAlive(_configManager.GetConfig()!.CardInfo!.Card, out response) && response.Code == 1));
            // Waits a further five seconds after the alive check reports code 1 before fetching
            // the log.
            Thread.Sleep(5000);
            // If the download fails, nothing is written and no toast is shown, but the room is
            // still cleared below.
            if (HttpService.GetBytesByUrl(url, out var bytes))
            {
                File.WriteAllBytes(logpath, bytes);
                // The toast is posted to the UI thread because this method runs on a worker
                // thread.
                Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast()
                                    .WithTitle("通知")
                                    .WithContent("日志保存成功")
                                    .Queue());
            }
            // Cleared whether or not the log was downloaded and written, unless another room has
            // been created meanwhile.
            if (FreeServerControl == control)
                FreeServerControl = null;
        }

        /// <summary>
        /// Needs a card; builds a request from the card, the checked map and the eight settings,
        /// then sends it off the UI thread.
        /// </summary>
        [RelayCommand]
        public void CreateFreeServer()
        {
            // Without card info, a dialog offers navigation to the buy page or the options page
            // and no request is sent.
            if (_configManager.GetConfig()!.CardInfo is null)
            {
                _dialogManager.CreateDialog()
                    .WithTitle("当前功能需要绑定或购买卡密")
                    .WithContent("须使用卡密作为房主身份认证 不限时长 不限次数")
                    .WithActionButton("购买", _ => _nav.RequestNavigation<BuyCardViewModel>(), true)
                    .WithActionButton("绑定", _ => _nav.RequestNavigation<OptionsViewModel>(), true)
                    .WithActionButton("取消", _ => { }, true)
                    .TryShow();

                return;
            }

            CreateFreeServerBody request = new()
            {
                Card = _configManager.GetConfig()!.CardInfo!.Card
            };
            // If no map is checked, the method ends here and nothing is sent or shown.
            var selectedMap = FreeMapListRadioButton.FirstOrDefault(x => x.IsChecked);
            if (selectedMap is not null)
            {
                // The argument order must match the GameSettings constructor, since values are
                // passed by position.
                request.GameSettings = new(selectedMap.Map, Maxplayers, Thralls, Daysbeforeblizzard, Dayminutes, Coldintensity, Predatordamage, Hungerrate, Coalburnrate);

                // The HTTP call runs on a background thread; if CreateFreeServer returns false,
                // the user gets no feedback.
                new Thread(() =>
                {
                    if (HttpService.CreateFreeServer(JsonSerializer.Serialize(request, CreateFreeServerBodyContext.Default.CreateFreeServerBody), out Response response1))
                    {
                        // Code 0 is a newly created room, code 2 is a room that already exists for
                        // this card, and any other code shows the server's message.
                        switch (response1.Code)
                        {
                            case 0:
                                {
                                    // Message carries room JSON; the options pair the generated
                                    // RoomInfoContext with case-insensitive property matching.
                                    JsonSerializerOptions options = new()
                                    {
                                        TypeInfoResolver = RoomInfoContext.Default,
                                        PropertyNameCaseInsensitive = true
                                    };
                                    // The control is set before the log handler starts, because
                                    // FreeServerHandler reads FreeServerControl as soon as it
                                    // runs.
                                    FreeServerControl = new FreeServerControls(JsonSerializer.Deserialize(response1.Message, typeof(RoomInfo), options) as RoomInfo);
                                    //创建公益服输出日志
                                    new Thread(FreeServerHandler) { IsBackground = true }.Start();
                                }
                                break;
                            // Parses the existing room on the UI thread and asks whether to delete
                            // it or keep using it.
                            case 2:
                                {
                                    Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        JsonSerializerOptions options = new()
                                        {
                                            TypeInfoResolver = RoomInfoContext.Default,
                                            PropertyNameCaseInsensitive = true
                                        };
                                        var room = JsonSerializer.Deserialize(response1.Message, typeof(RoomInfo), options) as RoomInfo;
                                        _dialogManager.CreateDialog()
                                        .WithTitle($"当前存在一台服务器 房间号：{room!.RoomId}")
                                        .WithActionButton("删除", _ =>
                                        {
                                            new Thread(() =>
                                            {
                                                // This delete only toasts the server's message and
                                                // leaves FreeServerControl unchanged.
                                                if (HttpService.DeleteFreeServer(_configManager.GetConfig()!.CardInfo!.Card, out Response response))
                                                {
                                                    Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast()
                                                                    .WithTitle("通知")
                                                                    .WithContent(response.Message)
                                                                    .Queue());
                                                }
                                            })
                                            { IsBackground = true }.Start();
                                        }, true)
                                        .WithActionButton("取消", _ =>
                                        {
                                            // Keeping the existing room adopts it just as code 0
                                            // does: it becomes the current room and gets its own
                                            // log handler.
                                            FreeServerControl = new FreeServerControls(room);
                                            //创建公益服输出日志
                                            new Thread(FreeServerHandler) { IsBackground = true }.Start();
                                        }, true)
                                        .TryShow();
                                    });
                                }
                                break;
                            // The server's message becomes the dialog title, with a single close
                            // button.
                            default:
                                {
                                    Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        _dialogManager.CreateDialog()
                                        .WithTitle(response1.Message)
                                        .WithActionButton("关闭", _ => { }, true)
                                        .TryShow();
                                    });
                                }
                                break;
                        }
                    }
                })
                { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Does nothing without card info; otherwise asks for confirmation before sending the
        /// delete request on a background thread.
        /// </summary>
        [RelayCommand]
        public void DeleteFreeServer()
        {
            if (_configManager.GetConfig()!.CardInfo is not null)
            {
                _dialogManager.CreateDialog()
                        .WithTitle("确认删除服务器？ 请确认游戏已经结束")
                        .WithActionButton("删除", _ =>
                        {
                            new Thread(() =>
                            {
                                if (HttpService.DeleteFreeServer(_configManager.GetConfig()!.CardInfo!.Card, out Response response))
                                {
                                    // Only Code 0 clears the room, but the server's message is
                                    // toasted whatever the code.
                                    if (response.Code == 0)
                                    {
                                        FreeServerControl = null;
                                    }
                                    Dispatcher.UIThread.InvokeAsync(() => _toastManager.CreateSimpleInfoToast()
                                                        .WithTitle("通知")
                                                        .WithContent(response.Message)
                                                        .Queue());
                                }
                            })
                            { IsBackground = true }.Start();
                        }, true)
                        .WithActionButton("取消", _ =>
                        {

                        }, true)
                        .TryShow();
            }
        }

        /// <summary>
        /// Only a room holder can join; the actual join runs off the UI thread after the user
        /// confirms.
        /// </summary>
        [RelayCommand]
        public void JoinGame()
        {
            if (FreeServerControl is not null)
            {
                // The address is taken now, so the room being cleared while the dialog is open
                // leaves the join something to try.
                var ipAndPort = FreeServerControl.IpAndPort;
                _dialogManager.CreateDialog()
                    .WithTitle("请在人齐之后再点击 进入游戏")
                    .WithActionButton("进入", _ =>
                    {
                        new Thread(() =>
                        {
                            // UtilityTools.JoinGame reports success with a flag and returns text
                            // either way; success shows it as a toast, failure as a dialog.
                            if (UtilityTools.JoinGame(_configManager, ipAndPort, out var result))
                            {
                                Dispatcher.UIThread.InvokeAsync(() =>
                                    _toastManager.CreateSimpleInfoToast()
                                    .WithTitle("通知")
                                    .WithContent(result)
                                    .Queue()
                                );
                            }
                            else
                            {
                                Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    _dialogManager.CreateDialog()
                                    .WithTitle(result)
                                    .WithActionButton("好的", _ => { }, true)
                                    .TryShow();
                                });
                            }
                        })
                        { IsBackground = true }.Start();
                    }, true)
                    .WithActionButton("取消", _ => { }, true)
                    .TryShow();
            }
            else
            {
                // Reached when no room is held, so the dialog points the user to the reconnect
                // feature.
                _dialogManager.CreateDialog()
                    .WithTitle("该功能仅限公益服房主使用")
                    .WithContent("您当前没有服务器 若断线重连 请使用一键重连功能")
                    .WithActionButton("好的", _ => { }, true)
                    .TryShow();
            }
        }

        /// <summary>
        /// Posts the current settings to the chat channel as a formatted invite; it needs a room, a
        /// card and a nickname.
        /// </summary>
        [RelayCommand]
        public void SendInviteMessage()
        {
            if (FreeServerControl is null)
            {
                _toastManager.CreateSimpleInfoToast()
                    .WithTitle("通知")
                    .WithContent("创建公益服以后才可以使用本功能")
                    .Queue();
                return;
            }
            // With no card or an empty card, the method returns without any message.
            if (_configManager.GetConfig()!.CardInfo is not null && !string.IsNullOrWhiteSpace(_configManager.GetConfig()!.CardInfo!.Card))
            {
                if (!string.IsNullOrWhiteSpace(_configManager.GetConfig()!.Nickname))
                {
                    // The blizzard value is shown plus one, so the default of 3 appears as 4 in
                    // the invite; the other values are shown as stored.
                    List<string> items =
                    [
                        FreeMapListRadioButton.FirstOrDefault(x => x.IsChecked)!.MapName,
                        Maxplayers + "人",
                        Thralls + "狼",
                        (Daysbeforeblizzard + 1) + "天",
                        Dayminutes + "分钟/天",
                        Coldintensity + "寒冷",
                        Predatordamage + "动物伤害",
                        Hungerrate + "饥饿度",
                        Coalburnrate + "煤燃烧率"
                    ];
                    string invite = "【公益服】"+string.Join(" ", items)+ "【来自组队邀请】";
                    // Sends through the static ChatViewModel.SendMessage with the saved nickname
                    // and the card, then confirms with the full text.
                    ChatViewModel.SendMessage(invite, _configManager.GetConfig()!.Nickname!, _configManager.GetConfig()!.CardInfo!.Card);
                    _toastManager.CreateSimpleInfoToast()
                        .WithTitle("已发送至聊天频道")
                        .WithContent($"发送成功：{invite}")
                        .Queue();
                }
                else
                {
                    // Without a nickname, opens the chat page and asks the user to set one; no
                    // message is sent.
                    _nav.RequestNavigation<ChatViewModel>();
                    _toastManager.CreateSimpleInfoToast()
                        .WithTitle("通知")
                        .WithContent("请先点击左下角头像设置昵称")
                        .Queue();
                }
            }
        }
    }
}
