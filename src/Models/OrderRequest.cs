/*
 * Bundles CardId, PayId, two strings and two flags into one shape, serialized through the
 * source-generated OrderRequestContext rather than runtime reflection.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

public class OrderRequest
{
    public int CardId { get; set; }
    public bool HasCard { get; set; }
    public string Card { get; set; }
    public bool IsSmsContact { get; set; }
    public string Contact { get; set; }
    public int PayId { get; set; }
}

[JsonSerializable(typeof(OrderRequest))]
public partial class OrderRequestContext : JsonSerializerContext;
