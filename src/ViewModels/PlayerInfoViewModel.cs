/*
 * Wraps one Player as a selectable entry that reports back to a shared ReportViewModel. Its name
 * and EOSPlus are copied into bindable properties at construction, and two commands push the
 * player into the report view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;

namespace DreadHunger.ViewModels;

public partial class PlayerInfoViewModel:ObservableObject
{
    [ObservableProperty] private string _playerName;

    [ObservableProperty] private string _steamId;

    private ReportViewModel _viewModel;

    private Player _player;

    [ObservableProperty]
    public Player _playerInfo;
    public readonly ReportViewModel _reportViewModel;

    public PlayerInfoViewModel(Player player,ReportViewModel viewModel)
    {
        _player = player;
        _viewModel = viewModel;
        // PlayerInfo is observable and can be reassigned later. Select reads it, while Selected
        // reads the _player captured here.
        PlayerInfo = player;
        _reportViewModel = viewModel;
        PlayerName = player.Name;
        // SteamId is filled from the player's EOSPlus value.
        SteamId = player.EOSPlus;
    }

    [RelayCommand]
    public void Selected()
    {
        // Unlike Select, this also copies the name and EOSPlus into the report view model.
        _viewModel.SelectedPlayerInfo = _player;
        _viewModel.Name = _player.Name;
        _viewModel.EOSPlus = _player.EOSPlus;
    }
    [RelayCommand]
    public void Select()
    {
        _reportViewModel.SelectedPlayerInfo = PlayerInfo;
    }
}
