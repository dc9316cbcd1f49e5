using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Avalonia.Media.Imaging;
using DreadHunger.Models;
using DreadHunger.ViewModels;
using SukiUI.Toasts;

namespace DreadHunger.Services;

/// <summary>
/// The program's calls to its own server. Every call is synchronous, waits at most <see cref="Client"/>'s timeout,
/// never throws, and returns true only when the server answered with a readable reply (then the out value is set).
/// The server's base address is the environment variable DREADHUNGER_SERVER (e.g. http://127.0.0.1:5080/); unset,
/// every call returns false.
/// </summary>
public static class HttpService
{
    public const string ServerVariable = "DREADHUNGER_SERVER";

    /// <summary>
    /// One shared client for every call. Client.Send buffers the whole body before returning, so
    /// the 15 s limit also covers downloads.
    /// </summary>
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>
    /// The server's base address, ending with '/', or null when none is set.
    /// </summary>
    public static string? BaseAddress()
    {
        var address = Environment.GetEnvironmentVariable(ServerVariable);
        if (string.IsNullOrWhiteSpace(address)) return null;
        return address.EndsWith('/') ? address : address + "/";
    }

    private static string? Api(string path, ChannelOwner? owner = null)
    {
        var address = BaseAddress();
        if (address is null) return null;
        var url = address + "api/" + path;
        // Api("chat/messages?after=5", Cui) gives "<base>api/chat/messages?after=5&owner=Cui". The
        // path is not escaped, so callers pass it ready-made.
        return owner is null ? url : url + (path.Contains('?') ? "&" : "?") + "owner=" + owner;
    }

    private static FormUrlEncodedContent Form(params (string Key, string? Value)[] fields) =>
        new(fields.Select(x => new KeyValuePair<string, string>(x.Key, x.Value ?? "")));

    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    private static bool Send(HttpMethod method, string? url, HttpContent? content, out byte[] body)
    {
        // body stays null on every failure, so callers must test the return before using it.
        body = null;
        // A null url means no server is set; no request is made.
        if (string.IsNullOrWhiteSpace(url)) return false;
        try
        {
            using var request = new HttpRequestMessage(method, url) { Content = content };
            using var response = Client.Send(request);
            // A non-2xx reply counts as failure and its body is dropped.
            if (!response.IsSuccessStatusCode) return false;
            using var memory = new MemoryStream();
            response.Content.ReadAsStream().CopyTo(memory);
            body = memory.ToArray();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static bool Read<T>(byte[]? body, IJsonTypeInfoResolver context, out T value)
    {
        value = default!;
        if (body is null) return false;
        try
        {
            // The resolver must know T; if it does not, deserialization throws, is caught here,
            // and the call returns false. Case-insensitive matching accepts camelCase names from
            // the server.
            var options = new JsonSerializerOptions { TypeInfoResolver = context, PropertyNameCaseInsensitive = true };
            value = JsonSerializer.Deserialize<T>(body, options)!;
            // A body of JSON null deserializes without error but still counts as failure.
            return value is not null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static bool Get<T>(string? url, IJsonTypeInfoResolver context, out T value)
    {
        value = default!;
        // && stops on a failed send, leaving value at its default.
        return Send(HttpMethod.Get, url, null, out var body) && Read(body, context, out value);
    }

    private static bool Post<T>(string? url, HttpContent content, IJsonTypeInfoResolver context, out T value)
    {
        value = default!;
        return Send(HttpMethod.Post, url, content, out var body) && Read(body, context, out value);
    }

    #region files
    /// <summary>
    /// Takes any address, not only the server's, and returns the raw bytes.
    /// </summary>
    public static bool GetBytesByUrl(string url, out byte[] data) => Send(HttpMethod.Get, url, null, out data);

    public static bool GetBitmapByUrl(string url, out Bitmap bitmap)
    {
        bitmap = null;
        if (!GetBytesByUrl(url, out var data)) return false;
        try
        {
            // Bytes that are not a decodable image make this return false.
            bitmap = new Bitmap(new MemoryStream(data));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    #endregion

    #region announcement and version
    public static bool GetAnnouncement(ChannelOwner owner, out Response response) =>
        Get(Api("announcement", owner), ResponseContext.Default, out response);

    public static bool GetVersion(ChannelOwner owner, out VersionResponse response) =>
        Get(Api("version", owner), VersionResponseContext.Default, out response);
    #endregion

    #region card key (卡密)
    public static bool GetCardStatus(string card, ChannelOwner owner, out CardStatusResponse response) =>
        Post(Api("card/status", owner), Form(("card", card)), CardStatusResponseContext.Default, out response);

    public static bool GetCardParticipantId(string card, ChannelOwner owner, out EOSPlusResponse response) =>
        Post(Api("card/participant", owner), Form(("card", card)), EOSPlusResponseContext.Default, out response);

    public static bool GetGameAnnouncement(string card, ChannelOwner owner, out GameAnnouncementResponse response) =>
        Post(Api("card/announcement", owner), Form(("card", card)), GameAnnouncementResponseContext.Default, out response);
    #endregion

    #region billing
    /// <summary>
    /// Message carries the TimeCardInfo JSON.
    /// </summary>
    public static bool GetCardList(ChannelOwner owner, out Response? response) =>
        Get(Api("billing/cards", owner), ResponseContext.Default, out response);

    /// <summary>
    /// Message carries the OrderPayInfo JSON.
    /// </summary>
    public static bool BuyCard(OrderRequest order, out Response response) =>
        Post(Api("billing/order"), Json(JsonSerializer.Serialize(order, OrderRequestContext.Default.OrderRequest)),
            ResponseContext.Default, out response);

    /// <summary>
    /// Message carries the OrderResponse JSON.
    /// </summary>
    public static bool AutoGetCard(OrderPayInfo info, out Response response) =>
        Post(Api("billing/order/status"), Json(JsonSerializer.Serialize(info, OrderPayInfoContext.Default.OrderPayInfo)),
            ResponseContext.Default, out response);

    public static bool GetSelledCard(GetSelldeCard request, out Response response) =>
        Post(Api("billing/sold"), Json(JsonSerializer.Serialize(request, GetSelldeCardContext.Default.GetSelldeCard)),
            ResponseContext.Default, out response);
    #endregion

    #region chat
    public static bool CheckName(string nickname, out Response response) =>
        Post(Api("chat/name"), Form(("nickname", nickname)), ResponseContext.Default, out response);

    public static bool SendMessage(Message message, out Response response) =>
        Post(Api("chat/send"), Json(JsonSerializer.Serialize(message, MessageContext.Default.Message)),
            ResponseContext.Default, out response);

    /// <summary>
    /// The messages whose Id is greater than afterId.
    /// </summary>
    public static bool GetMessageList(int afterId, out List<MessageInfo> list) =>
        Get(Api("chat/messages?after=" + afterId), MessageInfoContext.Default, out list);
    #endregion

    #region official servers
    public static bool Create(string json, ChannelOwner owner, out CreateServerResponse response) =>
        Post(Api("server/create", owner), Json(json), CreateServerResponseContext.Default, out response);

    public static bool DeleteServer(string card, ChannelOwner owner, out Response response) =>
        Post(Api("server/delete", owner), Form(("card", card)), ResponseContext.Default, out response);

    /// <summary>
    /// apiUrl is the stop or restart address the server handed out with the room.
    /// </summary>
    public static bool EndGame(string apiUrl, string card, out Response response) =>
        Post(apiUrl, Form(("card", card)), ResponseContext.Default, out response);

    public static bool GetServerIsAlive(string card, ChannelOwner owner, out ServerAlive? response) =>
        Post(Api("server/alive", owner), Form(("card", card)), ServerAliveContext.Default, out response);

    public static bool GetCustomSettingsLimit(ChannelOwner owner, out GameSettings? settings) =>
        Get(Api("server/limits", owner), GameSettingsContext.Default, out settings);

    public static bool GetMapList(ChannelOwner owner, out List<MapListInfo>? maps)
    {
        maps = null;
        if (!Get(Api("server/maps", owner), MapInfoContext.Default, out MapInfoDictionary dictionary)) return false;
        // MapNumber comes from the key and every map starts unticked, in the dictionary's order.
        maps = dictionary.Select(x => new MapListInfo { MapNumber = x.Key, MapItem = x.Value }).ToList();
        return true;
    }

    public static bool GetPlayList(ChannelOwner owner, ServerSettingsViewModel viewModel, out List<PlayListInfo>? plays)
    {
        plays = null;
        if (!Get(Api("server/plays", owner), PlayInfoContext.Default, out PlayInfoDictionary dictionary)) return false;
        // The initializer does not set IsChecked, so building the list triggers no
        // LoadModeCheckbox calls. All entries share one view model.
        plays = dictionary.Select(x => new PlayListInfo(viewModel) { PlayNumber = x.Key, PlayItem = x.Value }).ToList();
        return true;
    }

    public static bool GetModeList(ChannelOwner owner, ISukiToastManager toastManager, out List<ModeListInfo>? modes)
    {
        modes = null;
        if (!Get(Api("server/modes", owner), ModeInfoContext.Default, out ModeInfoDictionary dictionary)) return false;
        modes = dictionary.Select(x => new ModeListInfo(toastManager) { ModeNumber = x.Key, ModeItem = x.Value }).ToList();
        return true;
    }

    /// <summary>
    /// The running room's session log as text lines.
    /// </summary>
    public static bool Sessions(ChannelOwner owner, ISukiToastManager toastManager, out byte[] data) =>
        Send(HttpMethod.Get, Api("server/sessions", owner), null, out data);
    #endregion

    #region free servers (公益服)
    /// <summary>
    /// Message carries the RoomInfo JSON.
    /// </summary>
    public static bool CreateFreeServer(string json, out Response response) =>
        Post(Api("free/create"), Json(json), ResponseContext.Default, out response);

    public static bool DeleteFreeServer(string card, out Response response) =>
        Post(Api("free/delete"), Form(("card", card)), ResponseContext.Default, out response);

    public static bool GetFreeServerIsAlive(string card, out Response response) =>
        Post(Api("free/alive"), Form(("card", card)), ResponseContext.Default, out response);
    #endregion

    #region catalogues
    public static bool GetModList(ChannelOwner owner, out List<ModContent> mods) =>
        Get(Api("mods", owner), ModContentContext.Default, out mods);

    public static bool GetCategoryList(ChannelOwner owner, out List<Category> categories)
    {
        categories = null;
        if (!Get(Api("mods/categories", owner), CategoryContext.Default, out CategoryDictionary dictionary)) return false;
        // Only the values are kept, so the dictionary keys are dropped.
        categories = dictionary.Values.ToList();
        return true;
    }

    public static bool GetPatchList(ChannelOwner owner, out List<PatchContent>? patches) =>
        Get(Api("patches", owner), PatchContentContext.Default, out patches);

    /// <summary>
    /// The room id is written into the path as a decimal number.
    /// </summary>
    public static bool GetIpByRoomId(int roomId, ChannelOwner owner, out RoomIp roomIp) =>
        Get(Api("rooms/" + roomId, owner), RoomIpContext.Default, out roomIp);
    #endregion
}
