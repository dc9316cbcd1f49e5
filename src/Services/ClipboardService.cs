using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using System;

namespace DreadHunger.Services
{
    public class ClipboardService
    {
        IClassicDesktopStyleApplicationLifetime _lifetime;

        public ClipboardService(IClassicDesktopStyleApplicationLifetime lifetime)
        {
            _lifetime = lifetime;
        }


        public void CopyToClipboard(String text)
        {
            // The copy is not awaited, and nothing is copied when there is no main window or
            // clipboard.
            _lifetime.MainWindow?.Clipboard?.SetTextAsync(text);
        }
    }
}
