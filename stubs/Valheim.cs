// Stand-in for Valheim (assembly_valheim): the game's members that CookingPerks calls or patches,
// each doing plainly what the game does there. Valheim's types have no namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class Character : MonoBehaviour
{
    protected float m_health = 25f;

    public float GetHealth() => m_health;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) => MessageHud.ShowMessage(type, msg);
}

public class Humanoid : Character
{
    protected readonly Inventory m_inventory = new(8, 4);

    public Inventory GetInventory() => m_inventory;

    /// <summary>Adds the drop's item and removes it from the world; false when it does not fit.</summary>
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        if (!m_inventory.AddItem(go.GetComponent<ItemDrop>().m_itemData)) return false;
        Destroy(go);
        return true;
    }
}

public class Player : Humanoid
{
    public class Food
    {
        public ItemDrop.ItemData m_item;
        public float m_time, m_health, m_stamina, m_eitr;
    }

    public static Player m_localPlayer;

    public readonly List<Food> m_foods = new();
    public readonly Skills m_skills = new();
    private readonly SEMan m_seman = new();
    private float m_stamina = 50f, m_eitr, m_foodUpdateTimer, m_foodRegenTimer;

    public float GetSkillLevel(Skills.SkillType skill) => m_skills.m_skillData.TryGetValue(skill, out float level) ? level : 0f;
    public SEMan GetSEMan() => m_seman;
    public float GetStamina() => m_stamina;
    public float GetEitr() => m_eitr;
    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);

    /// <summary>Up to 3 foods; the same food again once under half its burn time is refreshed.</summary>
    public bool EatFood(ItemDrop.ItemData item)
    {
        var shared = item.m_shared;
        var food = m_foods.Find(f => f.m_item.m_shared.m_name == shared.m_name);
        if (food != null ? food.m_time >= shared.m_foodBurnTime / 2f : m_foods.Count >= 3) return false;
        if (food == null) m_foods.Add(food = new Food());
        food.m_item = item;
        food.m_time = shared.m_foodBurnTime;
        food.m_health = shared.m_food;
        food.m_stamina = shared.m_foodStamina;
        food.m_eitr = shared.m_foodEitr;
        return true;
    }

    private void FixedUpdate()
    {
        if (this != m_localPlayer) return;
        UpdateFood(Time.deltaTime, false);
        UpdateStats(Time.deltaTime);
    }

    /// <summary>Once a second each food loses a second and decays; every 10 s the foods' regen heals.</summary>
    public void UpdateFood(float dt, bool forceUpdate)
    {
        m_foodUpdateTimer += dt;
        if (m_foodUpdateTimer >= 1f || forceUpdate)
        {
            m_foodUpdateTimer -= 1f;
            foreach (var food in m_foods)
            {
                var shared = food.m_item.m_shared;
                food.m_time -= 1f;
                float left = Mathf.Pow(Mathf.Clamp01(food.m_time / shared.m_foodBurnTime), 0.3f);
                food.m_health = shared.m_food * left;
                food.m_stamina = shared.m_foodStamina * left;
                food.m_eitr = shared.m_foodEitr * left;
            }
            m_foods.RemoveAll(f => f.m_time <= 0f);
        }
        if (forceUpdate) return;
        m_foodRegenTimer += dt;
        if (m_foodRegenTimer < 10f) return;
        m_foodRegenTimer = 0f;
        float regen = m_foods.Sum(f => f.m_item.m_shared.m_foodRegen);
        // Regen is added unscaled here, while Valheim first multiplies it by the status effects'
        // health-regen modifiers, such as Rested's.
        if (regen > 0f) m_health = Mathf.Min(m_health + regen, 25f + m_foods.Sum(f => f.m_health));
    }

    /// <summary>Regenerates stamina up to 50 + the foods' stamina and eitr up to the foods' eitr.</summary>
    public void UpdateStats(float dt)
    {
        // Stamina regenerates right after being spent here, while Valheim waits out a regen delay
        // after stamina is used.
        m_stamina = Mathf.Min(m_stamina + 6f * dt, 50f + m_foods.Sum(f => f.m_stamina));
        m_eitr = Mathf.Min(m_eitr + 2f * dt, m_foods.Sum(f => f.m_eitr));
    }
}

public class Skills
{
    public enum SkillType { None, Cooking = 105 }

    public readonly Dictionary<SkillType, float> m_skillData = new();
}

public class SEMan
{
    /// <summary>
    /// These are string.GetHashCode values, which can change from one .NET process to the next,
    /// while Valheim uses a stable hash; here they match only within one run.
    /// </summary>
    public static readonly int s_statusEffectRested = "Rested".GetHashCode();
    public static readonly int s_statusEffectResting = "Resting".GetHashCode();
    public static readonly int s_statusEffectShelter = "Shelter".GetHashCode();

    private readonly HashSet<int> m_statusEffects = new();

    public bool HaveStatusEffect(int nameHash) => m_statusEffects.Contains(nameHash);
    public void AddStatusEffect(int nameHash) => m_statusEffects.Add(nameHash);
}

public static class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    /// <summary>Every message shown, as "Center: text"; each is printed as the HUD would show it.</summary>
    public static readonly List<string> s_shown = new();

    public static void ShowMessage(MessageType type, string text)
    {
        s_shown.Add($"{type}: {Localization.instance.Localize(text)}");
        Console.WriteLine("  HUD " + s_shown.Last());
    }
}

public class Hud : MonoBehaviour
{
    public TMP_Text[] m_foodTime = { new(), new(), new() };

    private void Update()
    {
        if (Player.m_localPlayer) UpdateFood(Player.m_localPlayer);
    }

    /// <summary>Time left under each food icon: "Nm" from 60 s up, else "Ns".</summary>
    public void UpdateFood(Player player)
    {
        for (int i = 0; i < m_foodTime.Length; i++)
        {
            float t = i < player.m_foods.Count ? player.m_foods[i].m_time : -1f;
            m_foodTime[i].text = t < 0f ? "" : t >= 60f ? $"{Mathf.CeilToInt(t / 60f)}m" : $"{Mathf.FloorToInt(t)}s";
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_slots;

    public Inventory(int width, int height) => m_slots = width * height;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    /// <summary>Stacks onto the same name and quality, then takes a free slot; false when full, the rest left in item.m_stack.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        foreach (var stack in m_inventory.Where(i => Matches(i, item.m_shared.m_name, item.m_quality)))
        {
            int moved = Math.Min(item.m_stack, stack.m_shared.m_maxStackSize - stack.m_stack);
            stack.m_stack += moved;
            item.m_stack -= moved;
        }
        if (item.m_stack == 0) return true;
        if (m_inventory.Count >= m_slots) return false;
        m_inventory.Add(item);
        return true;
    }

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
        => m_inventory.Where(i => Matches(i, name, quality)).Sum(i => i.m_stack);

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (var item in m_inventory.Where(i => Matches(i, name, itemQuality)).ToList())
        {
            int removed = Math.Min(amount, item.m_stack);
            amount -= removed;
            if ((item.m_stack -= removed) == 0) m_inventory.Remove(item);
        }
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public void RemoveOneItem(ItemDrop.ItemData item)
    {
        if (--item.m_stack == 0) m_inventory.Remove(item);
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    private static bool Matches(ItemDrop.ItemData item, string name, int quality)
        => item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality);
}

/// <summary>The component on an item's prefab, and on each drop in the world.</summary>
public class ItemDrop : MonoBehaviour
{
    public class SharedData
    {
        public string m_name;
        public float m_food, m_foodStamina, m_foodEitr, m_foodBurnTime, m_foodRegen;
        public int m_maxStackSize = 1;
        public Sprite[] m_icons = { new() };
    }

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack = 1, m_quality = 1;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
        public Sprite GetIcon() => m_shared.m_icons[0];
    }

    /// <summary>The drops lying in the world.</summary>
    public static readonly List<ItemDrop> s_instances = new();

    public ItemData m_itemData = new();

    private void OnDestroy() => s_instances.Remove(this);

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = new GameObject(item.m_dropPrefab.name + "(Clone)").AddComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.transform.position = position;
        s_instances.Add(drop);
        return drop;
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public readonly List<Recipe> m_recipes = new();

    private void Awake() => instance = this;

    public Recipe GetRecipe(ItemDrop.ItemData item) => m_recipes.Find(r => r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

public class InventoryGui : MonoBehaviour
{
    public Recipe m_craftRecipe;
    public ItemDrop.ItemData m_craftUpgradeItem;

    /// <summary>Raises the upgrade item's quality, or adds the recipe's amount of its item at quality 1.</summary>
    public void DoCrafting(Player player)
    {
        // No resources are required or consumed here, and the station and its fire are not
        // checked, unlike Valheim's crafting.
        if (m_craftUpgradeItem != null)
        {
            m_craftUpgradeItem.m_quality++;
            return;
        }
        var item = m_craftRecipe.m_item.m_itemData.Clone();
        item.m_stack = m_craftRecipe.m_amount;
        item.m_quality = 1;
        player.GetInventory().AddItem(item);
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
    public bool m_craftRequireFire, m_haveFire;

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    public bool CheckUsable(Player player, bool showMessage)
    {
        if (!m_craftRequireFire || m_haveFire) return true;
        if (showMessage) player.Message(MessageHud.MessageType.Center, "$msg_needfire");
        return false;
    }
}

public class CookingStation : MonoBehaviour
{
    public enum Status { NotDone, Done, Burnt }

    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
        public float m_cookTime = 10f;
    }

    public List<ItemConversion> m_conversion = new();
    public ItemDrop m_overCookedItem;
    public Transform[] m_slots = { new(), new() };
    public ZNetView m_nview;
    public bool m_haveFire;
    /// <summary>
    /// Slots live in a plain array here, not in the station's networked ZDO as in Valheim, so
    /// nothing is shared between players.
    /// </summary>
    private (string item, float time, Status status)[] m_slotData;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_slotData = new (string, float, Status)[m_slots.Length];
    }

    public bool IsFireLit() => m_haveFire;

    public void GetSlot(int slot, out string itemName, out float cookedTime, out Status status)
    {
        (itemName, cookedTime, status) = (m_slotData[slot].item ?? "", m_slotData[slot].time, m_slotData[slot].status);
    }

    private void SetSlot(int slot, string itemName, float cookedTime, Status status) => m_slotData[slot] = (itemName, cookedTime, status);

    /// <summary>Puts a raw item into a free slot while the fire is lit.</summary>
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        int slot = Array.FindIndex(m_slotData, s => string.IsNullOrEmpty(s.item));
        if (!IsFireLit() || slot < 0 || !m_conversion.Any(c => c.m_from.name == item.m_dropPrefab.name)) return false;
        user.GetInventory().RemoveOneItem(item);
        SetSlot(slot, item.m_dropPrefab.name, 0f, Status.NotDone);
        return true;
    }

    /// <summary>Raw items become m_to after m_cookTime, and the overcooked item after twice that.</summary>
    private void Update()
    {
        if (!IsFireLit()) return;
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out var name, out float time, out var status);
            if (name == "") continue;
            time += Time.deltaTime;
            var raw = m_conversion.Find(c => c.m_from.name == name);
            var cooked = m_conversion.Find(c => c.m_to.name == name);
            if (raw != null && time > raw.m_cookTime) SetSlot(i, raw.m_to.name, time, Status.Done);
            else if (cooked != null && time > cooked.m_cookTime * 2f) SetSlot(i, m_overCookedItem.name, time, Status.Burnt);
            else SetSlot(i, name, time, status);
        }
    }

    /// <summary>Takes the first done slot's item out and drops it for the user to pick up.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out var name, out _, out var status);
            if (status == Status.NotDone) continue;
            var prefab = name == m_overCookedItem.name ? m_overCookedItem : m_conversion.Find(c => c.m_to.name == name).m_to;
            ItemDrop.DropItem(prefab.m_itemData, 1, user.transform.position, Quaternion.identity);
            SetSlot(i, "", 0f, Status.NotDone);
            return true;
        }
        // With nothing done this returns false, while Valheim's station instead cooks a cookable
        // item taken from the user's inventory.
        return false;
    }
}

public class ZNetView : MonoBehaviour
{
    /// <summary>
    /// Valid whenever the component is not destroyed here, while Valheim's also needs the view's
    /// ZDO to exist.
    /// </summary>
    public bool IsValid() => this;
}

public class Localization
{
    public static Localization instance { get; } = new();

    private readonly Dictionary<string, string> m_translations = new();

    public void AddWord(string key, string value) => m_translations[key] = value;

    /// <summary>Replaces each $token with its text.</summary>
    public string Localize(string text)
        => Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => gameObject.name.Replace("(Clone)", "");
}
