using Avalonia.Controls;

namespace DreadHunger;

public partial class SubCategoriesView : UserControl
{
    public SubCategoriesView()
    {
        // The mod cards come from ModInfoLists, each shown as a ModInfoView through the view locator.
        InitializeComponent();
    }
}
