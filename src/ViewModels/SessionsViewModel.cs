/*
 * Wraps one SessionInfo for a session list row, copying its lobby name, public player cap and
 * player count into observable properties at construction. Later changes to Session or its fields
 * are not copied again. Showing a row's players is delegated to the shared FilterRoomViewModel.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using SukiUI.Dialogs;

namespace DreadHunger.ViewModels
{
    public partial class SessionsViewModel : ObservableObject
    {
        private FilterRoomViewModel _filterRoomViewModel;
        public SessionsViewModel(SessionInfo session,FilterRoomViewModel filterRoomViewModel)
        {
            this.Session = session;
            _filterRoomViewModel = filterRoomViewModel;
            LOBBYNAME_s = session.Attributes.LobbyName;
            MaxPublicPlayers = session.Settings.MaxPublicPlayers;
            TotalPlayers = session.TotalPlayers;
        }
        public SessionInfo Session { get; set; }
        [ObservableProperty]
        private string _lOBBYNAME_s;
        [ObservableProperty]
        private int _maxPublicPlayers;
        [ObservableProperty]
        private int _totalPlayers;

        [RelayCommand]
        public void ShowRoomPlayer()
        {
            // Passes this row itself, along with its Session, to the shared filter view model.
            _filterRoomViewModel.ShowPlayer(this);
        }
    }
}
