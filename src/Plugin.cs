/*
 * Awake binds the config, applies every Harmony patch in the assembly and starts watching the
 * config file. A change on disk sets a flag, and Update then reloads the config on the main
 * thread. OnDestroy disposes the watcher and removes the patches.
 */
using System.IO;
using BepInEx;
using HarmonyLib;
using BepInEx.Logging;

namespace CookingPerks;

[BepInPlugin(ModGuid, ModName, ModVersion)]
public class CookingPerksPlugin : BaseUnityPlugin
{
    public const string ModGuid = "com.cookingperks.valheim";
    public const string ModName = "CookingPerks";
    public const string ModVersion = "1.2.0";

    internal static ManualLogSource Log;

    private Harmony _harmony;
    private FileSystemWatcher _watcher;
    /// <summary>
    /// It is written by the watcher's thread and read in Update, hence volatile.
    /// </summary>
    private volatile bool _reloadRequested;

    private void Awake()
    {
        Log = Logger;
        ModConfig.Bind(Config);
        _harmony = new Harmony(ModGuid);
        _harmony.PatchAll(typeof(CookingPerksPlugin).Assembly);
        WatchConfigFile();
        Log.LogInfo($"{ModName} {ModVersion} loaded.");
    }

    private void Update()
    {
        if (!_reloadRequested) return;
        // The flag is cleared before Reload, so a write during the reload requests another reload.
        _reloadRequested = false;
        Config.Reload();
        Log.LogInfo("Config reloaded from disk.");
    }

    private void WatchConfigFile()
    {
        // Watch the config file and reload on the next frame
        // (the watcher callback runs off the main thread).
        _watcher = new FileSystemWatcher(Paths.ConfigPath, Path.GetFileName(Config.ConfigFilePath))
        {
            NotifyFilter = NotifyFilters.LastWrite,
            IncludeSubdirectories = false
        };
        // Several Changed events between frames lead to only one reload.
        _watcher.Changed += (_, _) => _reloadRequested = true;
        _watcher.EnableRaisingEvents = true;
    }

    void OnDestroy()
    {
        _watcher?.Dispose();
        _harmony?.UnpatchSelf();
    }
}
