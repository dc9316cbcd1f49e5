using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Utilities;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace DreadHunger.ViewModels;

/// <summary>
/// The manage step, shown while a game is bound as offline: start it, redo the SteamID step, or
/// unbind it.
/// </summary>
public partial class OfflineGameManageViewModel : ObservableObject, ISukiStackPageTitleProvider
{
    public readonly OfflineGameViewModel _viewModel;

    [ObservableProperty] private string _title = "游戏管理";

    public OfflineGameManageViewModel(OfflineGameViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    [RelayCommand]
    public void StartOfflineGame()
    {
        if (UtilityTools.GetShippingProcess())
        {
            Toast("游戏运行中");
            return;
        }
        try
        {
            // ShippingPath is DreadHunger/Binaries/Win64 under the game folder.
            var exe = Path.Combine(_viewModel._configManager.GetConfig().ShippingPath, "DreadHunger-Win64-Shipping.exe");
            Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(exe) });
            Toast("游戏启动中");
        }
        catch (Exception ex)
        {
            Toast(ex.Message);
        }
    }

    [RelayCommand]
    public void FlushSteamID()
    {
        UtilityTools.GetSteamIdList(out var list);
        var ship = _viewModel._configManager.GetConfig().ShippingPath;
        _viewModel._dialogManager.CreateDialog().WithViewModel(x => new UpdateSteamIdViewModel(_viewModel, list.FirstOrDefault() ?? "", ship, x, 120, (success, message) =>
        {
            Dispatcher.UIThread.InvokeAsync(() => Toast(message));
        })).TryShow();
    }

    [RelayCommand]
    public void UnBindOfflineGame()
    {
        _viewModel._configManager.GetConfig().IsOfflineGame = false;
        _viewModel._configManager.GetConfig().SetShippingPath("");
        Toast("解绑成功");
        _viewModel.ActiveVm = new ReadyToOfflineGameViewModel(_viewModel);
    }

    private void Toast(string content)
    {
        _viewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(content).Queue();
    }
}
