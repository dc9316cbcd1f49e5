using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using Material.Icons;
using System.Collections.ObjectModel;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Avalonia.Controls;

namespace DreadHunger.ViewModels
{
    public partial class BuyCardViewModel(PageNavigationService pageNavigationService, ISukiToastManager toastManager, ISukiDialogManager dialogManager, ClipboardService clipboardService, ConfigManager configManager)
    : DemoPageBase("购买卡密", MaterialIconKind.CreditCard, "发起远征需要到充值系统中购买卡密", 100)
    {
        public ClipboardService _clipboardService = clipboardService;
        [ObservableProperty]
        public partial ImageBrush TaoBaoImg { get; set; }
        [ObservableProperty]
        public partial string Announce { get; set; }
        [ObservableProperty]
        public partial string NowCard { get; set; }
        [ObservableProperty]
        public partial string? ContactWaterMark { get; set; } = "请输入QQ号 付款后QQ邮箱通知";
        [ObservableProperty]
        public partial string ContactInput { get; set; }
        [ObservableProperty]
        public partial bool IsSmsContact { get; set; }
        [ObservableProperty]
        public partial ObservableCollection<TimeCardViewModel> TimeCardList { get; set; } = [];
        [ObservableProperty]
        public partial ObservableCollection<PayChannelInfoViewModel> PayChannelList { get; set; } = [];

        [ObservableProperty]
        public partial bool HasCard { get; set; } = false;

        public readonly ConfigManager _configManager = configManager;
        public readonly PageNavigationService _nav = pageNavigationService;
        public readonly ISukiDialogManager _dialogManager = dialogManager;
        public readonly ISukiToastManager _toastManager = toastManager;

        /// <summary>
        /// Clears the contact as well as swapping the hint, so a number typed for one channel is
        /// never carried over to the other.
        /// </summary>
        [RelayCommand]
        public void ChangeContactType()
        {
            ContactWaterMark = IsSmsContact ? "请输入手机号 付款后短信通知" : "请输入QQ号 付款后QQ邮箱通知";
            ContactInput = "";
        }
        [RelayCommand]
        public void GetNowCard()
        {
            // Treats a missing CardInfo or a blank key as unbound; in that case NowCard is not
            // touched and keeps whatever it showed before.
            if (_configManager.GetConfig().CardInfo == null || string.IsNullOrWhiteSpace(_configManager.GetConfig().CardInfo.Card))
            {
                SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(_dialogManager)
                .WithTitle("请绑定或购买卡密")
                .WithActionButton(
                "绑定", _ =>
                {
                    // Sends the user to the options page to bind an existing key.
                    _nav.RequestNavigation<OptionsViewModel>();
                },
                true)
                .WithActionButton(
                "购买", _ =>
                {
                   // Buying only resets HasCard here; nothing is purchased from this dialog.
                   HasCard = false;
                }, true)
                .Dismiss().ByClickingBackground()
                .TryShow();
            }
            else
            {
                // Only the masked copy goes to NowCard; the key stored in the config is left as it
                // is.
                NowCard = _configManager.GetConfig().CardInfo!.Card.ReplaceMiddleThird();
            }
        }
        [RelayCommand]
        public void GetSelledCard()
        {
            // The dialog is passed to GetCardViewModel so that view model can act on the dialog it
            // lives in.
            SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(_dialogManager)
            .WithViewModel(x => new GetCardViewModel(x))
            .Dismiss().ByClickingBackground()
            .TryShow();
        }
    }
}
