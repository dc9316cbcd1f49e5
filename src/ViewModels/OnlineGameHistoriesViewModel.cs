/*
 * Wraps one game history entry for display, formatting its time as text once at construction and
 * offering a bindable command that opens its link.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;

namespace DreadHunger.ViewModels;

public partial class OnlineGameHistoriesViewModel : ObservableObject
{
    [ObservableProperty] private string _time;
    [ObservableProperty] private string _link;

    public OnlineGameHistoriesViewModel(GameHistory history)
    {
        Time = history.Time.ToString("yyyy MM-dd HH.mm");
        Link = history.Link;
    }
    /// <summary>
    /// The generator exposes this method as OpenLinkCommand, which passes the current Link value to
    /// UrlService.
    /// </summary>
    [RelayCommand]
    public void OpenLink() => UrlService.OpenUrl(Link);
}
