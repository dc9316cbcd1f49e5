// Stand-in for the SukiUI library, written from the program's callers (not from SukiUI's source).
// Dialogs: a dialog is a plain object (title, content or view model, action buttons, whether a
// background click closes it); the manager shows one dialog at a time and tells its hosts
// (SukiUI.Controls.SukiDialogHost), which draw it.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia.Threading;

namespace SukiUI.Dialogs;

/// <summary>One button of a dialog: its content, what it does, and whether it closes the dialog.</summary>
public record SukiDialogAction(object? Content, Action<ISukiDialog> OnClicked, bool DismissOnClick);

public interface ISukiDialog : INotifyPropertyChanged
{
    string? Title { get; set; }
    object? Content { get; set; }
    /// <summary>Shown instead of Content, through the application's data templates; may be replaced while shown.</summary>
    object? ViewModel { get; set; }
    IList<SukiDialogAction> ActionButtons { get; }
    bool CanDismissWithBackgroundClick { get; set; }
    ISukiDialogManager? Manager { get; set; }
    void Dismiss();
}

public class SukiDialog : ISukiDialog
{
    private string? _title;
    private object? _content;
    private object? _viewModel;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string? Title { get => _title; set => Set(ref _title, value); }
    public object? Content { get => _content; set => Set(ref _content, value); }
    public object? ViewModel { get => _viewModel; set => Set(ref _viewModel, value); }
    public IList<SukiDialogAction> ActionButtons { get; } = new List<SukiDialogAction>();
    public bool CanDismissWithBackgroundClick { get; set; }
    public ISukiDialogManager? Manager { get; set; }

    public void Dismiss() => Manager?.TryDismissDialog(this);

    private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

public interface ISukiDialogManager
{
    event EventHandler<ISukiDialog>? DialogShown;
    event EventHandler<ISukiDialog>? DialogDismissed;
    /// <summary>The dialog on screen, or null.</summary>
    ISukiDialog? ActiveDialog { get; }
    /// <summary>Shows the dialog unless another one is already shown.</summary>
    bool TryShowDialog(ISukiDialog dialog);
    /// <summary>Closes the dialog if it is the one shown.</summary>
    bool TryDismissDialog(ISukiDialog dialog);
    /// <summary>Closes whatever dialog is shown.</summary>
    void DismissDialog();
    SukiDialogBuilder CreateDialog();
}

public class SukiDialogManager : ISukiDialogManager
{
    private ISukiDialog? _active;

    public event EventHandler<ISukiDialog>? DialogShown;
    public event EventHandler<ISukiDialog>? DialogDismissed;

    public ISukiDialog? ActiveDialog => _active;

    public SukiDialogBuilder CreateDialog() => new(this);

    public bool TryShowDialog(ISukiDialog dialog)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => TryShowDialog(dialog));
            return true;
        }
        if (_active is not null)
            return false;
        dialog.Manager = this;
        _active = dialog;
        DialogShown?.Invoke(this, dialog);
        return true;
    }

    public bool TryDismissDialog(ISukiDialog dialog)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => TryDismissDialog(dialog));
            return true;
        }
        if (!ReferenceEquals(_active, dialog))
            return false;
        _active = null;
        DialogDismissed?.Invoke(this, dialog);
        return true;
    }

    public void DismissDialog()
    {
        if (!Dispatcher.UIThread.CheckAccess())
            Dispatcher.UIThread.Post(DismissDialog);
        else if (_active is { } dialog)
            TryDismissDialog(dialog);
    }
}

/// <summary>Builds one dialog for a manager; TryShow() shows it.</summary>
public class SukiDialogBuilder
{
    public SukiDialogBuilder(ISukiDialogManager manager)
    {
        Manager = manager;
        Dialog = new SukiDialog { Manager = manager };
    }

    public ISukiDialogManager Manager { get; }
    public ISukiDialog Dialog { get; }

    public SukiDialogBuilder WithTitle(string title)
    {
        Dialog.Title = title;
        return this;
    }

    public SukiDialogBuilder WithContent(object? content)
    {
        Dialog.Content = content;
        return this;
    }

    /// <summary>Creates the view model for this dialog; it is shown through the application's data templates.</summary>
    public SukiDialogBuilder WithViewModel(Func<ISukiDialog, object> viewModelFactory)
    {
        Dialog.ViewModel = viewModelFactory(Dialog);
        return this;
    }

    public SukiDialogBuilder WithActionButton(object? content, Action<ISukiDialog> onClicked, bool dismissOnClick)
    {
        Dialog.ActionButtons.Add(new SukiDialogAction(content, onClicked, dismissOnClick));
        return this;
    }

    /// <summary>Starts choosing how the dialog can be dismissed.</summary>
    public DismissDialog Dismiss() => new(this);

    public bool TryShow() => Manager.TryShowDialog(Dialog);

    public class DismissDialog
    {
        public DismissDialog(SukiDialogBuilder builder) => Builder = builder;

        public SukiDialogBuilder Builder { get; }

        /// <summary>A click on the dimmed background closes the dialog.</summary>
        public SukiDialogBuilder ByClickingBackground()
        {
            Builder.Dialog.CanDismissWithBackgroundClick = true;
            return Builder;
        }
    }
}

/// <summary>The builder steps, usable as extension methods or as plain static calls.</summary>
public static class FluentSukiDialogBuilder
{
    public static SukiDialogBuilder CreateDialog(this ISukiDialogManager manager) => manager.CreateDialog();
    public static SukiDialogBuilder WithContent(this SukiDialogBuilder builder, object? content) => builder.WithContent(content);
    public static SukiDialogBuilder WithViewModel(this SukiDialogBuilder builder, Func<ISukiDialog, object> viewModelFactory) => builder.WithViewModel(viewModelFactory);
    public static SukiDialogBuilder WithActionButton(this SukiDialogBuilder builder, object? content, Action<ISukiDialog> onClicked, bool dismissOnClick) =>
        builder.WithActionButton(content, onClicked, dismissOnClick);
    public static SukiDialogBuilder.DismissDialog Dismiss(this SukiDialogBuilder builder) => builder.Dismiss();
    public static SukiDialogBuilder ByClickingBackground(this SukiDialogBuilder.DismissDialog dismiss) => dismiss.ByClickingBackground();
}
