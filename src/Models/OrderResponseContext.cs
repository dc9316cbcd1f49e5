using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::DreadHunger.Models.OrderResponse))]
    public partial class OrderResponseContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
