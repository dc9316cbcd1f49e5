/*
 * Fills an OptionsViewModel data context from its config manager when the control loads: a
 * non-blank shipping path sets IsBindGame, the view is stored once on the model, and any stored
 * card is shown with its middle third masked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DreadHunger.ViewModels;

namespace DreadHunger;

public partial class OptionsView : UserControl
{
    public OptionsView()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is OptionsViewModel vm)
        {
            if(!string.IsNullOrWhiteSpace(vm._configManager.GetConfig().ShippingPath)) {
                vm.IsBindGame = true;
            }
            // The first view to load stays on the model, so a later load does not replace it.
            if (vm._visual == null)
            {
                vm._visual = this;
            }
            if (vm._configManager.GetConfig().CardInfo != null)
            {
                vm.CardInput = ReplaceMiddleThirdWithAsterisks(vm._configManager.GetConfig().CardInfo.Card);
            }
        }
    }

    /// <summary>
    /// 将文本中间至多三分之一位置的字符替换为星号。
    /// 文本长度被三等分，替换中间那一部分（即第二部分）的所有字符。
    /// 如果字符串长度不能被3整除，剩余的字符属于最后一部分，不进行替换。
    /// </summary>
    /// <param name="text">要处理的字符串。</param>
    /// <returns>处理后的字符串。</returns>
    private static string ReplaceMiddleThirdWithAsterisks(string text)
    {
        // 检查输入是否为空，如果为空则直接返回，避免异常
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        int length = text.Length;
        int onethird = length / 3;
        int start = onethird;
        // For length 10, start is 3 and end is 6, so characters 3 to 5 become stars; lengths below
        // 3 give an empty range and return the text unchanged.
        int end = 2 * onethird;
        int remainder = length % 3;

        if (start >= length)
        {
            return text;
        }

        string stars = new string('*', end - start); // 创建对应长度的星号字符串
        return text.Substring(0, start) + stars + text.Substring(end);
    }
}
