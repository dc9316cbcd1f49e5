/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public partial class ServerSettingsView : UserControl
{
    public ServerSettingsView()
    {
        // Loads the paired XAML layout, so it must run before its controls are used.
        InitializeComponent();
    }
}
