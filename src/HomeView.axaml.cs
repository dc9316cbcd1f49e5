/*
 * When loaded, fills the view model's page list with one card per configured demo page, skipping
 * the home page entry.
 */
using Avalonia.Controls;
using DreadHunger.ViewModels;

namespace DreadHunger;

public partial class HomeView : UserControl {
    public HomeView() {
        InitializeComponent();
    }

    /// <summary>
    /// 初始化演示界面，显示卡片列表。
    /// </summary>
    private void UserControl_Loaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        if (DataContext is HomeViewModel vm) {
            // Clearing first keeps repeated Loaded events from duplicating cards.
            vm.PageList.Clear();
            if (vm._configManager.GetConfig().DemoPages.Count > 0) {
                // A window width of 1100 gives each card (1100 - 220) / 4 = 220.
                double width = (vm._configManager.GetConfig().Theme.WindowWidth - 220) / 4d;
                foreach (var item in vm._configManager.GetConfig().DemoPages) {
                    if (item.DisplayName != "首页") {
                        vm.PageList.Add(new(item, vm, width));
                    }
                }
            }
        }
    }
}
