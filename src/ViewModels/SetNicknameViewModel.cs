/*
 * Backs a nickname dialog: SetNickname checks the typed name through HttpService on a background
 * thread, reports the result to the constructor's callback, then closes the dialog.
 */
using System;
using System.Threading;
using Avalonia.Platform;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Services;
using SukiUI.Dialogs;

namespace DreadHunger.ViewModels
{
    public partial class SetNicknameViewModel : ObservableObject
    {
        public SetNicknameViewModel(ISukiDialog sukiDialog, Action<bool, string> action)
        {
            _sukiDialog = sukiDialog;
            _action = action;
        }
        [ObservableProperty]
        private string _nicknameInput;

        private Action<bool, string> _action;
        private ISukiDialog _sukiDialog;
        [RelayCommand]
        public void SetNickname()
        {
            // Keeps the HTTP check off the UI thread, so the callback also runs on this background
            // thread.
            new Thread(() =>
            {
                // Blank or whitespace input does nothing and leaves the dialog open.
                if (!string.IsNullOrWhiteSpace(NicknameInput))
                {
                    if (HttpService.CheckName(NicknameInput,out var res))
                    {
                        // Code 0 yields true with the nickname; any other code yields false with
                        // the server's message.
                        if (res.Code == 0)
                        {
                            _action.Invoke(true,NicknameInput);
                        }
                        else
                        {
                            _action.Invoke(false, "验证失败:"+res.Message);
                        }
                    }
                    else
                    {
                        _action.Invoke(false, "网络异常 请稍后重试");
                    }
                    // Dismissal is marshalled to the UI thread and follows the callback on success
                    // and failure alike.
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        _sukiDialog.Dismiss();
                        
                    });
                }
                
            })
            { IsBackground = true }.Start();
        }
    }
}
