// Stand-in for BepInEx 6 (IL2CPP flavour): the settings files (ConfigFile, ConfigEntry, TomlTypeConverter),
// the log (ManualLogSource), the plug-in base (BasePlugin, BepInPlugin, PluginInfo) and the loader's plug-in list
// (IL2CPPChainloader). Only what the plug-in calls, written from its calls; the host (example/) loads the plug-ins.
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = System.Version.TryParse(version, out var v) ? v : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public object Instance { get; set; }
        public string Location { get; set; }
    }

    /// <summary>Where the loader keeps the settings files; set by the host.</summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; } = "config";
    }
}

namespace BepInEx.Bootstrap
{
    public abstract class BaseChainloader<TPlugin>
    {
        /// <summary>The loaded plug-ins by GUID, filled by the host as it loads them.</summary>
        public Dictionary<string, PluginInfo> Plugins { get; } = new();
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public class IL2CPPChainloader : BepInEx.Bootstrap.BaseChainloader<BasePlugin>
    {
        public static IL2CPPChainloader Instance { get; } = new();
    }

    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Log = new ManualLogSource(meta?.Name ?? GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (meta?.GUID ?? GetType().FullName) + ".cfg"), false);
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        /// <summary>The component on the loader's own object, which stays for the whole game.</summary>
        public T AddComponent<T>() where T : UnityEngine.Component
        {
            if (_manager == null)
            {
                _manager = new UnityEngine.GameObject("BepInEx_Manager");
            }
            return _manager.AddComponent<T>();
        }

        private static UnityEngine.GameObject _manager;
    }
}

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        /// <summary>
        /// This stub writes straight to the console, while BepInEx passes each message to its
        /// registered log listeners.
        /// </summary>
        public void Log(LogLevel level, object data)
        {
            lock (Console.Out)
            {
                Console.WriteLine($"[{level}:{SourceName}] {data}");
            }
        }

        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// No check is made on the characters of section or key, unlike BepInEx, which throws for
    /// characters such as '=' or line breaks.
    /// </summary>
    public sealed record ConfigDefinition(string Section, string Key)
    {
        public override string ToString() => $"[{Section}] {Key}";
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? [];
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// A minimum that is not below the maximum is accepted here, while BepInEx throws
        /// ArgumentException.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MaxValue.CompareTo(value) < 0 ? MaxValue : MinValue.CompareTo(value) > 0 ? MinValue : value;

        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        /// <summary>
        /// An empty list is accepted here, while BepInEx throws when no acceptable value is given.
        /// </summary>
        public AcceptableValueList(params T[] acceptableValues) => AcceptableValues = acceptableValues;

        public T[] AcceptableValues { get; }

        /// <summary>A value that is not in the list is replaced by the first one; the entry puts its default instead.</summary>
        public override object Clamp(object value) => value is T t && AcceptableValues.Contains(t) ? value : null;

        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;
        public ConfigEntryBase ChangedSetting { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public event EventHandler SettingChanged;

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

        public void SetSerializedValue(string value) => BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);

        /// <summary>Into the hard range, or the default for a value the list does not hold.</summary>
        protected object Clamp(object value) =>
            Description.AcceptableValues == null ? value : Description.AcceptableValues.Clamp(value) ?? DefaultValue;

        protected void OnSettingChanged()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
            ConfigFile.OnSettingChanged(this);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description) => _typedValue = (T)Clamp(defaultValue);

        public T Value
        {
            get => _typedValue;
            set
            {
                var clamped = (T)Clamp(value);
                if (Equals(_typedValue, clamped))
                {
                    return;
                }
                _typedValue = clamped;
                OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    /// <summary>One settings file: bound entries in bind order, and the values of keys not bound yet, kept for the next save.</summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly List<ConfigEntryBase> _entries = new();
        private readonly Dictionary<ConfigDefinition, string> _kept = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        private void Reload()
        {
            var section = "";
            foreach (var line in File.ReadAllLines(ConfigFilePath))
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    section = trimmed[1..^1].Trim();
                }
                else if (!trimmed.StartsWith("#") && line.IndexOf('=') is var eq and > 0)
                {
                    // The value as written after "key = ", its own spaces kept.
                    var value = line[(eq + 1)..];
                    // Only one space after '=' is dropped, and trailing spaces stay, while BepInEx
                    // trims both key and value.
                    _kept[new ConfigDefinition(section, line[..eq].Trim())] = value.StartsWith(' ') ? value[1..] : value;
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// No check is made that T has a converter; BepInEx throws ArgumentException at bind for a
        /// type it cannot convert.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (_entries.FirstOrDefault(e => e.Definition == definition) is { } bound)
            {
                return (ConfigEntry<T>)bound;
            }
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            _entries.Add(entry);
            if (_kept.Remove(definition, out var text))
            {
                // The file's value is taken without an event or a save, as a load is no change.
                var save = SaveOnConfigSet;
                var handlers = SettingChanged;
                SaveOnConfigSet = false;
                SettingChanged = null;
                try
                {
                    entry.SetSerializedValue(text);
                }
                catch (Exception)
                {
                    // A value that does not parse leaves the default.
                }
                finally
                {
                    SaveOnConfigSet = save;
                    SettingChanged = handlers;
                }
            }
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        public bool Remove(ConfigDefinition key) => _entries.RemoveAll(e => e.Definition == key) > 0 | _kept.Remove(key);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            var text = new StringBuilder();
            // Sections are written in the order they were first bound, while BepInEx writes them
            // sorted by name.
            var sections = _entries.Select(e => e.Definition.Section).Concat(_kept.Keys.Select(k => k.Section)).Distinct();
            foreach (var section in sections)
            {
                text.Append('[').Append(section).Append("]\n");
                foreach (var e in _entries.Where(e => e.Definition.Section == section))
                {
                    text.Append('\n');
                    foreach (var line in e.Description.Description.Split('\n').Where(l => l.Length > 0))
                    {
                        text.Append("## ").Append(line).Append('\n');
                    }
                    text.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                    text.Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(e.DefaultValue, e.SettingType)).Append('\n');
                    if (e.Description.AcceptableValues != null)
                    {
                        text.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    }
                    text.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append('\n');
                }
                foreach (var (definition, value) in _kept.Where(k => k.Key.Section == section))
                {
                    text.Append('\n').Append(definition.Key).Append(" = ").Append(value).Append('\n');
                }
                text.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet)
            {
                Save();
            }
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() =>
            _entries.Select(e => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(e.Definition, e)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A key with the modifier keys held with it, written "F8 + LeftControl".</summary>
    public readonly struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public KeyboardShortcut(UnityEngine.KeyCode mainKey, params UnityEngine.KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers ?? [];
        }

        public UnityEngine.KeyCode MainKey { get; }
        public IEnumerable<UnityEngine.KeyCode> Modifiers { get; }

        public override string ToString() =>
            string.Join(" + ", new[] { MainKey }.Concat(Modifiers ?? []).Select(k => k.ToString()));

        public static KeyboardShortcut Parse(string text)
        {
            // A name that is not a key throws here, while BepInEx's shortcut reading logs the
            // error and gives an empty shortcut.
            var keys = text.Split('+').Select(k => (UnityEngine.KeyCode)Enum.Parse(typeof(UnityEngine.KeyCode), k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys[1..]);
        }

        public bool Equals(KeyboardShortcut other) =>
            MainKey == other.MainKey && (Modifiers ?? []).OrderBy(k => k).SequenceEqual((other.Modifiers ?? []).OrderBy(k => k));

        public override bool Equals(object obj) => obj is KeyboardShortcut other && Equals(other);

        public override int GetHashCode() => MainKey.GetHashCode();
    }

    /// <summary>Values to and from the text of a settings file.</summary>
    public static class TomlTypeConverter
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType == typeof(string))
            {
                return Escape((string)value ?? "");
            }
            if (valueType == typeof(bool))
            {
                return (bool)value ? "true" : "false";
            }
            return value is IFormattable formattable && !valueType.IsEnum
                ? formattable.ToString(null, Invariant)
                : value?.ToString() ?? "";
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(string))
            {
                return Unescape(value);
            }
            if (valueType == typeof(bool))
            {
                return bool.Parse(value.Trim());
            }
            if (valueType.IsEnum)
            {
                return Enum.Parse(valueType, value.Trim(), true);
            }
            if (valueType == typeof(KeyboardShortcut))
            {
                return KeyboardShortcut.Parse(value);
            }
            if (valueType == typeof(float) || valueType == typeof(double))
            {
                return Convert.ChangeType(double.Parse(value.Trim(), NumberStyles.Float, Invariant), valueType, Invariant);
            }
            // Any other type falls through to a number parse here, while BepInEx throws for a type
            // without a converter.
            var number = decimal.Parse(value.Trim(), valueType == typeof(decimal) ? NumberStyles.Float : NumberStyles.Integer, Invariant);
            return Convert.ChangeType(number, valueType, Invariant);
        }

        private static string Escape(string s) =>
            s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");

        private static string Unescape(string s)
        {
            var text = new StringBuilder();
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    var c = s[++i];
                    text.Append(c switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => c });
                }
                else
                {
                    text.Append(s[i]);
                }
            }
            return text.ToString();
        }
    }
}
