using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CookingPerks;

/// <summary>
/// Rebalances food burn. A food's calories are its remaining duration in
/// seconds. Regen adds calorie debt, spread over the foods in proportion to
/// the stat each gives; each tick burns base metabolism on top of vanilla's
/// drain and pays off debt up to the per-second burn cap. Debt per food is
/// capped at MaxDebtCalories. Food stats are scaled by the food's tier.
/// </summary>
internal static class FoodBurn
{
    /// <summary>
    /// Per-food bookkeeping that lives beside the vanilla food entry and is never written back to
    /// it.
    /// </summary>
    private sealed class State
    {
        public float CalorieDebt;
        public float BaseHealth, BaseStamina, BaseEitr;

        // The stats last written here: a value that differs from this was
        // changed by vanilla and becomes the new base.
        public float WrittenHealth = float.NaN, WrittenStamina = float.NaN, WrittenEitr = float.NaN;
    }

    /// <summary>
    /// Keyed by the food instance, so a state goes away with its food and a new food entry starts
    /// with zero debt and NaN written stats.
    /// </summary>
    private static readonly ConditionalWeakTable<Player.Food, State> States =
        new ConditionalWeakTable<Player.Food, State>();

    /// <summary>Cap on the deferred calorie debt per food.</summary>
    private const float MaxDebtCalories = 60f;

    /// <summary>
    /// Kept in fields so every regen call reuses the same delegate.
    /// </summary>
    private static readonly Func<Player.Food, float> HealthShare = f => f.m_health;
    private static readonly Func<Player.Food, float> StaminaShare = f => f.m_stamina;
    private static readonly Func<Player.Food, float> EitrShare = f => f.m_eitr;

    // Regen costs calories, cut by comfort (rested, resting, sheltered) and
    // spread across the foods that give the regenerated stat.
    public static void OnHealthRegen(Player player, float amount)
        => AddDebt(player.m_foods, amount * ModConfig.CaloriesPerHealthRegen.Value * CookingMath.CalorieUsageMultiplier(player), HealthShare);

    public static void OnStaminaRegen(Player player, float amount)
        => AddDebt(player.m_foods, amount * ModConfig.CaloriesPerStaminaRegen.Value * CookingMath.CalorieUsageMultiplier(player), StaminaShare);

    public static void OnEitrRegen(Player player, float amount)
        => AddDebt(player.m_foods, amount * ModConfig.CaloriesPerEitrRegen.Value * CookingMath.CalorieUsageMultiplier(player), EitrShare);

    /// <summary>The food's remaining calories: its duration less deferred regen burn.</summary>
    public static float CaloriesLeft(Player.Food food)
    {
        // Debt is only subtracted here, not from m_time, so the shown calories drop at once while
        // the real burn waits for the cap.
        return Mathf.Max(0f, food.m_time - States.GetOrCreateValue(food).CalorieDebt);
    }

    /// <summary>Clears the food's pending calorie debt.</summary>
    public static void ResetFood(Player.Food food)
    {
        States.GetOrCreateValue(food).CalorieDebt = 0f;
    }

    /// <summary>One burn step: base metabolism on top of vanilla's drain, with debt paid up to the burn cap.</summary>
    public static void Tick(Player player, float dt)
    {
        // Calorie usage multiplier lowers this rate with comfort, so comfort also slows the idle
        // burn.
        float rate = ModConfig.BaseMetabolism.Value * CookingMath.CalorieUsageMultiplier(player);
        // Vanilla drained one calorie per second while alive; the rest is metabolism.
        float metabolism = dt * (rate - 1f);
        // The hard cap on burn speed: debt above it stays deferred.
        float commit = Mathf.Max(0f, dt * (ModConfig.MaxCaloriesPerSecond.Value - rate));

        // Every food pays its own debt under the cap, so two foods can each burn up to the cap in
        // the same tick.
        foreach (var food in player.m_foods)
        {
            var state = States.GetOrCreateValue(food);
            // Pay what the cap allows and keep the rest, capped at MaxDebtCalories.
            float pay = Mathf.Min(state.CalorieDebt, commit);
            state.CalorieDebt = Mathf.Min(state.CalorieDebt - pay, MaxDebtCalories);
            // With a rate below 1, metabolism is negative and hands back part of vanilla's drain;
            // m_time never goes below zero.
            food.m_time = Mathf.Max(0f, food.m_time - metabolism - pay);
            // Runs every tick so the tier scaling is back right after vanilla rewrites the stats.
            ApplyQuality(food, state);
        }
    }

    // Scale the food's stats by its tier, re-basing whenever vanilla wrote new values.
    private static void ApplyQuality(Player.Food food, State state)
    {
        // Fresh states hold NaN, which never equals anything, so the first pass always takes
        // vanilla's values as the base.
        if (food.m_health != state.WrittenHealth
            || food.m_stamina != state.WrittenStamina
            || food.m_eitr != state.WrittenEitr)
        {
            state.BaseHealth = food.m_health;
            state.BaseStamina = food.m_stamina;
            state.BaseEitr = food.m_eitr;
        }

        float multiplier = CookingMath.QualityMultiplier(CookingMath.TierOf(food.m_item));
        // Records exactly what was written so the next pass can compare with exact equality.
        food.m_health = state.WrittenHealth = state.BaseHealth * multiplier;
        food.m_stamina = state.WrittenStamina = state.BaseStamina * multiplier;
        food.m_eitr = state.WrittenEitr = state.BaseEitr * multiplier;
    }

    /// <summary>
    /// Splits calories by each food's share of the stat, for example 8 calories over foods giving
    /// 30 and 10 health is 6 and 2.
    /// </summary>
    private static void AddDebt(List<Player.Food> foods, float calories, Func<Player.Food, float> share)
    {
        // Zero or negative cost adds nothing and never lowers debt.
        if (calories <= 0f || foods == null || foods.Count == 0) return;

        float total = 0f;
        foreach (var food in foods) total += Mathf.Max(0f, share(food));
        // When no food gives the stat, the cost is not charged to anyone.
        if (total <= 0f) return;

        foreach (var food in foods)
        {
            // Negative shares count as zero, so those foods take no debt and the weights still sum
            // to one.
            float weight = Mathf.Max(0f, share(food)) / total;
            if (weight > 0f)
                States.GetOrCreateValue(food).CalorieDebt += calories * weight;
        }
    }
}
