using System.Diagnostics;
using DreadHunger.Models;

namespace DreadHunger.Services;

/// <summary>
/// Download addresses on the program's server, and opening addresses or files with the desktop's opener.
/// </summary>
public static class UrlService
{
    /// <summary>
    /// The server's download address for a channel ("Update", "dhc", "PatchBase", "Frida"); empty when no server is set.
    /// </summary>
    public static string GetUrlByChannelName(string channel, ChannelOwner owner)
    {
        var address = HttpService.BaseAddress();
        if (address is null) return "";
        return $"{address}download/{Uri.EscapeDataString(channel)}?owner={owner}";
    }

    /// <summary>
    /// Opens a web address, a protocol link (steam://…) or a local file with the system's opener (xdg-open on Linux).
    /// </summary>
    public static void OpenUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return;
        try
        {
            using var process = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception)
        {
        }
    }
}
