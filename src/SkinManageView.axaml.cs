using System.Threading;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DreadHunger.ViewModels;

namespace DreadHunger;

public partial class SkinManageView : UserControl
{
    public SkinManageView()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is SkinManageViewModel viewModel)
        {
            // Each visit re-reads the catalogue and the mods on disk, off the UI thread.
            new Thread(() => { viewModel.FlushMod(false); }) { IsBackground = true }.Start();
        }
    }
}
