/*
 * Offers map, play and mode choices loaded over HTTP, turns the checked ones plus optional custom
 * game settings into a create-server request, posts it on a background thread, and then reacts to
 * the returned code. Every method reads and writes the shared config through
 * ViewModel._configManager, and the last chosen map, play and modes are stored there so later
 * loads recheck them. The map and play lists must be filled before LoadModeCheckbox can find a
 * checked pair. A named-pipe listener lets another process trigger the same creation path when
 * AutoCreateServer is on in the theme settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace DreadHunger.ViewModels;

public partial class ServerSettingsViewModel : ObservableObject , ICreateServer
{
    /// <summary>
    /// This is the pipe's path form; File.Exists on it is used to tell whether a pipe with this
    /// name is already present.
    /// </summary>
    private const string PipePath = @"\\.\pipe\DHCreateServer";
    /// <summary>
    /// The flag is static, so every instance in the process shares it; it is set before the thread
    /// starts so that a later instance sees it.
    /// </summary>
    private static bool _pipeStarted;

    [ObservableProperty] private bool _isBusy;

    [ObservableProperty] private ObservableCollection<MapListInfo> _mapRadioButton = [];

    public CreateServerViewModel ViewModel { get; }

    [ObservableProperty] private ObservableCollection<PlayListInfo> _playRadioButton = [];
    [ObservableProperty] private ObservableCollection<ModeListInfo> _modeCheckbox = [];

    [ObservableProperty] private bool _customSettingsChecked;
    
    /// <summary>
    /// Null until the custom settings dialog reports values; CreateServerCommand reads it.
    /// </summary>
    public GameSettings Settings;

    public ServerSettingsViewModel(CreateServerViewModel viewModel)
    {
        ViewModel = viewModel;
        // Maps load before plays, and both load off the constructor's thread, so the constructor
        // returns before either HTTP call finishes; the lists themselves change on the UI thread.
        new Thread(() =>
        {
            LoadMapRadioButton();
            LoadPlayRadioButton();
        }){IsBackground = true}.Start();

        // The listener thread starts only when no pipe with this path is found, and once per process.
        if (!File.Exists(PipePath) && !_pipeStarted)
        {
            _pipeStarted = true;
            new Thread(AutoCreateServerPipe){IsBackground = true}.Start();
        }
    }

    public void LoadMapRadioButton()
    {
        // Map number 1 is the default. A saved last map, if set, overrides it by unchecking every
        // map and rechecking the one with that name. If no name matches, no map stays checked.
        // The list is fetched here and changed on the UI thread in one go, so a view bound meanwhile
        // shows the maps as they end up checked.
        var loaded = HttpService.GetMapList(ViewModel._configManager.GetConfig().Owner, out var mapsList);
        Dispatcher.UIThread.Invoke(() =>
        {
            MapRadioButton.Clear();
            if (loaded)
            {
                foreach (var map in mapsList!)
                {
                    // MapNumber is parsed as an int, so "1" and "01" both mark the default, and
                    // non-numeric text makes int.Parse throw.
                    if (int.Parse(map.MapNumber) == 1)
                        map.IsChecked = true;
                    MapRadioButton.Add(map);
                }
            }

            if (!string.IsNullOrWhiteSpace(ViewModel._configManager.GetConfig().LastChecked.MapName))
            {
                foreach (var map in MapRadioButton)
                {
                    map.IsChecked = false;
                    if (map.MapItem.Map == ViewModel._configManager.GetConfig().LastChecked.MapName)
                        map.IsChecked = true;
                }
            }
        });
    }

    /// <summary>
    /// Unlike the map list, each play is added in its own blocking UI-thread call, and the
    /// IsChecked changes that follow run on the calling thread. Play number 1 is checked by
    /// default; then a saved last play name, if set, unchecks all plays and rechecks the match.
    /// When the fetch fails, the restore loop runs over the cleared list.
    /// </summary>
    public void LoadPlayRadioButton()
    {
        Dispatcher.UIThread.Invoke(() => PlayRadioButton.Clear());
        if (HttpService.GetPlayList(ViewModel._configManager.GetConfig().Owner,this,out var playsList))
        {
            foreach (var play in playsList!)
            {
                Dispatcher.UIThread.Invoke(() => PlayRadioButton.Add(play));
            }

            // Invoke blocks until each add is done, so this loop sees every fetched play.
            foreach (var play in PlayRadioButton)
            {
                if (int.Parse(play.PlayNumber) == 1)
                    play.IsChecked = true;
            }
        }

        if (!string.IsNullOrWhiteSpace(ViewModel._configManager.GetConfig().LastChecked.PlayName))
        {
            foreach (var play in PlayRadioButton)
            {
                play.IsChecked = false;
                if (play.PlayItem.Play == ViewModel._configManager.GetConfig().LastChecked.PlayName)
                    play.IsChecked = true;
            }
        }
    }

    /// <summary>
    /// Needs one checked play and one checked map; if either is missing, or the fetch fails, the
    /// mode list is left empty. A mode is added once for each entry of its PlayType equal to the
    /// checked play's type.
    /// </summary>
    public void LoadModeCheckbox()
    {
        Dispatcher.UIThread.Invoke(() => ModeCheckbox.Clear());
        var play = PlayRadioButton.FirstOrDefault(x=>x.IsChecked);
        if (play != null)
        {
            var map = MapRadioButton.FirstOrDefault(x=>x.IsChecked);
            if (map != null)
            {
                var mapName = map.MapItem.Map;
                var playName = play.PlayItem.Play;
                if (HttpService.GetModeList(ViewModel._configManager.GetConfig().Owner, 
                        ViewModel.ToastManager,out var modesList))
                {
                    foreach (var mode in modesList!)
                    {
                        foreach (var type in mode.ModeItem.PlayType)
                        {
                            if (type == play.PlayItem.PlayType)
                            {
                                // Saved checks are restored only when both the checked map and the
                                // checked play equal the last ones saved; for any other pair, each
                                // mode keeps the IsChecked the server list gave it.
                                if (mapName == ViewModel._configManager.GetConfig().LastChecked.MapName
                                    && playName == ViewModel._configManager.GetConfig().LastChecked.PlayName)
                                {
                                    // FirstOrDefault returns null when no saved name equals the
                                    // mode name, so the match is exact and case-sensitive.
                                    if (ViewModel._configManager.GetConfig()
                                            .LastChecked.CheckBoxName
                                            .FirstOrDefault(x => x == mode.ModeItem.Mode)
                                        != null)
                                        mode.IsChecked = true;
                                }
                                Dispatcher.UIThread.Invoke(() => ModeCheckbox.Add(mode));
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Serves one client at a time: it reads until the client closes its end, and only the exact
    /// text DreadHunger triggers CreateServerCommand, and only when AutoCreateServer is on. The
    /// pipe is disposed after each message, and the next one is created after a ten-second pause.
    /// </summary>
    private void AutoCreateServerPipe()
    {
        var pipeName = "DHCreateServer";
        if (!File.Exists(PipePath))
        {
            while (true)
            {
                using (var pipeServer = new NamedPipeServerStream(pipeName))
                {
                    pipeServer.WaitForConnection();
                    using var reader = new StreamReader(pipeServer);
                    var message = reader.ReadToEnd();
                    if (message == "DreadHunger")
                    {
                        // This runs on the pipe thread, not the UI thread.
                        if(ViewModel._configManager.GetConfig().Theme.AutoCreateServer)
                            CreateServerCommand();
                    }
                }
                Thread.Sleep(10000); 
            }
        }
    }

    /// <summary>
    /// Without a bound card, this offers buy, bind or cancel, where buy and bind navigate to
    /// BuyCardViewModel and OptionsViewModel; with a card, it opens the settings dialog for this
    /// view model, which closes when the background is clicked.
    /// </summary>
    [RelayCommand]
    public void Setting()
    {
        if (ViewModel._configManager.GetConfig().CardInfo==null)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                ViewModel.DialogManager.CreateDialog()
                    .WithContent("当前功能需要绑定时长卡")
                    .WithActionButton("购买", _ =>
                    {
                        ViewModel._nav.RequestNavigation<BuyCardViewModel>();
                    }, true)
                    .WithActionButton("绑定", _ =>
                    {
                        ViewModel._nav.RequestNavigation<OptionsViewModel>();
                    }, true)
                    .WithActionButton("取消", _ =>
                    {
                    }, true)
                    .TryShow();
            });
            return;
        }
        ViewModel.DialogManager.CreateDialog()
            .WithViewModel(x => new SettingsViewModel(x,this))
            .Dismiss().ByClickingBackground()
            .TryShow();
    }
    
    /// <summary>
    /// Acts only when the box is now checked. Unchecking leaves Settings as it is, but
    /// CreateServerCommand ignores Settings while the box is clear. If the limit request fails, the
    /// box stays checked and nothing is shown.
    /// </summary>
    [RelayCommand]
    public void CustomSettings()
    {
        if (CustomSettingsChecked)
        {
            if (HttpService.GetCustomSettingsLimit(ViewModel._configManager.GetConfig().Owner,
                    out var customSettings))
            {
                // An Enable equal to 1 opens the dialog seeded with the saved settings and the
                // server's limits; its callback stores the result in Settings and in the config,
                // then saves it.
                if (customSettings!.Enable == 1)
                {
                    ViewModel.DialogManager.CreateDialog().WithViewModel(x =>
                            new CustomSettingsViewModel(x, ViewModel,
                                ViewModel._configManager.GetConfig().GameSettingsSaved, customSettings, y =>
                                {
                                    Settings = y;
                                    ViewModel._configManager.GetConfig().GameSettingsSaved = y;
                                    ViewModel._configManager.SaveGameSettings();
                                }))
                        .TryShow();
                }
                else
                {
                    ViewModel.ToastManager.CreateSimpleInfoToast()
                        .WithTitle("该功能未开启").Queue();
                    // Any other Enable value refuses the request and clears the box.
                    CustomSettingsChecked = false;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same card check and dialog as Setting.
    /// </summary>
    [RelayCommand]
    public void CreateServerCommand()
    {
        if (ViewModel._configManager.GetConfig().CardInfo==null)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                ViewModel.DialogManager.CreateDialog()
                    .WithContent("当前功能需要绑定时长卡")
                    .WithActionButton("购买", _ =>
                    {
                        ViewModel._nav.RequestNavigation<BuyCardViewModel>();
                    }, true)
                    .WithActionButton("绑定", _ =>
                    {
                        ViewModel._nav.RequestNavigation<OptionsViewModel>();
                    }, true)
                    .WithActionButton("取消", _ =>
                    {
                    }, true)
                    .TryShow();
            });
            return;
        }

        var map = MapRadioButton.FirstOrDefault(x=>x.IsChecked);
        var play = PlayRadioButton.FirstOrDefault(x=>x.IsChecked);

        // With no checked map or play, nothing is sent and IsBusy stays as it was.
        if (map != null && play != null)
        {
            // IsBusy is cleared again in CreateServer on both the success and the failure path.
            IsBusy = true;
            // LastChecked is changed in memory here, but it is written out only after a successful
            // create, through SaveLastChecked under code 0.
            ViewModel._configManager.GetConfig().LastChecked.PlayName = play.PlayItem.Play;
            
            var request = new CreateServerRequest();
            request["server"] = ViewModel._configManager.GetConfig().Theme.Server;
            request["maps"] = map.MapItem.Map;
            ViewModel._configManager.GetConfig().LastChecked.MapName = map.MapItem.Map;
            request["cardkey"] = ViewModel._configManager.GetConfig().CardInfo.Card;
            // Reset before refilling, so the saved mode names match exactly the modes checked now.
            ViewModel._configManager.GetConfig().LastChecked.CheckBoxName = [];
            // The play name and each checked mode name become keys with value 1, e.g. a checked
            // mode X adds request["X"] = 1.
            request[play.PlayItem.Play] = 1;
            
            var check = ModeCheckbox.Where(x => x.IsChecked).ToList();
            foreach (var checkbox in check)
            {
                ViewModel._configManager.GetConfig().LastChecked.CheckBoxName.Add(checkbox.ModeItem.Mode);
                request[checkbox.ModeItem.Mode] = 1;
            }

            // These values come from Settings, which the custom settings dialog callback sets; until
            // it has, none are sent.
            if (CustomSettingsChecked && Settings != null)
            {
                request["enable_custom_settings"] = 1;
                request["custom_settings_maxplayers"] = Settings.Maxplayers.Value;
                request["custom_settings_thralls"] = Settings.Thralls.Value;
                request["custom_settings_daysbeforeblizzard"] = Settings.Daysbeforeblizzard.Value;
                request["custom_settings_dayminutes"] = Settings.Dayminutes.Value;
                request["custom_settings_predatordamage"] = Settings.Predatordamage.Value;
                request["custom_settings_coldintensity"] = Settings.Coldintensity.Value;
                request["custom_settings_hungerrate"] = Settings.Hungerrate.Value;
                request["custom_settings_coalburnrate"] = Settings.Coalburnrate.Value;
            }

            // The request is built on the caller's thread; only the network call moves to a
            // background thread.
            new Thread(() => { CreateServer(request); }){IsBackground = true}.Start();
        }
    }

    /// <summary>
    /// Serializes the request with the source-generated context and posts it. When the post
    /// succeeds, the card status is refreshed before the code is examined, so the remaining time
    /// updates even when creation is refused. IsBusy is set here from the background thread.
    /// </summary>
    public void CreateServer(CreateServerRequest request)
    {
        if (HttpService.Create(JsonSerializer.Serialize(request, CreateServerRequestContext.Default.CreateServerRequest),
                ViewModel._configManager.GetConfig().Owner, out var response))
        {
            IsBusy = false;
            if (HttpService.GetCardStatus(ViewModel._configManager.GetConfig().CardInfo.Card,
                    ViewModel._configManager.GetConfig().Owner,
                    out var card) && card.Code == 0)
            {
                ViewModel._configManager.GetConfig().CardInfo.RemainingTime = card.RemainingTime.Value;
                ViewModel._configManager.GetConfig().CardInfo.CardIsActive =
                    card.IsActive == 1;
            }
            switch (response.Code)
            {
                //创建服务器成功
                case 0:
                {
                    // Code 0 records the game with the current time and the log preview link,
                    // saves the last choices, and sets ActiveVm to a new ServerControlViewModel
                    // holding the response and the current mode list.
                    ViewModel._configManager.GetConfig().AddOnlineGameHistory( new()
                        {
                            Time =  DateTime.Now,
                            Link = response.Dhs_log_preview
                        });
                    ViewModel._configManager.SaveLastChecked();
                    ViewModel.ActiveVm = new ServerControlViewModel(ViewModel, response,ModeCheckbox);
                    break;
                }
                // Code 1 shows the server's message with only a close button.
                case 1:
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        ViewModel.DialogManager.CreateDialog()
                            .WithContent(response.Message)
                            .WithActionButton("关闭", _ =>
                            {
                            }, true)
                            .TryShow();
                    });
                    break;
                }
                // Code 2 shows the message and offers to delete the card's server. Confirming
                // deletes it on a new thread, toasts the server's reply and, on code 0, refreshes
                // the card. Creation is not retried.
                case 2:
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        ViewModel.DialogManager.CreateDialog()
                            .WithContent(response.Message)
                            .WithActionButton("确认", _ =>
                            {
                                new Thread(() =>
                                {
                                    if (HttpService.DeleteServer(
                                            ViewModel._configManager.GetConfig().CardInfo.Card,
                                            ViewModel._configManager.GetConfig().Owner,
                                            out var responseV2))
                                    {
                                        Dispatcher.UIThread.InvokeAsync(() =>
                                        {
                                            ViewModel.ToastManager.CreateSimpleInfoToast()
                                                .WithTitle("通知")
                                                .WithContent(responseV2.Message)
                                                .Queue();
                                        });
                                        if (responseV2.Code == 0)
                                        {
                                            if (HttpService.GetCardStatus(
                                                    ViewModel._configManager.GetConfig().CardInfo.Card,
                                                    ViewModel._configManager.GetConfig().Owner,
                                                    out var cardV2) && cardV2.Code == 0)
                                            {
                                                ViewModel._configManager.GetConfig().CardInfo.RemainingTime =
                                                    cardV2.RemainingTime.Value;
                                                ViewModel._configManager.GetConfig().CardInfo.CardIsActive =
                                                    cardV2.IsActive == 1;
                                            }
                                        }
                                    }
                                }){IsBackground =true}.Start();
                            }, true)
                            .WithActionButton("取消", _ =>
                            {
                            }, true)
                            .TryShow();
                    });
                    break;
                }
                // Other codes give no feedback; IsBusy is already false.
                default:
                    break;
            }
        }
        else
        {
            // The post itself failed; the toast gives no reason.
            IsBusy = false;
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                ViewModel.ToastManager.CreateSimpleInfoToast()
                    .WithTitle("通知")
                    .WithContent("服务器创建失败")
                    .Queue();
            });
        }
    }
    
    
}
