using Avalonia.Controls;

namespace DreadHunger;

/// <summary>
/// One chat message: nickname and time, then its text, link or image.
/// </summary>
public partial class MessageView : UserControl
{
    public MessageView()
    {
        InitializeComponent();
    }
}
