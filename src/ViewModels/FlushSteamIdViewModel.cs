using System.Collections.ObjectModel;
using System.Threading;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Utilities;
using SukiUI.Controls;
using SukiUI.Toasts;

namespace DreadHunger.ViewModels;

/// <summary>
/// The account step: lists the Steam IDs of the running Steam's loginusers.vdf; the chosen one goes
/// on to the binding step.
/// </summary>
public partial class FlushSteamIdViewModel : ObservableObject, ISukiStackPageTitleProvider
{
    public readonly OfflineGameViewModel _viewModel;

    [ObservableProperty] private string _title = "选择Steam账号";
    [ObservableProperty] private string _message = "";
    [ObservableProperty] private bool _isFlushing;
    [ObservableProperty] private string? _selectedSteamId;
    [ObservableProperty] private ObservableCollection<string> _steamIdList = new ObservableCollection<string>();

    public FlushSteamIdViewModel(OfflineGameViewModel viewModel)
    {
        _viewModel = viewModel;
        Flush();
    }

    [RelayCommand]
    public void Flush()
    {
        if (IsFlushing) return;
        IsFlushing = true;
        new Thread(() =>
        {
            bool found = UtilityTools.GetSteamIdList(out var list);
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                SteamIdList.Clear();
                foreach (var id in list)
                {
                    if (!SteamIdList.Contains(id)) SteamIdList.Add(id);
                }
                Message = found ? "请选择要使用的Steam账号" : "未检测到Steam账号 请启动Steam并登录后点击刷新";
                IsFlushing = false;
            });
        })
        { IsBackground = true }.Start();
    }

    [RelayCommand]
    public void Next()
    {
        if (string.IsNullOrWhiteSpace(SelectedSteamId))
        {
            _viewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("请选择一个Steam账号").Queue();
            return;
        }
        _viewModel.ActiveVm = new BindOfflineGameViewModel(_viewModel, SelectedSteamId);
    }
}
