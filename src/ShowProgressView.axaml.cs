using Avalonia.Controls;

namespace DreadHunger;

public partial class ShowProgressView : UserControl
{
    public ShowProgressView()
    {
        // The markup alone defines this view; it binds to its view model.
        InitializeComponent();
    }
}
