/*
 * Code-behind for the whitelist introduction view that only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace DreadHunger;

public partial class WhiteListIntroduceView : UserControl
{
    public WhiteListIntroduceView()
    {
        InitializeComponent();
    }
}
