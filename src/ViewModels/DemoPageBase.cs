using CommunityToolkit.Mvvm.ComponentModel;
using Material.Icons;

namespace DreadHunger.ViewModels;

/// <summary>
/// A page of the side menu: its name, icon, the description shown on its 首页 card, and its place in the menu.
/// </summary>
public abstract partial class DemoPageBase(string displayName, MaterialIconKind icon, string description, int index = 50) : ObservableObject
{
    public string DisplayName { get; } = displayName;
    public MaterialIconKind Icon { get; } = icon;
    public string Description { get; } = description;
    public int Index { get; } = index;
}
