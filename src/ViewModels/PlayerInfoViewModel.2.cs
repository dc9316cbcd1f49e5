using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
namespace DreadHunger.ViewModels;
public partial class PlayerInfoViewModel : ObservableObject
{
    [ObservableProperty]
    public Player _playerInfo;
    public readonly ReportViewModel _reportViewModel;
    [RelayCommand]
    public void Select()
    {
        // Sets the shared selection on the owning ReportViewModel, which CopyUserInfo then reads.
        _reportViewModel.SelectedPlayerInfo = PlayerInfo;
    }
    public PlayerInfoViewModel(Player player,ReportViewModel reportViewModel)
    {
        PlayerInfo = player;
        _reportViewModel = reportViewModel;
    }
}
