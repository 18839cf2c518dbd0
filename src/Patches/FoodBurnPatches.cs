using HarmonyLib;

namespace CookingPerks.Patches;

/// <summary>
/// Eaten food starts with its tier's calories (its burn time times the
/// calorie multiplier) and no debt, when first eaten and when refreshed.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.EatFood))]
internal static class StartFoodCaloriesPatch
{
    private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
    {
        if (!__result || !ModConfig.Enabled.Value) return;

        var food = __instance.m_foods.Find(f => f.m_item.m_shared.m_name == item.m_shared.m_name);
        food.m_time = CookingMath.Calories(item);
        FoodBurn.ResetFood(food);
    }
}

/// <summary>
/// Each food update of the local player: the health it healed is regen,
/// then the burn step and the tier milestones.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
internal static class BurnFoodPatch
{
    private static void Prefix(Player __instance, out float __state) => __state = __instance.GetHealth();

    private static void Postfix(Player __instance, float dt, float __state)
    {
        if (!ModConfig.Enabled.Value || __instance != Player.m_localPlayer) return;

        float healed = __instance.GetHealth() - __state;
        if (healed > 0f) FoodBurn.OnHealthRegen(__instance, healed);
        FoodBurn.Tick(__instance, dt);
        PerkMilestones.Tick(__instance, dt);
    }
}

/// <summary>Stamina and eitr regenerated in a stats update add calorie debt.</summary>
[HarmonyPatch(typeof(Player), nameof(Player.UpdateStats))]
internal static class RegenDebtPatch
{
    private static void Prefix(Player __instance, out (float Stamina, float Eitr) __state)
        => __state = (__instance.GetStamina(), __instance.GetEitr());

    private static void Postfix(Player __instance, (float Stamina, float Eitr) __state)
    {
        if (!ModConfig.Enabled.Value) return;

        float stamina = __instance.GetStamina() - __state.Stamina;
        float eitr = __instance.GetEitr() - __state.Eitr;
        if (stamina > 0f) FoodBurn.OnStaminaRegen(__instance, stamina);
        if (eitr > 0f) FoodBurn.OnEitrRegen(__instance, eitr);
    }
}

/// <summary>Calories left under each food icon instead of vanilla's time left.</summary>
[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateFood))]
internal static class CaloriesOnHudPatch
{
    private static void Postfix(Hud __instance, Player player)
    {
        if (!ModConfig.Enabled.Value || !ModConfig.ShowCaloriesOnHud.Value) return;

        for (int i = 0; i < player.m_foods.Count && i < __instance.m_foodTime.Length; i++)
            __instance.m_foodTime[i].text = CookingMath.FormatCalories(FoodBurn.CaloriesLeft(player.m_foods[i]));
    }
}
