/*
 * Runs cooking tests on the shared example world. Food crafted at the cauldron or taken from the
 * grill gets the cook's tier as its quality. Food already cooked can be recooked at the grill or
 * the cauldron. The tests also check the messages for an unlit fire, a tier already reached and
 * the plug-in switched off.
 */
using System.Linq;
using CookingPerks.Example;
using UnityEngine;
using Xunit;

namespace CookingPerks.Tests;

public class CookingTests : GameTest
{
    [Fact]
    public void CraftedFoodComesOutAtTheCraftersTier()
    {
        var player = Game.NewPlayer(60f);
        Game.Craft(player, Game.Porridge);
        Assert.Equal(3, Single(player).m_quality);
    }

    [Fact]
    public void GrilledFoodPickedUpWithinTenSecondsIsStampedAtTheCooksTier()
    {
        var cook = Game.NewPlayer(60f);
        var raw = Game.Give(cook, Game.RawMeat, 2);
        // Two uses put both pieces of raw meat on the grill, and 26 seconds passes the
        // conversion's 25-second cook time.
        Game.Grill.UseItem(cook, raw);
        Game.Grill.UseItem(cook, raw);
        Game.Run(26f);
        // The first piece is picked up at once and the second after 11 seconds, past the
        // ten-second window, so the second comes out at quality 1.
        Assert.Equal((true, 3), TakeFromGrill(cook, 0f));
        Assert.Equal((true, 1), TakeFromGrill(cook, 11f));
    }

    [Fact]
    public void AFailedPickupPutsTheQualityBackToOne()
    {
        var cook = Game.NewPlayer(60f);
        // With 32 full stacks of coal the pickup fails, as asserted; the raw meat is a clone that
        // never enters the inventory.
        for (int i = 0; i < 32; i++) Game.Give(cook, Game.Coal, 20);
        Game.Grill.UseItem(cook, Game.RawMeat.m_itemData.Clone());
        Game.Run(26f);
        Assert.Equal((false, 1), TakeFromGrill(cook, 0f));
    }

    private static (bool, int) TakeFromGrill(Player player, float after)
    {
        // Interact asks the grill to hand a piece over, and the newest ItemDrop instance is taken
        // as the one dropped. The after argument is the number of game seconds run before the
        // pickup.
        Game.Grill.Interact(player, false, false);
        Game.Run(after);
        var drop = ItemDrop.s_instances.Last();
        return (player.Pickup(drop.gameObject, true, false), drop.m_itemData.m_quality);
    }

    [Fact]
    public void RecookAtTheGrillUpgradesTheWholeStack()
    {
        var chef = Game.NewPlayer(80f);
        // At Cooking 80 the whole stack of 5 is raised to quality 4 in one use.
        Assert.True(Game.Grill.UseItem(chef, Game.Give(chef, Game.CookedMeat, 5)));
        Assert.Equal((5, 4), (Single(chef).m_stack, Single(chef).m_quality));
        Assert.StartsWith("TopLeft: Recooked 5 Cooked meat: tier 3/4", LastMessage);
    }

    [Fact]
    public void RecookAtTheGrillAnswersAnUnlitFireAndFoodAtTheBestTier()
    {
        var chef = Game.NewPlayer(30f);
        var meat = Game.Give(chef, Game.CookedMeat, 5, 2);
        Game.Grill.UseItem(chef, meat);
        // At Cooking 30 quality 2 is the best tier, so the message names the next level to reach.
        Assert.Equal("Center: Cooked meat is already cooked at your best. Reach Cooking 50 to improve it.", LastMessage);
        chef.m_skills.m_skillData[Skills.SkillType.Cooking] = 80f;
        // The fire goes out only for this call and is lit again at once, because every test shares
        // the grill.
        Game.Grill.m_haveFire = false;
        Game.Grill.UseItem(chef, meat);
        Game.Grill.m_haveFire = true;
        Assert.Equal("Center: The fire needs to be lit to recook food.", LastMessage);
        Assert.Equal(2, meat.m_quality);
    }

    [Fact]
    public void RecookAtTheCauldronUpgradesItsOwnFoodWhenUsable()
    {
        var chef = Game.NewPlayer(80f);
        var porridge = Game.Give(chef, Game.Porridge, 3);
        // A station named other than the cauldron refuses the porridge.
        var oven = new GameObject("piece_oven").AddComponent<CraftingStation>();
        oven.m_name = "$piece_oven";
        Assert.False(oven.UseItem(chef, porridge));
        Game.Cauldron.m_haveFire = false;
        Game.Cauldron.UseItem(chef, porridge);
        Game.Cauldron.m_haveFire = true;
        // Requires fire is the text that Game.Start registered for msg_needfire.
        Assert.Equal("Center: Requires fire", LastMessage);
        Assert.Equal(1, porridge.m_quality);
        Assert.True(Game.Cauldron.UseItem(chef, porridge));
        Assert.Equal((3, 4), (Single(chef).m_stack, Single(chef).m_quality));
    }

    [Fact]
    public void WithAllowRecookOrEnabledOffTheGameIsAsItWas()
    {
        var player = Game.NewPlayer(80f);
        var meat = Game.Give(player, Game.CookedMeat, 5);
        // Each setting is switched back on before the asserts, so a failing assert does not leave
        // later tests with it off.
        Set("AllowRecook", false);
        Assert.False(Game.Grill.UseItem(player, meat));
        Set("AllowRecook", true);
        Set("Enabled", false);
        Assert.False(Game.Grill.UseItem(player, meat));
        Game.Craft(player, Game.Porridge);
        player.EatFood(player.GetInventory().GetAllItems().Last());
        Game.Run(1f);
        Set("Enabled", true);
        Assert.All(player.GetInventory().GetAllItems(), item => Assert.Equal(1, item.m_quality));
        // 1799 is the porridge's burn time of 1800 less the one second run, with no tier calories
        // applied.
        Assert.Equal(1799f, player.m_foods.Single().m_time);
    }
}
