using CommunityToolkit.Mvvm.ComponentModel;
using DreadHunger.Services;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace DreadHunger.ViewModels
{
    /// <summary>
    /// The local mod window: lists the paks in the game's mod install folder. The window has its own
    /// toast and dialog hosts, so it makes its own managers.
    /// </summary>
    public partial class ModManualManageWindowViewModel : ObservableObject
    {
        public ConfigManager ConfigManager { get; }
        public ISukiToastManager ToastManager { get; } = new SukiToastManager();
        public ISukiDialogManager DialogManager { get; } = new SukiDialogManager();

        [ObservableProperty]
        private ObservableCollection<ModManualInfoViewModel> _modList = new ObservableCollection<ModManualInfoViewModel>();

        public ModManualManageWindowViewModel(ConfigManager configManager)
        {
            ConfigManager = configManager;
            FlushModList();
        }

        /// <summary>
        /// Brings the list in line with the install folder: entries whose pak is gone are dropped,
        /// paks not yet listed are added.
        /// </summary>
        public void FlushModList()
        {
            var gameModPath = Path.Combine(ConfigManager.GetConfig().ModPath, ConfigManager.GetConfig().ModInstallPath);
            foreach (var mod in ModList.Where(x => !File.Exists(x.PakPath)).ToList())
            {
                ModList.Remove(mod);
            }
            if (!Directory.Exists(gameModPath))
                return;
            foreach (var pak in Directory.GetFiles(gameModPath, "*.pak"))
            {
                if (ModList.All(x => x.PakPath != pak))
                {
                    ModList.Add(new ModManualInfoViewModel(this, pak, true, ConfigManager.GetConfig().Theme.WindowWidth * 0.8));
                }
            }
        }
    }
}
