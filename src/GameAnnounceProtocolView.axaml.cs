using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public partial class GameAnnounceProtocolView : UserControl
{
    public GameAnnounceProtocolView()
    {
        this.InitializeComponent();
    }

}
