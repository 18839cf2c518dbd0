/*
 * Wraps BepInEx config entries so that a client can follow a server's values. Bind must run before
 * anything else here: each Float or Bool call binds an entry, wraps it, and appends it to Synced.
 * Serialize writes every wrapper's local value in that order, and ApplyFromServer reads them back
 * in the same order into overrides. ClearServerOverrides drops those overrides again. The two
 * client-only entries stay plain ConfigEntry values, so they are never sent or overridden.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace CookingPerks;

/// <summary>
/// A config value with a server override: every read goes through the
/// override, so on a client the server's value wins while connected, and on
/// a server (or where nothing arrives) the local config value is read directly.
/// </summary>
internal abstract class SyncedValue
{
    /// <summary>
    /// Write and Read must handle the same type in the same order, since the package carries no
    /// keys, only positions.
    /// </summary>
    internal abstract void Write(ZPackage pkg);
    internal abstract void Read(ZPackage pkg);
    internal abstract void ClearOverride();
}

internal sealed class SyncedFloat : SyncedValue
{
    private readonly ConfigEntry<float> _entry;
    private float? _override;

    public SyncedFloat(ConfigEntry<float> entry) => _entry = entry;
    /// <summary>
    /// While an override is set it hides the local entry completely; editing the local config has
    /// no effect until ClearOverride runs.
    /// </summary>
    public float Value => _override ?? _entry.Value;

    /// <summary>
    /// Sends the local entry and never the override, so a host always sends its own file's value.
    /// </summary>
    internal override void Write(ZPackage pkg) => pkg.Write(_entry.Value);
    /// <summary>
    /// ReadSingle matches the float written by Write.
    /// </summary>
    internal override void Read(ZPackage pkg) => _override = pkg.ReadSingle();
    internal override void ClearOverride() => _override = null;
}

internal sealed class SyncedBool : SyncedValue
{
    private readonly ConfigEntry<bool> _entry;
    private bool? _override;

    public SyncedBool(ConfigEntry<bool> entry) => _entry = entry;
    public bool Value => _override ?? _entry.Value;

    internal override void Write(ZPackage pkg) => pkg.Write(_entry.Value);
    /// <summary>
    /// ReadBool matches the bool written by Write.
    /// </summary>
    internal override void Read(ZPackage pkg) => _override = pkg.ReadBool();
    internal override void ClearOverride() => _override = null;
}

internal static class ModConfig
{
    public static SyncedBool Enabled;

    /// <summary>
    /// CookingMath divides by this value; with the default of 25, MaxTier is floor(100 / 25) = 4.
    /// </summary>
    public static SyncedFloat LevelsPerTier;
    public static SyncedFloat CalorieBonusPerTier;
    public static SyncedFloat QualityBonusPerTier;
    public static SyncedFloat EitrFoodCalorieBonus;
    public static SyncedBool AllowRecook;

    public static SyncedFloat BaseMetabolism;
    public static SyncedFloat CaloriesPerHealthRegen;
    public static SyncedFloat CaloriesPerStaminaRegen;
    public static SyncedFloat CaloriesPerEitrRegen;
    /// <summary>
    /// FoodBurn pays debt at up to dt * (this - metabolism rate) per food; with 2 and a rate of 1,
    /// one second pays at most 1 calorie of debt.
    /// </summary>
    public static SyncedFloat MaxCaloriesPerSecond;

    public static SyncedFloat RestedReduction;
    public static SyncedFloat RestingReduction;
    public static SyncedFloat ShelteredReduction;
    /// <summary>
    /// With each comfort entry at its 0.25 maximum, the sum can reach 1.0, but CookingMath caps the
    /// total reduction at 0.5.
    /// </summary>
    public static SyncedFloat AllThreeBonusReduction;

    /// <summary>
    /// Read directly as a ConfigEntry, so each player's own setting applies even when connected.
    /// </summary>
    public static ConfigEntry<bool> ShowCaloriesOnHud;
    public static ConfigEntry<bool> ShowPerkMessages;

    // Every [Server synced] value, in bind order (also the wire layout).
    private static readonly List<SyncedValue> Synced = new List<SyncedValue>();

    /// <summary>
    /// True only after ApplyFromServer has accepted a package, and false again after
    /// ClearServerOverrides.
    /// </summary>
    public static bool IsServerControlled { get; private set; }

    /// <summary>
    /// The order of the Float and Bool calls below is the wire layout, so moving or inserting one
    /// shifts every later value on the other side.
    /// </summary>
    public static void Bind(ConfigFile cfg)
    {
        Enabled = Bool(cfg, "1 - General", "Enabled", true,
            "Master switch for all cooking perks and food changes.");

        LevelsPerTier = Float(cfg, "2 - Perks", "LevelsPerTier", 25f,
            "Cooking levels per perk tier. Perks only increase when you reach a new tier (25, 50, 75, 100 by default).", 1f, 100f);
        CalorieBonusPerTier = Float(cfg, "2 - Perks", "CalorieBonusPerTier", 0.05f,
            "Extra calories per tier the food was cooked at (0.05 = +5% per tier, +20% at level 100). Balanced so a level-100 cook's food lasts about as long as vanilla in typical play.", 0f, 0.25f);
        QualityBonusPerTier = Float(cfg, "2 - Perks", "QualityBonusPerTier", 0.03f,
            "Extra health/stamina/eitr per tier the food was cooked at (0.03 = +3% per tier, +12% at level 100).", 0f, 0.15f);
        EitrFoodCalorieBonus = Float(cfg, "2 - Perks", "EitrFoodCalorieBonus", 0.10f,
            "Extra calories for any food that gives eitr, at every tier, added on top of the tier bonus (0.10 = +10%). Eitr foods pay the whole eitr regen cost alone, so this keeps a caster's eitr food lasting about as long as their other food.", 0f, 0.5f);
        AllowRecook = Bool(cfg, "2 - Perks", "AllowRecook", true,
            "Use cooked food on the station that makes it (spit/grill/oven/cauldron) to upgrade the whole stack to your current tier.");

        BaseMetabolism = Float(cfg, "3 - Calories", "BaseMetabolism", 1f,
            "Calories each food burns per second just from being alive, before any activity. A food's calories equal its vanilla duration in seconds, so 1.0 means an idle player matches vanilla.", 0.5f, 1.5f);
        CaloriesPerHealthRegen = Float(cfg, "3 - Calories", "CaloriesPerHealthRegen", 0.5f,
            "Calories burned per point of health regenerated from food, split across foods that give health.", 0f, 2f);
        CaloriesPerStaminaRegen = Float(cfg, "3 - Calories", "CaloriesPerStaminaRegen", 0.13f,
            "Calories burned per point of stamina regenerated, split across foods that give stamina. Stamina regen replaces stamina you spent, so this is the calorie cost of exertion.", 0f, 1f);
        CaloriesPerEitrRegen = Float(cfg, "3 - Calories", "CaloriesPerEitrRegen", 0.06f,
            "Calories burned per point of eitr regenerated, split across foods that give eitr.", 0f, 1f);
        MaxCaloriesPerSecond = Float(cfg, "3 - Calories", "MaxCaloriesPerSecond", 2f,
            "Hard cap on how fast one food can burn calories, base metabolism included. Activity cost above the cap is deferred and paid once your bars are full again (up to 60 calories per food), so it is never lost or doubled.", 1f, 4f);

        RestedReduction = Float(cfg, "4 - Comfort", "RestedReduction", 0.05f,
            "Lower calorie usage while you have the Rested buff (0.05 = 5% less). Applies to resting burn and activity.", 0f, 0.25f);
        RestingReduction = Float(cfg, "4 - Comfort", "RestingReduction", 0.10f,
            "Lower calorie usage while you have the Resting buff (sitting by a fire in shelter).", 0f, 0.25f);
        ShelteredReduction = Float(cfg, "4 - Comfort", "ShelteredReduction", 0.05f,
            "Lower calorie usage while you have the Sheltered buff.", 0f, 0.25f);
        AllThreeBonusReduction = Float(cfg, "4 - Comfort", "AllThreeBonusReduction", 0.10f,
            "Extra reduction when Rested, Resting and Sheltered are all active at once, on top of the three above (defaults: 5% + 10% + 5% + 10% = 30% less). The total is capped at 50%.", 0f, 0.25f);

        // Client-only: HUD text and chat messages, never synced.
        ShowCaloriesOnHud = cfg.Bind("5 - Client", "ShowCaloriesOnHud", true,
            "Show calories left under each food icon instead of vanilla's time left. Not synced.");
        ShowPerkMessages = cfg.Bind("5 - Client", "ShowPerkMessages", true,
            "Show messages for recooking and perk tier milestones. Not synced.");

        // On a server, push config changes to every client.
        cfg.SettingChanged += (_, _) => ConfigSync.BroadcastToClients();
    }

    /// <summary>
    /// Layout: the mod version string, the count of synced values, then each value in bind order.
    /// </summary>
    public static ZPackage Serialize()
    {
        var pkg = new ZPackage();
        pkg.Write(CookingPerksPlugin.ModVersion);
        pkg.Write(Synced.Count);
        foreach (var value in Synced) value.Write(pkg);
        return pkg;
    }

    public static void ApplyFromServer(ZPackage pkg)
    {
        // The version is only used in log text; only the count decides whether the package is
        // accepted.
        var version = pkg.ReadString();
        int count = pkg.ReadInt();
        // The count check catches a changed number of settings, but not a reordering that keeps
        // the count the same.
        if (count != Synced.Count)
        {
            CookingPerksPlugin.Log.LogWarning(
                $"Server runs {CookingPerksPlugin.ModName} {version} with {count} settings, " +
                $"client {CookingPerksPlugin.ModVersion} has {Synced.Count}. Ignoring server config; update the mod.");
            // Returns before any Read, so the client keeps whatever overrides it had, normally
            // none since they are cleared on connect.
            return;
        }
        // Reads each value in bind order, matching the order Serialize wrote them.
        foreach (var value in Synced) value.Read(pkg);
        IsServerControlled = true;
        CookingPerksPlugin.Log.LogInfo($"Applied config from server ({version}).");
    }

    /// <summary>Back to the local config, on connect and on disconnect.</summary>
    public static void ClearServerOverrides()
    {
        // Resets every value back to its local config entry.
        foreach (var value in Synced) value.ClearOverride();
        IsServerControlled = false;
    }

    private static SyncedFloat Float(ConfigFile cfg, string section, string key, float def, string desc, float min, float max)
    {
        // The description gets a " [Server synced]" suffix, and BepInEx keeps the value within min
        // to max.
        var v = new SyncedFloat(cfg.Bind(section, key, def, new ConfigDescription(
            desc + " [Server synced]", new AcceptableValueRange<float>(min, max))));
        // Adding the value here fixes its position in the package.
        Synced.Add(v);
        return v;
    }

    private static SyncedBool Bool(ConfigFile cfg, string section, string key, bool def, string desc)
    {
        // Bools take no range, only the description with its suffix.
        var v = new SyncedBool(cfg.Bind(section, key, def, desc + " [Server synced]"));
        Synced.Add(v);
        return v;
    }
}
