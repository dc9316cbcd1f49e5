using CommunityToolkit.Mvvm.Input;
using SukiUI.Models;

namespace DreadHunger.ViewModels;

/// <summary>
/// An accent colour chip of the theme flyout; choosing it applies and saves the colour through the main window.
/// </summary>
public partial class ColorInfo(MainWindowViewModel parent)
{
    public SukiColorTheme Color { get; set; }

    [RelayCommand]
    public void SwitchToColorTheme(SukiColorTheme colorTheme) => parent.SwitchToColorTheme(colorTheme);
}
