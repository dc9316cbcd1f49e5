/*
 * Avalonia user control code-behind whose constructor only loads the layout declared in its XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public partial class UpdateSteamIdView : UserControl
{
    public UpdateSteamIdView()
    {
        InitializeComponent();
    }
    
}
