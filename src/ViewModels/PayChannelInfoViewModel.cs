/*
 * Represents one payment channel in the purchase window and places an order through it. The
 * constructor downloads the channel logo as a background brush and shows the channel name as text
 * instead when the download fails. GetOrder reads the checked time card and either the contact or
 * the stored card from the owning BuyCardViewModel and validates them. It then sends the order on
 * a background thread, and a successful reply opens a BuyCardOrderViewModel dialog with the
 * payment details. IsBusy marks an order in progress and is cleared on every exit path.
 */
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace DreadHunger.ViewModels;

public partial class PayChannelInfoViewModel : ObservableObject
{
    /// <summary>
    /// This is the owning purchase window, whose toast, dialog and config managers this class
    /// reuses.
    /// </summary>
    private BuyCardViewModel _buyCardViewModel;//窗口

    private ClipboardService _clipboard;//剪贴板

    [ObservableProperty]
    private PayChannelInfo _payChannel;//支付渠道信息

    [ObservableProperty]
    private bool _isChecked;//勾选

    [ObservableProperty]
    private ImageBrush _background;

    [ObservableProperty]
    private string _subject;//支付渠道名称

    /// <summary>
    /// This is true while an order is being validated or sent.
    /// </summary>
    [ObservableProperty]
    private bool _isBusy;//正在下单

    public PayChannelInfoViewModel(BuyCardViewModel buyCardViewModel, PayChannelInfo payChannelInfo,ClipboardService clipboardService)
    {
        this._clipboard = clipboardService;
        this._buyCardViewModel = buyCardViewModel;
        this.PayChannel = payChannelInfo;
        // The logo is downloaded synchronously in the constructor. Subject is only set when the
        // download fails, so a channel shows either its image or its name.
        if (HttpService.GetBitmapByUrl(payChannelInfo.Logo, out Avalonia.Media.Imaging.Bitmap bitmap))
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                this.Background = new ImageBrush(bitmap) { Stretch = Stretch.UniformToFill };
            });
        }
        else
        {
            this.Subject = PayChannel.Subject;
        }
    }

    [RelayCommand]
    public void GetOrder()//生成订单
    {
        // This is set before validation, and each early return below resets it.
        this.IsBusy = true;
        OrderRequest order = new OrderRequest();
        // If several cards are checked, the first one wins.
        var timecard = this._buyCardViewModel.TimeCardList.FirstOrDefault(x => x.IsChecked);
        if (timecard == null)
        {
            _buyCardViewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("请选择时长套餐").Queue();
            this.IsBusy = false;
            return;
        }
        order.CardId = timecard.TimeCardInfo.ID;
        order.PayId = this.PayChannel.Id;
        // HasCard true means renewing the card stored in config. False means buying a new card,
        // which needs a valid contact.
        order.HasCard = this._buyCardViewModel.HasCard;
        if (order.HasCard == false)//需要通知
        {
            order.IsSmsContact = this._buyCardViewModel.IsSmsContact;
            // IsSmsContact selects the phone number check, and otherwise the QQ number check
            // applies.
            if (order.IsSmsContact)//是手机号
            {
                if (!_buyCardViewModel.ContactInput.IsChinesePhoneNumber())
                {
                    _buyCardViewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("手机号格式错误").Queue();
                    this.IsBusy = false;
                    return;
                }
            }
            else//是qq号码
            {
                if (!_buyCardViewModel.ContactInput.IsQQNumber())
                {
                    _buyCardViewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("QQ号格式错误").Queue();
                    this.IsBusy = false;
                    return;
                }
            }
            order.Contact = _buyCardViewModel.ContactInput;//联系方式
        }
        else
        {
            //从配置文件读取CardInfo
            if(_buyCardViewModel._configManager.GetConfig().CardInfo == null || string.IsNullOrWhiteSpace(_buyCardViewModel._configManager.GetConfig().CardInfo.Card))
            {
                _buyCardViewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("未登录").Queue();
                _buyCardViewModel.HasCard = false;
                this.IsBusy = false;
                return;
            }
            order.Card = _buyCardViewModel._configManager.GetConfig().CardInfo.Card;
        }
        //开启线程下单
        new System.Threading.Thread(() =>
        {
            //下单
            if (HttpService.BuyCard(order, out Response response))
            {
                // Code 0 means Message holds OrderPayInfo JSON.
                if (response.Code == 0)//下单请求成功
                {
                    JsonSerializerOptions options = new JsonSerializerOptions { TypeInfoResolver = OrderPayInfoContext.Default, PropertyNameCaseInsensitive = true };
                    if (JsonSerializer.Deserialize(response.Message, typeof(OrderPayInfo), options) is OrderPayInfo orderinfo)
                    {
                        Dispatcher.UIThread.InvokeAsync(() =>//主线程访问ui
                        {
                            FluentSukiDialogBuilder.WithViewModel(FluentSukiDialogBuilder.CreateDialog(_buyCardViewModel._dialogManager), x =>
                            {
                                // The order subject is the channel subject, ":" and the time card
                                // subject, for example "A" and "B" give "A:B".
                                return new BuyCardOrderViewModel(_buyCardViewModel._configManager,_buyCardViewModel._dialogManager, _buyCardViewModel._toastManager, x,PayChannel.Subject+":"+timecard.TimeCardInfo.Subject, orderinfo, _clipboard);
                            }).TryShow();//显示对话框
                        });
                    }
                    // This is cleared even when deserialization produced no order info, so no
                    // dialog opens in that case.
                    this.IsBusy = false;
                }
                else
                {
                    // 下单请求失败
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        _buyCardViewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(response.Message).Queue();
                        this.IsBusy = false;
                    });
                }
            }
            else
            {
                // 下单请求失败
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    _buyCardViewModel._toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent("下单失败 请稍后重试").Queue();
                    this.IsBusy = false;
                });
            }
        })
        { IsBackground = true }.Start();
    }
}
