/*
 * When the control loads with a BuyCardViewModel, two background threads call HttpService. One
 * sets the announcement banner from the version response. The other empties both lists, fills pay
 * channels and then time cards from the card-list response, and sets the current-card fields from
 * the saved config.
 */
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;
using Material.Icons;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace DreadHunger;

public partial class BuyCardView : UserControl
{
	private readonly object _timeCardLock = new object();
	private readonly object _payChannelInfoLock = new object();
	public BuyCardView()
	{
		InitializeComponent();
	}


	private void UserControl_Loaded(object? sender, RoutedEventArgs e)
	{
		if(DataContext is BuyCardViewModel viewModel)
		{
			// Runs apart from the card-list fetch, so a slow version call does not hold up the
			// lists; Announce changes only when GetVersion succeeds.
			Thread thread = new Thread(() =>
			{
				if (HttpService.GetVersion(viewModel._configManager.GetConfig().Owner, out var res))
				{
					viewModel.Announce = res.Pay_banner;
				}
			});
			thread.IsBackground = true;
			thread.Start();
			lock (viewModel)
			{
				// Emptying first means each load replaces the entries rather than adding to them.
				viewModel.TimeCardList.Clear();
				viewModel.PayChannelList.Clear();

				Thread thread1 = new Thread(() =>
				{
					if (HttpService.GetCardList(viewModel._configManager.GetConfig().Owner, out Response? response) && response.Code == 0)
					{
						// Case-insensitive matching lets JSON keys such as "cardList" bind to
						// CardList.
						var options = new JsonSerializerOptions
						{
							TypeInfoResolver = TimeCardInfoContext.Default,
							PropertyNameCaseInsensitive = true
						};
						var timeCardInfo = JsonSerializer.Deserialize(response.Message, typeof(TimeCardInfo), options) as TimeCardInfo;
						foreach (var channel in timeCardInfo.PayChannelList)
						{
							var payChannel = new PayChannelInfoViewModel(viewModel, channel, viewModel._clipboardService);
							// Invoke waits for each add on the UI thread, so items keep their
							// response order.
							Dispatcher.UIThread.Invoke(() => viewModel.PayChannelList.Add(payChannel));
						}
						foreach (var item in timeCardInfo.CardList)
						{
							var timeCard = new TimeCardViewModel(viewModel, item);
							Dispatcher.UIThread.Invoke(() => viewModel.TimeCardList.Add(timeCard));
						}
					}
					// Runs whether or not the card-list fetch succeeded.
					if (viewModel._configManager.GetConfig().CardInfo != null && !string.IsNullOrWhiteSpace(viewModel._configManager.GetConfig().CardInfo.Card))
					{
						viewModel.HasCard = true;
						viewModel.NowCard = viewModel._configManager.GetConfig().CardInfo.Card.ReplaceMiddleThird();
					}
					else
					{
						viewModel.HasCard = false;
						viewModel.NowCard = "";
					}
				});
				thread1.IsBackground = true;
				thread1.Start();
			}
		}
	}
}
