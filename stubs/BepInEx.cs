// Stand-in for BepInEx, the mod loader: the plugin attribute, the plugin base class with its log
// source and its settings file (BepInEx/config/<GUID>.cfg under the working directory), and the
// one member of its Harmony fork, HarmonyX, that Lib.Harmony lacks.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace HarmonyLib
{
    public static class HarmonyX
    {
        // Removes only the patches made under this instance's own id.
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name) => _name = name;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        // Values the file held when it was opened, and the settings bound since with their descriptions.
        private readonly Dictionary<(string, string), string> _saved = new();
        private readonly Dictionary<(string Section, string Key), (object Entry, string Description)> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            string section = "";
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#"))
                    _saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.TryGetValue((section, key), out var bound)) return (ConfigEntry<T>)bound.Entry;
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (_saved.TryGetValue((section, key), out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            _entries[(section, key)] = (entry, description);

            // Writes every bound setting, so a first run leaves a file for the user to edit.
            StringBuilder file = new StringBuilder();
            string written = null;
            foreach (var e in _entries)
            {
                if (e.Key.Section != written) file.AppendLine($"[{written = e.Key.Section}]");
                file.AppendLine().AppendLine("# " + e.Value.Description).AppendLine($"{e.Key.Key} = {e.Value.Entry}");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, file.ToString());
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        private T _value;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // The value as the cfg file holds it.
        public override string ToString() => Convert.ToString(_value, CultureInfo.InvariantCulture);
    }
}
