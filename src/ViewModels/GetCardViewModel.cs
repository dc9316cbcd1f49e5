/*
 * Drives a dialog that either looks up a card from order details or shows a card already obtained.
 * The first constructor sets up lookup mode with the order box visible. The second shows the given
 * card as a successful result with the box hidden, and keeps a clipboard service for Copy. Query
 * needs at least two of the three order fields. It sends them to HttpService on a background
 * thread and applies the reply on the UI thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Services;
using SukiUI.Controls;
using SukiUI.Dialogs;
using DreadHunger.ViewModels;

namespace DreadHunger.ViewModels
{
    public partial class GetCardViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _contact;
        [ObservableProperty]
        private string _out_trade_no;
        [ObservableProperty]
        private string _payChannelNo;
        [ObservableProperty]
        private string _CardResult;
        [ObservableProperty]
        private string _message;
        [ObservableProperty]
        private bool _isSuccess;
        [ObservableProperty]
        private bool _showOrderBox;
        [ObservableProperty]
        private string _remark;
        [ObservableProperty]
        private string _resultRemark;
        private ClipboardService _clipboardService;

        private ISukiDialog _sukiDialog;
        // Counts the queries, so only the latest one's lookup shows its result.
        private int _queries;
        /// <summary>
        /// Lookup mode: shows the order box and sets the remark texts that guide what to enter.
        /// </summary>
        public GetCardViewModel(ISukiDialog sukiDialog)
        {
            _sukiDialog = sukiDialog;

            ShowOrderBox = true;
            Remark = "备注：商家单号及交易单号在付款记录中查看，商家单号及交易单号不分顺序，续费的输入商户单号及交易单号也可以查询";
            ResultRemark = "查询结果：";
        }
        /// <summary>
        /// Result mode: the card is already known, so it is shown at once as a successful message
        /// with the order box hidden.
        /// </summary>
        public GetCardViewModel(ISukiDialog sukiDialog, string Card, ClipboardService clipboardService)
        {
            _clipboardService = clipboardService;
            _sukiDialog = sukiDialog;
            IsSuccess = true;
            Message = Card;
            ShowOrderBox = false;
            Remark = "卡密已自动登录 请妥善保存";
            ResultRemark = "卡密：";
        }

        /// <summary>
        /// Counts the non-empty fields among Contact, Out_trade_no and PayChannelNo. For example,
        /// Contact and PayChannelNo filled with Out_trade_no empty gives 2 and passes, while a
        /// single filled field gives 1 and fails.
        /// </summary>
        public bool AtLeastTwoAreNotEmpty()
        {
            bool c1 = !string.IsNullOrEmpty(Contact);
            bool c2 = !string.IsNullOrEmpty(Out_trade_no);
            bool c3 = !string.IsNullOrEmpty(PayChannelNo);

            int count = 0;
            if (c1) count++;
            if (c2) count++;
            if (c3) count++;
            return count >= 2;
        }
        [RelayCommand]
        public void Query()
        {
            // Clearing first means a refused or failed query shows an empty, unsuccessful state
            // rather than the previous answer.
            IsSuccess = false;
            Message = null; 
            // The counter is bumped even when the field check fails, which still retires any
            // running lookup so its late reply is discarded.
            var query = ++_queries;
            // With fewer than two fields filled nothing is sent, and the dialog keeps the cleared
            // state.
            if (AtLeastTwoAreNotEmpty())
            {
                DreadHunger.Models.GetSelldeCard request = new DreadHunger.Models.GetSelldeCard
                {
                    Contact = Contact,
                    Out_trade_no = Out_trade_no,
                    PayChannelNo = PayChannelNo
                };

                // The lookup runs on a background thread so the caller isn't blocked. If the
                // request fails, or a newer query has started, Message and IsSuccess stay as they are.
                new System.Threading.Thread(() =>
                {
                    if (HttpService.GetSelledCard(request, out var ret))
                    {
                        // The counter check and the writes to bound properties both run on the UI
                        // thread.
                        Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                        {
                            if (query != _queries) return;
                            Message = ret.Message;
                            IsSuccess = true;
                        });
                    }
                })
                { IsBackground = true }
                 .Start();

            }

        }
        [RelayCommand]
        public void Close()
        {
            _sukiDialog.Dismiss();
        }
        [RelayCommand]
        public void Copy()
        {
            _clipboardService.CopyToClipboard(Message);
        }
    }
}
