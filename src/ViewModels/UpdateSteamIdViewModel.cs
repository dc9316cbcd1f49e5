using System;
using System.Threading;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Dialogs;

namespace DreadHunger.ViewModels;

/// <summary>
/// The "正在写入SteamID" dialog. Writing a Steam identity into the game would pass the game's own
/// licence check, which stays in force: this step writes nothing into the game folder. It shows its
/// progress, can be cancelled, and always ends by dismissing the dialog and calling back failure.
/// </summary>
public partial class UpdateSteamIdViewModel : ObservableObject
{
    public const string NotAvailableMessage = "写入SteamID不可用：本程序不修改游戏文件 游戏的正版验证保持有效";

    [ObservableProperty]
    private double _progress;

    private bool Cancel;
    private readonly ISukiDialog _sukiDialog;

    public UpdateSteamIdViewModel(OfflineGameViewModel viewModel, string steamId, string shipPath, ISukiDialog sukiDialog, int seconds, Action<bool, string> onCompleted)
    {
        _sukiDialog = sukiDialog;
        // seconds is the step's time limit; with nothing to write, the progress runs about a second.
        int ticks = Math.Min(10, Math.Max(1, seconds));
        new Thread(() =>
        {
            for (int i = 1; i <= ticks && !Cancel; i++)
            {
                Thread.Sleep(100);
                Progress = (double)i / ticks * 100;
            }
            _ = Dispatcher.UIThread.InvokeAsync(() =>
            {
                _sukiDialog.Dismiss();
            });
            onCompleted?.Invoke(false, Cancel ? "已取消写入SteamID" : NotAvailableMessage);
        })
        { IsBackground = true }.Start();
    }

    [RelayCommand]
    public void Close()
    {
        Cancel = true;
    }
}
