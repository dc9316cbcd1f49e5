using System.Text.Json;
using Avalonia.Input.Platform;
using DreadHunger.Models;
using DreadHunger.ViewModels;
using Xunit;

namespace DreadHunger.Tests;

public class ReportTests
{
    /// <summary>
    /// The shape the mute command accepts: 17 digits, "_+_|", then 32 hex characters.
    /// </summary>
    private const string Bob = "76561190000000001_+_|0123456789abcdef0123456789abcdef";
    private const string Ann = "76561190000000002_+_|fedcba9876543210fedcba9876543210";

    [Fact]
    public void OnlineHistoriesListTheNewestHundredFirstAndOpenTheirLinks()
    {
        TestApp.Run(() =>
        {
            var start = new DateTime(2024, 5, 1, 20, 30, 0);
            var page = new Page<ReportViewModel>(config => config.GameHistories =
                Enumerable.Range(0, 102).Select(i => new GameHistory { Time = start.AddDays(i % 2 == 0 ? i : -i), Link = "http://logs/" + i }).ToList());

            Assert.True(TestApp.Until(() => page.Vm.OnlineGames.Count == 100));
            Assert.Equal("2024 08-09 20.30", page.Vm.OnlineGames[0].Time);
            Assert.DoesNotContain(page.Vm.OnlineGames, x => x.Link is "http://logs/101" or "http://logs/99");
            Assert.Equal("http://logs/100", ChatTests.Opened(page.Vm.OnlineGames[0].OpenLink));
            page.Window.Close();
        });
    }

    [Fact]
    public void LocalLogsListTheirPlayersWhoseInfoIsCopied()
    {
        TestApp.Run(() =>
        {
            var page = new Page<ReportViewModel>(config =>
            {
                foreach (var file in Directory.GetFiles(config.LogFilePath)) File.Delete(file);
                void Log(string name, params string[] lines) => File.WriteAllLines(Path.Combine(config.LogFilePath, name), lines);
                // The file name holds the time and an address. The Join line is not a login, so it
                // adds no player. The name "Alice Smith" has a space. The later Bob login with
                // Ann's id adds no third player and leaves the first two as they were.
                Log("2024 05-01 20.30 1.2.3.4.log",
                    $"[2024.05.01-20.30.01:000][  0]LogNet: Login request: ?Name=Bob userId: EOSPlus:{Bob} platform: Steam",
                    "[2024.05.01-20.30.01:500][  0]LogNet: Join request: ?Name=Bob",
                    $"[2024.05.01-20.30.02:000][  0]LogNet: Login request: ?Name=Alice Smith userId: EOSPlus:{Ann} platform: Steam",
                    $"[2024.05.01-20.40.02:000][  0]LogNet: Login request: ?Name=Bob userId: EOSPlus:{Ann} platform: Steam");
                // A malformed id still lists the player, but with no info (see the final
                // assertion).
                Log("2024 06-02 21.15 127.0.0.1.log", "LogNet: Login request: ?Name=Carol userId: EOSPlus:bad-id");
                // This name has no address and readme.txt has no time, so neither file is listed.
                Log("2024 07-01 10.00.log", $"Name=Dan userId: EOSPlus:{Bob}");
                Log("readme.txt", $"Name=Eve userId: EOSPlus:{Bob}");
            });
            var vm = page.Vm;
            Assert.True(TestApp.Until(() => vm.LocalGames.Count == 2));
            Assert.Equal(new[] { "2024 06-02 21.15", "2024 05-01 20.30" }, vm.LocalGames.Select(x => x.Time));

            // Index 1 is the May log, because newest comes first.
            vm.LocalGames[1].Selected();
            Assert.Equal(new[] { ("Bob", Bob), ("Alice Smith", Ann) }, vm.Players.Select(x => (x.PlayerName, x.PlayerInfo.EOSPlus)));
            vm.CopyUserInfo();
            Assert.True(page.Toasted("请先选择要复制信息的玩家"));

            vm.Players[1].Selected();
            Assert.Equal(("Alice Smith", Ann), (vm.Name, vm.EOSPlus));
            vm.CopyUserInfo();
            Assert.True(page.Toasted("复制成功"));
            var copied = page.Window.Clipboard!.TryGetTextAsync();
            Assert.True(TestApp.Until(() => copied.IsCompleted));
            // Copied as the name, a space, then the id.
            Assert.Equal("Alice Smith " + Ann, copied.Result);

            vm.LocalGames[0].Selected();
            Assert.Equal(("Carol", null, null), (vm.Players.Single().PlayerName, vm.Name, vm.SelectedPlayerInfo));
            page.Window.Close();
        });
    }

    [Fact]
    public void MuteNeedsAWellFormedIdAndTheGamesSettingsThenRewritesThem()
    {
        TestApp.Run(() =>
        {
            var page = new Page<ReportViewModel>();
            var vm = page.Vm;
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "DreadHunger", "Saved", "SaveData");
            var settings = Path.Combine(folder, "VoipSettings.json");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            // Refusals in order: empty input, malformed input, an id one digit short, and a
            // well-formed id while the settings folder is absent.
            foreach (var (id, refusal) in new[] { ("", "请先选择要屏蔽的玩家 或者输入EOSPlusID"), ("bad-id", "输入格式错误"),
                         (Bob[1..], "输入格式错误"), (Bob, "未找到本地配置文件 请先运行一次游戏") })
            {
                vm.EOSPlus = id;
                vm.AddBlackList();
                Assert.True(page.Toasted(refusal), refusal);
            }
            // No refusal opens the mute-type dialog.
            Assert.Null(page.Dialogs.ActiveDialog);

            Directory.CreateDirectory(folder);
            foreach (var (button, mute, volume) in new[] { ("红色静音：0", true, 0), ("红色静音：50%", true, 0.5), ("黄色静音 0%", false, 0), ("黄色静音 50%", false, 0.5) })
            {
                // Rewritten each round so every button starts from the same settings.
                File.WriteAllText(settings, $$"""{"VoipParticipants":[{"ParticipantId":"{{Bob}}","MuteSetting":false,"VolumeSetting":1},{"ParticipantId":"{{Ann}}","MuteSetting":false,"VolumeSetting":0.8}]}""");
                page.Toasts.Clear();
                // The id is found even with surrounding text.
                vm.EOSPlus = $"Bob {Bob} copied";
                vm.AddBlackList();
                Assert.Equal("请选择静音类型", page.Dialogs.ActiveDialog!.Title);
                page.Click(button);

                Assert.True(page.Toasted("静音成功"));
                var saved = JsonSerializer.Deserialize(File.ReadAllText(settings), VoipParticipantListContext.Default.VoipParticipantList)!;
                // Ann's entry is unchanged. Bob's entry ends up after hers, carrying the chosen
                // mute flag and volume.
                Assert.Equal(new[] { (Ann, false, 0.8), (Bob, mute, volume) },
                    saved.VoipParticipants.Select(x => (x.ParticipantId, x.MuteSetting, x.VolumeSetting)));
            }
            page.Window.Close();
        });
    }
}
