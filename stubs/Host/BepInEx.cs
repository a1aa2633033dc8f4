/*
 * Stand-in for BepInEx, the mod loader that hosts the plug-in, with only the members Quick Actions
 * calls. Log sources write to the console; a ConfigFile reads `[Section]` and `Key = value` lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;

        public string Name { get; } = name;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string guid, BepInDependency.DependencyFlags flags) : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }
    }

    public static class Paths
    {
        /// <summary>The BepInEx folder in the game's folder; the host sets it before loading plug-ins.</summary>
        public static string BepInExRootPath { get; set; } = "BepInEx";
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
    }

    public sealed class ConfigDescription(
        string description,
        AcceptableValueBase? acceptableValues = null,
        params object[] tags)
    {
    }

    public abstract class ConfigEntryBase
    {
        /// <summary>Raised when the entry's value changes, as a settings screen changes it.</summary>
        public event EventHandler? SettingChanged;

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ConfigEntry<T>(T value) : ConfigEntryBase
    {
        private T _value = value;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                OnSettingChanged();
            }
        }
    }

    public sealed class ConfigFile(string path)
    {
        private readonly Dictionary<string, ConfigEntryBase> _entries = new();

        /// <summary>The entry under section and key, with the file's value, or the default where the file has none.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? description = null)
        {
            string id = $"{section}.{key}";
            if (_entries.TryGetValue(id, out ConfigEntryBase? bound))
                return (ConfigEntry<T>)bound;

            string? text = Read(section, key);
            var entry = new ConfigEntry<T>(text is null
                ? defaultValue
                : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            _entries.Add(id, entry);
            return entry;
        }

        private string? Read(string section, string key)
        {
            if (!File.Exists(path))
                return null;

            string? current = null;
            foreach (string raw in File.ReadLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']'))
                    current = line[1..^1].Trim();
                else if (current == section && line.Split('=', 2) is [string name, string value] && name.Trim() == key)
                    return value.Trim();
            }
            return null;
        }
    }
}

namespace BepInEx.Bootstrap
{
    public abstract class BaseChainloader
    {
        /// <summary>The loaded plug-ins, each GUID to its name.</summary>
        public Dictionary<string, string> Plugins { get; } = new();
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public sealed class IL2CPPChainloader : Bootstrap.BaseChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();
    }

    public abstract class BasePlugin
    {
        /// <summary>Gives the plug-in a log source named after it and its settings at config/GUID.cfg.</summary>
        protected BasePlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Log = Logger.CreateLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.BepInExRootPath, "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }

        public ConfigFile Config { get; }

        public abstract void Load();

        public T AddComponent<T>() where T : MonoBehaviour => MonoBehaviour.Add<T>();
    }
}
