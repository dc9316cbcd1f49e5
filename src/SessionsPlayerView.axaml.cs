/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public partial class SessionsPlayerView : UserControl
{
    public SessionsPlayerView()
    {
        InitializeComponent();
    }
}
