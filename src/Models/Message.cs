using System.Text.Json.Serialization;

namespace DreadHunger.Models;

/// <summary>
/// A chat line sent to the server: who sends it, the card key that sends it (may be null) and the text.
/// </summary>
public class Message
{
    public string? Nickname { get; set; }
    public string? Player { get; set; }
    public string? Content { get; set; }
}

[JsonSerializable(typeof(Message))]
public partial class MessageContext : JsonSerializerContext;
