/*
 * View model for the home page. It passes the page title, a Home icon and the remaining arguments
 * to its base, and keeps the navigation service, config manager and dialog manager it is given.
 * PageList starts empty and nothing here fills it.
 */
using System.Collections.ObjectModel;
using DreadHunger.Models;
using DreadHunger.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using SukiUI.Dialogs;
using DreadHunger.ViewModels;

namespace DreadHunger.ViewModels
{
    public partial class HomeViewModel : DemoPageBase
    {
        public readonly PageNavigationService _nav;
        public ConfigManager _configManager;

        private readonly ISukiDialogManager _sukiDialogManager;
        [ObservableProperty]
        private ObservableCollection<PageIntroduceViewModel> _pageList = new();

        public HomeViewModel(ISukiDialogManager sukiDialogManager, PageNavigationService nav, ConfigManager configManager) : base("首页", Material.Icons.MaterialIconKind.Home, "", 0) 
        { 
            _nav = nav;
            _configManager = configManager;
            _sukiDialogManager = sukiDialogManager;
        }
    }
}
