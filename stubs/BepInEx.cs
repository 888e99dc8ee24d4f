// Stand-in for BepInEx, the mod loader that hosts the plug-in: a plain stand-in with the members that the
// plug-in and the example call. The game's folder is the current directory.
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
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        protected ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Adds each BepInPlugin class of the plug-in assembly to the manager GameObject, where Unity wakes it.
        public static void LoadPlugins(Assembly pluginAssembly)
        {
            GameObject manager = new GameObject("BepInEx_Manager");
            ManualLogSource logger = new ManualLogSource("BepInEx");
            // Unlike BepInEx, which finds plug-ins in its plugins folder, orders them by their
            // dependencies and checks their dependency and process attributes, this stub loads
            // only the given assembly's plug-ins, in the order GetTypes gives them.
            foreach (Type pluginType in pluginAssembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.IsDefined(typeof(BepInPlugin))))
            {
                BepInPlugin info = pluginType.GetCustomAttribute<BepInPlugin>();
                logger.LogInfo($"Loading [{info.Name} {info.Version}]");
                manager.AddComponent(pluginType);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    // A .cfg file: "[section]" lines, "## description" lines and "key = value" lines.
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> valuesInFile = new Dictionary<(string, string), string>();
        private readonly List<(string section, string lines)> entries = new List<(string, string)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    valuesInFile[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        // Reads the entry's value back from the file when it is there, else takes the default; then saves the file.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>
            {
                Value = valuesInFile.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue
            };
            // Unlike BepInEx, which hands back the existing entry when the same section and key
            // are bound again, this stub adds and writes a second entry each time.
            entries.Add((section, $"## {description}\n{key} = {entry.Value}\n"));
            StringBuilder file = new StringBuilder();
            foreach (IGrouping<string, (string section, string lines)> group in entries.GroupBy(e => e.section))
            {
                file.Append($"[{group.Key}]\n\n").Append(string.Join("\n", group.Select(e => e.lines))).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString());
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}:{sourceName}] {data}");
    }
}
