using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CookingPerks.Patches;

/// <summary>
/// Food crafted by hand comes out at the crafter's tier: the one-star items
/// the craft added to the inventory are removed and replaced by a stack at
/// the player's current tier.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting))]
internal static class StampCraftedFoodPatch
{
    private struct CraftState
    {
        public Recipe Recipe;
        public int CountBefore;
    }

    private static void Prefix(InventoryGui __instance, Player player, out CraftState __state)
    {
        __state = default;
        var recipe = __instance.m_craftRecipe;
        if (!ModConfig.Enabled.Value || recipe == null || recipe.m_item == null) return;
        if (__instance.m_craftUpgradeItem is not null) return; // upgrade craft
        if (!CookingMath.IsFood(recipe.m_item.m_itemData)) return;
        if (CookingMath.Tier(player) == 0) return; // tier-0 crafts already come out as vanilla one-star food

        __state.Recipe = recipe;
        __state.CountBefore = CountTierZero(player, recipe);
    }

    private static void Postfix(Player player, CraftState __state)
    {
        var recipe = __state.Recipe;
        if (recipe == null) return;

        int crafted = CountTierZero(player, recipe) - __state.CountBefore;
        if (crafted <= 0) return;

        player.GetInventory().RemoveItem(recipe.m_item.m_itemData.m_shared.m_name, crafted, 1, true);

        var data = recipe.m_item.m_itemData.Clone();
        data.m_dropPrefab = recipe.m_item.gameObject;
        data.m_stack = crafted;
        data.m_quality = CookingMath.QualityForTier(CookingMath.Tier(player));
        FoodItems.AddOrDrop(player, data);
    }

    private static int CountTierZero(Player player, Recipe recipe)
    {
        return player.GetInventory().CountItems(recipe.m_item.m_itemData.m_shared.m_name, 1, true);
    }
}

/// <summary>
/// Before the local player takes finished food from a cooking station, note
/// which item the station will hand over; after a successful interact that
/// item is expected as a pickup at the player's tier.
/// </summary>
[HarmonyPatch(typeof(CookingStation), nameof(CookingStation.Interact))]
internal static class StampStationFoodPatch
{
    private static void Prefix(CookingStation __instance, Humanoid user, bool hold, out string __state)
    {
        __state = null;
        if (hold || !ModConfig.Enabled.Value) return;
        if (user == null || user != Player.m_localPlayer) return;
        if (__instance.m_nview == null || !__instance.m_nview.IsValid()) return;

        __state = FoodItems.FirstDoneItem(__instance);
    }

    private static void Postfix(Humanoid user, bool __result, string __state)
    {
        if (!__result || __state is null) return;

        int tier = CookingMath.Tier((Player)user);
        if (tier > 0) PendingCookedPickups.Expect(__state, tier);
    }
}

/// <summary>
/// Stamps an expected one-star cooked pickup with the tier recorded at the
/// station. A successful pickup consumes the expectation; a failed one puts
/// the item's quality back to one.
/// </summary>
[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Pickup))]
internal static class StampOnPickupPatch
{
    private static void Prefix(Humanoid __instance, GameObject go, out int __state)
    {
        __state = -1;

        if (go == null || __instance != Player.m_localPlayer) return;

        var itemDrop = go.GetComponent<ItemDrop>();
        if (itemDrop == null || itemDrop.m_itemData.m_quality != 1) return;

        if (PendingCookedPickups.TryPeek(Utils.GetPrefabName(go), out int index, out int tier))
        {
            itemDrop.m_itemData.m_quality = CookingMath.QualityForTier(tier);
            __state = index;
        }
    }

    private static void Postfix(GameObject go, bool __result, int __state)
    {
        if (__state < 0) return;

        if (__result)
        {
            PendingCookedPickups.Consume(__state);
            return;
        }

        if (go == null) return;
        var itemDrop = go.GetComponent<ItemDrop>();
        if (itemDrop != null) itemDrop.m_itemData.m_quality = 1;
    }
}

/// <summary>
/// Cooked food expected from a station, keyed by prefab name, with the tier
/// to stamp it at. Entries expire after WindowSeconds.
/// </summary>
internal static class PendingCookedPickups
{
    private const float WindowSeconds = 10f;

    private struct Entry
    {
        public string Prefab;
        public int Tier;
        public float Expires;
    }

    private static readonly List<Entry> Entries = new();

    public static void Expect(string prefab, int tier)
    {
        Entries.Add(new Entry { Prefab = prefab, Tier = tier, Expires = Time.time + WindowSeconds });
    }

    public static bool TryPeek(string prefab, out int index, out int tier)
    {
        Entries.RemoveAll(e => e.Expires < Time.time);
        index = Entries.FindIndex(e => e.Prefab == prefab);
        tier = index >= 0 ? Entries[index].Tier : 0;
        return index >= 0;
    }

    public static void Consume(int index)
    {
        if (index >= 0 && index < Entries.Count) Entries.RemoveAt(index);
    }
}
