/*
 * Plain mutable record holding an integer id and three string values.
 */
namespace DreadHunger.Models;

public class UpdateInfo
{
    public int Id { get; set; }
    public string Version { get; set; }
    public string ExePath { get; set; }
    public string Download { get; set; }
}
