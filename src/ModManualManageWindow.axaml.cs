/*
 * Installs mod packages dropped onto the window by copying each dropped .pak file, with its
 * matching .sig file from the same folder, into the folder formed by joining the config's ModPath
 * and ModInstallPath. The drop handler reads the view model from DataContext. It uses the view
 * model's ConfigManager for the target folder and its ToastManager for a notice per file, and it
 * refreshes the mod list after each successful install.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using DreadHunger.ViewModels;
using SukiUI.Controls;
using SukiUI.Toasts;

namespace DreadHunger;

public partial class ModManualManageWindow : SukiWindow
{
    public ModManualManageWindow()
    {
        InitializeComponent();
        AddHandler(DragDrop.DropEvent, Window_Drop);
    }

    private void Window_Drop(object? sender, DragEventArgs e)
    {
        // Without this view model there is no config or toast manager, so the drop is ignored and
        // left unhandled.
        var viewModel = DataContext as ModManualManageWindowViewModel;
        if (viewModel == null)
            return;
        if (e.DataTransfer.Contains(DataFormat.File))
        {
            var files = e.DataTransfer.TryGetFiles()!
                .Where(x => Path.GetExtension(x.Name) == ".pak");
            if (files.Count() > 0)
            {
                foreach (var file in files)
                {
                    // The signature must sit beside the pak with the same base name, so
                    // mods/Foo.pak needs mods/Foo.sig.
                    var sigFile = file.Path.LocalPath.Replace(".pak", ".sig");
                    if (!File.Exists(sigFile))
                    {
                        FluentSukiToastBuilder.WithContent(FluentSukiToastBuilder.WithTitle(FluentSukiToastBuilder.CreateSimpleInfoToast(viewModel.ToastManager), "通知"), "没找到对应的" + Path.GetFileNameWithoutExtension(file.Name) +".sig文件").Queue();
                        continue;
                    }

                    var gameModPath = Path.Combine(viewModel.ConfigManager.GetConfig().ModPath,
                        viewModel.ConfigManager.GetConfig().ModInstallPath);
                    // Each file has its own try, so a failed copy shows its message and the loop
                    // moves on to the next file.
                    try
                    {
                        if (!Directory.Exists(gameModPath))
                        {
                            Directory.CreateDirectory(gameModPath);
                        }

                        var gameModfile = Path.Combine(gameModPath, Path.GetFileName(file.Path.LocalPath));
                        var gameSigfile = Path.Combine(gameModPath, Path.GetFileName(sigFile));
                        // Both copies overwrite existing files, and the pak is copied first, so it
                        // is already in place if the sig copy then fails.
                        File.Copy(file.Path.LocalPath, gameModfile, true);
                        File.Copy(sigFile, gameSigfile, true);
                        FluentSukiToastBuilder.WithContent(FluentSukiToastBuilder.WithTitle(FluentSukiToastBuilder.CreateSimpleInfoToast(viewModel.ToastManager), "通知"), Path.GetFileNameWithoutExtension(file.Name) +"安装成功").Queue();
                        // The refresh lists the installed pak, once, whether it is new or replaced an installed one.
                        viewModel.FlushModList();
                    }
                    catch (Exception ex)
                    {
                        FluentSukiToastBuilder.WithContent(FluentSukiToastBuilder.WithTitle(FluentSukiToastBuilder.CreateSimpleInfoToast(viewModel.ToastManager), "通知"), "安装失败" + ex.Message).Queue();
                    }
                }
            }
            else
            {
                FluentSukiToastBuilder.WithContent(FluentSukiToastBuilder.WithTitle(FluentSukiToastBuilder.CreateSimpleInfoToast(viewModel.ToastManager), "通知"), "没找到pak文件").Queue();
            }
        }

        e.Handled = true;
    }
}
