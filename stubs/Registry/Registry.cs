// Stand-in for the Windows registry (Microsoft.Win32.Registry / RegistryKey), which answers nothing off Windows.
// Written from the program's callers only: keys and values live in one JSON file per user under
// ApplicationData (registry-stand-in.json), read and written on every call so that processes agree.
// Key paths and value names are case-insensitive, as on Windows.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Microsoft.Win32;

public enum RegistryValueKind
{
    String = 1,
    DWord = 4,
    MultiString = 7,
}

public static class Registry
{
    public static readonly RegistryKey CurrentUser = new("HKEY_CURRENT_USER", true);
}

public sealed class RegistryKey : IDisposable
{
    private readonly string _path;
    private readonly bool _writable;

    internal RegistryKey(string path, bool writable)
    {
        _path = path;
        _writable = writable;
    }

    public RegistryKey? OpenSubKey(string name) => OpenSubKey(name, false);

    public RegistryKey? OpenSubKey(string name, bool writable)
    {
        var path = Combine(name);
        return RegistryFile.Use(keys => keys.ContainsKey(path), false) ? new RegistryKey(path, writable) : null;
    }

    public RegistryKey CreateSubKey(string name)
    {
        var path = Combine(name);
        RegistryFile.Use(keys => RegistryFile.Add(keys, path), true);
        return new RegistryKey(path, true);
    }

    public object? GetValue(string? name)
    {
        return RegistryFile.Use(keys =>
        {
            if (!keys.TryGetValue(_path, out var values) || Find(values, name ?? "") is not { } entry) return null;
            var data = entry.Value!["data"]!;
            return (RegistryValueKind)(int)entry.Value!["kind"]! switch
            {
                RegistryValueKind.DWord => data.GetValue<int>(),
                RegistryValueKind.MultiString => data.AsArray().Select(x => (string)x!).ToArray(),
                _ => (object)(string)data!,
            };
        }, false);
    }

    public void SetValue(string? name, object value)
    {
        var kind = value switch
        {
            int => RegistryValueKind.DWord,
            string[] => RegistryValueKind.MultiString,
            _ => RegistryValueKind.String,
        };
        SetValue(name, value, kind);
    }

    public void SetValue(string? name, object value, RegistryValueKind valueKind)
    {
        ArgumentNullException.ThrowIfNull(value);
        if (!_writable) throw new UnauthorizedAccessException("Cannot write to the registry key.");
        JsonNode data = valueKind switch
        {
            RegistryValueKind.DWord => JsonValue.Create(Convert.ToInt32(value)),
            RegistryValueKind.MultiString => new JsonArray(((string[])value).Select(x => (JsonNode?)JsonValue.Create(x)).ToArray()),
            _ => JsonValue.Create(value.ToString())!,
        };
        RegistryFile.Use(keys =>
        {
            if (!keys.TryGetValue(_path, out var values)) keys[_path] = values = new JsonObject();
            if (Find(values, name ?? "") is { } old) values.Remove(old.Key);
            values[name ?? ""] = new JsonObject { ["kind"] = (int)valueKind, ["data"] = data };
            return 0;
        }, true);
    }

    public void DeleteValue(string name) => DeleteValue(name, true);

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        if (!_writable) throw new UnauthorizedAccessException("Cannot write to the registry key.");
        var found = RegistryFile.Use(keys =>
        {
            if (!keys.TryGetValue(_path, out var values) || Find(values, name) is not { } old) return false;
            values.Remove(old.Key);
            return true;
        }, true);
        if (!found && throwOnMissingValue) throw new ArgumentException("No value exists with that name.", nameof(name));
    }

    public void Dispose()
    {
    }

    private string Combine(string name) => _path + "\\" + name.Trim('\\');

    private static KeyValuePair<string, JsonNode?>? Find(JsonObject values, string name)
    {
        foreach (var pair in values)
            if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)) return pair;
        return null;
    }
}

// The JSON file: { "<full key path>": { "<value name>": { "kind": n, "data": ... } } }.
internal static class RegistryFile
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "registry-stand-in.json");

    // The key that Windows always has, so the program finds it before anything was written.
    private const string InternetSettings = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings";

    // Every key along the path exists once its child does.
    public static int Add(Dictionary<string, JsonObject> keys, string path)
    {
        for (var i = path.IndexOf('\\'); ; i = path.IndexOf('\\', i + 1))
        {
            var part = i < 0 ? path : path[..i];
            if (!keys.ContainsKey(part)) keys[part] = new JsonObject();
            if (i < 0) return 0;
        }
    }

    // Opens the file exclusively (other processes wait), hands its keys to the action, and writes them back if asked.
    public static T Use<T>(Func<Dictionary<string, JsonObject>, T> action, bool write)
    {
        for (var attempt = 0; ; attempt++)
        {
            FileStream stream;
            try
            {
                stream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (attempt < 200)
            {
                Thread.Sleep(10);
                continue;
            }
            using (stream)
            {
                var keys = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
                var fresh = stream.Length == 0;
                if (!fresh && JsonNode.Parse(stream) is JsonObject stored)
                    foreach (var pair in stored)
                        keys[pair.Key] = pair.Value!.AsObject();
                if (fresh) Add(keys, InternetSettings);
                var result = action(keys);
                if (write || fresh)
                {
                    var root = new JsonObject();
                    foreach (var pair in keys)
                        root[pair.Key] = pair.Value.DeepClone();
                    stream.SetLength(0);
                    stream.Position = 0;
                    using var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true });
                    root.WriteTo(writer);
                }
                return result;
            }
        }
    }
}
