using Avalonia.Controls;

namespace DreadHunger;

public partial class ReadyToOfflineGameView : UserControl
{
    /// <summary>
    /// Only the markup is loaded; the bound view model drives the page.
    /// </summary>
    public ReadyToOfflineGameView()
    {
        InitializeComponent();
    }
}
