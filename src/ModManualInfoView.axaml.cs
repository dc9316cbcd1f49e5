/*
 * Code-behind for the ModManualInfoView user control, loading its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public partial class ModManualInfoView : UserControl
{
    public ModManualInfoView()
    {
        InitializeComponent();
    }
}
