using DreadHunger.Models;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace DreadHunger.Services.Interfaces
{
    /// <summary>
    /// The MOD page as its mod cards see it: the shared services, and a way to re-scan one mod's state.
    /// </summary>
    public interface IModManager
    {
        PageNavigationService NavigationService { get; }
        ConfigManager ConfigManager { get; }
        ISukiToastManager SukiToastManager { get; }
        ISukiDialogManager SukiDialogManager { get; }
        void ReSetMod(ModContent mod);
    }
}
