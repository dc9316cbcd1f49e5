using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
namespace DreadHunger;

public partial class BuyCardOrderView : Avalonia.Controls.UserControl
{
  public BuyCardOrderView()
  {
    this.InitializeComponent();
  }
}
