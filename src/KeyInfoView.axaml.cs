/*
 * Code-behind for a user control whose constructor only loads its markup layout.
 */
using Avalonia.Controls;

namespace DreadHunger;

public partial class KeyInfoView : UserControl {
    public KeyInfoView() {
        InitializeComponent();
    }
}
