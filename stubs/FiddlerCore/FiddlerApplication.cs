// Stand-in for FiddlerCore (not served): the start-up surface of a small intercepting HTTP/HTTPS proxy,
// written from the program's callers only (FiddlerApplication, the start-up settings builder, CONFIG).
namespace Fiddler;

public delegate void SessionStateHandler(Session oSession);

public static class FiddlerApplication
{
    private static readonly object Gate = new();
    private static ProxyServer? _proxy;

    // Raised before a request goes upstream.
    public static event SessionStateHandler? BeforeRequest;

    // Raised with the response (its body buffered when the session asked for it) before the client gets it.
    public static event SessionStateHandler? BeforeResponse;

    public static void Startup(FiddlerCoreStartupSettings settings)
    {
        lock (Gate)
        {
            _proxy?.Stop();
            _proxy = null;
            var proxy = new ProxyServer(settings);
            proxy.Start();
            _proxy = proxy;
        }
    }

    public static bool IsStarted()
    {
        lock (Gate) return _proxy != null;
    }

    public static void Shutdown()
    {
        lock (Gate)
        {
            _proxy?.Stop();
            _proxy = null;
        }
    }

    internal static void RaiseBeforeRequest(Session session) => Raise(BeforeRequest, session);

    internal static void RaiseBeforeResponse(Session session) => Raise(BeforeResponse, session);

    // A handler that throws does not stop the proxy or the other handlers.
    private static void Raise(SessionStateHandler? handlers, Session session)
    {
        if (handlers == null) return;
        foreach (SessionStateHandler handler in handlers.GetInvocationList())
        {
            try
            {
                handler(session);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"FiddlerCore stand-in: session handler failed: {ex.Message}");
            }
        }
    }
}

public static class CONFIG
{
    // When false, upstream connections use IPv4 addresses only.
    public static bool EnableIPv6 { get; set; } = true;

    // When false, an upstream certificate must validate, unless the host is a loopback host.
    public static bool IgnoreServerCertErrors { get; set; }
}

public sealed class FiddlerCoreStartupSettings
{
    internal ushort ListenPort { get; init; }
    internal bool RegisterAsSystemProxy { get; init; }
    internal bool DecryptSSL { get; init; }
    internal bool OptimizeThreadPool { get; init; }
}

public sealed class FiddlerCoreStartupSettingsBuilder
{
    private ushort _port;
    private bool _systemProxy, _decrypt, _threadPool;

    public FiddlerCoreStartupSettingsBuilder ListenOnPort(ushort port)
    {
        _port = port;
        return this;
    }

    public FiddlerCoreStartupSettingsBuilder RegisterAsSystemProxy()
    {
        _systemProxy = true;
        return this;
    }

    public FiddlerCoreStartupSettingsBuilder DecryptSSL()
    {
        _decrypt = true;
        return this;
    }

    public FiddlerCoreStartupSettingsBuilder OptimizeThreadPool()
    {
        _threadPool = true;
        return this;
    }

    public FiddlerCoreStartupSettings Build() => new()
    {
        ListenPort = _port,
        RegisterAsSystemProxy = _systemProxy,
        DecryptSSL = _decrypt,
        OptimizeThreadPool = _threadPool,
    };
}
