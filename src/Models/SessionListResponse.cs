using System.Text.Json;
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

/// <summary>
/// The game's lobby-filter answer (read and written back through DreadHungerJsonContext). The JSON names are the
/// lobby service's; fields the program does not use are kept in Extra so the rewritten answer still carries them.
/// </summary>
public class SessionListResponse
{
    [JsonPropertyName("sessions")]
    public List<SessionInfo> Sessions { get; set; } = new();

    [JsonPropertyName("count")]
    public int Count { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Extra { get; set; }
}

public class SessionInfo
{
    [JsonPropertyName("attributes")]
    public SessionAttributes Attributes { get; set; } = new();

    [JsonPropertyName("settings")]
    public SessionSettings Settings { get; set; } = new();

    [JsonPropertyName("totalPlayers")]
    public int TotalPlayers { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Extra { get; set; }
}

public class SessionAttributes
{
    [JsonPropertyName("LOBBYNAME_s")]
    public string LobbyName { get; set; } = "";

    [JsonPropertyName("LISTENSERVERREADY_b")]
    public bool ListenServerReady { get; set; }

    /// <summary>
    /// The players, "slot:id:name" entries separated by ';'.
    /// </summary>
    [JsonPropertyName("MEMBERS_s")]
    public string Members { get; set; } = "";

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Extra { get; set; }
}

public class SessionSettings
{
    [JsonPropertyName("maxPublicPlayers")]
    public int MaxPublicPlayers { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Extra { get; set; }
}
