/*
 * Code-behind for a user control that, once loaded, asks its report view model to refresh its
 * local and then its online games.
 */
namespace DreadHunger
{
    using Avalonia.Controls;
    using Avalonia.Interactivity;
    using DreadHunger.ViewModels;

    /// <summary>
    /// ReportView.xaml 的交互逻辑
    /// </summary>
    public partial class ReportView : Avalonia.Controls.UserControl
    {
        private object o = new object();

        public ReportView()
        {
            InitializeComponent(true);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When the DataContext is null or not a ReportViewModel, loading refreshes nothing.
            if (DataContext is ReportViewModel viewModel)
            {
                viewModel.FlushLocalGames();
                viewModel.FlushOnlineGames();
            }
        }
    }
}
