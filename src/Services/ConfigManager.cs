/*
 * Keeps one ConfigModel, built from the channel owner and version, and writes parts of it to the
 * file paths that the model names. Theme and game settings are saved as plain JSON, while the IP
 * list, last-checked state and card go through UtilityTools.EncryptString first. Every write
 * swallows exceptions, so a failed save gives callers no signal.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.Json;
using DreadHunger.Models;
using DreadHunger.Utilities;

namespace DreadHunger.Services;

public class ConfigManager
{
    private readonly ConfigModel _configModel;

    public ConfigManager(
        IServiceProvider serviceProvider,
        ChannelOwner channelOwner = ChannelOwner.Cui,
        string Version = "2.4"
    )
    {
        _configModel = new ConfigModel(channelOwner, Version);
    }

    /// <summary>
    /// Returns the same instance on every call, so changes made through it are exactly what the
    /// Save methods later serialize.
    /// </summary>
    public ConfigModel GetConfig()
    {
        return _configModel;
    }

    public void SaveThemeConfig()
    {
        try
        {
            File.WriteAllText(
                _configModel.ThemeFile,
                JsonSerializer.Serialize(_configModel.Theme, ThemesContext.Default.Themes)
            );
        }
        catch (Exception) { }
    }

    public void SaveIPListConfig()
    {
        try
        {
            File.WriteAllText(
                _configModel.IPConfigFile,
                UtilityTools.EncryptString(
                    JsonSerializer.Serialize(_configModel.LocalIpList, typeof(List<IpPortData>), IpPortDataContext.Default)
                )
            );
        }
        catch (Exception) { }
    }

    public void SaveGameSettings()
    {
        try
        {
            File.WriteAllText(
                _configModel.GameSettingsFile,
                JsonSerializer.Serialize(_configModel.GameSettingsSaved, GameSettingsContext.Default.GameSettings)
            );
        }
        catch (Exception) { }
    }

    public void SaveLastChecked()
    {
        try
        {
            File.WriteAllText(
                _configModel.LastCheckedFile,
                UtilityTools.EncryptString(
                    JsonSerializer.Serialize(_configModel.LastChecked, typeof(LastCheckBox), LastCheckBoxContext.Default)
                )
            );
        }
        catch (Exception) { }
    }

    public void SaveCard(string Card, bool IsActive, int time)
    {
        // A blank or whitespace card clears CardInfo and deletes the card file instead of writing
        // an empty one; File.Delete does not throw for a missing file, and other errors are
        // ignored.
        if (string.IsNullOrWhiteSpace(Card))
        {
            _configModel.CardInfo = null;  // Clear the card info when deleting
            try { File.Delete(_configModel.CardFile); } catch (Exception) { }
            return;
        }

        _configModel.CardInfo = new Cards()
        {
            Card = Card,
            CardIsActive = IsActive,
            RemainingTime = time
        };

        try
        {
            // Only the card string is encrypted and persisted; IsActive and the remaining time
            // stay in memory on CardInfo.
            File.WriteAllText(
                _configModel.CardFile,
                UtilityTools.EncryptString(_configModel.CardInfo.Card)
            );
        }
        catch (Exception) { }
    }
}
