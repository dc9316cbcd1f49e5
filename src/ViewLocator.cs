using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using DreadHunger.ViewModels;

namespace DreadHunger;

/// <summary>
/// Shows a view model through its paired view. A page keeps one view for the whole run, so its state and the
/// controls it hands to its view model stay in place between visits.
/// </summary>
public class ViewLocator(SukiViews views) : IDataTemplate
{
    private readonly ConditionalWeakTable<DemoPageBase, Control> _pages = new();

    public bool Match(object? data) => data is not null && views.Contains(data.GetType());

    public Control? Build(object? data)
    {
        if (data is DemoPageBase page && _pages.TryGetValue(page, out var kept))
            return kept;
        if (data is null || !views.TryCreateView(data, out var view))
            return null;
        if (data is DemoPageBase p)
            _pages.Add(p, view!);
        return view;
    }
}
