// Stand-in for the SukiUI library, written from the program's callers (not from SukiUI's source).
using Avalonia.Media;

namespace SukiUI.Models;

/// <summary>An accent colour (primary and accent) that <see cref="SukiTheme.ChangeColorTheme"/> applies.</summary>
public class SukiColorTheme
{
    public SukiColorTheme(string displayName, Color primary, Color accent)
    {
        DisplayName = displayName;
        Primary = primary;
        Accent = accent;
        PrimaryBrush = new SolidColorBrush(primary);
    }

    public string DisplayName { get; }
    public Color Primary { get; }
    public Color Accent { get; }
    public IBrush PrimaryBrush { get; }
}
