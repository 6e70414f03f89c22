// Stand-in for the game's host (the BepInEx 5 mod loader): only what the plugin calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid; Name = name; Version = version;
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ManualLogSource Logger;
        public ConfigFile Config;

        // Reads the plugin's attribute and makes its logger and its settings file under the working directory.
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }

    public class ManualLogSource
    {
        string source;

        public ManualLogSource(string source) { this.source = source; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }

        void Write(string level, object data)
        {
            Console.WriteLine("[" + level.PadRight(7) + ":" + source + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value;
    }

    public class ConfigFile
    {
        // Values by section and key, as the file holds them.
        Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && !line.StartsWith("#")) values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        // The file's value for the key, else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // The description is ignored and nothing is written to the file, unlike BepInEx, whose
            // Bind adds the entry with its default and saves the file.
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            string text;
            if (values.TryGetValue(section + "\n" + key, out text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return entry;
        }
    }
}
