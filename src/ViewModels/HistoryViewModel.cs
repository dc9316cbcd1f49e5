/*
 * Turns the saved game histories from the config into clickable rows, each of which opens its
 * stored link, and shows an info toast whenever a change to the row list leaves it empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Services;
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace DreadHunger.ViewModels;

public partial class HistoryViewModel:ObservableObject
{
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private ObservableCollection<GameHistoryViewModel> _gameHistory = [];
    
    public ISukiToastManager ToastManager { get; }
    public ISukiDialogManager DialogManager { get; }
    private readonly ConfigManager _configManager;
   

    public HistoryViewModel(ISukiToastManager toastManager, ISukiDialogManager dialogManager, ConfigManager configManager)
    {
        ToastManager = toastManager;
        DialogManager = dialogManager;
        _configManager = configManager;
        // GameHistory is a copy of the config's GameHistories, the list the report page reads.
        GameHistory = new(_configManager.GetConfig().GameHistories.Select(x => new GameHistoryViewModel { Time = x.Time, Link = x.Link }));
        // The handler sees only changes made after this point, so a list already empty at startup
        // raises no toast; a later Remove or Clear that leaves zero rows does.
        GameHistory.CollectionChanged += (_, _) =>
        {
           if(GameHistory.Count==0) 
               ToastManager.CreateSimpleInfoToast().WithTitle("提示").WithContent("暂无记录").Queue();
        };
    }
}

public partial class GameHistoryViewModel : ObservableObject
{
    [ObservableProperty] private DateTime _time;

    [ObservableProperty] private string _link;

    /// <summary>
    /// The generated ClickCommand passes Link to UrlService unchanged.
    /// </summary>
    [RelayCommand]
    public void Click()
    {
        UrlService.OpenUrl(Link);
    }
}
