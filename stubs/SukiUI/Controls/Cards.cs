// Stand-in for the SukiUI library, written from the program's callers (not from SukiUI's source).
// Simple content containers: GlassCard (a rounded card), GroupBox (header over content) and
// BusyArea (content with a busy overlay).
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace SukiUI.Controls;

/// <summary>A rounded, slightly translucent card around its content.</summary>
public class GlassCard : ContentControl
{
    public static readonly StyledProperty<bool> IsAnimatedProperty =
        AvaloniaProperty.Register<GlassCard, bool>(nameof(IsAnimated), true);

    protected override Type StyleKeyOverride => typeof(GlassCard);

    /// <summary>Accepted for compatibility; the stand-in's card does not animate.</summary>
    public bool IsAnimated
    {
        get => GetValue(IsAnimatedProperty);
        set => SetValue(IsAnimatedProperty, value);
    }
}

/// <summary>A header line above its content.</summary>
public class GroupBox : HeaderedContentControl
{
    protected override Type StyleKeyOverride => typeof(GroupBox);
}

/// <summary>Shows its content; while IsBusy, covers it with a spinner and blocks input.</summary>
public class BusyArea : ContentControl
{
    public static readonly StyledProperty<bool> IsBusyProperty =
        AvaloniaProperty.Register<BusyArea, bool>(nameof(IsBusy));

    protected override Type StyleKeyOverride => typeof(BusyArea);

    public bool IsBusy
    {
        get => GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }
}

/// <summary>Gives a stacked page's title (e.g. for a breadcrumb).</summary>
public interface ISukiStackPageTitleProvider
{
    string Title { get; }
}
