/*
 * Carries a Steam user's name, ID and a usability flag.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

public class SteamUserInfo
{
    public string SteamName { get; set; }
    public string SteamID { get; set; }
    public bool CanUsed { get; set; }
}
