/*
 * Runs when the control loads and its data context is a RelinkToolsViewModel: it calls
 * FlushLastGame, then rebuilds the displayed IP list. The list comes from the configured IP file,
 * which is decrypted, deserialized into the config's LocalIpList and wrapped entry by entry in
 * IpInfoViewModel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DreadHunger.Models;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace DreadHunger;

public partial class RelinkToolsView : UserControl
{
    public RelinkToolsView()
    {
        InitializeComponent();
    }
    private void UserControl_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is RelinkToolsViewModel viewModel)
        {
            viewModel.FlushLastGame();

            // Clearing first keeps repeated loads from duplicating entries.
            viewModel.IpViewList.Clear();
            if (File.Exists(viewModel._configManager.GetConfig().IPConfigFile) == true)
            {
                try
                {
                    // A JSON null result makes the foreach throw, which the catch also handles.
                    var deserializedObject = JsonSerializer.Deserialize(UtilityTools.DecryptString(File.ReadAllText(viewModel._configManager.GetConfig().IPConfigFile)), typeof(List<IpPortData>), IpPortDataContext.Default) as List<IpPortData>;
                    viewModel._configManager.GetConfig().LocalIpList = deserializedObject;
                    foreach (var ip in viewModel._configManager.GetConfig().LocalIpList)
                    {
                        viewModel.IpViewList.Add(new IpInfoViewModel(ip));
                    }
                }
                catch (Exception)
                {
                    // Any decrypt, parse or enumeration failure deletes the file, so later loads
                    // leave the list empty.
                    File.Delete(viewModel._configManager.GetConfig().IPConfigFile);
                }
            }
        }
    }
}
