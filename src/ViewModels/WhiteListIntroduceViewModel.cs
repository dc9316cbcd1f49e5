using System.Collections.Immutable;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Message;
using DreadHunger.ViewModels.Controls;
using DreadHunger.Views.Controls;
using Material.Icons;
using Material.Icons.Avalonia;
using ZXing.QrCode.Internal;
using Button = Avalonia.Controls.Button;

namespace DreadHunger.ViewModels;

public partial class WhiteListIntroduceViewModel : ViewModelBase
{
    private readonly WhiteListIntroduceView _view;

    /// <summary>
    /// Keeps the view so commands can close this panel.
    /// </summary>
    public WhiteListIntroduceViewModel(WhiteListIntroduceView view)
    {
        this._view = view;
    }

    [RelayCommand]
    public void Close()
    {
        this._view.Close();
    }

    [RelayCommand]
    public void OpenReport()
    {
        // Logs tab opens before closing; the help text sends the player there to copy the ID.
        U.OpenMainTab("report");
        this.Close();
    }
    
}
