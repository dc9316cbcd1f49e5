/*
 * Avalonia user control; the constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace DreadHunger;

public partial class OfflineGameManageView : UserControl
{
    public OfflineGameManageView()
    {
        InitializeComponent();
    }
}
