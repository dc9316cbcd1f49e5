/*
 * Holds the settings for one match: the map name, player and thrall counts, timing values and four
 * double-valued tuning values. It is registered for source-generated JSON serialization alongside
 * the free server request body.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

public class GameSetting
{
    public string Map { get; set; }
    public int Maxplayers { get; set; }
    public int Thralls { get; set; }
    public int Daysbeforeblizzard { get; set; }
    public int Dayminutes { get; set; }
    public double Coldintensity { get; set; }
    public double Predatordamage { get; set; }
    public double Hungerrate { get; set; }
    public double Coalburnrate { get; set; }

    /// <summary>
    /// With no parameterless constructor, System.Text.Json deserializes through this one, matching
    /// each parameter to the property with the same name regardless of case, so renaming a
    /// parameter breaks that binding.
    /// </summary>
    public GameSetting(string map, int maxplayers, int thralls, int daysbeforeblizzard, int dayminutes, double coldintensity, double predatordamage, double hungerrate, double coalburnrate)
    {
        Map = map;
        Maxplayers = maxplayers;
        Thralls = thralls;
        Daysbeforeblizzard = daysbeforeblizzard;
        Dayminutes = dayminutes;
        Coldintensity = coldintensity;
        Predatordamage = predatordamage;
        Hungerrate = hungerrate;
        Coalburnrate = coalburnrate;
    }
}
