using Avalonia.Controls;

namespace DreadHunger;

public partial class FlushSteamIdView : UserControl
{
    /// <summary>
    /// The layout is in the paired .axaml file; this class adds no behaviour.
    /// </summary>
    public FlushSteamIdView()
    {
        InitializeComponent();
    }
}
