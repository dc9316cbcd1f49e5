using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using DreadHunger.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SukiUI.Dialogs;
using Xunit;
using static DreadHunger.Tests.CreateServerTests;

namespace DreadHunger.Tests;

/// <summary>原版公益服: the rules form, and the room actions up to the card check or the missing room.</summary>
public class FreeServerTests
{
    /// <summary>
    /// Waits for the view and lays it out, so the controls have bounds before they are clicked.
    /// </summary>
    private static (Window Window, FreeServerViewModel Page, ISukiDialogManager Dialogs, List<string> Toasts) Open()
    {
        var (window, services, toasts) = OpenPage<FreeServerViewModel>();
        Assert.True(TestApp.Until(() => window.GetVisualDescendants().OfType<FreeServerView>().Any()));
        window.UpdateLayout();
        return (window, services.GetRequiredService<FreeServerViewModel>(), services.GetRequiredService<ISukiDialogManager>(), toasts);
    }

    /// <summary>
    /// Map radio buttons in order, with "*" after the checked one, e.g. "峰顶* 入口 代价".
    /// </summary>
    private static string Maps(Window window) => string.Join(" ", window.GetVisualDescendants().OfType<RadioButton>()
        .Where(x => x.DataContext is FreeMapList).Select(x => x.Content + (x.IsChecked == true ? "*" : "")));

    [Fact]
    public void ResetPutsBackTheThreeMapsAndTheDefaultRules()
    {
        TestApp.Run(() =>
        {
            var (window, page, _, _) = Open();
            Assert.Equal("峰顶* 入口 代价", Maps(window));

            // Click here is CreateServerTests.Click, which clicks a control by its text in the
            // window.
            Click(window, "代价");
            var sliders = window.GetVisualDescendants().OfType<FreeServerView>().Single().GetVisualDescendants().OfType<Slider>().ToList();
            // Slider 0 drives Maxplayers and slider 4 drives Coldintensity, as the assert below
            // shows. Hungerrate is set on the view model itself.
            sliders[0].Value = 4;
            sliders[4].Value = 2.5;
            page.Hungerrate = 3;
            Assert.Equal(("峰顶 入口 代价*", 4, 2.5), (Maps(window), page.Maxplayers, page.Coldintensity));

            Click(window, "重置设置");
            Assert.True(TestApp.Until(() => Maps(window) == "峰顶* 入口 代价"));
            // The defaults after reset: 8 players, 2 thralls, 3 days, 9 minutes, and 1.0 for every
            // rate.
            Assert.Equal((8, 2, 3, 9, 1.0, 1.0, 1.0, 1.0), (page.Maxplayers, page.Thralls, page.Daysbeforeblizzard, page.Dayminutes,
                page.Coldintensity, page.Predatordamage, page.Hungerrate, page.Coalburnrate));
            // The sliders follow the reset values, so the bindings carry them both ways.
            Assert.Equal((8.0, 1.0), (sliders[0].Value, sliders[4].Value));
            window.Close();
        });
    }

    [Fact]
    public void CreateWithoutACardOffersToBuyOrBindAndDeleteDoesNothing()
    {
        TestApp.Run(() =>
        {
            var (window, page, dialogs, toasts) = Open();

            Click(window, "删除服务器");
            // Pumps the UI for 200 ms with a condition that is never true, giving delete time to
            // show a dialog. None must appear.
            TestApp.Until(() => false, 200);
            Assert.Null(dialogs.ActiveDialog);

            Click(window, "创建服务器");
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is not null));
            Assert.Equal(("当前功能需要绑定或购买卡密", "须使用卡密作为房主身份认证 不限时长 不限次数"), (dialogs.ActiveDialog!.Title, dialogs.ActiveDialog.Content));
            Assert.Equal(new object[] { "购买", "绑定", "取消" }, dialogs.ActiveDialog.ActionButtons.Select(x => x.Content));
            Click(window, "取消");
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is null));
            // Cancel creates no server control and shows no toast.
            Assert.Null(page.FreeServerControl);
            Assert.Empty(toasts);
            window.Close();
        });
    }

    [Fact]
    public void JoinAndInviteWithoutARoomSayWhy()
    {
        TestApp.Run(() =>
        {
            var (window, _, dialogs, toasts) = Open();
            // With no room, the room text box is empty (null counts as empty).
            Assert.Equal("", Find<TextBox>(window, x => x.DataContext is FreeServerViewModel).Text ?? "");

            Click(window, "进入游戏");
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is not null));
            Assert.Equal("该功能仅限公益服房主使用", dialogs.ActiveDialog!.Title);
            Click(window, "好的");
            Assert.True(TestApp.Until(() => dialogs.ActiveDialog is null));

            Click(window, "发布组队邀请");
            Assert.True(TestApp.Until(() => toasts.Count > 0));
            // Exactly one toast.
            Assert.Equal(new[] { "通知|创建公益服以后才可以使用本功能" }, toasts);
            window.Close();
        });
    }
}
