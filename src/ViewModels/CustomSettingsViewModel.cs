/*
 * Edits eight game settings inside a dialog. The constructor uses playerSettings as the working
 * GameSettings, or defaultSettings when playerSettings is null. It copies each setting's Value
 * into a bindable property, so the view edits those copies rather than the model. ResetValue swaps
 * DefaultSettings in and reloads the copies. Quit writes the copies back, rounding the four double
 * values to two decimal places, then passes the object to the Saved callback and dismisses the
 * dialog. ViewModel exposes the owning CreateServerViewModel to the view.
 */
using Avalonia.Data.Converters;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Models;
using SukiUI.Controls;
using SukiUI.Dialogs;
using System;

namespace DreadHunger.ViewModels
{
    public partial class CustomSettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Editable copies of the settings' values; nothing reaches Settings until Quit runs.
        /// </summary>
        [ObservableProperty] private int _maxplayers;
        [ObservableProperty] private int _thralls;
        [ObservableProperty] private int _daysbeforeblizzard;
        [ObservableProperty] private int _dayminutes;
        [ObservableProperty] private double _coldintensity;
        [ObservableProperty] private double _predatordamage;
        [ObservableProperty] private double _hungerrate;
        [ObservableProperty] private double _coalburnrate;

        [ObservableProperty] private GameSettings _settings;

        private GameSettings PlayerSettings;

        public GameSettings DefaultSettings { get; }
        private ISukiDialog _dialog;

        /// <summary>
        /// Supplied by the caller; Quit invokes it with the edited GameSettings.
        /// </summary>
        private Action<GameSettings> Saved;
        public CustomSettingsViewModel(ISukiDialog dialog, CreateServerViewModel viewModel, GameSettings playerSettings, GameSettings defaultSettings, Action<GameSettings> SavedSettings)
        {
            Saved = SavedSettings;
            _dialog = dialog;
            ViewModel = viewModel;
            DefaultSettings = defaultSettings;
            if (playerSettings == null)
            {
                Settings = defaultSettings;
                PlayerSettings = defaultSettings;
            }
            else
            {
                Settings = playerSettings;
                PlayerSettings = playerSettings;
            }

            // Settings and each of these eight settings are dereferenced directly, so all of them
            // must be non-null here.
            Maxplayers = Settings.Maxplayers.Value;
            Thralls = Settings.Thralls.Value;
            Daysbeforeblizzard = Settings.Daysbeforeblizzard.Value;
            Dayminutes = Settings.Dayminutes.Value;
            Coldintensity = Settings.Coldintensity.Value;
            Predatordamage = Settings.Predatordamage.Value;
            Hungerrate = Settings.Hungerrate.Value;
            Coalburnrate = Settings.Coalburnrate.Value;
        }

        public CreateServerViewModel ViewModel { get; }

        [RelayCommand]
        public void ResetValue()
        {
            // This replaces the working object by reference, so a later Quit writes the edited
            // values into the DefaultSettings instance itself.
            Settings = DefaultSettings;

            Maxplayers = Settings.Maxplayers.Value;
            Thralls = Settings.Thralls.Value;
            Daysbeforeblizzard = Settings.Daysbeforeblizzard.Value;
            Dayminutes = Settings.Dayminutes.Value;
            Coldintensity = Settings.Coldintensity.Value;
            Predatordamage = Settings.Predatordamage.Value;
            Hungerrate = Settings.Hungerrate.Value;
            Coalburnrate = Settings.Coalburnrate.Value;
        }
        [RelayCommand]
        public void Quit()
        {
            // Integer values are written back as they are; only the doubles below are rounded.
            Settings.Maxplayers.Value = Maxplayers;
            Settings.Thralls.Value = Thralls;
            Settings.Daysbeforeblizzard.Value = Daysbeforeblizzard;
            Settings.Dayminutes.Value = Dayminutes;
            // Rounding to two places matches the F2 display format, so 1.2345 is stored as 1.23.
            Settings.Coldintensity.Value = Math.Round(Coldintensity, 2);
            Settings.Predatordamage.Value = Math.Round(Predatordamage, 2);
            Settings.Hungerrate.Value = Math.Round(Hungerrate, 2);
            Settings.Coalburnrate.Value = Math.Round(Coalburnrate, 2);
            // The callback runs before the dialog closes and receives the same object this view
            // model holds.
            Saved.Invoke(Settings);
            _dialog.Dismiss();
        }
    }
}
