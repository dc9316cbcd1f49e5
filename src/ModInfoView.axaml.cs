using Avalonia.Controls;

namespace DreadHunger;

public partial class ModInfoView : UserControl
{
    public ModInfoView()
    {
        // Loads the paired XAML, whose bindings expect a ModInfoViewModel DataContext.
        this.InitializeComponent();
    }
}
