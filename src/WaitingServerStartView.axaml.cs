/*
 * Avalonia user control code-behind; construction just builds the visual tree defined in its XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public partial class WaitingServerStartView : UserControl
{
    public WaitingServerStartView()
    {
        InitializeComponent();
    }
}
