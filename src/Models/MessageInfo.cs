/*
 * Defines a message record (id, nickname, text, timestamp) and a source-generated System.Text.Json
 * context that serializes it, lists of it, int and DateTime without reflection-based metadata.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DreadHunger.Models;
public class MessageInfo
{
    public int Id { get; set; }
    /// <summary>
    /// Stays null when the JSON omits this property.
    /// </summary>
    public string? Nickname { get; set; }
    public string? Message { get; set; }
    /// <summary>
    /// Not nullable, so a missing value deserializes as DateTime.MinValue.
    /// </summary>
    public DateTime DateTime { get; set; }
}

[JsonSerializable(typeof(List<MessageInfo>))]
[JsonSerializable(typeof(MessageInfo))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(DateTime))]
[UnconditionalSuppressMessage("AOT", "IL3050: Calling members annotated with 'RequiresDynamicCodeAttribute' may break functionality when AOT compiling.", Justification = "Parsing a value type")]
public partial class MessageInfoContext : JsonSerializerContext;
