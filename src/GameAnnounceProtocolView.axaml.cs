using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DreadHunger;

public class GameAnnounceProtocolView : UserControl
{
    public GameAnnounceProtocolView()
    {
        this.InitializeComponent();
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.1.0")]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.XamlLoader.Load(this);
        }
    }
}
