using System.Collections.Generic;

namespace DreadHunger.Services
{
    public class Cards
    {
        public string Card { get; set; }
        public bool CardIsActive { get; set; }
        public int RemainingTime { get; set; }

        public Cards() { }
    }

    /// <summary>
    /// Serialized through LastCheckBoxContext, so these property names are the JSON keys, and
    /// renaming one changes the stored format.
    /// </summary>
    public class LastCheckBox
    {
        public string MapName { get; set; }
        public string PlayName { get; set; }
        public List<string> CheckBoxName { get; set; }

        public LastCheckBox() { }
    }

    [System.Text.Json.Serialization.JsonSerializable(typeof(LastCheckBox))]
    public partial class LastCheckBoxContext : System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
