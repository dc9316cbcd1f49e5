using System;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Dialogs;

namespace DreadHunger.ViewModels
{
    /// <summary>
    /// The add-server dialog: an IP and a port, checked on 保存, handed back through the callback as
    /// (ok, ip, port). ok is true only for a valid IP and an integer port from 1 to 65535.
    /// </summary>
    public partial class AddIpViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _ip = "";
        [ObservableProperty]
        private string _port = "7777";

        private readonly ISukiDialog _sukiDialog;
        private readonly Action<bool, string, string> _action;

        public AddIpViewModel(ISukiDialog sukiDialog, Action<bool, string, string> action)
        {
            _sukiDialog = sukiDialog;
            _action = action;
        }

        [RelayCommand]
        public void SaveInput()
        {
            var ip = Ip?.Trim() ?? "";
            var port = Port?.Trim() ?? "";
            bool ok = IPAddress.TryParse(ip, out _) && int.TryParse(port, out int p) && p > 0 && p <= 65535;
            _sukiDialog.Dismiss();
            _action.Invoke(ok, ip, port);
        }
    }
}
