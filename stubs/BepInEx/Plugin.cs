// Plain stand-in for BepInEx's plugin base and attributes, written for this project with only
// the members the Map Maker mod calls. Not BepInEx itself.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Names a plugin: its GUID, its display name and its version.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    /// <summary>Another plugin this one needs (hard) or can use when it is there (soft); this stand-in's loader does not check it.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    /// <summary>A loaded plugin as the loader lists it.</summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
    }

    /// <summary>The loader's folders. ConfigPath is settable so a host or a test points it elsewhere.</summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    /// <summary>
    /// The base of every plugin. Made by AddComponent like any MonoBehaviour; the constructor reads
    /// [BepInPlugin], lists the plugin in Chainloader.PluginInfos (or takes the entry a host put
    /// there), and gives it a log source and its config file at &lt;ConfigPath&gt;/&lt;GUID&gt;.cfg.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttributes(typeof(BepInPlugin), true).OfType<BepInPlugin>().FirstOrDefault()
                ?? throw new InvalidOperationException($"{GetType().FullName} has no [BepInPlugin]");
            if (!Chainloader.PluginInfos.TryGetValue(meta.GUID, out var info) || info == null)
                Chainloader.PluginInfos[meta.GUID] = info = new PluginInfo { Metadata = meta };
            info.Metadata ??= meta;
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}
