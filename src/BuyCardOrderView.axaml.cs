using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
namespace DreadHunger;

public class BuyCardOrderView : Avalonia.Controls.UserControl
{
  public BuyCardOrderView()
  {
    this.InitializeComponent();
  }
  [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.1.0")]
  [ExcludeFromCodeCoverage]
  public void InitializeComponent(bool loadXaml = true)
  {
    if (!loadXaml)
      return;
    AvaloniaXamlLoader.Load((object) this);
  }
}
