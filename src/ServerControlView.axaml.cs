/*
 * Avalonia user control whose constructor builds its layout from the paired XAML.
 */
using Avalonia.Controls;

namespace DreadHunger;

public partial class ServerControlView : UserControl
{
    public ServerControlView()
    {
        // Named child controls exist only after this call.
        InitializeComponent();
    }
}
