/*
 * Holds one key string shown in a list owned by a FilterRoomViewModel. Delete passes this instance
 * to that owner's RemoveKey, so the owner decides how the entry leaves its list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.ViewModels;

namespace DreadHunger.ViewModels
{
    public partial class KeyInfoViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _keyString;

        private FilterRoomViewModel _filterRoomViewModel;
        public KeyInfoViewModel(string keystring, FilterRoomViewModel filterRoomViewModel)
        {
            _filterRoomViewModel = filterRoomViewModel;
            KeyString = keystring;
        }
        [RelayCommand]
        public void Delete()
        {
            _filterRoomViewModel.RemoveKey(this);
        }
    }
}
