using Avalonia.Controls;

namespace DreadHunger;

public partial class PageIntroduceView : UserControl
{
    /// <summary>
    /// Its content comes entirely from the .axaml markup and the bound view model.
    /// </summary>
    public PageIntroduceView()
    {
        InitializeComponent();
    }
}
