/*
 * Holds one named sub category and the observable list of mod entries shown under it;
 * SkinManageViewModel fills the list during a refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace DreadHunger.ViewModels
{
    public partial class SubCategoriesViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private ObservableCollection<ModInfoViewModel> _modInfoLists = new ObservableCollection<ModInfoViewModel>();

    }
}
