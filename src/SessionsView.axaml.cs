/*
 * Code-behind for a user control; the constructor just builds the layout declared in XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public partial class SessionsView : UserControl
{
    public SessionsView()
    {
        InitializeComponent();
    }
}
