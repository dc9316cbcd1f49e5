/*
 * Shows a payment QR code for one order and watches that order until it is paid, the server
 * reports a failure, or about ten minutes pass. The constructor renders the order's PayGateway
 * into a 200×200 QR image. It then starts a background thread that queries the order once a second
 * through HttpService.AutoGetCard. When both trade and order status come back true, it closes the
 * dialog on the UI thread, looks up the card's status for the configured Owner, shows the card in
 * a new dialog and saves it to config. Success runs a single manual query that only reports the
 * result in a toast, and Cancel closes the hosting dialog.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System.Collections.Generic;
using System.Text.Json;

namespace DreadHunger.ViewModels;

/// <summary>
/// 订单支付界面ViewModel
/// </summary>
public partial class BuyCardOrderViewModel : ObservableObject
{
    /// <summary>
    /// This stays null when GetQrCodeBitmap fails, so the view then has no code to show.
    /// </summary>
    [ObservableProperty]
    private ImageBrush _qrCodeImage;//二维码图像

    /// <summary>
    /// The polling thread assigns this, not the constructor body.
    /// </summary>
    [ObservableProperty]
    private string _subject;//订单信息

    /// <summary>
    /// This is the order returned by the purchase request, and every status query sends it.
    /// </summary>
    private readonly OrderPayInfo _orderinfo;//订单信息

    /// <summary>
    /// This is the dialog hosting this view model, and dismissing it closes the QR page.
    /// </summary>
    private ISukiDialog _dialog;//SukiDialog

    private ISukiToastManager _toastManager;//提示

    private ISukiDialogManager _sukiDialogManager;//弹窗

    /// <summary>
    /// It supplies the Owner sent with the card status query and stores the bought card.
    /// </summary>
    private ConfigManager _configManager;//账号配置

    /// <summary>
    /// It is only handed on to GetCardViewModel.
    /// </summary>
    private ClipboardService _clipboardService;//剪贴板

    public BuyCardOrderViewModel(ConfigManager configManager,ISukiDialogManager sukiDialogManager,ISukiToastManager toastManager, ISukiDialog dialog,string subject, OrderPayInfo orderinfo,ClipboardService clipboard)
    {
        this._clipboardService = clipboard;
        this._sukiDialogManager = sukiDialogManager;
        this._configManager = configManager;
        this._dialog = dialog;
        this._orderinfo = orderinfo;
        this._toastManager = toastManager;
        //生成二维码
        if (UtilityTools.GetQrCodeBitmap(orderinfo.PayGateway, 200, 200, out Bitmap bitmap))
        {
            // This is only set when a bitmap was produced.
            this.QrCodeImage = new ImageBrush(bitmap);
        }
        //开启线程更新订单状态
        new System.Threading.Thread(() =>
        {
            // 600 passes with a 1 s sleep each give a window of roughly ten minutes. The loop
            // leaves early only on a non-zero Code or a paid order.
            for(int i = 600; i > 0; i--)
            {
                // The subject is assigned before the first query and again on every pass.
                this.Subject = subject;
                System.Threading.Thread.Sleep(1000);//休眠1s
                //查询订单状态
                if (!HttpService.AutoGetCard(this._orderinfo, out Response response))
                    continue;
                // Code 0 means the query went through and Message carries OrderResponse JSON. A
                // non-zero Code is treated as a failed order.
                if (response.Code == 0)//成功
                {
                    // Case-insensitive matching with the source-generated context tolerates
                    // different property casing. If no OrderResponse comes out, the loop simply
                    // goes on to the next poll.
                    JsonSerializerOptions options = new JsonSerializerOptions { TypeInfoResolver = OrderResponseContext.Default, PropertyNameCaseInsensitive = true };
                    if (JsonSerializer.Deserialize(response.Message, typeof(OrderResponse), options) is OrderResponse orderinfo)
                    {
                        // Both flags must be true. If either is false, polling continues.
                        if (orderinfo.TradeStatus && orderinfo.OrderStatus)//支付成功
                        {
                            // The dialogs and config writes need the UI thread, so the card status
                            // request also runs there inside this callback.
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                // The QR dialog is closed before the card dialog opens.
                                this.Cancel();//关闭二维码页面
                                //获取状态
                                if(HttpService.GetCardStatus(orderinfo.Card,this._configManager.GetConfig().Owner,out CardStatusResponse cardStatusResponse))
                                {
                                    // Only Code 0 opens the card dialog and saves the card; any
                                    // other result shows nothing.
                                    if (cardStatusResponse.Code == 0)
                                    {
                                        // This shows the purchased card in a GetCardViewModel
                                        // dialog that a background click dismisses. The card is
                                        // saved with IsActive == 1 as its active flag.
                                        FluentSukiDialogBuilder.ByClickingBackground(FluentSukiDialogBuilder.Dismiss(FluentSukiDialogBuilder.WithViewModel(FluentSukiDialogBuilder.CreateDialog(_sukiDialogManager), x =>
                                        {
                                            return new GetCardViewModel(x, orderinfo.Card, this._clipboardService);
                                        }))).TryShow();
                                        //保存到配置
                                        _configManager.SaveCard(orderinfo.Card, cardStatusResponse.IsActive == 1, cardStatusResponse.RemainingTime.Value);
                                    }
                                }
                            });
                            // Returning ends the thread once a paid order has been handed to the
                            // UI.
                            return;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    //下单出现问题 不需要继续查询
                    Dispatcher.UIThread.InvokeAsync(() =>//主线程访问ui
                    {
                        // A failed order closes the QR page and toasts the server message, and the
                        // break below stops polling.
                        this.Cancel();//关闭二维码
                        _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(response.Message).Queue();
                    });
                    break;
                }
            }
        })
        { IsBackground = true }.Start();
    }

    /// <summary>
    /// The generated CancelCommand binds to this.
    /// </summary>
    [RelayCommand]
    public void Cancel()//取消按钮
    {
        this._dialog.Dismiss();//关闭二维码页面
    }

    /// <summary>
    /// This is a one-off status query on a background thread. Each outcome, whether a system error,
    /// unpaid or paid, ends in a toast with the server's message.
    /// </summary>
    [RelayCommand]
    public void Success()//手动刷新
    {
        //开启线程更新订单状态
        new System.Threading.Thread(() =>
        {
            //查询订单状态
            if (HttpService.AutoGetCard(this._orderinfo, out Response response))
            {
                // A non-zero Code closes the dialog and shows the server message instead.
                if (response.Code == 0)//查询请求成功
                {
                    JsonSerializerOptions options = new JsonSerializerOptions { TypeInfoResolver = OrderResponseContext.Default, PropertyNameCaseInsensitive = true };
                    if (JsonSerializer.Deserialize(response.Message, typeof(OrderResponse), options) is OrderResponse orderinfo)
                    {
                        //先判断系统的状态
                        if (orderinfo.TradeStatus == false)
                        {
                            //系统异常无法查询
                            Dispatcher.UIThread.InvokeAsync(() =>//主线程访问ui
                            {
                                _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(orderinfo.Message).Queue();
                            });
                        }
                        else
                        {
                            if (orderinfo.OrderStatus == false)//未支付
                            {
                                Dispatcher.UIThread.InvokeAsync(() =>//主线程访问ui
                                {
                                    _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(orderinfo.Message).Queue();
                                });
                            }
                            else//支付成功
                            {
                                Dispatcher.UIThread.InvokeAsync(() =>//主线程访问ui
                                {
                                    _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(orderinfo.Message).Queue();
                                });
                            }
                        }
                    }
                }
                else
                {
                    //下单出现问题 不需要继续查询
                    Dispatcher.UIThread.InvokeAsync(() =>//主线程访问ui
                    {
                        this.Cancel();//关闭二维码
                        _toastManager.CreateSimpleInfoToast().WithTitle("通知").WithContent(response.Message).Queue();
                    });
                }
            }
        })
        { IsBackground = true }.Start();
        // This runs right after the thread starts without waiting for it, so any toast appears
        // after the QR page is gone.
        this._dialog.Dismiss();//关闭二维码页面
    }
}
