// Stand-in for BepInEx.Configuration: a config file of sections and keys, read back on load and saved on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    readonly Dictionary<(string, string), string> _read = new();
    readonly List<ConfigEntryBase> _entries = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        if (File.Exists(configPath))
        {
            var section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is var eq and > 0)
                    _read[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }
        if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
        if (_read.TryGetValue((section, key), out var text)) entry.SetText(text);
        // Binding the same section and key twice adds a second entry here, where BepInEx hands
        // back the entry already bound.
        _entries.Add(entry);
        Save();
        return entry;
    }

    public void Save()
    {
        var text = new StringBuilder();
        string section = null;
        // Entries are written in bind order with only their description, so a section can appear
        // twice; BepInEx groups entries by section in sorted order and adds type and default-value
        // lines.
        foreach (var entry in _entries)
        {
            if (entry.Section != section) text.Append($"[{section = entry.Section}]\n\n");
            text.Append($"## {entry.Description}\n{entry.Key} = {entry.GetText()}\n\n");
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }
}

public abstract class ConfigEntryBase(ConfigFile file, string section, string key, string description)
{
    public ConfigFile ConfigFile { get; } = file;
    public string Section { get; } = section;
    public string Key { get; } = key;
    public string Description { get; } = description;
    internal abstract string GetText();
    internal abstract void SetText(string text);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    T _value;

    internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        : base(file, section, key, description) => _value = defaultValue;

    public T Value
    {
        get => _value;
        set
        {
            _value = value;
            ConfigFile.Save();
        }
    }

    internal override string GetText() => Convert.ToString(_value, CultureInfo.InvariantCulture);

    internal override void SetText(string text) => _value = typeof(T).IsEnum
        ? (T)Enum.Parse(typeof(T), text)
        : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
}
