using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger.Views;

public partial class AddIpView : UserControl
{
    public AddIpView()
    {
        // Loads the paired XAML, whose compiled bindings expect an AddIpViewModel DataContext.
        InitializeComponent();
    }
}
