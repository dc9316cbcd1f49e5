// Stand-in for the SukiUI library, written from the program's callers (not from SukiUI's source).
// Attached properties: ButtonExtensions.ShowProgress (a spinner over the button, which takes no
// clicks meanwhile), TextBoxExtensions.Prefix (a text before the input) and AddDeleteButton (a
// button that clears the input), WrapPanelExtensions.AnimatedScroll (children fade in).
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using SukiUI.Controls;

namespace SukiUI.Theme;

public static class ButtonExtensions
{
    public static readonly AttachedProperty<bool> ShowProgressProperty =
        AvaloniaProperty.RegisterAttached<Button, bool>("ShowProgress", typeof(ButtonExtensions));

    static ButtonExtensions()
    {
        ShowProgressProperty.Changed.AddClassHandler<Button>((button, e) => Update(button, e.GetNewValue<bool>()));
    }

    public static void SetShowProgress(Button button, bool value) => button.SetValue(ShowProgressProperty, value);

    private static void Update(Button button, bool show)
    {
        button.Classes.Set("ShowProgress", show);
        if (!show)
        {
            AdornerLayer.SetAdorner(button, null);
            return;
        }
        // The cover takes the clicks while the work runs.
        var cover = new Border
        {
            Classes = { "ButtonProgressCover" },
            CornerRadius = button.CornerRadius,
            Child = new CircleProgressBar
            {
                IsIndeterminate = true,
                Width = 20,
                Height = 20,
                StrokeWidth = 3,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
        AdornerLayer.SetAdorner(button, cover);
    }
}

public static class TextBoxExtensions
{
    public static readonly AttachedProperty<string?> PrefixProperty =
        AvaloniaProperty.RegisterAttached<TextBox, string?>("Prefix", typeof(TextBoxExtensions));

    public static readonly AttachedProperty<bool> AddDeleteButtonProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>("AddDeleteButton", typeof(TextBoxExtensions));

    static TextBoxExtensions()
    {
        PrefixProperty.Changed.AddClassHandler<TextBox>((box, e) =>
        {
            var prefix = e.GetNewValue<string?>();
            box.InnerLeftContent = string.IsNullOrEmpty(prefix)
                ? null
                : new TextBlock
                {
                    Text = prefix,
                    Classes = { "TextBoxPrefix" },
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(8, 0, 0, 0),
                };
        });
        AddDeleteButtonProperty.Changed.AddClassHandler<TextBox>((box, e) =>
        {
            if (!e.GetNewValue<bool>())
            {
                box.InnerRightContent = null;
                return;
            }
            var delete = new Button
            {
                Content = "✕",
                Classes = { "Basic", "TextBoxDeleteButton" },
                VerticalAlignment = VerticalAlignment.Center,
            };
            delete.Click += (_, _) => box.Text = string.Empty;
            box.InnerRightContent = delete;
        });
    }

    public static void SetPrefix(TextBox box, string? value) => box.SetValue(PrefixProperty, value);
    public static void SetAddDeleteButton(TextBox box, bool value) => box.SetValue(AddDeleteButtonProperty, value);
}

public static class WrapPanelExtensions
{
    public static readonly AttachedProperty<bool> AnimatedScrollProperty =
        AvaloniaProperty.RegisterAttached<WrapPanel, bool>("AnimatedScroll", typeof(WrapPanelExtensions));

    static WrapPanelExtensions()
    {
        AnimatedScrollProperty.Changed.AddClassHandler<WrapPanel>((panel, e) =>
        {
            if (!e.GetNewValue<bool>())
                return;
            foreach (var child in panel.Children)
                FadeIn(child);
            panel.Children.CollectionChanged += (_, args) =>
            {
                if (GetAnimatedScroll(panel) && args.NewItems is not null)
                    foreach (Control child in args.NewItems)
                        FadeIn(child);
            };
        });
    }

    public static bool GetAnimatedScroll(WrapPanel panel) => panel.GetValue(AnimatedScrollProperty);
    public static void SetAnimatedScroll(WrapPanel panel, bool value) => panel.SetValue(AnimatedScrollProperty, value);

    /// <summary>The child appears with a short fade once it is on screen.</summary>
    private static void FadeIn(Control child)
    {
        child.Transitions ??= new Transitions();
        child.Transitions.Add(new DoubleTransition { Property = Visual.OpacityProperty, Duration = TimeSpan.FromMilliseconds(400) });
        child.Opacity = 0;
        child.AttachedToVisualTree += Show;
        if (TopLevel.GetTopLevel(child) is not null)
            Dispatcher.UIThread.Post(() => child.Opacity = 1, DispatcherPriority.Background);

        void Show(object? sender, VisualTreeAttachmentEventArgs e) =>
            Dispatcher.UIThread.Post(() => child.Opacity = 1, DispatcherPriority.Background);
    }
}
