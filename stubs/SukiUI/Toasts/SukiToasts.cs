// Stand-in for the SukiUI library, written from the program's callers (not from SukiUI's source).
// Toasts: a toast is a plain object (title, content, how it goes away); the manager queues and
// dismisses them and tells its hosts (SukiUI.Controls.SukiToastHost), which draw them.
using Avalonia.Threading;

namespace SukiUI.Toasts;

public interface ISukiToast
{
    string? Title { get; set; }
    object? Content { get; set; }
    /// <summary>Time after which the toast goes away by itself; null keeps it.</summary>
    TimeSpan? AutoDismissDelay { get; set; }
    bool DismissOnClick { get; set; }
    ISukiToastManager? Manager { get; set; }
    void Dismiss();
}

public class SukiToast : ISukiToast
{
    public string? Title { get; set; }
    public object? Content { get; set; }
    public TimeSpan? AutoDismissDelay { get; set; }
    public bool DismissOnClick { get; set; }
    public ISukiToastManager? Manager { get; set; }
    public void Dismiss() => Manager?.Dismiss(this);
}

public interface ISukiToastManager
{
    event EventHandler<ISukiToast>? ToastQueued;
    event EventHandler<ISukiToast>? ToastDismissed;
    IReadOnlyList<ISukiToast> Toasts { get; }
    void Queue(ISukiToast toast);
    void Dismiss(ISukiToast toast);
    SukiToastBuilder CreateSimpleInfoToast();
}

public class SukiToastManager : ISukiToastManager
{
    private readonly List<ISukiToast> _toasts = new();

    public event EventHandler<ISukiToast>? ToastQueued;
    public event EventHandler<ISukiToast>? ToastDismissed;

    public IReadOnlyList<ISukiToast> Toasts => _toasts;

    /// <summary>A toast that goes away after 3 seconds or when clicked.</summary>
    public SukiToastBuilder CreateSimpleInfoToast()
    {
        var builder = new SukiToastBuilder(this);
        builder.Toast.AutoDismissDelay = TimeSpan.FromSeconds(3);
        builder.Toast.DismissOnClick = true;
        return builder;
    }

    public void Queue(ISukiToast toast) => OnUiThread(() =>
    {
        toast.Manager = this;
        _toasts.Add(toast);
        ToastQueued?.Invoke(this, toast);
        if (toast.AutoDismissDelay is { } delay)
            DispatcherTimer.RunOnce(() => Dismiss(toast), delay);
    });

    public void Dismiss(ISukiToast toast) => OnUiThread(() =>
    {
        if (_toasts.Remove(toast))
            ToastDismissed?.Invoke(this, toast);
    });

    private static void OnUiThread(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
            action();
        else
            Dispatcher.UIThread.Post(action);
    }
}

/// <summary>Builds one toast for a manager; Queue() shows it.</summary>
public class SukiToastBuilder
{
    public SukiToastBuilder(ISukiToastManager manager)
    {
        Manager = manager;
        Toast = new SukiToast { Manager = manager };
    }

    public ISukiToastManager Manager { get; }
    public ISukiToast Toast { get; }

    public SukiToastBuilder WithTitle(string title)
    {
        Toast.Title = title;
        return this;
    }

    public SukiToastBuilder WithContent(object? content)
    {
        Toast.Content = content;
        return this;
    }

    /// <summary>Runs the action with this toast once the given time has passed, on the UI thread.</summary>
    public SukiToastBuilder Delay(TimeSpan delay, Action<ISukiToast> action)
    {
        var toast = Toast;
        Task.Delay(delay < TimeSpan.Zero ? TimeSpan.Zero : delay)
            .ContinueWith(_ => Dispatcher.UIThread.Post(() => action(toast)));
        return this;
    }

    public ISukiToast Queue()
    {
        Manager.Queue(Toast);
        return Toast;
    }
}

/// <summary>The builder steps, usable as extension methods or as plain static calls.</summary>
public static class FluentSukiToastBuilder
{
    public static SukiToastBuilder CreateSimpleInfoToast(this ISukiToastManager manager) => manager.CreateSimpleInfoToast();
    public static SukiToastBuilder WithTitle(this SukiToastBuilder builder, string title) => builder.WithTitle(title);
    public static SukiToastBuilder WithContent(this SukiToastBuilder builder, object? content) => builder.WithContent(content);
}
