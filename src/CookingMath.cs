using UnityEngine;

namespace CookingPerks;

/// <summary>
/// Tier math on top of the vanilla cooking skill. A tier is worth LevelsPerTier
/// cooking levels. A food item's tier is stored in its quality (tier + 1).
/// </summary>
internal static class CookingMath
{
    /// <summary>Cap on the combined comfort reduction of calorie usage.</summary>
    private const float MaxComfortReduction = 0.5f;

    public static int MaxTier => Mathf.Max(1, Mathf.FloorToInt(100f / ModConfig.LevelsPerTier.Value));

    public static float Level(Player player)
    {
        return player == null ? 0f : player.GetSkillLevel(Skills.SkillType.Cooking);
    }

    public static int Tier(Player player)
    {
        return Mathf.Clamp(Mathf.FloorToInt(Level(player) / ModConfig.LevelsPerTier.Value), 0, MaxTier);
    }

    public static int NextTierLevel(int tier)
    {
        return Mathf.CeilToInt((tier + 1) * ModConfig.LevelsPerTier.Value);
    }

    public static int TierOf(ItemDrop.ItemData item)
    {
        return item == null ? 0 : Mathf.Clamp(item.m_quality - 1, 0, MaxTier);
    }

    public static int QualityForTier(int tier)
    {
        return tier + 1;
    }

    public static float CalorieMultiplier(int tier)
    {
        return 1f + tier * ModConfig.CalorieBonusPerTier.Value;
    }

    // Per food, for the calorie burn math: an eitr food pays the whole eitr regen
    // cost alone, so its extra EitrFoodCalorieBonus gets added on top of the tier bonus.
    public static float CalorieMultiplier(ItemDrop.ItemData item)
    {
        return CalorieMultiplier(TierOf(item)) + (IsEitrFood(item) ? ModConfig.EitrFoodCalorieBonus.Value : 0f);
    }

    public static float Calories(ItemDrop.ItemData item)
    {
        return item.m_shared.m_foodBurnTime * CalorieMultiplier(item);
    }

    /// <summary>
    /// Multiplier on calorie usage from the Rested, Resting and Sheltered buffs,
    /// with an extra reduction when all three are active, capped at MaxComfortReduction.
    /// </summary>
    public static float CalorieUsageMultiplier(Player player)
    {
        var seMan = player.GetSEMan();
        var rested = seMan.HaveStatusEffect(SEMan.s_statusEffectRested);
        var resting = seMan.HaveStatusEffect(SEMan.s_statusEffectResting);
        var sheltered = seMan.HaveStatusEffect(SEMan.s_statusEffectShelter);

        float reduction = 0f;
        if (rested) reduction += ModConfig.RestedReduction.Value;
        if (resting) reduction += ModConfig.RestingReduction.Value;
        if (sheltered) reduction += ModConfig.ShelteredReduction.Value;
        if (rested && resting && sheltered) reduction += ModConfig.AllThreeBonusReduction.Value;

        return 1f - Mathf.Min(reduction, MaxComfortReduction);
    }

    public static string FormatCalories(float calories)
    {
        calories = Mathf.Max(0f, calories);
        if (calories >= 10000f) return $"{calories / 1000f:0}k";
        if (calories >= 1000f) return $"{calories / 1000f:0.0}k";
        return Mathf.CeilToInt(calories).ToString();
    }

    public static bool IsEitrFood(ItemDrop.ItemData item)
    {
        return item != null && item.m_shared.m_foodEitr > 0f;
    }

    public static float QualityMultiplier(int tier)
    {
        return 1f + tier * ModConfig.QualityBonusPerTier.Value;
    }

    public static bool IsFood(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        var shared = item.m_shared;
        return shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f;
    }

    /// <summary>Tier text for messages, e.g. "tier 2/4 (+10% calories, +6% health/stamina/eitr)".</summary>
    public static string Describe(int tier)
    {
        return $"tier {tier}/{MaxTier} (+{CalorieMultiplier(tier) - 1f:P0} calories, +{QualityMultiplier(tier) - 1f:P0} health/stamina/eitr)";
    }
}
