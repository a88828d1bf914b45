// Stand-in for the BepInEx mod loader: plug-in attributes, the plug-in base class, its config file
// and its log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped in this stub, unlike BepInEx, whose attribute keeps it
        /// as a Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    // Names the game's process; this stand-in does not check it.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
        }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        // Reads `key = value` lines under `[section]` lines; lines starting with # are comments.
        public ConfigFile(string path)
        {
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && !line.StartsWith("#"))
                    _values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Bind here only reads values already in the file and never writes the file, unlike
        /// BepInEx, which saves bound entries with their defaults to the config file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue) =>
            new ConfigEntry<T>(_values.TryGetValue(section + "." + key, out string value)
                ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue);
    }

    public class ConfigEntry<T>
    {
        public ConfigEntry(T value) => Value = value;

        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}: {_sourceName}] {data}");
    }
}
