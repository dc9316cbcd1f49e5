/*
 * Wraps one page descriptor and a display width for an intro card, and navigates the home view
 * model to that page when GoTo runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;

namespace DreadHunger.ViewModels
{
    public partial class PageIntroduceViewModel : ObservableObject
    { 
        [ObservableProperty]
        DemoPageBase _pageBase;
        HomeViewModel _viewModel;
        [ObservableProperty]
        double _width;
        public PageIntroduceViewModel(DemoPageBase pageBase,HomeViewModel viewModel,double width)
        {
            Width = width;
            PageBase = pageBase;
            _viewModel = viewModel;
        }

        [RelayCommand]
        public void GoTo()
        {
            // GetType returns the runtime subclass of the page, so navigation goes to that
            // concrete page type rather than the base type.
            var type = PageBase.GetType();
            _viewModel._nav.RequestNavigation(type);
        }
    }
}
