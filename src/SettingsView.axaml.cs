/*
 * When the settings view loads with a card configured, it queries the EOSPlus participant ID and,
 * if no announcement is cached, the game announcement, each on its own background thread. Results
 * are marshalled back to the UI thread onto the view model's bindable properties.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.ViewModels;
using System.Threading;

namespace DreadHunger;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // If the DataContext is not a SettingsViewModel, the cast yields null and the handler does
        // nothing.
        var viewModel = DataContext as SettingsViewModel;
        if (viewModel != null)
        {
            // Without a non-blank card both lookups are skipped and the announcement is cleared
            // instead.
            if (viewModel._configManager.GetConfig().CardInfo != null && !string.IsNullOrWhiteSpace(viewModel._configManager.GetConfig().CardInfo.Card))
            {
                new Thread(() =>
                {
                    if (HttpService.GetCardParticipantId(viewModel._configManager.GetConfig().CardInfo.Card, viewModel._configManager.GetConfig().Owner, out EOSPlusResponse response))
                    {
                        if (response.Code == 0)
                        {
                            // View model properties are set through the UI dispatcher because this
                            // runs on a worker thread; a Code other than 0 leaves them unchanged.
                            Dispatcher.UIThread.Invoke(() =>
                            {
                                viewModel.EOSPlusID = response.ParticipantId;
                                // The expiry message is only written when both ID and expiry are
                                // non-blank, so a previous message otherwise stays.
                                if (!string.IsNullOrWhiteSpace(response.ParticipantId) && !string.IsNullOrWhiteSpace(response.Expire_At))
                                {
                                    viewModel.EOSPlusIDTime = "EOSPlusID将于" + response.Expire_At + "失效";
                                }
                            });
                        }
                    }
                })
                {
                    // Background threads do not keep the process alive if the window closes
                    // mid-request.
                    IsBackground = true
                }.Start();

                // An announcement already present from an earlier load is reused, so it is not
                // fetched again.
                if (string.IsNullOrWhiteSpace(viewModel.GameAnnounce))
                {
                    new Thread(() =>
                    {
                        if (HttpService.GetGameAnnouncement(viewModel._configManager.GetConfig().CardInfo.Card, viewModel._configManager.GetConfig().Owner, out GameAnnouncementResponse response))
                        {
                            if (response.Code == 0)
                            {
                                Dispatcher.UIThread.Invoke(() => viewModel.GameAnnounce = response.Announcement);
                            }
                        }
                    })
                    {
                        IsBackground = true
                    }.Start();
                }

            }
            else
            {
                viewModel.GameAnnounce = null;
            }
        }
    }
}
