using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using System;

namespace DreadHunger.Services
{
    public class ClipboardService
    {
        IClassicDesktopStyleApplicationLifetime apm;

        public ClipboardService(IClassicDesktopStyleApplicationLifetime liftime)
        {
            apm = liftime;
        }


        public void CopyToClipboard(String text)
        {
            apm.MainWindow?.Clipboard?.SetTextAsync(text);
        }
    }
}
