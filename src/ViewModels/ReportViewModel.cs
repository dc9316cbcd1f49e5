/*
 * Turns saved game records, log files and a game settings file into the lists and actions of a
 * report and block page. FlushOnlineGames and FlushLocalGames each clear their collection and
 * refill it with at most 100 entries, newest first: one from the config's game histories, the
 * other from timestamped files in the configured log folder. LoadLocalPlayerInfo parses one log
 * file into name and EOSPlus id pairs for Players. CopyUserInfo and AddBlackList act on the bound
 * SelectedPlayerInfo and EOSPlus values. AddBlackList writes mute choices into the game's
 * VoipSettings.json through a dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using Material.Icons;
using SukiUI.Dialogs;
using SukiUI.Toasts;
namespace DreadHunger.ViewModels;

public partial class ReportViewModel : DemoPageBase
{
    /// <summary>
    /// Services handed in through the constructor and assigned once there; the methods below reach
    /// config, toasts, dialogs and the clipboard only through these.
    /// </summary>
    public readonly ConfigManager _configManager;
    public readonly PageNavigationService _nav;
    public readonly ISukiDialogManager _dialogManager;
    public readonly ISukiToastManager _toastManager;
    public readonly ClipboardService _clipboardService;
    /// <summary>
    /// The generated OnlineGames property is bound once and then cleared and refilled in place by
    /// FlushOnlineGames, so the collection instance itself never changes.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<OnlineGameHistoriesViewModel> _onlineGames = new();
    [ObservableProperty]
    private ObservableCollection<LocalGameHistoriesViewModel> _localGames = new();
    [ObservableProperty]
    private ObservableCollection<PlayerInfoViewModel> _players = new();
    [ObservableProperty]
    private string _name;
    /// <summary>
    /// Free-text EOSPlus id that AddBlackList checks against its id pattern before writing
    /// anything.
    /// </summary>
    [ObservableProperty]
    private string _EOSPlus;
    /// <summary>
    /// Read by CopyUserInfo; null means no player is selected and only a notice toast is shown.
    /// </summary>
    [ObservableProperty]
    private Player _selectedPlayerInfo;
    /// <summary>
    /// Passes the page title, icon, subtitle and a number to the page base class; the services are
    /// only stored.
    /// </summary>
    public ReportViewModel(PageNavigationService pageNavigationService,ISukiToastManager toastManager,ISukiDialogManager dialogManager,
    ClipboardService clipboardService,ConfigManager configManager) : base("日志系统", MaterialIconKind.AlertOutline, "举报 拉黑系统", 13)
    {
        _nav = pageNavigationService;
        _toastManager = toastManager;
        _dialogManager = dialogManager;
        _configManager = configManager;
        _clipboardService = clipboardService;
    }
    /// <summary>
    /// Rebuilds OnlineGames from the config's game histories, sorted by Time descending and cut to
    /// 100, so 150 stored games give the newest 100.
    /// </summary>
    public void FlushOnlineGames()
    {
        OnlineGames.Clear();
        // An empty history list leaves OnlineGames cleared and empty.
        if (_configManager.GetConfig().GameHistories.Count > 0)
        {
            foreach (var online in _configManager.GetConfig().GameHistories.OrderByDescending(x => x.Time).OrderByDescending(x => x.Time).Take(100))
            {
                OnlineGames.Add(new OnlineGameHistoriesViewModel(online));
            }
        }
        
    }
    /// <summary>
    /// Rebuilds LocalGames from files in the configured log folder whose names carry both a
    /// timestamp and an IPv4-like address.
    /// </summary>
    public void FlushLocalGames()
    {
        LocalGames.Clear();
        // A blank path or a folder that does not exist leaves LocalGames cleared and empty.
        if (!string.IsNullOrWhiteSpace(_configManager.GetConfig().LogFilePath))
        {
            if (Directory.Exists(_configManager.GetConfig().LogFilePath))
            {
                var GameHistories = new List<GameHistory>();
                // Directory.GetFiles lists only the folder's top level, not subfolders.
                var files = Directory.GetFiles(_configManager.GetConfig().LogFilePath);
                // Anchored at the start of the file name: four digits, a space, two digits, a
                // dash, two digits, a space, then two digit pairs around one character; the match
                // is parsed as yyyy MM-dd HH.mm.
                var re1 = @"^\d{4} \d{2}-\d{2} \d{2}.\d{2}";
                // Unanchored, so the first dotted group of four 1 to 3 digit numbers anywhere in
                // the name satisfies it; its value is only checked, never stored.
                var re2 = @"(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})";

                foreach (var item in files)
                {
                    Match match1 = Regex.Match(Path.GetFileNameWithoutExtension(item), re1);
                    Match match2 = Regex.Match(Path.GetFileNameWithoutExtension(item), re2);
                    if (match1.Success&&match2.Success)
                    {
                        
                        // Link holds the full file path, and Time holds the timestamp taken from
                        // the name, which is used for sorting.
                        GameHistories.Add(
                            new GameHistory
                            {
                                Link = item,
                                Time = DateTime.ParseExact(match1.Value, $"yyyy MM-dd HH.mm", System.Globalization.CultureInfo.InvariantCulture)
                            }
                        );
                    }
                }
                if (GameHistories.Count>0)
                {
                    // Only the 100 newest files by timestamp are shown, newest first.
                    foreach (var game in GameHistories.OrderByDescending(x=>x.Time).Take(100))
                    {
                        // Each item is given this view model along with its history entry.
                        LocalGames.Add(new LocalGameHistoriesViewModel(game, this));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Appends players parsed from one log file to Players. Players is not cleared here, so entries
    /// from earlier calls stay. File.ReadAllLines reads the whole file at once and throws if the
    /// path cannot be read.
    /// </summary>
    public void LoadLocalPlayerInfo(string FilePath)
    {
        List<Player> PlayerList = [];
        var contents = File.ReadAllLines(FilePath);
        foreach (var item in contents)
        {
            // For a line containing Name=Hunter userId: EOSPlus:abc123, the name group is Hunter
            // and userId is abc123. The id runs until the next space. Any spaces before userId
            // belong to the name group.
            var pattern = @"Name=(?<name>(.*?)\s*) userId: EOSPlus:(?<userId>[^ ]+)";

            Match match = Regex.Match(item, pattern);
            if (match.Success)
            {
                PlayerList.Add(new Player
                {
                    Name = match.Groups["name"].Value,
                    EOSPlus = match.Groups["userId"].Value
                });
            }
        }
        // Keeps only the first entry for each Name. FindIndex returns the first index with that
        // name, so a later line with the same name but a different id is dropped.
        PlayerList = PlayerList.Where((x, i) => PlayerList.FindIndex(z => z.Name == x.Name) == i).ToList();
        foreach (var item in PlayerList)
        {
            Players.Add(new PlayerInfoViewModel(item, this));
        }
        
    }
    /// <summary>
    /// RelayCommand generates CopyUserInfoCommand for binding.
    /// </summary>
    [RelayCommand]
    public void CopyUserInfo()
    {
        if (SelectedPlayerInfo == null)
        {
            _toastManager.CreateSimpleInfoToast()
                      .WithTitle("通知")
                      .WithContent("请先选择要复制信息的玩家")
                      .Queue();
            return;
        }
        // The clipboard text is the name and the EOSPlus id joined by one space.
        var info = SelectedPlayerInfo.Name + " " + SelectedPlayerInfo.EOSPlus;
        _clipboardService.CopyToClipboard(info);
        _toastManager.CreateSimpleInfoToast()
              .WithTitle("通知")
              .WithContent("复制成功")
              .Queue();
    }
    /// <summary>
    /// Each failed check below shows its own notice toast and returns without touching any file;
    /// the file is read and written only after every check passes.
    /// </summary>
    [RelayCommand]
    public void AddBlackList()
    {
       
        if (!string.IsNullOrWhiteSpace(EOSPlus))
        {
            // Seventeen digits, the literal _+_|, then 32 hex digits. Regex.Match is not anchored,
            // so the id may sit inside longer pasted text, and only the matched part becomes
            // ParticipantId.
            var pattern = @"\d{17}_\+_\|[0-9a-fA-F]{32}";
            var match = Regex.Match(EOSPlus, pattern);
            if (match.Success)
            {
                // The game's per-user VoIP settings file under the local application data folder;
                // it has to exist already, because this code never creates it.
                string VoipSettings = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DreadHunger", "Saved", "SaveData", "VoipSettings.json");
                if (File.Exists(VoipSettings))
                {
                    string jsonString = File.ReadAllText(VoipSettings);
                    try
                    {
                        // Resolves types through the source-generated VoipParticipantListContext
                        // and matches property names regardless of case when reading.
                        var options = new JsonSerializerOptions
                        {
                            TypeInfoResolver = VoipParticipantListContext.Default,
                            PropertyNameCaseInsensitive = true
                        };
                        var BlackList = JsonSerializer.Deserialize(jsonString, typeof(VoipParticipantList), options) as VoipParticipantList;
                        // The existing entry for this id, or null. The dialog buttons capture this
                        // entry and BlackList as they were when the dialog opened. Closing the
                        // dialog by clicking the background leaves the file unchanged.
                        var item = BlackList.VoipParticipants.FirstOrDefault(x => x.ParticipantId == match.Value);
                        // The red buttons set MuteSetting true, the yellow ones false; each sets
                        // VolumeSetting to 0 or 0.5, then rewrites the file.
                        _dialogManager.CreateDialog()
                            .WithTitle("请选择静音类型")
                            .WithActionButton("红色静音：0", _ =>
                            {
                                // Removing the old entry before adding the new one keeps a single
                                // entry per id. The replacement always goes to the end of the
                                // list.
                                if (item != null)
                                {
                                    BlackList.VoipParticipants.Remove(item);
                                }
                                BlackList.VoipParticipants.Add(new VoipParticipant
                                {
                                    ParticipantId = match.Value,
                                    MuteSetting = true,
                                    VolumeSetting = 0
                                });
                                var op = new JsonSerializerOptions
                                {
                                    TypeInfoResolver = VoipParticipantListContext.Default,
                                    PropertyNameCaseInsensitive = true,
                                    WriteIndented = true,
                                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                                };
                                var resultJson = JsonSerializer.Serialize(BlackList, typeof(VoipParticipantList), op);
                                // Replaces the whole settings file with the reserialized list.
                                File.WriteAllText(VoipSettings, resultJson);
                                _toastManager.CreateSimpleInfoToast()
                                    .WithTitle("通知")
                                    .WithContent("静音成功")
                                    .Queue();
                            }, true)
                            .WithActionButton("红色静音：50%", _ =>
                            {
                                // Same replace-and-rewrite steps as the first button, with the
                                // volume set to 0.5 instead of 0.
                                if (item != null)
                                {
                                    BlackList.VoipParticipants.Remove(item);
                                }
                                BlackList.VoipParticipants.Add(new VoipParticipant
                                {
                                    ParticipantId = match.Value,
                                    MuteSetting = true,
                                    VolumeSetting = 0.5
                                });
                                var op = new JsonSerializerOptions
                                {
                                    TypeInfoResolver = VoipParticipantListContext.Default,
                                    PropertyNameCaseInsensitive = true,
                                    WriteIndented = true,
                                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                                };
                                var resultJson = JsonSerializer.Serialize(BlackList, typeof(VoipParticipantList), op);
                                File.WriteAllText(VoipSettings, resultJson);
                                _toastManager.CreateSimpleInfoToast()
                                    .WithTitle("通知")
                                    .WithContent("静音成功")
                                    .Queue();
                            }, true)
                            .WithActionButton("黄色静音 0%", _ =>
                            {
                                // From here the buttons write MuteSetting false. Otherwise the
                                // steps match the red buttons.
                                if (item != null)
                                {
                                    BlackList.VoipParticipants.Remove(item);
                                }
                                BlackList.VoipParticipants.Add(new VoipParticipant
                                {
                                    ParticipantId = match.Value,
                                    MuteSetting = false,
                                    VolumeSetting = 0
                                });
                                var op = new JsonSerializerOptions
                                {
                                    TypeInfoResolver = VoipParticipantListContext.Default,
                                    PropertyNameCaseInsensitive = true,
                                    WriteIndented = true,
                                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                                };
                                var resultJson = JsonSerializer.Serialize(BlackList, typeof(VoipParticipantList), op);
                                File.WriteAllText(VoipSettings, resultJson);
                                _toastManager.CreateSimpleInfoToast()
                                    .WithTitle("通知")
                                    .WithContent("静音成功")
                                    .Queue();
                            }, true)
                            .WithActionButton("黄色静音 50%", _ =>
                            {
                                if (item != null)
                                {
                                    BlackList.VoipParticipants.Remove(item);
                                }
                                // Last variant: not muted, volume 0.5.
                                BlackList.VoipParticipants.Add(new VoipParticipant
                                {
                                    ParticipantId = match.Value,
                                    MuteSetting = false,
                                    VolumeSetting = 0.5
                                });
                                var op = new JsonSerializerOptions
                                {
                                    TypeInfoResolver = VoipParticipantListContext.Default,
                                    PropertyNameCaseInsensitive = true,
                                    WriteIndented = true,
                                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                                };
                                var resultJson = JsonSerializer.Serialize(BlackList, typeof(VoipParticipantList), op);
                                File.WriteAllText(VoipSettings, resultJson);
                                _toastManager.CreateSimpleInfoToast()
                                    .WithTitle("通知")
                                    .WithContent("静音成功")
                                    .Queue();
                            }, true)
                            .Dismiss().ByClickingBackground()
                            .TryShow();
                    }
                    catch (Exception ex)
                    {
                        
                    }
                }
                else
                {
                    // Reached when the settings file is missing. The toast asks the user to run
                    // the game once first.
                    _toastManager.CreateSimpleInfoToast()
                      .WithTitle("通知")
                      .WithContent("未找到本地配置文件 请先运行一次游戏")
                      .Queue();
                    return;
                }
            }
            else
            {
                // Reached when the EOSPlus text is not blank but contains no id matching the
                // pattern.
                _toastManager.CreateSimpleInfoToast()
                      .WithTitle("通知")
                      .WithContent("输入格式错误")
                      .Queue();
                return;
            }
        }
        else
        {
            // Reached when the EOSPlus text is null, empty or only whitespace.
            _toastManager.CreateSimpleInfoToast()
                      .WithTitle("通知")
                      .WithContent("请先选择要屏蔽的玩家 或者输入EOSPlusID")
                      .Queue();
            return;
        }
    }
}
public partial class RoomPlayerViewModel : ObservableObject
{
    /// <summary>
    /// Generated PlayerName property raises change notification. The constructor sets it through
    /// that property rather than the field.
    /// </summary>
    [ObservableProperty]
    private string _playerName;
    public RoomPlayerViewModel(string playerName)
    {
        PlayerName = playerName;
    }
}
