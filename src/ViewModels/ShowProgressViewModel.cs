using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Services;
using DreadHunger.Utilities;
using SukiUI.Dialogs;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Avalonia.Threading;
using SukiUI.Toasts;
using DreadHunger.Models;

namespace DreadHunger.ViewModels
{
    public partial class ShowProgressViewModel : ObservableObject
    {
        private Action<bool, string> _onCompleted;

        [ObservableProperty]
        private double _progressValue;

        private bool Cancel;
        private ISukiDialog _sukiDialog;

        public ShowProgressViewModel(ISukiDialog sukiDialog, int seconds, Action<bool, string> onCompleted)
        {
            _sukiDialog = sukiDialog;
            Cancel = false;
            _onCompleted = onCompleted;
            new Thread(() =>
            {
                UrlService.OpenUrl("steam://rungameid/1418630");
                for (int i = 0; i < seconds; i++)
                {
                    if (Cancel)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                    // Progress lags one step: with seconds = 10, the first tick after one second
                    // shows 0 and the last shows 90.
                    ProgressValue = ((double)i / seconds) * 100;
                    Process shippingProcess;
                    if (UtilityTools.GetShippingProcess(out shippingProcess))
                    {
                        _ = Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            _sukiDialog.Dismiss();
                        });
                        if (onCompleted != null)
                        {
                            onCompleted(true, Path.GetDirectoryName(shippingProcess.MainModule.FileName));
                        }
                        shippingProcess.Kill();
                        shippingProcess.Dispose();
                        return;
                    }
                }
                _ = Dispatcher.UIThread.InvokeAsync(() =>
                {
                     _sukiDialog.Dismiss();
                });
                if (onCompleted != null)
                {
                    onCompleted(false, "");
                }
                return;
                
            }) { IsBackground = true}.Start();
          
        }

        [RelayCommand]
        public void Close()
        {
            this.Cancel = true;
        }

        [RelayCommand]
        public void Background()
        {
            // Only hides the dialog; the worker keeps polling and still calls the callback when it
            // finishes.
            _sukiDialog.Dismiss();
        }
    }
}
