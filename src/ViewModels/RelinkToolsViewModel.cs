/*
 * Backs a reconnect page that sends the game client to a server picked in one of three ways: the
 * newest join found in the game's own log files, text typed by the user, or a row from a saved
 * server list. Each path that reaches a join hands an address string to UtilityTools.JoinGame on a
 * background thread, after the user confirms in a dialog. Results come back to the UI thread
 * through Dispatcher.UIThread.Invoke, as a toast on success or a dialog on failure. FlushLastGame
 * has to run before RelinkLastGame has an address to use, because it fills LastIP through
 * GetLogFile and then GetIpDictionary. Saved servers are held twice, as IpViewList for the view
 * and as LocalIpList in the config, and the add and delete commands change both.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;


namespace DreadHunger.ViewModels
{
    //一键联机视图模型
    public partial class RelinkToolsViewModel : DemoPageBase
    {
        /// <summary>
        /// Text read by LinkInputGame, which tries it as a room number first, then as an address
        /// with a port, then as a bare address.
        /// </summary>
        [ObservableProperty]
        private string _input = "";
        /// <summary>
        /// Address of the newest join found by FlushLastGame. It is empty until a scan finds one,
        /// and RelinkLastGame only shows a toast while it is blank or whitespace.
        /// </summary>
        [ObservableProperty]
        private string _lastIP = "";
        /// <summary>
        /// Local time of that join, set by FlushLastGame using the pattern "yyyy MM-dd HH.mm".
        /// </summary>
        [ObservableProperty]
        private string _LastDate = "";
        public readonly ConfigManager _configManager;
        public readonly PageNavigationService _nav;
        /// <summary>
        /// True only after a scan has found a join. FlushLastGame clears it at the start of every
        /// scan.
        /// </summary>
        [ObservableProperty]
        private bool _canRelink = false;
        /// <summary>
        /// Keeps FlushLastGame from running two scans at once. It is true from the moment a scan
        /// starts until its worker thread ends.
        /// </summary>
        [ObservableProperty]
        private bool _isFlushing = false;
        [ObservableProperty]
        private ObservableCollection<IpInfoViewModel> _ipViewList = new ObservableCollection<IpInfoViewModel>();
        public ISukiDialogManager DialogManager { get; }
        public ISukiToastManager ToastManager { get; }
        /// <summary>
        /// Only stores the injected services and loads no state here, so LastIP is empty and
        /// IpViewList has no rows until a scan or a command fills them.
        /// </summary>
        public RelinkToolsViewModel(PageNavigationService nav, ConfigManager configManager, ISukiDialogManager dialogManager, ISukiToastManager toastManager) : base("一键重连", Material.Icons.MaterialIconKind.LanConnect, "一键连回上次战局【会卡麦】", 9)
        {
            _configManager = configManager;
            DialogManager = dialogManager;
            ToastManager = toastManager;
            _nav = nav;

        }
        //重连上次战局
        [RelayCommand]
        public void RelinkLastGame()
        {
            // A blank LastIP means no scan has found a join yet, so only a toast is shown.
            if (!string.IsNullOrWhiteSpace(LastIP))
            {
                // The dialog says the game state can't be checked. Confirming starts the join
                // attempt, and cancelling just closes it.
                DialogManager.CreateDialog()
                    .WithTitle("点击确认尝试进入游戏")
                    .WithContent("无法判断当前战局状态")
                    .WithActionButton("确认", a =>
                     {
                         // The join runs off the UI thread so the UI stays responsive.
                         // IsBackground lets the process exit while the attempt is still running.
                         var thread = new Thread(() =>
                         {
                             // JoinGame reports success or failure and puts a message in Result.
                             // Both outcomes are sent back with Dispatcher.UIThread.Invoke, so the
                             // toast and dialog managers are only used on the UI thread.
                             if (UtilityTools.JoinGame(_configManager, LastIP, out string Result))
                             {
                                 Dispatcher.UIThread.Invoke(() =>
                                 {
                                     ToastManager.CreateSimpleInfoToast()
                                    .WithTitle("通知")
                                   .WithContent(Result)
                                      .Queue();
                                 });
                             }
                             else
                             {
                                 // On failure the message becomes the title of a dialog that has a
                                 // single close button.
                                 Dispatcher.UIThread.Invoke(() =>
                                 {
                                     DialogManager.CreateDialog()
                                     .WithTitle(Result)
                                      .WithActionButton("关闭", _ => { }, true)
                                      .TryShow();
                                 });

                            }
                        })
                         { IsBackground = true };
                         thread.Start();
                     }, true)
                    .WithActionButton("取消", _ => { }, true)
                     .TryShow();
            }
            else
            {
                ToastManager.CreateSimpleInfoToast()
                        .WithTitle("通知")
                       .WithContent("没有可以重连的战局")
                          .Queue();
            }
        }
        //手动房间码进服
        [RelayCommand]
        public void LinkInputGame()
        {
            // All the parsing runs on a worker thread, because the room-number branch calls
            // HttpService.GetIpByRoomId. Every dialog or toast is then posted back to the UI
            // thread.
            var thread = new Thread(() =>
            {
                // Empty or whitespace input does nothing at all, not even a toast.
                if (!string.IsNullOrWhiteSpace(Input))
                {
                    //是数字就是房间号
                    if (int.TryParse(Input, out int JoinId))
                    {

                        if (HttpService.GetIpByRoomId(JoinId, _configManager.GetConfig().Owner, out RoomIp roomIp))
                        {
                            // Code 0 means the lookup found a server. Its Message becomes the
                            // dialog title and its Ip is passed unchanged to JoinGame. Any other
                            // code shows Message as a toast instead.
                            if (roomIp.Code == 0)
                            {
                                Dispatcher.UIThread.Invoke(() =>
                                {
                                    DialogManager.CreateDialog()
                                   .WithTitle(roomIp.Message)
                                   .WithActionButton("进入", a =>
                                   {
                                       // The "enter" button runs on the UI thread, so the join is
                                       // moved onto a new background thread again.
                                       var thread = new Thread(() =>
                                       {
                                           if (UtilityTools.JoinGame(_configManager, roomIp.Ip, out string Result))
                                           {
                                               Dispatcher.UIThread.Invoke(() =>
                                               {
                                                   ToastManager.CreateSimpleInfoToast()
                                                  .WithTitle("通知")
                                                 .WithContent(Result)
                                                    .Queue();
                                               });
                                           }
                                           else
                                           {
                                               Dispatcher.UIThread.Invoke(() =>
                                               {
                                                   DialogManager.CreateDialog()
                                                   .WithTitle(Result)
                                                    .WithActionButton("关闭", _ => { }, true)
                                                    .TryShow();
                                               });

                                           }
                                       })
                                       { IsBackground = true };
                                       thread.Start();
                                   }, true)
                                   .WithActionButton("取消", _ => { }, true)
                                   .TryShow();
                                });
                            }
                            else
                            {
                                Dispatcher.UIThread.Invoke(() =>
                                {
                                    ToastManager.CreateSimpleInfoToast()
                               .WithTitle("通知")
                              .WithContent(roomIp.Message)
                                 .Queue();
                                });
                            }
                        }
                    }
                    else
                    {
                        //处理ip
                        string regex = @"\b(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\D(\d{1,5})\b";
                        Match match = Regex.Match(Input, regex);
                        if (match.Success)
                        {
                            // The ip and port are joined again with a colon, so JoinGame gets
                            // "ip:port" whatever separator was typed.
                            string ip = match.Groups[1].Value;
                            string port = match.Groups[2].Value;
                            Dispatcher.UIThread.Invoke(() =>
                                   {
                                       DialogManager.CreateDialog()
                                      .WithTitle("点击确认进入服务器")
                                      .WithContent(ip + ":" + port)
                                      .WithActionButton("确认", a =>
                                      {
                                          var thread = new Thread(() =>
                                          {
                                              if (UtilityTools.JoinGame(_configManager, ip + ":" + port, out string Result))
                                              {
                                                  Dispatcher.UIThread.Invoke(() =>
                                                  {
                                                      ToastManager.CreateSimpleInfoToast()
                                                     .WithTitle("通知")
                                                    .WithContent(Result)
                                                       .Queue();
                                                  });
                                              }
                                              else
                                              {
                                                  Dispatcher.UIThread.Invoke(() =>
                                                  {
                                                      DialogManager.CreateDialog()
                                                      .WithTitle(Result)
                                                       .WithActionButton("关闭", _ => { }, true)
                                                       .TryShow();
                                                  });

                                              }
                                          })
                                          { IsBackground = true };
                                          thread.Start();
                                      }, true)
                                      .WithActionButton("取消", _ => { }, true)
                                      .TryShow();
                                   });
                        }
                        else if (IPAddress.TryParse(Input, out IPAddress? IP))
                        {
                            Dispatcher.UIThread.Invoke(() =>
                            {
                                DialogManager.CreateDialog()
                               .WithTitle("点击确认进入服务器")
                               .WithContent(IP.ToString() + ":7777")
                               .WithActionButton("确认", a =>
                               {
                                   var thread = new Thread(() =>
                                   {
                                       if (UtilityTools.JoinGame(_configManager, IP.ToString() + ":7777", out string Result))
                                       {
                                           Dispatcher.UIThread.Invoke(() =>
                                           {
                                               ToastManager.CreateSimpleInfoToast()
                                              .WithTitle("通知")
                                             .WithContent(Result)
                                                .Queue();
                                           });
                                       }
                                       else
                                       {
                                           Dispatcher.UIThread.Invoke(() =>
                                           {
                                               DialogManager.CreateDialog()
                                               .WithTitle(Result)
                                                .WithActionButton("关闭", _ => { }, true)
                                                .TryShow();
                                           });

                                       }
                                   })
                                   { IsBackground = true };
                                   thread.Start();
                               }, true)
                               .WithActionButton("取消", _ => { }, true)
                               .TryShow();
                            });

                        }
                        else
                        {
                            //其他文本


                            Dispatcher.UIThread.Invoke(() =>
                            {
                                // Any other text, such as a host name, ends with a toast that
                                // gives the accepted formats.
                                ToastManager.CreateSimpleInfoToast()
                                                .WithTitle("通知")
                                               .WithContent("未识别格式  请使用房间号 或者 ip：端口")
                                                  .Queue();
                            });
                        }
                    }
                }
            })
            { IsBackground = true };
            // Starts the parse thread, so the command returns at once.
            thread.Start();

        }
        //连接保存过的IP
        [RelayCommand]
        public void JoinSavedIP()
        {
            // If several rows are checked, only the first one is used.
            var selected = IpViewList.FirstOrDefault(x => x.IsChecked == true);
            if (selected != null)
            {
                // The dialog shows the row's Name. The join address is built from its Ip and Port
                // joined with a colon.
                DialogManager.CreateDialog()
                            .WithTitle("点击确认进入服务器")
                            .WithContent(selected.Name)
                            .WithActionButton("确认", a =>
                            {
                                var thread = new Thread(() =>
                                {
                                    if (UtilityTools.JoinGame(_configManager, selected.Ip + ":" + selected.Port, out string Result))
                                    {
                                        Dispatcher.UIThread.Invoke(() =>
                                        {
                                            ToastManager.CreateSimpleInfoToast()
                                           .WithTitle("通知")
                                          .WithContent(Result)
                                             .Queue();
                                        });
                                    }
                                    else
                                    {
                                        Dispatcher.UIThread.Invoke(() =>
                                        {
                                            DialogManager.CreateDialog()
                                            .WithTitle(Result)
                                             .WithActionButton("关闭", _ => { }, true)
                                             .TryShow();
                                        });

                                    }
                                })
                                { IsBackground = true };
                                thread.Start();
                            }, true)
                            .WithActionButton("取消", _ => { }, true)
                            .TryShow();

            }
            else
            {
                ToastManager.CreateSimpleInfoToast()
                               .WithTitle("通知")
                              .WithContent("请选择一个已经保存的游戏服务器")
                                 .Queue();
            }

        }
        //删除保存的IP
        [RelayCommand]
        public void DeleteSavedIP()
        {
            // Uses the same selection rule as JoinSavedIP.
            var selected = IpViewList.FirstOrDefault(x => x.IsChecked == true);
            if (selected != null)
            {
                // The row leaves the view before the config is touched, so it is already gone from
                // the list if the config step below throws.
                IpViewList.Remove(selected);
                try
                {
                    // Finds the config entry by IP and by Port parsed to int. If several entries
                    // match, only the first is removed, and if none match nothing is saved. A
                    // non-numeric Port makes int.Parse throw, and the empty catch below swallows
                    // that along with any save error.
                    var ip = _configManager.GetConfig().LocalIpList.FirstOrDefault(x => x.IP == selected.Ip && x.Port == int.Parse(selected.Port));
                    if (ip != null)
                    {
                        _configManager.GetConfig().LocalIpList.Remove(ip);
                        // Writes the changed LocalIpList. This runs only when an entry was
                        // actually removed.
                        _configManager.SaveIPListConfig();
                    }
                }
                catch (Exception)
                {

                }
            }
            else
            {
                ToastManager.CreateSimpleInfoToast()
                               .WithTitle("通知")
                              .WithContent("请选择要删除的游戏服务器")
                                 .Queue();
            }
        }
        //保存IP
        [RelayCommand]
        public void AppSavedIP()
        {
            // Opens an AddIpViewModel dialog that can be closed by clicking outside it. The lambda
            // passed in is its result callback.
            DialogManager.CreateDialog()
      .WithViewModel(x => new AddIpViewModel(x, (a, b, c) =>
      {
          // When a is true, b is used as the IP and c as the port. c goes through int.Parse, so a
          // non-numeric value throws inside the callback.
          if (a == true)
          {
              var newIp = new IpPortData()
              {
                  IP = b,
                  Port = int.Parse(c)
              };
              // The config list is updated first, then saved, and then a view row is built from
              // the same IpPortData, so the two lists stay in step.
              _configManager.GetConfig().LocalIpList.Add(newIp);
              _configManager.SaveIPListConfig();
              IpViewList.Add(new IpInfoViewModel(newIp));
          }
          else
          {
              // A false flag saves nothing and only shows a toast.
              ToastManager.CreateSimpleInfoToast()
                               .WithTitle("通知")
                              .WithContent("保存失败 ip或端口格式错误")
                                 .Queue();
          }
      }))
      .Dismiss().ByClickingBackground()
      .TryShow();
        }
        //刷新上一战局ip
        [RelayCommand]
        public void FlushLastGame()
        {

            // The check and set happen on the calling thread before the worker starts, so a second
            // press during a scan returns at once.
            if (IsFlushing)
                return;
            IsFlushing = true;
            var thread = new Thread(() =>
            {
                // CanRelink stays false for the whole scan and comes back true only if a join is
                // found. If none is found, LastIP and LastDate keep their previous values.
                CanRelink = false;
                // Because of the &&, GetIpDictionary runs only when GetLogFile found at least one
                // recent file.
                if (GetLogFile(out List<string> fileList) && GetIpDictionary(fileList, out SortedDictionary<DateTime, string> ipDictionary))
                {
                    // The dictionary is sorted by time, so its last pair is the newest join. A
                    // null Value would come only from the default pair of an empty dictionary, and
                    // a true result from GetIpDictionary already rules that out.
                    var lastData = ipDictionary.LastOrDefault();
                    if (lastData.Value != null)
                    {
                        CanRelink = true;
                        LastIP = lastData.Value;
                        LastDate = lastData.Key.ToString("yyyy MM-dd HH.mm");
                    }
                }
                // Clears the guard at the end of the thread so a later press can start a new scan.
                IsFlushing = false;
            })
            { IsBackground = true };
            thread.Start();


        }
        //获取上一战局日志文件
        private bool GetLogFile(out List<string> fileList)
        {
            fileList = new List<string>();
            // Logs are looked for under LocalApplicationData\DreadHunger\Saved\Logs, including
            // subfolders.
            string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DreadHunger", "Saved", "Logs");
            if (Directory.Exists(localPath))
            {

                string extension = ".log";
                DateTime currentTime = DateTime.Now;
                // Only files last written less than 145 minutes ago count. For example, a log
                // written 120 minutes ago is kept, and one written 180 minutes ago is skipped.
                TimeSpan timeThreshold = TimeSpan.FromMinutes(145);
                fileList = Directory.GetFiles(localPath, "*" + extension, SearchOption.AllDirectories)
                .Where(x => currentTime - File.GetLastWriteTime(x) < timeThreshold)
                .ToList();
            }
            // A missing folder and a folder with no recent files both give an empty list and
            // false.
            return fileList.Count > 0;
        }
        //获取日志文件里的ip记录
        private bool GetIpDictionary(List<string> FileList, out SortedDictionary<DateTime, string> keyValuePairs)
        {
            string IpRegex = @"\b(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\D(\d{1,5})\b";
            // Matches timestamps of the form yyyy.MM.dd-HH.mm.ss, four digits then five two-digit
            // fields, which ParseExact below reads with the same layout.
            string DateRegex = @"(\d{4})\.(\d{2})\.(\d{2})-(\d{2})\.(\d{2})\.(\d{2})";
            keyValuePairs = new SortedDictionary<DateTime, string>();
            foreach (string filePath in FileList)
            {
                // A file that disappears between listing and reading is skipped.
                if (File.Exists(filePath))
                {
                    FileInfo fileInfo = new FileInfo(filePath);

                    // 获取文件大小（字节）
                    long fileSizeInBytes = fileInfo.Length;

                    // 将文件大小转换为人类可读的格式
                    if (fileSizeInBytes > 1073741824)
                    {
                        // 1073741824 bytes is 1 GiB, so a 1.5 GiB log shows as "1.50". This is
                        // only a warning, and the file is still read line by line below.
                        double fileSizeInGB = (double)fileSizeInBytes / 1073741824;
                        Dispatcher.UIThread.Invoke(() =>
                        {
                            ToastManager.CreateSimpleInfoToast()
                                            .WithTitle("通知")
                                           .WithContent("检测到超大日志文件 文件大小：" + fileSizeInGB.ToString("F2") + "GB 建议稍后在设置中选择清空日志")
                                              .Queue();
                        });
                    }

                    using FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using StreamReader reader = new StreamReader(fileStream);
                    // FileShare.ReadWrite lets the log be opened while another process still
                    // writes to it. Reading one line at a time keeps large files from being loaded
                    // whole.
                    string? line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only lines containing "SendInitialJoin" are checked, and the address and
                        // the timestamp must both be on that same line.
                        if (line.Contains("SendInitialJoin"))
                        {
                            Match matchIp = Regex.Match(line, IpRegex);
                            Match matchDate = Regex.Match(line, DateRegex);
                            if (matchIp.Success && matchDate.Success)
                            {
                                try
                                {
                                    // The parsed time has no kind, so ToLocalTime treats it as UTC
                                    // and converts it to local time. Add throws on a repeated
                                    // timestamp, so the first address seen for that second is
                                    // kept. The catch also swallows impossible dates such as month
                                    // 13.
                                    keyValuePairs.Add(DateTime.ParseExact(matchDate.Value, "yyyy.MM.dd-HH.mm.ss", CultureInfo.InvariantCulture).ToLocalTime(), matchIp.Value);
                                }
                                catch (Exception)
                                {

                                }
                            }

                        }
                    }
                }

            }
            // Returns true if at least one join was recorded across all the files.
            return keyValuePairs.Count > 0;
        }




    }
}
