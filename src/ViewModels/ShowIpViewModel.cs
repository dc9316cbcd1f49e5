/*
 * Holds the values for a dialog: an address-and-port string and a room number. The constructor
 * sets both once and exposes them as observable properties, and a command dismisses the dialog the
 * view model was created for.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Services;
using SkiaSharp;
using SukiUI.Dialogs;
using Avalonia.Threading;
using ZXing.SkiaSharp;
using Avalonia.Input;

namespace DreadHunger.ViewModels
{
    public partial class ShowIpViewModel : ObservableObject
    {
        private readonly ISukiDialog _dialog;

        [ObservableProperty]
        private string  _ipAndPort;


        [ObservableProperty]
        private int _roomId;

        [RelayCommand]
        public void CloseDialog()
        {
            _dialog.Dismiss();
        }

        public ShowIpViewModel(
            ISukiDialog dialog,
            string ipAndPortValue , int roomIdValue)
        {

            _dialog = dialog;
            IpAndPort = ipAndPortValue;
            RoomId = roomIdValue;
        }



    }
}
