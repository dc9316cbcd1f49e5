/*
 * Holds five string properties meant for JSON and registers the type with a System.Text.Json
 * source-generated context, so its serialization metadata is produced at compile time.
 */
using System.Text.Json;

namespace DreadHunger.Models;

public class VersionResponse
{ 
    public string Version { get; set; }
    public string Download { get; set; }
    /// <summary>
    /// Underscored names are matched as written unless serializer options set a naming policy.
    /// </summary>
    public string Qq_group { get; set; }
    public string Share_url { get; set; }
    public string Pay_banner { get; set; }
}

[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::DreadHunger.Models.VersionResponse))]
public partial class VersionResponseContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
}
