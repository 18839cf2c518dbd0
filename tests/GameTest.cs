/*
 * Gives every test class one shared game. The static constructor deletes any BepInEx folder under
 * the current folder and starts the example world once, so the config file is written fresh. The
 * assembly attribute turns off parallel runs, which this shared static state needs.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CookingPerks.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CookingPerks.Tests;

/// <summary>The game with the plug-in loaded once, as the example loads it, from a new config file.</summary>
public abstract class GameTest
{
    static GameTest()
    {
        if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        Game.Start();
    }

    protected static void Set(string key, object value)
    {
        // Writes the line and reloads at once, so the new value holds on return without waiting
        // for frames.
        Game.SetConfig(key, value);
        Game.Plugin.Config.Reload();
    }

    protected static string LastMessage => MessageHud.s_shown.Last();

    /// <summary>
    /// Fails unless the inventory holds exactly one item.
    /// </summary>
    protected static ItemDrop.ItemData Single(Player player) => Assert.Single(player.GetInventory().GetAllItems());
}

public class LoadTests : GameTest
{
    [Fact]
    public void LoadWritesEverySettingToTheConfigFile()
    {
        var text = File.ReadAllText("BepInEx/config/com.cookingperks.valheim.cfg");
        // Seventeen lines of the form key = value are expected in the newly written file.
        Assert.Equal(17, Regex.Matches(text, @"(?m)^\w+ = ").Count);
        Assert.Contains("[2 - Perks]", text);
        Assert.Contains("LevelsPerTier = 25", text);
    }

    [Fact]
    public void AnEditOfTheConfigFileIsReadOnTheNextFramesClamped()
    {
        // SetConfig alone does not reload, so frames driven by Until must pick up the edit; 5 is
        // expected to come back clamped to 0.15.
        Game.SetConfig("LevelsPerTier", 10);
        Game.SetConfig("QualityBonusPerTier", 5);
        Assert.True(Game.Until(() => ModConfig.LevelsPerTier.Value == 10f && ModConfig.QualityBonusPerTier.Value == 0.15f, 5f));
        // Set restores the defaults for later tests.
        Set("LevelsPerTier", 25);
        Set("QualityBonusPerTier", 0.03);
    }
}
