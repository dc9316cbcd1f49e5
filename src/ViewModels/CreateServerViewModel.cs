/*
 * Tracks whether a card is logged in for the server-creation page and counts down its remaining
 * time. The constructor stores the services and starts a background thread, which in turn starts a
 * second background thread that runs FlushCardTime. That loop reads ConfigManager's config once a
 * second. It sets IsLogin and ShowTime, and it decrements RemainingTime while the card is active.
 * ActiveVm starts as a ServerSettingsViewModel that receives this instance, and GoToBuyCard opens
 * a dialog that navigates to the options or buy-card page through PageNavigationService.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Utilities;
using Material.Icons;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System.Text.Json;
using System.Threading;

namespace DreadHunger.ViewModels
{
    public partial class CreateServerViewModel : DemoPageBase
    {
        public readonly ConfigManager _configManager;

        public readonly PageNavigationService _nav;
        [ObservableProperty] private string _showTime;
        [ObservableProperty] private bool _isLogin;
        [ObservableProperty] private bool _isActive;
        /// <summary>
        /// Content view model for the page; the constructor sets it to a ServerSettingsViewModel.
        /// </summary>
        [ObservableProperty] private ICreateServer _activeVm;

        public CreateServerViewModel(PageNavigationService nav, ConfigManager configManager, ISukiDialogManager dialogManager, ISukiToastManager toastManager) : base("创建服务器", MaterialIconKind.PlaylistPlay, "能自己搭配玩法的服务器 免搭建 点击即用", 1)
        {
            DialogManager = dialogManager;
            ToastManager = toastManager;
            _configManager = configManager;
            _nav = nav;

            // The outer thread only launches the inner one, and both are background threads, so
            // neither keeps the process alive at exit.
            new Thread(() =>
            {
                new Thread(FlushCardTime) { IsBackground = true }.Start();
            })
            {
                IsBackground = true
            }.Start();

            ActiveVm = new ServerSettingsViewModel(this);
        }

        public ISukiDialogManager DialogManager { get; }
        public ISukiToastManager ToastManager { get; }

        [RelayCommand]
        public void GoToBuyCard()
        {
            // Each action button navigates and passes true, and the dialog can also be closed by
            // clicking the background, which navigates nowhere.
            DialogManager.CreateDialog()
                .WithContent("当前未登录卡密，请选择绑定或者购买")
                .WithActionButton("绑定", _ =>
                {
                    _nav.RequestNavigation<OptionsViewModel>();
                }, true)
                .WithActionButton("购买", _ =>
                {
                    _nav.RequestNavigation<BuyCardViewModel>();
                }, true)
                .Dismiss()
                .ByClickingBackground()
                .TryShow();
        }

        /// <summary>
        /// Loops for the life of the process, re-reading the config on every pass, so a card bound
        /// or removed elsewhere is picked up within about a second.
        /// </summary>
        private void FlushCardTime()
        {
            while (true)
            {
                Thread.Sleep(1000);
                if (_configManager.GetConfig().CardInfo != null && !string.IsNullOrWhiteSpace(_configManager.GetConfig().CardInfo.Card))
                {
                    IsLogin = true;
                    // ShowTime is formatted before the decrement, so with RemainingTime 5 the
                    // display shows 5 while 4 is stored, and the next pass shows 4.
                    ShowTime = UtilityTools.ConvertSecondsToTimeString(_configManager.GetConfig().CardInfo.RemainingTime);
                    if (_configManager.GetConfig().CardInfo.CardIsActive)
                    {
                        // The check stops the count at zero: 1 becomes 0 and then stays 0.
                        if (_configManager.GetConfig().CardInfo.RemainingTime > 0)
                        {
                            _configManager.GetConfig().CardInfo.RemainingTime--;
                        }
                    }
                }
                else
                {
                    // ShowTime keeps its last value after logout.
                    IsLogin = false;
                }
            }
        }
    }
}
