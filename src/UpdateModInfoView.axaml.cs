/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DreadHunger;

public partial class UpdateModInfoView : UserControl
{
    public UpdateModInfoView()
    {
        // Builds the controls declared in the paired markup file.
        InitializeComponent();
    }
}
