using UnityEngine;

namespace CookingPerks;

/// <summary>
/// Food between the player's inventory and the cooking stations: what goes
/// into the inventory, and what a station hands over and makes.
/// </summary>
internal static class FoodItems
{
    /// <summary>Into the player's inventory; what does not fit is dropped at the player's feet.</summary>
    public static void AddOrDrop(Player player, ItemDrop.ItemData item)
    {
        if (!player.GetInventory().AddItem(item))
            ItemDrop.DropItem(item, item.m_stack, player.transform.position, Quaternion.identity);
    }

    /// <summary>The prefab name of the item that the station hands over next, null when none or overcooked.</summary>
    public static string FirstDoneItem(CookingStation station)
    {
        for (int i = 0; i < station.m_slots.Length; i++)
        {
            station.GetSlot(i, out string name, out _, out var status);
            if (status == CookingStation.Status.NotDone) continue;
            return name == station.m_overCookedItem.name ? null : name;
        }
        return null;
    }

    /// <summary>The station's output (a conversion's m_to) with that prefab name, null when it does not make it.</summary>
    public static ItemDrop OutputPrefab(CookingStation station, string prefabName)
    {
        foreach (var conversion in station.m_conversion)
            if (conversion.m_to.name == prefabName) return conversion.m_to;
        return null;
    }
}
