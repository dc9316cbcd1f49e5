using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Xunit;

namespace DreadHunger.Tests;

/// <summary>A page of the main window, shown as a user reaches it, with the toasts and dialogs it raises.</summary>
internal sealed class Page<T> where T : DemoPageBase
{
    public Window Window { get; }
    public T Vm { get; }
    public ServiceProvider Services { get; }
    public SukiDialogManager Dialogs { get; }
    public List<string?> Toasts { get; } = [];

    /// <summary>setup prepares the saved settings before the page is first shown.</summary>
    public Page(Action<ConfigModel>? setup = null)
    {
        (Window, _, Services) = CoreTests.OpenMainWindow();
        // The clipboard service reaches the clipboard through the lifetime's main window, as App sets it.
        ((ClassicDesktopStyleApplicationLifetime)Services.GetRequiredService<IClassicDesktopStyleApplicationLifetime>()).MainWindow = Window;
        // Only the content is kept, as text, and null content stays null.
        Services.GetRequiredService<ISukiToastManager>().ToastQueued += (_, t) => Toasts.Add(t.Content?.ToString());
        Dialogs = (SukiDialogManager)Services.GetRequiredService<ISukiDialogManager>();
        // Runs before navigation, so the page's first load sees the prepared settings.
        setup?.Invoke(Services.GetRequiredService<ConfigManager>().GetConfig());
        Services.GetRequiredService<PageNavigationService>().RequestNavigation<T>();
        Vm = Services.GetRequiredService<T>();
    }

    public TDialog Dialog<TDialog>() where TDialog : class
    {
        // Fails when no dialog with this view model appears in time.
        Assert.True(TestApp.Until(() => Dialogs.ActiveDialog?.ViewModel is TDialog));
        return (TDialog)Dialogs.ActiveDialog!.ViewModel!;
    }

    /// <summary>Clicks the dialog's action button as its host does.</summary>
    public void Click(string button)
    {
        var dialog = Dialogs.ActiveDialog!;
        // The text must match exactly one button.
        var action = dialog.ActionButtons.Single(x => Equals(x.Content, button));
        action.OnClicked(dialog);
        if (action.DismissOnClick) dialog.Dismiss();
    }

    public bool Toasted(string text) => TestApp.Until(() => Toasts.Contains(text));
}

public class CardTests : IClassFixture<BackendFixture>
{
    public CardTests(BackendFixture backend) => Environment.SetEnvironmentVariable(HttpService.ServerVariable, backend.Address);

    private static Page<BuyCardViewModel> OpenLoaded()
    {
        var page = new Page<BuyCardViewModel>();
        // An empty card key is saved, so the page starts with no card bound.
        page.Services.GetRequiredService<ConfigManager>().SaveCard("", false, 0);
        Assert.True(TestApp.Until(() => page.Vm.TimeCardList.Count == 2 && page.Vm.PayChannelList.Count == 2 && page.Vm.Announce != null));
        return page;
    }

    [Fact]
    public void PageLoadsBannerPackagesAndPayChannels()
    {
        TestApp.Run(() =>
        {
            var page = OpenLoaded();
            HttpService.GetVersion(ChannelOwner.Cui, out var version);

            Assert.Equal(version.Pay_banner, page.Vm.Announce);
            Assert.Equal(new[] { "天卡", "周卡" }, page.Vm.TimeCardList.Select(x => x.TimeCardInfo.Subject));
            Assert.All(page.Vm.PayChannelList, x => Assert.NotNull(x.Background));
            Assert.False(page.Vm.HasCard);
            page.Window.Close();
        });
    }

    [Theory]
    [InlineData(false, "", "QQ号格式错误")]
    [InlineData(true, "1234", "手机号格式错误")]
    [InlineData(false, "12345678", null)]
    [InlineData(true, "13812345678", null)]
    public void NewPurchaseNeedsAValidContactThenShowsTheUnpaidOrder(bool sms, string contact, string? refusal)
    {
        TestApp.Run(() =>
        {
            var page = OpenLoaded();
            var channel = page.Vm.PayChannelList[0];
            channel.GetOrder();
            // With no package checked, the order is refused before the contact is looked at.
            Assert.True(page.Toasted("请选择时长套餐"));

            page.Vm.TimeCardList[0].IsChecked = true;
            page.Vm.IsSmsContact = sms;
            page.Vm.ChangeContactType();
            page.Vm.ContactInput = contact;
            channel.GetOrder();

            if (refusal != null)
            {
                Assert.True(page.Toasted(refusal));
                Assert.Null(page.Dialogs.ActiveDialog);
            }
            else
            {
                var order = page.Dialog<BuyCardOrderViewModel>();
                Assert.True(TestApp.Until(() => order.Subject == "支付通道一:天卡"));
                Assert.NotNull(order.QrCodeImage.Source);

                order.Success();
                Assert.True(page.Toasted("订单未支付"));
                Assert.Null(page.Dialogs.ActiveDialog);
                Assert.Null(page.Services.GetRequiredService<ConfigManager>().GetConfig().CardInfo);
            }
            // The channel's request is finished before the window closes.
            Assert.True(TestApp.Until(() => !channel.IsBusy));
            page.Window.Close();
        });
    }

    [Fact]
    public void RenewalWithoutABoundCardAsksToBindOrBuy()
    {
        TestApp.Run(() =>
        {
            var page = OpenLoaded();
            // HasCard is forced on with no card saved. The renewal is refused as not logged in and
            // HasCard drops back to false.
            page.Vm.HasCard = true;
            page.Vm.TimeCardList[1].IsChecked = true;
            page.Vm.PayChannelList[0].GetOrder();
            Assert.True(page.Toasted("未登录"));
            Assert.False(page.Vm.HasCard);

            page.Vm.HasCard = true;
            page.Vm.GetNowCard();
            Assert.Equal("请绑定或购买卡密", page.Dialogs.ActiveDialog!.Title);
            page.Click("购买");
            Assert.False(page.Vm.HasCard);

            page.Vm.GetNowCard();
            page.Click("绑定");
            Assert.IsType<OptionsViewModel>(((MainWindowViewModel)page.Window.DataContext!).ActivePage);
            page.Window.Close();
        });
    }

    /// <summary>
    /// The order's polling ends when the server refuses the order, and when a paid order's key is refused by the
    /// licence check: either way no card is saved.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OrderPollingStopsOnARefusalAndSavesNoCard(bool paid)
    {
        TestApp.Run(() =>
        {
            var page = OpenLoaded();
            var pay = new OrderPayInfo { Out_trade_no = "0", PayGateway = "x" };
            if (paid)
            {
                HttpService.BuyCard(new OrderRequest { CardId = 1, PayId = 1, Contact = "12345678" }, out var bought);
                pay = System.Text.Json.JsonSerializer.Deserialize(bought.Message, OrderPayInfoContext.Default.OrderPayInfo)!;
                using var client = new HttpClient();
                client.PostAsync($"{HttpService.BaseAddress()}test/orders/{pay.Out_trade_no}/paid", null).Result.EnsureSuccessStatusCode();
            }
            var config = page.Services.GetRequiredService<ConfigManager>();
            page.Dialogs.CreateDialog().WithViewModel(x => new BuyCardOrderViewModel(config, page.Dialogs,
                page.Services.GetRequiredService<ISukiToastManager>(), x, "s", pay, null!)).TryShow();

            Assert.True(TestApp.Until(() => page.Dialogs.ActiveDialog == null, 5000));
            // Until with a condition that is never true waits the full 1.5 s. This shows that
            // polling neither reopens the dialog nor toasts again.
            TestApp.Until(() => false, 1500);
            Assert.Null(page.Dialogs.ActiveDialog);
            Assert.Equal(paid ? 0 : 1, page.Toasts.Count(x => x == "订单不存在"));
            Assert.Null(config.GetConfig().CardInfo);
            Assert.False(File.Exists(config.GetConfig().CardFile));
            page.Window.Close();
        });
    }

    [Fact]
    public void SoldCardLookupNeedsTwoNumbersAndShowsTheAnswer()
    {
        TestApp.Run(() =>
        {
            var page = OpenLoaded();
            page.Vm.GetSelledCard();
            var lookup = page.Dialog<GetCardViewModel>();

            lookup.Out_trade_no = "20240101000000001";
            lookup.Query();
            // With only the order number filled in, the query does nothing, so no message appears
            // in this pause.
            TestApp.Until(() => false, 500);
            Assert.Null(lookup.Message);

            lookup.PayChannelNo = "T123456";
            lookup.Query();
            Assert.True(TestApp.Until(() => lookup.IsSuccess));
            Assert.Equal("未查询到已售卡密", lookup.Message);
            lookup.Close();
            Assert.Null(page.Dialogs.ActiveDialog);
            page.Window.Close();
        });
    }
}
