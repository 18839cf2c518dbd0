/*
 * Two Harmony prefixes on the stations' UseItem take over when the local player uses food at a
 * matching station, and Recook.Apply does the upgrade. Each prefix returns true, so vanilla
 * UseItem runs, until it knows the station fits the food. After that it sets __result to true and
 * returns false, which skips the vanilla method. Apply then swaps the item for a clone at the
 * player's tier.
 */
using HarmonyLib;

namespace CookingPerks.Patches;

/// <summary>
/// Using cooked food on the station that makes it upgrades the whole stack to
/// the player's current cooking tier. Food already at or above that tier is
/// left as it is.
/// </summary>
internal static class Recook
{
    /// <summary>
    /// Both config toggles must be on, the user must be the local player and the item must be food.
    /// </summary>
    public static bool Allowed(Humanoid user, ItemDrop.ItemData item)
    {
        return ModConfig.Enabled.Value && ModConfig.AllowRecook.Value
            && user != null && user == Player.m_localPlayer
            && CookingMath.IsFood(item);
    }

    public static void Apply(Player player, ItemDrop.ItemData item)
    {
        int playerTier = CookingMath.Tier(player);
        int itemTier = CookingMath.TierOf(item);
        var name = Localization.instance.Localize(item.m_shared.m_name);

        // With player tier 2, food at quality 2 (tier 1) is upgraded to quality 3, while food at
        // quality 3 or higher only gets this message.
        if (itemTier >= playerTier)
        {
            string hint = playerTier < CookingMath.MaxTier
                ? $" Reach Cooking {CookingMath.NextTierLevel(playerTier)} to improve it."
                : "";
            player.Message(MessageHud.MessageType.Center, name + " is already cooked at your best." + hint);
            return;
        }

        var inv = player.GetInventory();
        // If the item has already left the inventory, nothing changes and no message is shown.
        if (!inv.ContainsItem(item)) return;

        // The clone keeps the stack size and differs only in quality, so the whole stack is
        // upgraded at once.
        var data = item.Clone();
        data.m_quality = CookingMath.QualityForTier(playerTier);
        inv.RemoveItem(item);
        FoodItems.AddOrDrop(player, data);

        if (ModConfig.ShowPerkMessages.Value)
            player.Message(MessageHud.MessageType.TopLeft,
            $"Recooked {data.m_stack} {name}: {CookingMath.Describe(playerTier)}", 0, data.GetIcon());
    }
}

[HarmonyPatch(typeof(CookingStation), nameof(CookingStation.UseItem))]
internal static class RecookAtCookingStationPatch
{
    private static bool Prefix(CookingStation __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
    {
        if (!Recook.Allowed(user, item)) return true;
        // A null from FoodItems.OutputPrefab means this station has no output for the item's
        // prefab, so vanilla handling continues.
        if (FoodItems.OutputPrefab(__instance, item.m_dropPrefab ? item.m_dropPrefab.name : null) == null) return true;

        var player = (Player)user;
        // The use counts as handled even when the fire is out, so vanilla never sees this food.
        __result = true;

        if (!__instance.IsFireLit())
        {
            player.Message(MessageHud.MessageType.Center, "The fire needs to be lit to recook food.");
            return false;
        }

        Recook.Apply(player, item);
        return false;
    }
}

/// <summary>
/// Recook at a crafting station when it is the station the food's recipe uses.
/// </summary>
[HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.UseItem))]
internal static class RecookAtCraftingStationPatch
{
    private static bool Prefix(CraftingStation __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
    {
        if (!Recook.Allowed(user, item)) return true;

        var recipe = ObjectDB.instance.GetRecipe(item);
        // Stations are matched by m_name, not by instance.
        if (recipe == null || recipe.m_craftingStation == null || recipe.m_craftingStation.m_name != __instance.m_name)
            return true;

        var player = (Player)user;
        __result = true;

        // CheckUsable shows its own message when the station is unusable, and vanilla is skipped
        // in that case too.
        if (!__instance.CheckUsable(player, showMessage: true)) return false;

        Recook.Apply(player, item);
        return false;
    }
}
