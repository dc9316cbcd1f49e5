/*
 * Represents one saved game history entry. Selecting it clears the report view model's current
 * player data and reloads players from the entry's link.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.ViewModels;

namespace DreadHunger.ViewModels
{
    public partial class LocalGameHistoriesViewModel(GameHistory history, ReportViewModel viewModel) : ObservableObject
    {
        /// <summary>
        /// Formatted once when the item is built, so later changes to history.Time do not show.
        /// </summary>
        [ObservableProperty]
        private string _time = history.Time.ToString("yyyy MM-dd HH.mm");
        [ObservableProperty]
        private string _link = history.Link;
        private ReportViewModel _viewModel = viewModel;

        [RelayCommand]
        public void Selected()
        {
            // The selection, name, EOSPlus and player list are reset before loading, so no data
            // from the previously viewed game stays beside the new one.
            _viewModel.SelectedPlayerInfo = null;
            _viewModel.Name = null;
            _viewModel.EOSPlus = null;
            _viewModel.Players.Clear();
            _viewModel.LoadLocalPlayerInfo(Link);
        }
    }
}
