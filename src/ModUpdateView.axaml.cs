/*
 * Avalonia user control whose layout comes entirely from its paired XAML markup.
 */
using Avalonia.Controls;
using SukiUI.Theme;
using CommunityToolkit.Mvvm.Messaging;
using DreadHunger.ViewModels;
using DreadHunger.Views;

namespace DreadHunger;

public partial class ModUpdateView : UserControl
{
    public ModUpdateView()
    {
        InitializeComponent();
    }
}
