// Stand-in for BepInEx 5's configuration: a .cfg file of [Section], "## description" and "Key = value" lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly List<ConfigEntryBase> _entries = new();
    private Dictionary<string, string> _values; // "[Section]Key" -> value text read from the file

    public ConfigFile(string configPath)
    {
        ConfigFilePath = configPath;
        Read();
    }

    public string ConfigFilePath { get; }

    /// <summary>Raised by Reload for each entry whose value changed.</summary>
    public event EventHandler SettingChanged;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        => Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>The entry, with its value from the file when there; the file is saved with it.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        // Binding the same section and key again adds a second entry here, unlike BepInEx, which
        // returns the entry already bound.
        var entry = new ConfigEntry<T> { Section = section, Key = key, Value = defaultValue, Description = configDescription };
        _entries.Add(entry);
        if (_values.TryGetValue(entry.Id, out var text)) entry.SetSerializedValue(text);
        Save();
        return entry;
    }

    public void Reload()
    {
        Read();
        foreach (var entry in _entries)
            if (_values.TryGetValue(entry.Id, out var text) && entry.SetSerializedValue(text))
                SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Save()
    {
        var text = new StringBuilder();
        foreach (var section in _entries.GroupBy(e => e.Section))
        {
            text.AppendLine($"[{section.Key}]").AppendLine();
            foreach (var entry in section)
                text.AppendLine($"## {entry.Description.Description}")
                    .AppendLine($"{entry.Key} = {entry.GetSerializedValue()}").AppendLine();
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    private void Read()
    {
        _values = new Dictionary<string, string>();
        if (!File.Exists(ConfigFilePath)) return;
        string section = "";
        foreach (var raw in File.ReadAllLines(ConfigFilePath))
        {
            var line = raw.Trim();
            int eq = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
            else if (eq > 0 && !line.StartsWith("#")) _values[$"[{section}]{line.Substring(0, eq).Trim()}"] = line.Substring(eq + 1).Trim();
        }
    }
}

public abstract class ConfigEntryBase
{
    public string Section, Key;
    public ConfigDescription Description;
    internal string Id => $"[{Section}]{Key}";

    public abstract string GetSerializedValue();

    /// <summary>Parses the text, clamped to the acceptable values; true when the value changed.</summary>
    public abstract bool SetSerializedValue(string value);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    /// <summary>
    /// Value can be set only inside this stub, and setting it neither clamps nor raises
    /// SettingChanged, unlike BepInEx, whose public setter does both.
    /// </summary>
    public T Value { get; internal set; }

    public override string GetSerializedValue() => Convert.ToString(Value, CultureInfo.InvariantCulture).ToLowerInvariant();

    public override bool SetSerializedValue(string value)
    {
        object parsed = Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        var clamped = (T)(Description.AcceptableValues?.Clamp(parsed) ?? parsed);
        if (Equals(clamped, Value)) return false;
        Value = clamped;
        return true;
    }
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        => (Description, AcceptableValues) = (description, acceptableValues);

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    private readonly T _min, _max;

    public AcceptableValueRange(T minValue, T maxValue) => (_min, _max) = (minValue, maxValue);

    public override object Clamp(object value) => _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
}
