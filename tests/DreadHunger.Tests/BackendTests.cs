using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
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

public class BackendTests : IClassFixture<BackendFixture>
{
    private readonly BackendFixture _backend;

    public BackendTests(BackendFixture backend)
    {
        _backend = backend;
        Environment.SetEnvironmentVariable(HttpService.ServerVariable, backend.Address);
    }

    [Fact]
    public void MapListHoldsTheDataFileEntries()
    {
        using var data = JsonDocument.Parse(File.ReadAllText(Path.Combine(BackendFixture.Root, "stubs", "Backend", "data", "maps.json")));

        Assert.True(HttpService.GetMapList(ChannelOwner.Cui, out var maps));

        var expected = data.RootElement.EnumerateObject().Select(x => (x.Name, x.Value.GetProperty("Map").GetString())).ToList();
        Assert.Equal(expected, maps!.Select(x => (x.MapNumber, x.MapItem.Map)).ToList());
    }

    [Fact]
    public void KeyOfAPaidOrderIsRefused()
    {
        var order = new OrderRequest { CardId = 1, PayId = 1, Contact = "12345678" };
        Assert.True(HttpService.BuyCard(order, out var bought));
        var pay = JsonSerializer.Deserialize(bought.Message, OrderPayInfoContext.Default.OrderPayInfo)!;
        Assert.True(HttpService.AutoGetCard(pay, out var unpaid));
        Assert.False(JsonSerializer.Deserialize(unpaid.Message, OrderResponseContext.Default.OrderResponse)!.OrderStatus);

        // Only the test's own call marks the order paid.
        using var client = new HttpClient();
        client.PostAsync($"{_backend.Address}test/orders/{pay.Out_trade_no}/paid", null).Result.EnsureSuccessStatusCode();
        Assert.True(HttpService.AutoGetCard(pay, out var paid));
        var key = JsonSerializer.Deserialize(paid.Message, OrderResponseContext.Default.OrderResponse)!.Card;

        Assert.True(HttpService.GetCardStatus(key, ChannelOwner.Cui, out var status));
        Assert.NotEqual(0, status.Code);
        Assert.Equal("卡密无效或已过期", status.Message);
    }

    [Fact]
    public void SentChatMessageComesBackAfterAnEarlierId()
    {
        Assert.True(HttpService.SendMessage(new Message { Nickname = "测试员", Content = "第一条" }, out var first));
        Assert.Equal(0, first.Code);
        Assert.True(HttpService.GetMessageList(0, out var all));
        var earlier = all.Last(x => x.Message == "第一条").Id;

        Assert.True(HttpService.SendMessage(new Message { Nickname = "测试员", Content = "第二条" }, out _));
        Assert.True(HttpService.GetMessageList(earlier, out var after));

        var message = Assert.Single(after);
        Assert.Equal(("测试员", "第二条"), (message.Nickname, message.Message));
        Assert.True(message.Id > earlier);
    }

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
