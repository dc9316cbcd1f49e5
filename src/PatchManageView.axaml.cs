/*
 * Code-behind for a user control that, once loaded, calls FlushPatch(false) on its
 * PatchManageViewModel from a separate background thread.
 */
using System.Threading;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SukiUI.Theme;
using DreadHunger.ViewModels;

namespace DreadHunger;

public partial class PatchManageView : UserControl
{
    public PatchManageView()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is PatchManageViewModel viewModel)
        {
            // Running off the UI thread keeps the load event from blocking, and IsBackground means
            // this thread won't hold the process open at exit.
            var thread = new Thread(() => { viewModel.FlushPatch(false); }) { IsBackground = true };
            thread.Start();
        }
    }
}
