// Stand-in for the program's own server (its real host can't be had): answers every route that the program's
// HttpService and UrlService call, from the files under data/ (see data/README.md).
//   dotnet Backend.dll --port 5080 [--https-port 5081] [--version 2.4] [--test] [--data DIR]
// Licence calls (anything that carries a card key) are always refused; billing answers unpaid, and only with --test
// may a test mark an order paid (the key it yields is refused all the same). Chat is kept in memory.
// The game's lobby-filter query is answered over HTTPS on --https-port with a self-signed certificate made at start.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

var config = new Dictionary<string, string?>();
for (var i = 0; i < args.Length; i++)
{
    var name = args[i].TrimStart('-');
    config[name] = name == "test" ? "" : i + 1 < args.Length ? args[++i] : null;
}
var builder = WebApplication.CreateBuilder();
var port = int.Parse(config.GetValueOrDefault("port") ?? throw new ArgumentException("--port is required"));
var httpsPort = int.Parse(config.GetValueOrDefault("https-port") ?? (port + 1).ToString());
var version = config.GetValueOrDefault("version");
var testMode = config.ContainsKey("test");
var dataDir = Path.GetFullPath(config.GetValueOrDefault("data") ?? Path.Combine(AppContext.BaseDirectory, "data"));
var standInRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
var dhcDir = Path.Combine(standInRoot, "Game", "Dhc", "bin", "Debug", "net10.0");
var updaterFile = Path.Combine(standInRoot, "Game", "update.sh");
var baseUrl = $"http://127.0.0.1:{port}/";

var certificate = MakeCertificate();

builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Loopback, port);
    k.Listen(IPAddress.Loopback, httpsPort, l => l.UseHttps(certificate));
});
var app = builder.Build();

var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
string Data(string name) => File.ReadAllText(Path.Combine(dataDir, name)).Replace("{base}", baseUrl);
IResult JsonText(string text) => Results.Text(text, "application/json; charset=utf-8");
IResult Reply(int code, string message) => Results.Json(new { Code = code, Message = message }, json);
const string Refused = "卡密无效或已过期";

// Files: covers, mod pak/sig and patch files under data/files; the channel downloads of UrlService.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(dataDir, "files")),
    RequestPath = "/files",
    ServeUnknownFileTypes = true,
});
var dhcZip = MakeDhcZip();
app.MapGet("/download/{channel}", (string channel) => channel switch
{
    "dhc" when dhcZip is not null => Results.File(dhcZip, "application/zip", "dhc.zip"),
    "Update" when File.Exists(updaterFile) => Results.File(File.ReadAllBytes(updaterFile), "application/octet-stream", "Update.exe"),
    "PatchBase" => Results.File(Path.Combine(dataDir, "files", "Win64.zip"), "application/zip"),
    "Frida" => Results.File(Path.Combine(dataDir, "files", "frida.dll"), "application/octet-stream"),
    _ => Results.NotFound(),
});

// Announcement and version.
app.MapGet("/api/announcement", () => Reply(0, Data("announcement.txt").Trim()));
app.MapGet("/api/version", () =>
{
    var node = JsonNode.Parse(Data("version.json"))!;
    if (version is not null) node["Version"] = version;
    return JsonText(node.ToJsonString(json));
});

// Licence: every card key is refused.
app.MapPost("/api/card/status", () => Reply(1, Refused));
app.MapPost("/api/card/participant", () => Reply(1, Refused));
app.MapPost("/api/card/announcement", () => Reply(1, Refused));

// Billing: catalogue from data, orders stay unpaid unless a test marks them paid.
var orders = new ConcurrentDictionary<string, Order>();
var orderCount = 0;
app.MapGet("/api/billing/cards", () => Reply(0, Data("cards.json")));
app.MapPost("/api/billing/order", (JsonElement body) =>
{
    var cards = JsonNode.Parse(Data("cards.json"))!;
    var cardId = Int(body, "CardId");
    var payId = Int(body, "PayId");
    if (Str(body, "Card") is { Length: > 0 } || (body.TryGetProperty("HasCard", out var has) && has.ValueKind == JsonValueKind.True))
        return Reply(1, Refused);
    if (cards["CardList"]!.AsArray().All(x => (int)x!["ID"]! != cardId)) return Reply(1, "套餐不存在");
    if (cards["PayChannelList"]!.AsArray().All(x => (int)x!["Id"]! != payId)) return Reply(1, "支付通道不存在");
    if (string.IsNullOrWhiteSpace(Str(body, "Contact"))) return Reply(1, "请填写联系方式");
    var number = $"{DateTime.Now:yyyyMMddHHmmss}{Interlocked.Increment(ref orderCount):D4}";
    orders[number] = new Order { Contact = Str(body, "Contact")!.Trim() };
    var pay = new { RequestTime = DateTimeOffset.Now.ToUnixTimeMilliseconds(), Out_trade_no = number, PayGateway = $"{baseUrl}pay/{number}" };
    return Reply(0, JsonSerializer.Serialize(pay, json));
});
app.MapPost("/api/billing/order/status", (JsonElement body) =>
{
    if (!orders.TryGetValue(Str(body, "Out_trade_no") ?? "", out var order)) return Reply(1, "订单不存在");
    var state = new { TradeStatus = true, OrderStatus = order.Key is not null, Card = order.Key, Message = order.Key is null ? "订单未支付" : "支付成功" };
    return Reply(0, JsonSerializer.Serialize(state, json));
});
// The 自助提卡 lookup: an order is found by any two of its contact, its order number and its payment's trade number.
app.MapPost("/api/billing/sold", (JsonElement body) =>
{
    var numbers = new[] { Str(body, "Out_trade_no")?.Trim(), Str(body, "PayChannelNo")?.Trim() };
    var contact = Str(body, "Contact")?.Trim();
    var order = orders.Where(x => (contact == x.Value.Contact ? 1 : 0) + (numbers.Contains(x.Key) ? 1 : 0)
        + (x.Value.TradeNo is not null && numbers.Contains(x.Value.TradeNo) ? 1 : 0) >= 2).Select(x => x.Value).FirstOrDefault();
    return order is null ? Reply(1, "未查询到已售卡密") : order.Key is null ? Reply(1, "订单未支付") : Reply(0, order.Key);
});
app.MapGet("/pay/{number}", (string number) =>
    Results.Text(orders.ContainsKey(number) ? $"订单 {number}：未支付（支付服务的替身，不收款）" : "订单不存在"));
if (testMode)
{
    // Only a test's own call: marks an order paid. The key it yields is refused by the licence routes all the same.
    app.MapPost("/test/orders/{number}/paid", (string number) =>
    {
        if (!orders.TryGetValue(number, out var order)) return Reply(1, "订单不存在");
        order.Key ??= Convert.ToHexString(RandomNumberGenerator.GetBytes(10));
        order.TradeNo ??= "T" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
        return Reply(0, order.Key);
    });
}

// Chat, in memory.
var messages = new List<ChatLine>();
var nextId = 0;
string? NameError(string? name) =>
    string.IsNullOrWhiteSpace(name) ? "昵称不能为空" : name.Trim().Length > 16 ? "昵称不能超过16个字符" : null;
app.MapPost("/api/chat/name", async (HttpRequest request) =>
{
    var name = (await request.ReadFormAsync())["nickname"].ToString();
    return NameError(name) is { } error ? Reply(1, error) : Reply(0, "昵称可以使用");
});
app.MapPost("/api/chat/send", (JsonElement body) =>
{
    var content = Str(body, "Content")?.Trim();
    if (string.IsNullOrWhiteSpace(content)) return Reply(1, "消息不能为空");
    if (content == "关键词列表")
        return Reply(0, string.Join(";", File.ReadAllLines(Path.Combine(dataDir, "keywords.txt")).Where(x => x.Trim().Length > 0)));
    if (NameError(Str(body, "Nickname")) is { } error) return Reply(1, error);
    if (!string.IsNullOrWhiteSpace(Str(body, "Player"))) return Reply(1, Refused); // a message that carries a card key
    lock (messages)
        messages.Add(new ChatLine(++nextId, Str(body, "Nickname")!.Trim(), content, DateTime.Now));
    return Reply(0, "");
});
app.MapGet("/api/chat/messages", (int after) =>
{
    lock (messages)
        return Results.Json(messages.Where(x => x.Id > after).ToList(), json);
});

// Official servers: the catalogues from data; creating and every call with a card key are refused.
app.MapGet("/api/server/maps", () => JsonText(Data("maps.json")));
app.MapGet("/api/server/plays", () => JsonText(Data("plays.json")));
app.MapGet("/api/server/modes", () => JsonText(Data("modes.json")));
app.MapGet("/api/server/limits", () => JsonText(Data("limits.json")));
app.MapGet("/api/server/sessions", () => Results.Text(Data("sessions.txt")));
app.MapPost("/api/server/create", () => Reply(1, Refused));
app.MapPost("/api/server/delete", () => Reply(1, Refused));
app.MapPost("/api/server/alive", () => Reply(-1, Refused));
app.MapPost("/api/free/create", () => Reply(1, Refused));
app.MapPost("/api/free/delete", () => Reply(1, Refused));
app.MapPost("/api/free/alive", () => Reply(-1, Refused));

// Mods, patches, rooms.
var mods = WithMd5(Data("mods.json"), ("ModPakFileName", "ModPakMd5", "mods"));
var patches = WithMd5(Data("patches.json"), ("PatchFileName", "PatchJsMd5", "patches"));
app.MapGet("/api/mods", () => JsonText(mods));
app.MapGet("/api/mods/categories", () => JsonText(Data("categories.json")));
app.MapGet("/api/patches", () => JsonText(patches));
app.MapGet("/api/rooms/{id}", (string id) =>
{
    var rooms = JsonNode.Parse(Data("rooms.json"))!.AsObject();
    return rooms.TryGetPropertyValue(id, out var ip)
        ? Results.Json(new { Code = 0, Message = $"房间号 {id}", Ip = (string)ip! }, json)
        : Reply(1, "房间不存在");
});

// The game's lobby-filter query, on the HTTPS port only.
app.Map("/lobby/v1/{deployment}/lobbies/filter", (HttpContext context) =>
    context.Request.IsHttps ? JsonText(Data("lobbies.json")) : Results.NotFound());

Console.WriteLine($"stand-in server on {baseUrl} (https on {httpsPort})");
app.Run();

// The list's empty MD5 field of each entry becomes the MD5 of the file it names under data/files/<folder>; a given
// one stays (a catalogue entry whose file doesn't match it).
string WithMd5(string list, (string File, string Md5, string Folder) field)
{
    var array = JsonNode.Parse(list)!.AsArray();
    foreach (var item in array)
    {
        if ((string?)item![field.Md5] is { Length: > 0 }) continue;
        var path = Path.Combine(dataDir, "files", field.Folder, (string)item![field.File]!);
        item[field.Md5] = Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(path)));
    }
    return array.ToJsonString(json);
}

// dhc.zip: the join-helper stand-in's build (apphost as dhc.exe, dhc.dll, runtime config), runnable once extracted.
byte[]? MakeDhcZip()
{
    if (!File.Exists(Path.Combine(dhcDir, "dhc.dll")))
    {
        Console.Error.WriteLine($"no join-helper build in {dhcDir}: /download/dhc answers 404");
        return null;
    }
    using var memory = new MemoryStream();
    using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
    {
        foreach (var (source, name, mode) in new[] { ("dhc", "dhc.exe", 0b111_101_101), ("dhc.dll", "dhc.dll", 0b110_100_100), ("dhc.runtimeconfig.json", "dhc.runtimeconfig.json", 0b110_100_100) })
        {
            var entry = zip.CreateEntryFromFile(Path.Combine(dhcDir, source), name);
            entry.ExternalAttributes = (0x8000 | mode) << 16;
        }
    }
    return memory.ToArray();
}

X509Certificate2 MakeCertificate()
{
    using var rsa = RSA.Create(2048);
    var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddIpAddress(IPAddress.Loopback);
    names.AddDnsName("localhost");
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new("1.3.6.1.5.5.7.3.1")], false));
    using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
}

static string? Str(JsonElement body, string name) =>
    body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

static int Int(JsonElement body, string name) =>
    body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var value) && value.TryGetInt32(out var number) ? number : -1;

class Order
{
    public string? Contact;
    public string? Key;
    /// <summary>The payment's trade number, given once the order is paid.</summary>
    public string? TradeNo;
}

record ChatLine(int Id, string Nickname, string Message, DateTime DateTime);
