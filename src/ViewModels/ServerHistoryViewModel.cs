/*
 * Queries the bound card's status once, at construction, and copies the remaining time and the
 * active flag into the shared config, mirroring the time in RemainingTime for binding.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Services;
using HttpService=DreadHunger.Services.HttpService;

namespace DreadHunger.ViewModels;

public partial class ServerHistoryViewModel:ObservableObject
{
    [ObservableProperty] public int _remainingTime;

    public CreateServerViewModel ViewModel { get; }

    public ServerHistoryViewModel(CreateServerViewModel viewModel)
    {
        ViewModel = viewModel;
        GetCardStatusInterface();
    }
    
    public void GetCardStatusInterface()
    {
        // If the request fails or the code is not 0, the config and RemainingTime keep their
        // previous values.
        if (HttpService.GetCardStatus(ViewModel._configManager.GetConfig().CardInfo.Card,
                ViewModel._configManager.GetConfig().Owner,
                out var response))
        {
            if (response.Code == 0)
            {
                ViewModel._configManager.GetConfig().CardInfo.RemainingTime = response.RemainingTime.Value;
                RemainingTime = response.RemainingTime.Value;
                // Only an IsActive equal to 1 counts as active.
                ViewModel._configManager.GetConfig().CardInfo.CardIsActive =
                    response.IsActive == 1;
            }   
        }
    }
}
