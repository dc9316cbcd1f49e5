/*
 * Plain mutable record pairing an optional link string with a timestamp.
 */
namespace DreadHunger.Models;
public class GameHistory
{
    public string? Link { get; set; }
    public DateTime Time { get; set; }
}
