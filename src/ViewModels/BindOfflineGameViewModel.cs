using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Utilities;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace DreadHunger.ViewModels;

/// <summary>
/// The binding step: takes DreadHunger.exe (typed, picked, or dropped onto the view) and runs the
/// SteamID step on its game folder.
/// </summary>
public partial class BindOfflineGameViewModel : ObservableObject, ISukiStackPageTitleProvider
{
    public readonly OfflineGameViewModel _viewModel;
    public string SteamID { get; }

    [ObservableProperty] private string _title = "绑定游戏";
    [ObservableProperty] private string _header;
    [ObservableProperty] private string _gamePath = "";

    public BindOfflineGameViewModel(OfflineGameViewModel viewModel, string steamId)
    {
        _viewModel = viewModel;
        SteamID = steamId;
        _header = "绑定游戏 SteamID：" + steamId;
        // Method ③: the launcher sitting in the game folder finds DreadHunger.exe beside itself.
        var local = Path.Combine(AppContext.BaseDirectory, "DreadHunger.exe");
        if (File.Exists(local)) _gamePath = local;
    }

    [RelayCommand]
    public async Task BindingGame()
    {
        if (!string.IsNullOrWhiteSpace(GamePath))
        {
            BindGame(GamePath.Trim().Trim('"'));
            return;
        }
        var topLevel = TopLevel.GetTopLevel(_viewModel._visual);
        if (topLevel == null) return;
        var file = (await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
        {
            FileTypeFilter = [OptionsViewModel.DreadHunger],
            Title = "请选择【DreadHunger.exe】文件",
            AllowMultiple = false
        })).FirstOrDefault();
        if (file != null)
        {
            GamePath = file.Path.LocalPath;
            BindGame(GamePath);
        }
    }

    /// <summary>
    /// Accepts only a DreadHunger.exe whose folder holds the game's shipping binary and Paks; the
    /// SteamID dialog's callback toasts its message and, on success, binds the game as offline.
    /// </summary>
    public void BindGame(string exePath)
    {
        if (Path.GetFileName(exePath).ToLower() == "dreadhunger.exe" && File.Exists(exePath)
            && UtilityTools.GetShippingByMainPath(Path.GetDirectoryName(exePath), out var ship))
        {
            _viewModel._dialogManager.CreateDialog().WithViewModel(x => new UpdateSteamIdViewModel(_viewModel, SteamID, ship, x, 120, (success, message) =>
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    _viewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(message).Queue();
                    if (success)
                    {
                        _viewModel._configManager.GetConfig().IsOfflineGame = true;
                        _viewModel._configManager.GetConfig().SetShippingPath(ship);
                        _viewModel.ActiveVm = new OfflineGameManageViewModel(_viewModel);
                    }
                });
            })).TryShow();
        }
        else
        {
            _viewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("文件选择错误 请将DreadHunger.exe拖入程序").Queue();
        }
    }
}
