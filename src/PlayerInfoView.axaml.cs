/*
 * Code-behind for the player info control, whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;

namespace DreadHunger;

public partial class PlayerInfoView : UserControl
{
    public PlayerInfoView()
    {
        InitializeComponent();
    }
}
