using Avalonia;
using System;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;

namespace DreadHunger;
class Program
{
    /// <summary>
    /// Windows UI, clipboard and drag-and-drop need the main thread in a single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
