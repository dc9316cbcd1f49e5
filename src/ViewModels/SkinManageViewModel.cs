/*
 * Builds the MOD page's two-level list of mod categories from the server and keeps the user's
 * selection across refreshes. FlushMod fetches the mod list and the category list for the
 * configured Owner through HttpService. It groups mods under each category's items by matching
 * ModType to the item Id, and rebuilds MainCategories on the UI thread while the fetching runs on
 * the caller's thread. The constructor starts the first refresh on a background thread, and
 * ReSetMod lets a single mod entry re-initialise itself without a full refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.Services.Interfaces;
using Material.Icons;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace DreadHunger.ViewModels
{
    public partial class SkinManageViewModel : DemoPageBase, IModManager
    {
        public ISukiToastManager SukiToastManager { get; }
        public ISukiDialogManager SukiDialogManager { get; }
        public ConfigManager ConfigManager { get; }
        public PageNavigationService NavigationService { get; }

        [ObservableProperty]
        private ObservableCollection<MainCategoriesViewModel> _mainCategories = new ObservableCollection<MainCategoriesViewModel>();

        /// <summary>
        /// Starts as an empty category rather than null, so the first FlushMod takes the non-null
        /// branch when capturing the previous selection.
        /// </summary>
        [ObservableProperty]
        private MainCategoriesViewModel _selected = new MainCategoriesViewModel();
        public SkinManageViewModel(PageNavigationService nav, ConfigManager configManager, ISukiDialogManager dialogManager,
            ISukiToastManager toastManager) : base("MOD管理", MaterialIconKind.ToolboxOutline, "一键安装游戏内各种道具皮肤", 6)
        {
            NavigationService = nav;
            ConfigManager = configManager;
            SukiDialogManager = dialogManager;
            SukiToastManager = toastManager;

            // A background thread lets the constructor return before the network calls finish;
            // passing true also schedules the delayed update check at the end of FlushMod.
            new Thread(() =>
            {
                FlushMod(true);
            }) { IsBackground = true}.Start();
           
        }

        // One refresh at a time: the start-up refresh and the page's Loaded refresh would otherwise both fill the list.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void FlushMod(bool IsFirst)
        {
            // Skips the whole refresh while any listed mod has IsDownload set, so those entries
            // are not cleared and replaced part-way through.
            foreach (MainCategoriesViewModel mainCategoriesViewModel in MainCategories)
            {
                foreach (SubCategoriesViewModel subCategoriesViewModel in mainCategoriesViewModel.CategoryLists)
                {
                    if (subCategoriesViewModel.ModInfoLists.FirstOrDefault(x => x.IsDownload) != null)
                    {
                        return;
                    }
                }
            }

            // Captures the previous selection before clearing; the rebuilt view models are matched
            // back to it by Name, since the old objects are discarded.
            MainCategoriesViewModel? before = Selected;
            SubCategoriesViewModel? beforeSubCategory = new SubCategoriesViewModel();
            if (before != null)
            {
                beforeSubCategory = Selected.Selected;
            }
            // Invoke waits for the UI thread, so the list is empty before rebuilding starts; if
            // either fetch fails it simply stays empty.
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() => MainCategories.Clear());
            List<ModContent> mods;
            if (HttpService.GetModList(ConfigManager.GetConfig().Owner, out mods))
            {
                List<Category> categories;
                if (HttpService.GetCategoryList(ConfigManager.GetConfig().Owner, out categories))
                {
                
                    foreach (Category categoryItem in categories)
                    {
                        MainCategoriesViewModel main = new MainCategoriesViewModel();
                        main.Name = categoryItem.Header;
                        foreach (Item SubCategory in categoryItem.Items)
                        {
                            var subCategoryMods = mods.Where(x => x.ModType == SubCategory.Id);
                            // Sub categories with no matching mods are left out; for example, an
                            // item whose Id no mod uses produces no entry.
                            if (subCategoryMods.Count() > 0)
                            {
                                SubCategoriesViewModel subCategoriesViewModel = new SubCategoriesViewModel();
                                subCategoriesViewModel.Name = SubCategory.Name;
                                foreach (ModContent mod in subCategoryMods)
                                {
                                    subCategoriesViewModel.ModInfoLists.Add(new ModInfoViewModel(this, mod, IsFirst));
                                }
                                main.CategoryLists.Add(subCategoriesViewModel);
                                // Restores the previously chosen sub category when a rebuilt one
                                // has the same Name.
                                if(beforeSubCategory != null)
                                {
                                    if(beforeSubCategory.Name == subCategoriesViewModel.Name)
                                    {
                                        main.Selected = subCategoriesViewModel;
                                    }
                                }
                            }
                        }

                        // Each main category is added even if it got no sub categories; the loop
                        // below prunes those afterwards.
                        Avalonia.Threading.Dispatcher.UIThread.Invoke(() => MainCategories.Add(main));
                        if (before != null)
                        {
                            if (before.Name == main.Name)
                            {
                                Avalonia.Threading.Dispatcher.UIThread.Invoke(() => Selected = main);
                            }
                        }
                    }
                    // Walks backwards so removing an entry does not shift the indexes still to
                    // visit; the synchronous Invoke keeps i valid inside the lambda.
                    for (int i = MainCategories.Count - 1;i >= 0; i--)
                    {
                        if (MainCategories[i].CategoryLists.Count == 0)
                        {
                            Avalonia.Threading.Dispatcher.UIThread.Invoke(() => MainCategories.Remove(MainCategories[i]));
                        }
                    }
                   
                }
            }

            if (IsFirst)
            {
                new Thread(() =>
                {
                    // Waits five seconds before checking for mod updates, then opens the
                    // ModUpdateViewModel dialog on the UI thread only if UpdataModContents has
                    // entries.
                    Thread.Sleep(5000);
                    if (ConfigManager.GetConfig().UpdataModContents.Count > 0)
                    {
                        _ = Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            _ = SukiDialogManager.CreateDialog()
                                    .WithViewModel(dialog => new ModUpdateViewModel(dialog, ConfigManager.GetConfig().UpdataModContents, ConfigManager, SukiToastManager, SukiDialogManager))
                                    .TryShow();

                        });
                                      
                    }
                })
                { IsBackground = true}.Start();
            }
        }

        public void ReSetMod(ModContent mod)
        {
            // Stops at the first entry whose ModPakFileName matches, so only that one is
            // re-initialised; no match leaves everything unchanged.
            foreach (MainCategoriesViewModel mainCategoriesViewModel in MainCategories)
            {
                foreach (SubCategoriesViewModel subCategoriesViewModel in mainCategoriesViewModel.CategoryLists)
                {
                    ModInfoViewModel? modInfoViewModel = subCategoriesViewModel.ModInfoLists.FirstOrDefault(x => x.Mod.ModPakFileName == mod.ModPakFileName);
                    if (modInfoViewModel != null)
                    {
                        modInfoViewModel.Init();
                        return;
                    }
                }
            }
        }


    }
}
