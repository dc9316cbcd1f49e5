/*
 * A background thread polls the sessions endpoint once a second while the shared
 * CreateServerViewModel stays active, and reads each reply line by line as text. Matching lines
 * set the player counts and add mode names, day labels and players, each only once. The lists are
 * appended to and never cleared, so entries persist across polls. Each player row opens that
 * player's Steam profile.
 */
using DreadHunger.Models;
using DreadHunger.Services;
using System.Runtime.InteropServices.JavaScript;
using SukiUI.Dialogs;

namespace DreadHunger.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Avalonia.Threading;

public partial class ServerSessionsViewModel : ObservableObject
{
    public CreateServerViewModel ViewModel { get; }

    /// <summary>
    /// ModeList and DayList are plain lists, so each addition replaces them with a new list; only a
    /// new reference makes the generated setter raise a change notification.
    /// </summary>
    [ObservableProperty] private List<string> modeList = [];

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(PlayerHeader))] private int mapPlayers;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(PlayerHeader))] private int inGamePlayers;

    /// <summary>
    /// The heading of the control panel's player list, e.g. "玩家 码头5 游戏内10".
    /// </summary>
    public string PlayerHeader => $"玩家 码头{MapPlayers} 游戏内{InGamePlayers}";

    [ObservableProperty] private List<string> dayList = [];

    [ObservableProperty] private ObservableCollection<SessionsPlayerViewModel> playerList = [];


    /// <summary>
    /// Only the control panel's inner CreateServerViewModel is kept; its config, toast and dialog
    /// managers and IsActive are used here.
    /// </summary>
    public ServerSessionsViewModel(ServerControlViewModel viewModel)
    {
        ViewModel = viewModel.ViewModel;
        // This loop polls once a second while the control panel is active; the match monitor clears
        // IsActive when the match ends.
        new Thread(() =>
        {
            // IsActive is read before each poll, so if it is already false no poll runs at all.
            while (ViewModel.IsActive)
            {
                ServerSessions();
                Thread.Sleep(1000);
            }
        })
        {
            IsBackground = true
        }.Start();
    }

    public void ServerSessions()
    {
        if (HttpService.Sessions(ViewModel._configManager.GetConfig().Owner,
                ViewModel.ToastManager,
                out var response))
        {
            try
            {
                using StreamReader sr = new StreamReader(new MemoryStream(response));

                string? buffer;
                // The checks below are independent, so one line can feed several of them.
                while ((buffer = sr.ReadLine()) != null)
                {
                    if (buffer.Contains("map players") && buffer.Contains("in-game players"))
                    {
                        // A line with "5/10" sets MapPlayers 5 and InGamePlayers 10. A line without
                        // such a pair leaves both as they are.
                        var match = Regex.Match(buffer, @"(\d+)/(\d+)");

                        if (match.Success)
                        {
                            MapPlayers = int.Parse(match.Groups[1].Value);
                            InGamePlayers = int.Parse(match.Groups[2].Value);
                        }
                    }

                    if (buffer.Contains("Mode"))
                    {
                        // Takes the first single-quoted text, e.g. a line reading Mode 'Hunt'
                        // yields Hunt.
                        var match = Regex.Match(buffer, @"'([^']+)'");
                        if (match.Success)
                        {
                            var modeName = match.Groups[1].Value;
                            if (!ModeList.Contains(modeName))
                                ModeList = [.. ModeList, modeName];
                        }
                    }

                    if (buffer.Contains("Day"))
                    {
                        // For a line like "Day 3: dawn", the split gives "3: dawn", and the text
                        // before the colon, trimmed, is "3".
                        var parts = buffer.Split(new[] { "Day " }, StringSplitOptions.None);
                        var dayStr = parts.Length > 1 ? parts[1].Split(':')[0].Trim() : null;
                        // A "Day null" label skips the rest of the line, including the player
                        // check below.
                        if (dayStr == "null")
                            continue;
                        if (dayStr != null && !DayList.Contains(dayStr))
                            DayList = [.. DayList, dayStr];
                    }

                    if (buffer.Contains("(PlayerName:") && buffer.Contains("PlayerID"))
                    {
                        var match = Regex.Match(buffer, @"\(PlayerName:([^,]+), PlayerID (\d+)\)");
                        if (match.Success)
                        {
                            var playerName = match.Groups[1].Value;
                            var playerId = match.Groups[2].Value;
                            // Players are matched by id only, so a later name for the same id is
                            // ignored; the lookup runs on the polling thread while the add is
                            // marshalled to the UI thread.
                            if (PlayerList.FirstOrDefault(x => x.PlayerId == playerId) == null)
                                Dispatcher.UIThread.Invoke(() => PlayerList.Add(
                                    new SessionsPlayerViewModel(playerName, playerId)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while reading, such as int.Parse overflowing on a very long
                // number, shows this dialog; polling continues, so a repeating error opens a
                // dialog on each poll.
                ViewModel.DialogManager.CreateDialog().WithContent($"Session接口异常\n{e}")
                    .WithActionButton("取消", x =>
                    {
                    }, true).TryShow();
            }
        }
    }
}

public partial class SessionsPlayerViewModel : ObservableObject
{
    [ObservableProperty] private string _playerName;

    [ObservableProperty] private string _playerId;

    public SessionsPlayerViewModel(string player, string playerId)
    {
        _playerName = player;
        _playerId = playerId;
    }
    
    [RelayCommand]
    public void PlayerClick()
    {
        UrlService.OpenUrl($"https://steamcommunity.com/profiles/{PlayerId}/");
    }
}
