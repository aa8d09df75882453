// Stand-in for BepInEx, the mod loader: the plug-in base class with its logger and its .cfg file,
// the plug-in attributes, config entries and the Chainloader's list of installed plug-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is ignored here, while BepInEx also keeps it as the plug-in's
        /// Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        /// <summary>
        /// Both arguments are ignored here, while BepInEx stores the dependency and enforces it
        /// when loading.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
        }
    }

    public static class Paths
    {
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    /// <summary>
    /// Empty here, while BepInEx's PluginInfo carries the plug-in's metadata, instance and
    /// location.
    /// </summary>
    public class PluginInfo
    {
    }

    /// <summary>The plug-in's logger and its config file (ConfigPath/GUID.cfg) are made when the loader creates it.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)GetType().GetCustomAttributes(typeof(BepInPlugin), false).Single();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name) => _name = name;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_name}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{_name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Reads "[Section]" and "Key = Value" lines from the file when there is one.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// Only reads the file; BepInEx also writes the file, adding bound entries with their
        /// defaults.
        /// </summary>
        public ConfigFile(string path)
        {
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : new string[0])
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    section = line.Trim('[', ']');
                }
                else if (equals > 0 && !line.StartsWith("#"))
                {
                    _values[section + "/" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(configDescription.AcceptableValues) { Value = defaultValue };
            string text;
            if (_values.TryGetValue(section + "/" + key, out text))
            {
                entry.Value = typeof(T) == typeof(KeyboardShortcut) ? (T)(object)KeyboardShortcut.Deserialize(text) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }

            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        private readonly AcceptableValueBase _acceptableValues;
        private T _value;

        internal ConfigEntry(AcceptableValueBase acceptableValues) => _acceptableValues = acceptableValues;

        /// <summary>
        /// Has no SettingChanged event, unlike BepInEx.
        /// </summary>
        public T Value
        {
            get => _value;
            set => _value = _acceptableValues != null ? (T)_acceptableValues.Clamp(value) : value;
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            AcceptableValues = acceptableValues;
        }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        public override object Clamp(object value) => _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
    }

    /// <summary>A key and its modifiers, written "F + LeftShift"; down in the frame they are all pressed.</summary>
    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        private KeyCode[] _keys;

        public static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] keys = text.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();

            return new KeyboardShortcut { _keys = keys };
        }

        /// <summary>
        /// Here a shortcut is down while all its keys are held; BepInEx requires the main key to go
        /// down in this frame.
        /// </summary>
        public bool IsDown() => _keys?.Length > 0 && _keys.All(Input.GetKey);
    }
}
