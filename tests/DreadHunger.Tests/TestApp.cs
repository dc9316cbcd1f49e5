using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The tests share one process-wide home folder, server address and UI thread, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("DreadHunger.Tests.AutoCreatePipeTestFirst", "DreadHunger.Tests")]

namespace DreadHunger.Tests;

/// <summary>
/// The program's App on Avalonia's headless platform, with its services joined as App.axaml.cs joins them, and a
/// home folder of its own so the saved files and the registry stand-in start empty.
/// </summary>
public static class TestApp
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "dh-tests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void UseOwnHome()
    {
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
        // Temporary files and the program's pipe socket too, so programs running beside the tests don't meet them.
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(Home, "tmp")).FullName);
    }

    private static readonly Lazy<HeadlessUnitTestSession> Session = new(() => HeadlessUnitTestSession.StartNew(typeof(TestApp), AvaloniaTestIsolationLevel.PerAssembly));

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = true });

    /// <summary>Runs the action on the UI thread, one application and UI thread for all tests, and waits for it.</summary>
    public static void Run(Action action) => Session.Value.Dispatch(action, CancellationToken.None).GetAwaiter().GetResult();

    /// <summary>The program's views and services, as App.OnFrameworkInitializationCompleted builds them.</summary>
    public static (SukiViews Views, ServiceProvider Services) Build()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IClassicDesktopStyleApplicationLifetime>(new ClassicDesktopStyleApplicationLifetime());
        var views = App.ConfigureViews(services);
        return (views, App.ConfigureServices(services));
    }

    /// <summary>On the UI thread: a left click in the middle of the control, as the mouse gives it.</summary>
    public static void Click(Window window, Control control)
    {
        window.UpdateLayout();
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>On the UI thread: runs queued UI work until the condition holds or the time is up.</summary>
    public static bool Until(Func<bool> condition, int milliseconds = 10000)
    {
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end)
        {
            Dispatcher.UIThread.RunJobs();
            if (condition()) return true;
            Thread.Sleep(20);
        }
        return condition();
    }
}

/// <summary>
/// Runs <see cref="CreateServerTests.AutoCreatePipeMessageStartsTheServerOnlyWhenAutoCreateIsOn"/> before every other
/// test: the program's pipe listener serves the first settings form made in the process.
/// </summary>
public class AutoCreatePipeTestFirst : ITestCollectionOrderer, ITestCaseOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(x => x.DisplayName.EndsWith("." + nameof(CreateServerTests)) ? 0 : 1);

    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase =>
        cases.OrderBy(x => x.TestMethod.Method.Name == nameof(CreateServerTests.AutoCreatePipeMessageStartsTheServerOnlyWhenAutoCreateIsOn) ? 0 : 1);
}
