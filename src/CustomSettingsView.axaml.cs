/*
 * Code-behind for an Avalonia user control whose constructor just loads its markup.
 */
using Avalonia.Controls;

namespace DreadHunger
{
    public partial class CustomSettingsView : UserControl
    {
        public CustomSettingsView()
        {
            // Loads the controls declared in the paired .axaml file.
            InitializeComponent();
        }
    }
}
