using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.ViewModels;
using Xunit;

namespace DreadHunger.Tests;

public class ChatTests : IClassFixture<BackendFixture>
{
    public ChatTests(BackendFixture backend) => Environment.SetEnvironmentVariable(HttpService.ServerVariable, backend.Address);

    /// <summary>Runs open with the desktop opener stand-in (stubs/Game/opener) first on PATH; returns what it opened.</summary>
    internal static string Opened(Action open)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "DreadHunger.sln"))) dir = dir.Parent!;
        var work = Directory.CreateTempSubdirectory("dh-opener-").FullName;
        var (path, standIn) = (Environment.GetEnvironmentVariable("PATH"), Environment.GetEnvironmentVariable("DH_STAND_IN_DIR"));
        Environment.SetEnvironmentVariable("PATH", Path.Combine(dir.FullName, "stubs", "Game", "opener") + ":" + path);
        Environment.SetEnvironmentVariable("DH_STAND_IN_DIR", work);
        try
        {
            open();
            var log = Path.Combine(work, "opened.log");
            // The log is complete once it ends with a newline. After 5 s it is read as it stands.
            TestApp.Until(() => File.Exists(log) && File.ReadAllText(log).EndsWith('\n'), 5000);
            return File.ReadAllText(log).Trim();
        }
        finally
        {
            // Restored even when open throws, since both variables are process-wide.
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.SetEnvironmentVariable("DH_STAND_IN_DIR", standIn);
        }
    }

    private static void Send(string nickname, string content) =>
        Assert.True(HttpService.SendMessage(new Message { Nickname = nickname, Content = content }, out _));

    [Fact]
    public void MessagesArriveInOrderAsTextImageOrLink()
    {
        TestApp.Run(() =>
        {
            var page = new Page<ChatViewModel>();
            var files = HttpService.BaseAddress() + "files/";
            Send("船员甲", "大家好");
            Send("船员甲", "看图 " + files + "images/mod1.png");
            Send("船员乙", "坏图 " + files + "images/none.png");
            Send("船员乙", "攻略 " + files + "video.txt 看看");
            var list = page.Vm.MessagesList;

            // The server may hold messages from other tests, so only this test's nicknames are
            // counted.
            Assert.True(TestApp.Until(() => list.Count(x => x.Nickname?.StartsWith("船员") == true) == 4));
            Assert.Equal(list.Select(x => x.Id).Order(), list.Select(x => x.Id));
            // This test's four messages follow its first one in order.
            var mine = list.SkipWhile(x => x.Content != "大家好").ToArray();
            var (text, image, broken, link) = (mine[0], mine[1], mine[2], mine[3]);
            Assert.Equal(("船员甲", true, false, false), (text.Nickname, text.IsText, text.IsLink, text.IsImage));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", text.Time);
            Assert.True(TestApp.Until(() => image.Background != null));
            // An image message has a fixed width: MinWidth equals MaxWidth.
            Assert.Equal((true, image.MaxWidth), (image.IsImage, image.MinWidth));
            Assert.Equal(files + "images/mod1.png", Opened(image.OpenPicture));
            // An image that fails to load is shown as a link, with the URL cut out of the text.
            Assert.Equal((false, true, "坏图"), (broken.IsImage, broken.IsLink, broken.Content));
            // Cutting the URL out of "攻略 URL 看看" leaves the two spaces around it.
            Assert.Equal((false, true, "攻略  看看"), (link.IsImage, link.IsLink, link.Content));
            Assert.Equal(files + "video.txt", Opened(link.OpenLink));

            Send("船员乙", "新消息");
            // A later message arrives through polling, which can take up to 8 s.
            Assert.True(TestApp.Until(() => list.Last().Content == "新消息", 8000));
            page.Window.Close();
        });
    }

    [Fact]
    public void SendingAsksForANicknameTheServerChecksThenPostsTheMessage()
    {
        TestApp.Run(() =>
        {
            // The nickname file is deleted, so no nickname is saved when the page opens.
            var page = new Page<ChatViewModel>(config => File.Delete(config.NicknameFile));
            var vm = page.Vm;
            vm.NickName = null;
            vm.Input = "你好 船长";
            vm.SendMessage();
            var dialog = page.Dialog<SetNicknameViewModel>();
            Assert.True(TestApp.Until(() => !vm.IsSending));
            Assert.Equal("你好 船长", vm.Input);

            dialog.SetNickname();
            // An empty nickname is ignored, so the dialog stays open.
            TestApp.Until(() => false, 300);
            Assert.Same(dialog, page.Dialogs.ActiveDialog?.ViewModel);
            // 17 characters is one over the server's limit of 16. The refusal is toasted and the
            // dialog closes.
            dialog.NicknameInput = new string('长', 17);
            dialog.SetNickname();
            Assert.True(page.Toasted("验证失败:昵称不能超过16个字符"));
            Assert.True(TestApp.Until(() => page.Dialogs.ActiveDialog == null));
            Assert.Null(vm.NickName);

            vm.SetNickname();
            dialog = page.Dialog<SetNicknameViewModel>();
            dialog.NicknameInput = "大副";
            dialog.SetNickname();
            Assert.True(page.Toasted("设置成功"));
            // A fresh ConfigModel reads the nickname file, which shows the nickname was saved.
            Assert.True(TestApp.Until(() => new ConfigModel(ChannelOwner.Cui, "2.4").Nickname == "大副"));
            Assert.Equal("大副", vm.NickName);

            vm.SendMessage();
            Assert.True(TestApp.Until(() => vm.Input == null && !vm.IsSending));
            Assert.True(TestApp.Until(() => vm.MessagesList.Any(x => x.Content == "你好 船长" && x.Nickname == "大副"), 8000));
            // Input was cleared by the send, so this send is refused as empty.
            vm.SendMessage();
            Assert.True(page.Toasted("消息不能为空"));
            page.Window.Close();
        });
    }
}
