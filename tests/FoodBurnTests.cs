/*
 * Checks how food calories work. Eating sets a food's calories by its tier, and regenerated
 * health, stamina and eitr become debt that burns off with time. Comfort effects lower calorie
 * usage, and the HUD shows calories left. A new tier is announced only once.
 */
using System.Linq;
using CookingPerks.Example;
using Xunit;

namespace CookingPerks.Tests;

public class FoodBurnTests : GameTest
{
    [Fact]
    public void EatenFoodGetsItsTiersCaloriesAndBurnsThemWithRegen()
    {
        var eater = Game.NewPlayer(80f);
        eater.EatFood(Game.Give(eater, Game.Porridge, 1, 4));
        var food = eater.m_foods.Single();
        Assert.Equal(2250f, food.m_time);
        // The spent stamina regenerates during the following minute, adding debt on top of the
        // time burned.
        eater.UseStamina(50f);
        Game.Run(60f);
        Assert.InRange(food.m_time, 2150f, 2170f);
        Assert.Equal(27f * 1.09f, food.m_health, 3);
    }

    [Fact]
    public void RegenDebtIsSplitByShareDeferredUnderTheBurnCapAndCappedAt60()
    {
        var player = Game.NewPlayer(0f);
        var big = new Player.Food { m_item = Game.CookedMeat.m_itemData, m_time = 1000f, m_health = 30f };
        var small = new Player.Food { m_item = Game.CookedMeat.m_itemData, m_time = 1000f, m_health = 10f };
        player.m_foods.AddRange(new[] { big, small });
        // The 40 healed is split 15 to 5, in proportion to the foods' health of 30 and 10.
        FoodBurn.OnHealthRegen(player, 40f);
        Assert.Equal((985f, 995f), (FoodBurn.CaloriesLeft(big), FoodBurn.CaloriesLeft(small)));
        FoodBurn.Tick(player, 1f);
        // A tick burns one second of m_time but leaves the debt standing, so the calories left
        // stay at 985.
        Assert.Equal((999f, 985f), (big.m_time, FoodBurn.CaloriesLeft(big)));
        FoodBurn.OnHealthRegen(player, 400f);
        FoodBurn.Tick(player, 1f);
        // After 400 healed and a second tick, at most 60 of debt is charged against the remaining
        // 998.
        Assert.Equal(998f - 60f, FoodBurn.CaloriesLeft(big));
    }

    [Fact]
    public void ComfortCutsCalorieUsageByAtMostHalf()
    {
        var player = Game.NewPlayer(0f);
        foreach (var effect in new[] { SEMan.s_statusEffectRested, SEMan.s_statusEffectResting, SEMan.s_statusEffectShelter })
            player.GetSEMan().AddStatusEffect(effect);
        // Rested, resting and shelter at the default reductions give 0.7. Raising both reductions
        // to 0.25 is expected to stop at the 0.5 floor, and the defaults are then restored for
        // later tests.
        Assert.Equal(0.7f, CookingMath.CalorieUsageMultiplier(player), 5);
        Set("AllThreeBonusReduction", 0.25);
        Set("RestingReduction", 0.25);
        Assert.Equal(0.5f, CookingMath.CalorieUsageMultiplier(player));
        Set("AllThreeBonusReduction", 0.1);
        Set("RestingReduction", 0.1);
    }

    [Fact]
    public void TheHudShowsCaloriesLeftOrVanillasTimeLeftWhenOff()
    {
        var eater = Game.NewPlayer(80f);
        eater.EatFood(Game.Give(eater, Game.Porridge, 1, 4));
        // One frame lets Hud.UpdateFood write the text under the current setting.
        Game.Run(0.1f);
        Assert.Equal("2.3k", Game.Hud.m_foodTime[0].text);
        Set("ShowCaloriesOnHud", false);
        Game.Run(0.1f);
        Set("ShowCaloriesOnHud", true);
        Assert.Equal("38m", Game.Hud.m_foodTime[0].text);
    }

    [Fact]
    public void ANewTierIsAnnouncedOnceNotAtTheFirstSampleAndNoPerkMessageWhenOff()
    {
        var player = Game.NewPlayer(55f);
        int shown = MessageHud.s_shown.Count;
        // Two seconds at Cooking 55 give the milestone its first sample, which announces nothing;
        // the raise to 80 then brings exactly one message.
        Game.Run(2f);
        player.m_skills.m_skillData[Skills.SkillType.Cooking] = 80f;
        Game.Run(3f);
        Assert.StartsWith("Center: Cooking perks improved: tier 3/4", Assert.Single(MessageHud.s_shown.Skip(shown)));
        Set("ShowPerkMessages", false);
        player.m_skills.m_skillData[Skills.SkillType.Cooking] = 100f;
        Game.Run(2f);
        // With messages off, neither the raise to 100 nor the recook to quality 5 adds a message,
        // so the count grows only by the earlier one.
        Game.Grill.UseItem(player, Game.Give(player, Game.CookedMeat));
        Set("ShowPerkMessages", true);
        Assert.Equal(5, Single(player).m_quality);
        Assert.Equal(shown + 1, MessageHud.s_shown.Count);
    }
}
