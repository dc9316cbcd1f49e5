using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    [JsonSerializable(typeof(CategoryDictionary))]
    public partial class CategoryContext : JsonSerializerContext
    {
    }
}
