// Stand-in for BepInEx 5's configuration: ConfigFile reads "[Section]" and "Key = Value" lines, binds typed
// entries (bool, float in the invariant culture, string, KeyboardShortcut) clamped by their acceptable range,
// and writes the file back with each entry under its "## description", default and range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, string>> written = new List<KeyValuePair<string, string>>();

        public ConfigFile(string configPath)
        {
            this.path = configPath;
            if (!File.Exists(configPath))
                return;

            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int split = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && split > 0)
                    this.read[section + "." + line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            this.Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            object value = defaultValue;
            string text;
            if (this.read.TryGetValue(section + "." + key, out text))
            {
                try
                {
                    value = Parse(typeof(T), text);
                }
                catch (Exception error) when (error is FormatException || error is ArgumentException)
                {
                    value = defaultValue;
                }
            }
            if (configDescription.AcceptableValues != null)
                value = configDescription.AcceptableValues.Clamp(value);

            // Each entry is written with its description, default and range only, without the "#
            // Setting type:" line that BepInEx writes.
            StringBuilder entry = new StringBuilder()
                .AppendLine("## " + configDescription.Description)
                .AppendLine("# Default value: " + Write(defaultValue));
            if (configDescription.AcceptableValues != null)
                entry.AppendLine("# " + configDescription.AcceptableValues.ToDescriptionString());
            entry.AppendLine(key + " = " + Write(value));
            this.written.Add(new KeyValuePair<string, string>(section, entry.ToString()));
            this.Save();
            return new ConfigEntry<T>((T)value);
        }

        private void Save()
        {
            StringBuilder file = new StringBuilder();
            foreach (IGrouping<string, KeyValuePair<string, string>> section in this.written.GroupBy(item => item.Key))
            {
                file.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (KeyValuePair<string, string> entry in section)
                    file.AppendLine(entry.Value);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(this.path));
            File.WriteAllText(this.path, file.ToString());
        }

        /// <summary>
        /// Only bool, float and KeyboardShortcut are converted here; any other type gets the raw
        /// text. Binding such a type, int for example, fails at the cast in Bind. BepInEx instead
        /// converts many types through its TomlTypeConverter.
        /// </summary>
        private static object Parse(Type type, string text)
        {
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type == typeof(float))
                return float.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(KeyboardShortcut))
                return KeyboardShortcut.Parse(text);
            return text;
        }

        private static string Write(object value) =>
            value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            this.Value = value;
        }

        /// <summary>
        /// The value is fixed when the entry is bound and cannot be set here, unlike BepInEx, whose
        /// ConfigEntry.Value has a setter that raises SettingChanged.
        /// </summary>
        public T Value { get; }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            this.Description = description;
            this.AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);

        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T minValue;
        private readonly T maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (this.minValue.CompareTo(value) > 0)
                return this.minValue;
            return this.maxValue.CompareTo(value) < 0 ? this.maxValue : value;
        }

        public override string ToDescriptionString() =>
            string.Format(CultureInfo.InvariantCulture, "Acceptable value range: From {0} to {1}", this.minValue, this.maxValue);
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode[] modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            this.MainKey = mainKey;
            this.modifiers = modifiers;
        }

        public KeyCode MainKey { get; }

        public bool IsDown() => Input.GetKeyDown(this.MainKey) && this.modifiers.All(Input.GetKey);

        public override string ToString() => string.Join(" + ", this.modifiers.Append(this.MainKey));

        internal static KeyboardShortcut Parse(string text)
        {
            KeyCode[] keys = text.Split('+').Select(part => Enum.Parse<KeyCode>(part.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());
        }
    }
}
