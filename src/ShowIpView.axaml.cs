/*
 * Shows the view's markup with no code-behind logic.
 */
using Avalonia.Controls;

namespace DreadHunger;

public partial class ShowIpView : UserControl
{
    public ShowIpView()
    {
        InitializeComponent();
    }
}
