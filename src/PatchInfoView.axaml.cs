/*
 * Avalonia user control whose code-behind only loads its markup.
 */
using Avalonia.Controls;

namespace DreadHunger;

public partial class PatchInfoView : UserControl
{
    public PatchInfoView()
    {
        // Builds the XAML-defined content for this control.
        InitializeComponent();
    }
}
