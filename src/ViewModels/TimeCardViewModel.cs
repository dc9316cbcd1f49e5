/*
 * Wraps one TimeCard as a selectable item in the purchase window. PayChannelInfoViewModel.GetOrder
 * takes the first item whose IsChecked is true.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DreadHunger.Models;

namespace DreadHunger.ViewModels;

public partial class TimeCardViewModel : ObservableObject
{
    private BuyCardViewModel _buyCardViewModel;//窗口

    [ObservableProperty]
    private TimeCard _timeCardInfo;//时间卡

    [ObservableProperty]
    private bool _isChecked;//勾选
    public TimeCardViewModel(BuyCardViewModel buyCardViewModel, TimeCard timeCard)
    {
        this._buyCardViewModel = buyCardViewModel;
        this.TimeCardInfo = timeCard;
    }
}
