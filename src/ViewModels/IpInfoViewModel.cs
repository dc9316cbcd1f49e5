/*
 * Wraps one IpPortData entry for display. Ip and Port keep the raw values as strings, while Name
 * joins the IP, masked by UtilityTools.ReplaceMiddleThird, with the port in IP:port form.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DreadHunger.Models;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;

namespace DreadHunger.ViewModels
{
    public partial class IpInfoViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool _isChecked;
        [ObservableProperty]
        private string _ip;
        [ObservableProperty]
        private string _port;
        [ObservableProperty]
        private string _name;
        public IpInfoViewModel(IpPortData ipPort)
        {
            Ip = ipPort.IP;
            Port = ipPort.Port.ToString();
            Name = UtilityTools.ReplaceMiddleThird(ipPort.IP)+":"+ ipPort.Port.ToString();
        }
    }
}
