/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace DreadHunger;

public partial class GetCardView : UserControl
{
    public GetCardView()
    {
        InitializeComponent();
    }
}
