// Stand-in for BepInEx 5's plugin side: BepInPlugin, BaseUnityPlugin (its Config at Paths.ConfigPath/<GUID>.cfg,
// its Logger named after the plugin), Paths, ManualLogSource, and HarmonyX's Harmony.UnpatchSelf, which BepInEx
// ships and which hands on to Lib.Harmony's UnpatchAll for the instance's own id.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }

        public string Name { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = this.GetType().GetCustomAttribute<BepInPlugin>();
            this.Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            this.Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogError(object data)
        {
            Console.WriteLine("[Error  :" + this.sourceName + "] " + data);
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
