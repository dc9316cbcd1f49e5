using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::DreadHunger.Models.Themes))]
    public partial class ThemesContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
