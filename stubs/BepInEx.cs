// Stand-in for BepInEx 5, the plug-in loader: the plug-in base class, its attribute and its paths.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx;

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

public static class Paths
{
    /// <summary>BepInEx/config under the game folder, which is the current folder.</summary>
    public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
}

/// <summary>A plug-in gets its config file (config/GUID.cfg) and a log source named after it.</summary>
public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        // Unlike BepInEx, the source is not added to Logger.Sources.
        Logger = new ManualLogSource(info.Name);
    }

    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
}
