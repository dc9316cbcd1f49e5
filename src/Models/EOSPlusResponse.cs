/*
 * Response shape with a code, a message, a participant id and two time strings, plus a
 * source-generated System.Text.Json context covering it and int.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

public class EOSPlusResponse {
    public int      Code          { get; set; }
    public string   Message       { get; set; }
    public string   ParticipantId { get; set; }
    public string   Created_At    { get; set; } 
    public string   Expire_At     { get; set; } 
}

[JsonSerializable(typeof(EOSPlusResponse))]
[JsonSerializable(typeof(int))]
public partial class EOSPlusResponseContext : JsonSerializerContext;
