/*
 * Avalonia user control code-behind whose constructor just loads its markup.
 */
namespace DreadHunger;

using Avalonia.Controls;

public partial class FreeServerView : UserControl
{
    /// <summary>
    /// Builds the controls declared in the paired XAML.
    /// </summary>
    public FreeServerView() => InitializeComponent();
}
