/*
 * Code-behind for a user control whose constructor loads the interface declared in its XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public partial class SetNicknameView : UserControl
{
    public SetNicknameView()
    {
        InitializeComponent();
    }
}
