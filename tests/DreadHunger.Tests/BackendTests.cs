using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using DreadHunger.Models;
using DreadHunger.Services;
using Xunit;

namespace DreadHunger.Tests;

/// <summary>
/// Starts the server stand-in (stubs/Backend, built with the tests) on free loopback ports, in its test mode, and
/// points the program's HttpService at it.
/// </summary>
public class BackendFixture : IDisposable
{
    public static string Root { get; } = FindRoot();
    public string Address { get; }
    /// <summary>The port of the game's lobby route (HTTPS).</summary>
    public int HttpsPort { get; } = FreePort();
    private readonly Process _server;

    public BackendFixture() : this("") { }

    /// <param name="arguments">further options of the stand-in, such as --data or --version</param>
    protected BackendFixture(string arguments)
    {
        var port = FreePort();
        var dll = Path.Combine(Root, "stubs", "Backend", "bin", "Debug", "net10.0", "Backend.dll");
        _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port} --https-port {HttpsPort} --test {arguments}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        Address = $"http://127.0.0.1:{port}/";
        foreach (var listening in new[] { port, HttpsPort })
            SpinWait.SpinUntil(() =>
            {
                try { new TcpClient("127.0.0.1", listening).Dispose(); return true; }
                catch (SocketException) { Thread.Sleep(200); return false; }
            }, 20000);
        Environment.SetEnvironmentVariable(HttpService.ServerVariable, Address);
    }

    /// <summary>Another server stand-in, started with the given options.</summary>
    public static BackendFixture Start(string arguments) => new(arguments);

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "DreadHunger.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public virtual void Dispose()
    {
        _server.Kill();
        _server.WaitForExit();
        _server.Dispose();
    }
}

/// <summary>HttpService's error path: every call fails, and says so, when no server answers.</summary>
public class BackendTests
{
    [Fact]
    public void CallsReturnFalseWithoutAServer()
    {
        Environment.SetEnvironmentVariable(HttpService.ServerVariable, $"http://127.0.0.1:{BackendFixture.FreePort()}/");
        Assert.False(HttpService.GetAnnouncement(ChannelOwner.Cui, out _));
        Assert.False(HttpService.GetBytesByUrl(UrlService.GetUrlByChannelName("dhc", ChannelOwner.Cui), out _));

        Environment.SetEnvironmentVariable(HttpService.ServerVariable, null);
        Assert.False(HttpService.GetCardStatus("ABCDE12345", ChannelOwner.Cui, out _));
        Assert.Equal("", UrlService.GetUrlByChannelName("dhc", ChannelOwner.Cui));
    }
}
