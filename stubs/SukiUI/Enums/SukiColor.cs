// Stand-in for the SukiUI library, written from the program's callers (not from SukiUI's source).
namespace SukiUI.Enums;

/// <summary>The built-in accent colours a <see cref="SukiTheme"/> can start with.</summary>
public enum SukiColor
{
    Orange,
    Blue,
}
