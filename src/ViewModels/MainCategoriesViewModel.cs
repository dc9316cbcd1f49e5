/*
 * Named category that holds its own list of subcategories and a selected one. Selected starts as a
 * new SubCategoriesViewModel rather than null, and the list starts empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using DreadHunger.ViewModels;

namespace DreadHunger.ViewModels
{
    public partial class MainCategoriesViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _name;
        [ObservableProperty]
        private ObservableCollection<SubCategoriesViewModel> _categoryLists = new ObservableCollection<SubCategoriesViewModel>();
        [ObservableProperty]
        private SubCategoriesViewModel _selected = new();
    }
}
