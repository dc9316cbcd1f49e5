/*
 * Runs a local FiddlerCore proxy that registers as the system proxy, decrypts HTTPS and rewrites
 * the game lobby's room-filter responses. Before returning that response to the client, it drops
 * rooms that are not ready or whose lobby name contains a user or system keyword, and shows the
 * remaining rooms in RoomList. Startup and Stop do their work on background threads, refuse to act
 * while UtilityTools.GetShippingProcess reports true, and post toasts and collection changes back
 * through the Avalonia dispatcher. User keywords are stored as a multi-string registry value, and
 * RepairNetwork clears the Windows proxy registry values by hand while the proxy is stopped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using Fiddler;
using Material.Icons;
using Microsoft.Win32;
using Material.Icons.Avalonia;
using SukiUI;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace DreadHunger.ViewModels;

public partial class FilterRoomViewModel : DemoPageBase
{
    [ObservableProperty]
    private bool _isRunning;
    [ObservableProperty]
    private bool _isStarted;

    /// <summary>
    /// Listening port picked by GetPort(9000) in Startup.
    /// </summary>
    [ObservableProperty]
    private ushort _nowPort;
    [ObservableProperty]
    private string _keyInput;

    /// <summary>
    /// User exclusion keywords; every change is mirrored to the registry by WriteToRegistry, and
    /// the Fiddler thread reads it through the UI dispatcher.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<KeyInfoViewModel> _keyList = new ObservableCollection<KeyInfoViewModel>();


    /// <summary>
    /// Filtered rooms from the latest lobby response, rebuilt on the UI thread each time one
    /// arrives.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<SessionsViewModel> _roomList = new ObservableCollection<SessionsViewModel>();

    [ObservableProperty]
    private ObservableCollection<SessionsPlayerViewModel> _players = new ObservableCollection<SessionsPlayerViewModel>();

    private readonly ConfigManager _configManager;
    private readonly PageNavigationService _nav;

    public ISukiToastManager ToastManager { get; }
    public ISukiDialogManager DialogManager { get; }
    /// <summary>
    /// Subkey under HKEY_CURRENT_USER that holds the "KeyList" multi-string value.
    /// </summary>
    public readonly string path = @"Software\DreadHungerTools";

    public FilterRoomViewModel(ISukiToastManager sukiToastManager, ISukiDialogManager sukiDialogManager, PageNavigationService nav, ConfigManager configManager)
        : base("房间加速", MaterialIconKind.ServerNetwork, "3:10001修复,大厅加速,广告过滤")
    {
        _configManager = configManager;
        _nav = nav;
        ToastManager = sukiToastManager;
        DialogManager = sukiDialogManager;
    }
    /// <summary>
    /// Extra exclusion keywords applied with the same case-insensitive substring test as KeyList,
    /// but not saved to the registry by this class.
    /// </summary>
    public List<string> SystemKeyList = new List<string>();

    [RelayCommand]
    public void ShowPlayer(SessionsViewModel sessionsViewModel)
    {
        // Players is bound to the UI, so it is rebuilt on the UI thread; any exception is
        // swallowed and leaves whatever was added so far.
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            try
            {
                Players.Clear();
                foreach (var item in sessionsViewModel.Session.Attributes.Members.Split(';'))
                {
                    // Members is split on ';' and each entry on ':'; an entry such as x:A:B
                    // becomes SessionsPlayerViewModel(B, A), while entries with fewer than three
                    // parts or a blank second or third part are skipped.
                    var itemsplit = item.Split(':');
                    if (itemsplit.Length >= 3 && !string.IsNullOrWhiteSpace(itemsplit[1]) && !string.IsNullOrWhiteSpace(itemsplit[2]))
                    {
                        Players.Add(new SessionsPlayerViewModel(itemsplit[2], itemsplit[1]));
                    }
                }
            }
            catch (Exception)
            {

            }
        });
    }
    [RelayCommand]
    public void Startup()
    {
        DialogManager.CreateDialog()
        .WithTitle("如果出现杀毒软件拦截 请点击 允许")
        .WithContent("如果出现30001故障 点击开启加速 登录游戏即可。游戏运行中请勿开启或关闭加速 如需关闭该功能，请先点击结束按钮，否则电脑无法上网。")
        .WithActionButton("确认",_ =>
        {
            // Certificate creation and proxy start-up block, so they run on a background thread
            // and report results through UI-thread toasts.
            new Thread(() =>
            {
                if (!UtilityTools.GetShippingProcess())
                {
                    try
                    {
                        // SSL decryption needs the Fiddler root certificate to exist and be
                        // trusted; if it does not, the proxy is never started.
                        if (InstallCertificate())
                        {
                            // Handlers are attached before Startup so the first proxied session
                            // already gets buffered and rewritten.
                            FiddlerApplication.BeforeRequest += FiddlerApplication_BeforeRequest;
                            FiddlerApplication.BeforeResponse += FiddlerApplication_BeforeResponse;
                            NowPort = GetPort(9000);
                            var builder = new FiddlerCoreStartupSettingsBuilder()
                                .ListenOnPort(NowPort)
                                .RegisterAsSystemProxy()
                                .DecryptSSL()
                                .OptimizeThreadPool()
                                .Build();
                            // These CONFIG values are set before FiddlerApplication.Startup so the
                            // new proxy instance runs with them.
                            CONFIG.EnableIPv6 = false;
                            CONFIG.IgnoreServerCertErrors = false;
                            FiddlerApplication.Startup(builder);
                            IsRunning = true;
                            _configManager.GetConfig().IsFilterRoom = true;
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("加速功能开启成功").Queue();
                            });
                            return;
                        }
                        else
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("证书检测失败 请关闭软件重试").Queue();
                            });
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(ex.Message).Queue();
                        });
                        return;
                    }
                }
                else
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("游戏运行中 无法启动服务").Queue();
                    });
                    return;
                }
            })
            { IsBackground = true }.Start();
        },true)

        .WithActionButton("取消",delegate { }, true)
        .TryShow();
    }
    [RelayCommand]
    public void Stop()
    {
        new Thread(() =>
        {
            try
            {
                // The game check only applies when the proxy is running; otherwise Stop just
                // resets the flags and reports that the service was not on.
                if (FiddlerApplication.IsStarted())
                {
                    if (UtilityTools.GetShippingProcess())
                    {
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("游戏运行中 无法关闭服务").Queue();
                        });
                        return;
                    }
                    // The proxy is shut down before the handlers are detached, so no session can
                    // reach a detached handler while the proxy is still running.
                    FiddlerApplication.Shutdown();
                    // The next start adds the handlers again.
                    FiddlerApplication.BeforeRequest -= FiddlerApplication_BeforeRequest;
                    FiddlerApplication.BeforeResponse -= FiddlerApplication_BeforeResponse;
                    IsRunning = false;
                    _configManager.GetConfig().IsFilterRoom = false;
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("加速服务已关闭").Queue();
                    });
                    return;
                }
                else
                {
                    IsRunning = false;
                    _configManager.GetConfig().IsFilterRoom = false;
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("加速服务未开启").Queue();
                    });
                }
                return;
            }
            catch (Exception ex)
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(ex.Message).Queue();
                });
                return;
            }
        })
        { IsBackground = true }.Start();
    }
    [RelayCommand]
    public void RepairNetwork()
    {
        DialogManager.CreateDialog()
        .WithTitle("本功能仅用于意外关闭加速器导致的无法上网")
        .WithContent("3：10001请使用 开启加速 功能 ，如果修复后不管用 请重启电脑")
        .WithActionButton("确认", _ =>
        {
            new Thread(() =>
            {
                #region 修复网络
                // The proxy registry values are only edited while Fiddler is stopped, because a
                // running proxy relies on them.
                if (FiddlerApplication.IsStarted())
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("请先关闭加速功能").Queue();
                    });
                    return;
                }
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true))
                    {
                        if (key != null)
                        {
                            string enableRegName = "ProxyEnable";
                            string serverRegName = "ProxyServer";

                            object proxyEnableValue = key.GetValue(enableRegName);
                            // ProxyEnable is cast to int, so a value stored as another type throws
                            // and is reported by the catch below.
                            if (proxyEnableValue != null && (int)proxyEnableValue == 1)
                            {
                                key.SetValue(enableRegName, 0);
                                // If ProxyServer is absent, this throws after ProxyEnable has
                                // already been set to 0, and the catch shows the exception
                                // message.
                                key.DeleteValue(serverRegName);
                                Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("代理设置已关闭").Queue();
                                });
                            }
                            else
                            {
                                Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("未检测到代理设置").Queue();
                                });
                            }
                        }
                        else
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                ToastManager.CreateSimpleInfoToast().WithTitle("注册表访问失败").WithContent("请到 设置中 搜索 代理 手动关闭").Queue();
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        ToastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(ex.Message).Queue();
                    });
                }
                #endregion
            })
            { IsBackground = true }.Start();
        }, true)
        .WithActionButton("取消", delegate { }, true)
        .TryShow();

    }
    [RelayCommand]
    public void AddKey()
    {
        try
        {
            // Blank or whitespace input is ignored; the key is trimmed, the box is cleared, and
            // the whole list is saved, with duplicates allowed.
            if (!string.IsNullOrWhiteSpace(KeyInput))
            {
                KeyList.Add(new KeyInfoViewModel(KeyInput.Trim(), this));
                KeyInput = "";
                WriteToRegistry();
            }
            return;
        }
        catch (Exception)
        {

        }
    }
    /// <summary>
    /// Removes the given entry and rewrites the saved list; any exception is swallowed.
    /// </summary>
    public void RemoveKey(KeyInfoViewModel keyInfoViewModel)
    {
        try
        {
            KeyList.Remove(keyInfoViewModel);
            WriteToRegistry();
            return;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Rewrites the whole KeyList as one REG_MULTI_SZ value; deleting first with
    /// throwOnMissingValue false also works on first use, and any registry error is swallowed.
    /// </summary>
    public void WriteToRegistry()
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                if (key != null)
                {
                    key.DeleteValue("KeyList", false);
                    key.SetValue("KeyList", KeyList.Select(x => x.KeyString).ToList().ToArray(), RegistryValueKind.MultiString);
                }
            }
        }
        catch (Exception)
        {

        }
    }
    /// <summary>
    /// Returns an empty list when the subkey is missing or the value is not a string array, so
    /// callers never get null.
    /// </summary>
    public List<string> ReadFromRegistry()
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
        {
            if (key == null) return new List<string>();
            if (key.GetValue("KeyList") is string[] keylist)
            {
                return new List<string>(keylist);
            }
            return new List<string>();
        }
    }
    /// <summary>
    /// With the defaults, start is 8000 and end is 10000, giving 9000 plus 8000..10000 without a
    /// second 9000, which is 2001 candidates.
    /// </summary>
    private ushort GetPort(ushort basePort = 9000, ushort range = 1000)
    {
        ushort start = (ushort)Math.Max(1024, basePort - range);
        ushort end = (ushort)Math.Min(65535, basePort + range);

        // 创建随机数生成器
        var random = new Random();

        // 将所有候选端口存储在列表中
        List<int> candidatePorts = new();
        candidatePorts.Add(basePort); // 确保基础端口在候选列表中

        // 添加范围内的所有端口
        for (ushort port = start; port <= end; port++)
        {
            if (port != basePort) // 避免重复添加基础端口
                candidatePorts.Add(port);
        }

        // 随机化端口顺序
        candidatePorts = candidatePorts.OrderBy(_ => random.Next()).ToList();

        // The list is shuffled, so the base port has no priority; the first candidate that binds
        // is returned, and 9876 is used without checking if none bind.
        foreach (var port in candidatePorts)
        {
            var _port = (ushort)port;
            if (IsPortAvailable(_port))
            {
                return _port;
            }
        }
        return 9876;
    }
    /// <summary>
    /// Binds a TcpListener on loopback and releases it at once; any failure to bind, or any other
    /// exception, counts as unavailable.
    /// </summary>
    private static bool IsPortAvailable(int port)
    {
        try
        {
            using (var listener = new TcpListener(IPAddress.Loopback, port))
            {
                listener.Start();
                listener.Stop();
                return true;
            }
        }
        catch (SocketException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }
    private void FiddlerApplication_BeforeRequest(Session oSession)
    {
        // Buffering holds the whole response until BeforeResponse has run, so its body can still
        // be replaced before the client receives it.
        oSession.bBufferResponse = true;
    }

    private void FiddlerApplication_BeforeResponse(Session oSession)
    {
        // Only HTTPS responses from the lobby filter endpoint are rewritten; all other traffic
        // passes through unchanged.
        if (oSession.fullUrl.Contains(@"/lobby/v1/DEPLOYMENT_ID_PLACEHOLDER/lobbies/filter") && oSession.isHTTPS)
        {
            try
            {
                // Clear and the later Add batch are queued to the same dispatcher in that order,
                // so the old rooms are gone before the new ones appear.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    RoomList.Clear();
                });

                // If parsing or any later step throws, the catch swallows it and the original
                // response body is sent unchanged.
                var sessionListResponse = JsonSerializer.Deserialize(oSession.GetResponseBodyAsString(), DreadHungerJsonContext.Default.SessionListResponse);
                if (sessionListResponse != null)
                {
                    // 创建HashSet来存储排除关键字，不区分大小写
                    var userKeys = Dispatcher.UIThread.Invoke(() => KeyList.Select(u => u.KeyString).ToList());

                    // Case-insensitive sets drop keywords that differ only by case; each lobby
                    // name is then tested by case-insensitive substring, so the key "ab" excludes
                    // a lobby named "xABy".
                    var excludedKeys = new HashSet<string>(userKeys, StringComparer.OrdinalIgnoreCase);
                    var systemkeys = new HashSet<string>(SystemKeyList, StringComparer.OrdinalIgnoreCase);

                    // 过滤会话数据
                    var sessionList = sessionListResponse.Sessions
                                                         .Where(session => session.Attributes.ListenServerReady &&
                                                                           !excludedKeys.Any(key => session.Attributes.LobbyName.Contains(key, StringComparison.OrdinalIgnoreCase))
                                                                           && !systemkeys.Any(key => session.Attributes.LobbyName.Contains(key, StringComparison.OrdinalIgnoreCase)))
                                                         .OrderByDescending(x => x.TotalPlayers)
                                                         .ToList();

                    // The rewritten response keeps only the filtered sessions, sorted by
                    // TotalPlayers from highest to lowest, with Count set to the filtered total.
                    SessionListResponse sessionListResponse1 = new()
                    {
                        Sessions = sessionList,
                        Count = sessionList.Count
                    };

                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        foreach (var item in sessionList)
                        {
                            RoomList.Add(new SessionsViewModel(item, this));
                        }
                    });

                    // Options are copied from the source-generated context so the new body uses
                    // the same JSON naming and converters as the parsed response.
                    var newJson = JsonSerializer.Serialize(sessionListResponse1, new JsonSerializerOptions(DreadHungerJsonContext.Default.Options));
                    oSession.utilSetResponseBody(newJson);
                }
            }
            catch (Exception)
            {

            }
        }
    }

    /// <summary>
    /// An existing root certificate is accepted without checking trust again; otherwise it must be
    /// both created and trusted, and failure at either step returns false.
    /// </summary>
    private bool InstallCertificate()
    {
        if (!CertMaker.rootCertExists())
        {
            if (!CertMaker.createRootCert()) return false;
            if (!CertMaker.trustRootCert()) return false;
        }
        return true;
    }
    /// <summary>
    /// Succeeds when no root certificate exists or when removing the generated certificates
    /// succeeds.
    /// </summary>
    private bool UninstallCertificate()
    {
        if (CertMaker.rootCertExists() && !CertMaker.removeFiddlerGeneratedCerts(true))
            return false;
        return true;
    }
}
