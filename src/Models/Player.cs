/*
 * Plain mutable record holding two nullable strings: Name and EOSPlus.
 */
namespace DreadHunger.Models;
public class Player
{
    public string? Name { get; set; }
    public string? EOSPlus { get; set; }
}
