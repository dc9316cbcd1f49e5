namespace DreadHunger.Models;

/// <summary>
/// The window's look and the user's choices, saved to ConfigModel.ThemeFile.
/// </summary>
public class Themes
{
    public double WindowWidth { get; set; } = 1100;
    public double WindowHeight { get; set; } = 750;
    public bool IsTopmost { get; set; }
    public bool IsMenuExpanded { get; set; } = true;
    public bool IsLight { get; set; } = true;
    public string? Color { get; set; }
    public string? Server { get; set; }
    public bool AutoCreateServer { get; set; }
}
