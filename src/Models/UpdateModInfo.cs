/*
 * Pairs a mod with the IModManager that handles it, both given to the constructor and kept in
 * settable properties.
 */
using DreadHunger.Services.Interfaces;
using DreadHunger.Services;

namespace DreadHunger.Models
{
    public class UpdateModInfo
    {
        public IModManager ModManager {  get; set; }
        public ModContent Mod {  get; set; }
        public UpdateModInfo(IModManager modManager, ModContent mod) {
            ModManager = modManager;
            Mod = mod;
        }
    }
}
