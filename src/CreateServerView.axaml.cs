/*
 * On load, checks on a background thread whether the configured card's server is alive, and on a
 * zero reply code switches the view model to server control on the UI thread.
 */
namespace DreadHunger;

using DreadHunger.ViewModels;
using DreadHunger.Models;
using DreadHunger.Services;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using SukiUI.Toasts;
using System.Threading;

public partial class CreateServerView : UserControl
{
    public CreateServerView()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Skipped when the view model is already active, so reloading the view after the switch
        // issues no further check.
        if (DataContext is CreateServerViewModel vm && !vm.IsActive)
        {
            if (vm._configManager.GetConfig().CardInfo != null)
            {
                // The HTTP call runs off the UI thread, and its results reach the view only
                // through the dispatcher.
                Thread thread = new(() =>
                {
                    if (HttpService.GetServerIsAlive(vm._configManager.GetConfig().CardInfo!.Card, vm._configManager.GetConfig().Owner, out ServerAlive? serverinfo))
                    {
                        // A non-zero code or a failed call leaves the view model inactive and
                        // shows no toast.
                        if (serverinfo.Code == 0)
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                vm.ToastManager.CreateSimpleInfoToast()
                                .WithTitle("通知")
                                .WithContent(serverinfo.Message)
                                .Queue();
                                vm.IsActive = true;
                                vm.ActiveVm = new ServerControlViewModel(vm, serverinfo);
                            });
                        }
                    }
                })
                {
                    // As a background thread, it does not keep the process alive if the app exits
                    // mid-request.
                    IsBackground = true
                };
                thread.Start();
            }
        }
    }
}
