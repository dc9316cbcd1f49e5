namespace DreadHunger.Models;

/// <summary>
/// The custom rules of an official server: the server's limits (GetCustomSettingsLimit) and the player's saved choice.
/// Enable is 1 when the server offers custom rules.
/// </summary>
public class GameSettings
{
    public int Enable { get; set; }
    public IntSetting Maxplayers { get; set; }
    public IntSetting Thralls { get; set; }
    public IntSetting Daysbeforeblizzard { get; set; }
    public IntSetting Dayminutes { get; set; }
    public DoubleSetting Coldintensity { get; set; }
    public DoubleSetting Predatordamage { get; set; }
    public DoubleSetting Hungerrate { get; set; }
    public DoubleSetting Coalburnrate { get; set; }
}

public class IntSetting
{
    public int Value { get; set; }
    public int Minimum { get; set; }
    public int Maximum { get; set; }
    public int Step { get; set; }
}

public class DoubleSetting
{
    public double Value { get; set; }
    public double Minimum { get; set; }
    public double Maximum { get; set; }
    public double Step { get; set; }
}
