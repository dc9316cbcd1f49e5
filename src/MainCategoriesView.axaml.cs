/*
 * Avalonia user control whose constructor loads its layout from markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public partial class MainCategoriesView : UserControl
{
    public MainCategoriesView()
    {
        this.InitializeComponent();
    }
}
