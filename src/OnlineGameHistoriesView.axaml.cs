/*
 * Code-behind for an Avalonia user control that only loads its markup.
 */
using Avalonia.Controls;

namespace DreadHunger;

public partial class OnlineGameHistoriesView : UserControl
{
    public OnlineGameHistoriesView()
    {
        InitializeComponent();
    }
}
