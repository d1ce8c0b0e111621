// Stand-in for BepInEx 5, the mod loader: a small working replacement of the parts the plugin uses.
// BaseUnityPlugin gives each plugin a Logger that prints to the console and a Config file at
// BepInEx/config/GUID.cfg under the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Environment.CurrentDirectory, "BepInEx", "config", info.GUID + ".cfg"), false);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info   ", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error  ", data);
        /// <summary>
        /// Lines go straight to the console in this stub, while BepInEx hands them to its log
        /// listeners, which write both the console and the log file.
        /// </summary>
        private void Log(string level, object data) => System.Console.WriteLine("[" + level + ":" + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        /// <summary>Values read from the file that nothing has bound yet, by section and key.</summary>
        internal Dictionary<(string section, string key), string> OrphanedEntries { get; } =
            new Dictionary<(string section, string key), string>();

        public bool SaveOnConfigSet { get; set; } = true;
        /// <summary>Fires on a change of any entry's value.</summary>
        public event EventHandler SettingChanged;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (File.Exists(path)) Reload();
            if (saveOnInit) Save();
        }

        /// <summary>
        /// BepInEx's Reload clears the orphaned values and writes each saved value straight into an
        /// entry already bound to that section and key. This stub only adds every line to
        /// OrphanedEntries, so a bound entry keeps its current value.
        /// </summary>
        public void Reload()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0)
                    OrphanedEntries[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The entry holds the value saved in the file, clamped to its range, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // A second Bind of the same section and key adds a second entry here, which Save then
            // writes twice. BepInEx instead hands back the entry already bound, or throws if its
            // type differs.
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            entries.Add(entry);
            if (OrphanedEntries.TryGetValue((section, key), out string saved))
            {
                OrphanedEntries.Remove((section, key));
                entry.SetSerializedValue(saved);
            }
            return entry;
        }

        /// <summary>Writes every section and entry, each description as a comment above it, then the
        /// orphaned entries.</summary>
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            IEnumerable<string> sections = entries.Select(e => e.Section).Concat(OrphanedEntries.Keys.Select(k => k.section));
            foreach (string section in sections.Distinct())
            {
                text.Append('[').Append(section).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase entry in entries.Where(e => e.Section == section))
                {
                    if (entry.Description.Description.Length > 0)
                        text.Append("## ").AppendLine(entry.Description.Description);
                    text.Append("# Default value: ").AppendLine(ConfigEntryBase.Serialize(entry.DefaultValue));
                    if (entry.Description.AcceptableValues != null)
                        text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    text.Append(entry.Key).Append(" = ").AppendLine(ConfigEntryBase.Serialize(entry.BoxedValue)).AppendLine();
                }
                foreach (KeyValuePair<(string section, string key), string> orphan in OrphanedEntries.Where(o => o.Key.section == section))
                    text.Append(orphan.Key.key).Append(" = ").AppendLine(orphan.Value).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }

        internal void OnSettingChanged()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
            if (SaveOnConfigSet) Save();
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() => "# Acceptable value range: From " + MinValue + " to " + MaxValue;
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, string section, string key, Type type, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description;
        }

        internal static string Serialize(object value) =>
            value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>A value that does not read as the entry's type leaves the entry as it is.</summary>
        internal void SetSerializedValue(string text)
        {
            try
            {
                BoxedValue = SettingType == typeof(KeyboardShortcut)
                    ? KeyboardShortcut.Deserialize(text)
                    : Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T typedValue;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, typeof(T), defaultValue, description)
        {
            typedValue = (T)ClampValue(defaultValue);
        }

        /// <summary>Clamped to the range; a change fires the entry's and the file's SettingChanged.</summary>
        public T Value
        {
            get => typedValue;
            set
            {
                value = (T)ClampValue(value);
                if (Equals(typedValue, value)) return;
                typedValue = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        private object ClampValue(object value) => Description.AcceptableValues?.Clamp(value) ?? value;
    }

    /// <summary>A main key with modifiers, stored and shown as key names joined by " + ".</summary>
    public struct KeyboardShortcut
    {
        /// <summary>The main key first, then the modifiers.</summary>
        private readonly KeyCode[] keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            keys = new[] { mainKey }.Concat(modifiers).ToArray();
        }

        public KeyCode MainKey => keys == null ? KeyCode.None : keys[0];
        public IEnumerable<KeyCode> Modifiers => keys?.Skip(1) ?? Enumerable.Empty<KeyCode>();

        /// <summary>True on the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() => keys == null ? "None" : string.Join(" + ", keys);
        public override bool Equals(object obj) => obj is KeyboardShortcut other && other.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();

        internal static KeyboardShortcut Deserialize(string text)
        {
            // A name that is not a KeyCode makes Enum.Parse throw here, and SetSerializedValue
            // then keeps the entry's old value. BepInEx instead logs the bad text and reads it as
            // an empty shortcut.
            KeyCode[] parsed = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
            return new KeyboardShortcut(parsed[0], parsed.Skip(1).ToArray());
        }
    }
}
