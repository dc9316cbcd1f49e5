using System.Text.Json;
using DreadHunger.Services;
using DreadHunger.Utilities;
using DreadHunger.ViewModels;

namespace DreadHunger.Models;

/// <summary>
/// Which server and download channels the program talks to.
/// </summary>
public enum ChannelOwner
{
    /// <summary>
    /// Its name is sent as the owner query value in server calls and download addresses.
    /// </summary>
    Cui
}

/// <summary>
/// The program's settings and state: the files ConfigManager writes, read back at start, and the paths of the bound game.
/// </summary>
public class ConfigModel
{
    public ChannelOwner Owner { get; }
    public string Version { get; }
    public string ShareLink { get; set; } = "";

    public string DirectoryPath { get; }
    public string ThemeFile { get; }
    public string CardFile { get; }
    public string IPConfigFile { get; }
    public string GameSettingsFile { get; }
    public string LastCheckedFile { get; }
    public string NicknameFile { get; }
    public string GameFile { get; }
    public string GameHistoryFile { get; }
    public string UpdateFile { get; }
    public string DhcFile { get; }
    public string DhcDllFile { get; }
    public string LogFilePath { get; }
    public string GameIni { get; }

    public Themes Theme { get; set; } = new();
    public Cards? CardInfo { get; set; }
    public List<IpPortData> LocalIpList { get; set; } = new();
    public GameSettings? GameSettingsSaved { get; set; }
    public LastCheckBox LastChecked { get; set; } = new() { CheckBoxName = new() };
    public string? Nickname { get; set; }
    public List<GameHistory> GameHistories { get; set; } = new();
    public List<UpdateModInfo> UpdataModContents { get; } = new();
    public List<DemoPageBase> DemoPages { get; set; } = new();
    public bool IsFilterRoom { get; set; }
    public bool IsOfflineGame { get; set; }

    public string ShippingPath { get; private set; } = "";
    public string ModPath { get; private set; } = "";
    /// <summary>
    /// A bare folder name, unlike the other paths here, which are full paths.
    /// </summary>
    public string ModInstallPath { get; } = "~mods";
    public string DisableModPath { get; private set; } = "";
    public string PatchInstallPath { get; private set; } = "";
    public string PatchedShippingMD5 { get; } = "5d1c3b1b8a42e5a1f0c6d8e9b7a2f4c3";

    public ConfigModel(ChannelOwner owner, string version)
    {
        Owner = owner;
        Version = version;
        // SpecialFolderOption.Create makes the roaming folder exist before the paths under it are
        // built.
        DirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "DreadHungerTools");
        ThemeFile = Path.Combine(DirectoryPath, "Theme.json");
        CardFile = Path.Combine(DirectoryPath, "Card.dat");
        IPConfigFile = Path.Combine(DirectoryPath, "IpList.dat");
        GameSettingsFile = Path.Combine(DirectoryPath, "GameSettings.json");
        LastCheckedFile = Path.Combine(DirectoryPath, "LastChecked.dat");
        NicknameFile = Path.Combine(DirectoryPath, "Nickname.dat");
        GameFile = Path.Combine(DirectoryPath, "Game.dat");
        GameHistoryFile = Path.Combine(DirectoryPath, "GameHistory.json");
        UpdateFile = Path.Combine(DirectoryPath, "Update.exe");
        DhcFile = Path.Combine(DirectoryPath, "dhc.exe");
        DhcDllFile = Path.Combine(DirectoryPath, "dhc.dll");
        LogFilePath = Path.Combine(DirectoryPath, "Logs");
        // DoNotVerify builds the path even when the game has never created its config folder.
        GameIni = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "DreadHunger", "Saved", "Config", "WindowsNoEditor", "Game.ini");
        // Both folders must exist before any later write to them.
        Directory.CreateDirectory(DirectoryPath);
        Directory.CreateDirectory(LogFilePath);

        // The ?? keeps the default when the file is missing, unreadable or holds JSON null.
        Theme = Load(ThemeFile, false, x => JsonSerializer.Deserialize(x, ThemesContext.Default.Themes)) ?? Theme;
        LocalIpList = Load(IPConfigFile, true, x => (List<IpPortData>?)JsonSerializer.Deserialize(x, typeof(List<IpPortData>), IpPortDataContext.Default)) ?? LocalIpList;
        GameSettingsSaved = Load(GameSettingsFile, false, x => JsonSerializer.Deserialize(x, GameSettingsContext.Default.GameSettings));
        LastChecked = Load(LastCheckedFile, true, x => (LastCheckBox?)JsonSerializer.Deserialize(x, typeof(LastCheckBox), LastCheckBoxContext.Default)) ?? LastChecked;
        // A saved file may still carry a null CheckBoxName, so this keeps it non-null for readers.
        LastChecked.CheckBoxName ??= new();
        // The nickname is saved encrypted as plain text, so no JSON parse is needed.
        Nickname = Load(NicknameFile, true, x => x);
        GameHistories = Load(GameHistoryFile, false, x => JsonSerializer.Deserialize(x, GameHistoryContext.Default.ListGameHistory)) ?? GameHistories;
        // Game.dat holds the shipping path on its first line and "1" on the second for an offline
        // game.
        var game = Load(GameFile, false, x => x.Split('\n'));
        // A blank first line means no game is bound, so the paths stay empty.
        if (game is not null && !string.IsNullOrWhiteSpace(game[0]))
        {
            IsOfflineGame = game.Length > 1 && game[1] == "1";
            // SetPaths is used instead of SetShippingPath so loading does not rewrite Game.dat.
            SetPaths(game[0]);
        }
    }

    /// <summary>
    /// Reads a saved file (decrypting it first where ConfigManager encrypts it); a missing or unreadable file gives null.
    /// </summary>
    private static T? Load<T>(string file, bool encrypted, Func<string, T?> read)
    {
        try
        {
            if (!File.Exists(file)) return default;
            var text = File.ReadAllText(file);
            return read(encrypted ? UtilityTools.DecryptString(text) : text);
        }
        catch (Exception) { return default; }
    }

    /// <summary>
    /// Binds the game whose shipping folder is <c>&lt;game&gt;/DreadHunger/Binaries/Win64</c>; an empty path unbinds it.
    /// </summary>
    public void SetShippingPath(string shippingPath)
    {
        SetPaths(shippingPath);
        // The offline flag is only cleared here; binding a path saves whatever flag is currently
        // set.
        if (string.IsNullOrWhiteSpace(shippingPath)) IsOfflineGame = false;
        // A failed write is ignored, so the in-memory paths can differ from Game.dat until the
        // next save.
        try { File.WriteAllText(GameFile, ShippingPath + "\n" + (IsOfflineGame ? "1" : "0")); } catch (Exception) { }
    }

    private void SetPaths(string shippingPath)
    {
        ShippingPath = shippingPath ?? "";
        if (string.IsNullOrWhiteSpace(ShippingPath))
        {
            ModPath = DisableModPath = PatchInstallPath = "";
            return;
        }
        // For C:\G\DreadHunger\Binaries\Win64\, two parents give C:\G\DreadHunger, so content is
        // C:\G\DreadHunger\Content. Without the trim, the trailing separator would cost one level.
        var content = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(ShippingPath.TrimEnd(Path.DirectorySeparatorChar)))!, "Content");
        ModPath = Path.Combine(content, "Paks");
        DisableModPath = Path.Combine(content, "DisabledPaks");
        PatchInstallPath = Path.Combine(ShippingPath, "Patches");
    }

    public void AddOnlineGameHistory(GameHistory history)
    {
        GameHistories.Add(history);
        // The whole list is rewritten on each add, and a write failure leaves only the in-memory
        // entry.
        try { File.WriteAllText(GameHistoryFile, JsonSerializer.Serialize(GameHistories, GameHistoryContext.Default.ListGameHistory)); } catch (Exception) { }
    }
}
