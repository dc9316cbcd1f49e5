/*
 * Carries a card string together with a GameSetting, both publicly settable.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

public class CreateFreeServerBody
{
    public string Card { get; set; }

    public GameSetting GameSettings { get; set; }
}
