// The host's part, as Valheim with BepInEx does it: loads the plug-in, holds the world and runs its frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

namespace CookingPerks.Example;

/// <summary>The plug-in, loaded with the current folder as the game folder, a grill, a cauldron, their food and the HUD.</summary>
internal static class Game
{
    private static readonly List<GameObject> Objects = new();

    public static CookingPerksPlugin Plugin;
    public static InventoryGui Gui;
    public static Hud Hud;
    public static CookingStation Grill;
    public static CraftingStation Cauldron;
    public static ItemDrop RawMeat, CookedMeat, Coal, Porridge;

    public static void Start()
    {
        Plugin = Spawn("BepInEx_Manager").AddComponent<CookingPerksPlugin>();
        Gui = Spawn("InventoryGui").AddComponent<InventoryGui>();
        Hud = Spawn("Hud").AddComponent<Hud>();
        Spawn("_GameMain").AddComponent<ObjectDB>();
        Localization.instance.AddWord("msg_needfire", "Requires fire");

        RawMeat = Item("RawMeat", "item_meat_raw", "Raw meat");
        CookedMeat = Item("CookedMeat", "item_meat_cooked", "Cooked meat", 30f, 10f, 0f, 1200f, 2f);
        Coal = Item("Coal", "item_coal", "Coal");
        Porridge = Item("YggdrasilPorridge", "item_yggdrasilporridge", "Yggdrasil porridge", 27f, 13f, 80f, 1800f, 3f);

        var grill = Spawn("piece_cookingstation");
        grill.AddComponent<ZNetView>();
        Grill = grill.AddComponent<CookingStation>();
        Grill.m_conversion.Add(new CookingStation.ItemConversion { m_from = RawMeat, m_to = CookedMeat, m_cookTime = 25f });
        Grill.m_overCookedItem = Coal;
        Grill.m_haveFire = true;

        Cauldron = Spawn("piece_cauldron").AddComponent<CraftingStation>();
        Cauldron.m_name = "$piece_cauldron";
        Cauldron.m_craftRequireFire = Cauldron.m_haveFire = true;
        ObjectDB.instance.m_recipes.Add(new Recipe { m_item = Porridge, m_craftingStation = Cauldron });
    }

    public static GameObject Spawn(string name)
    {
        var go = new GameObject(name);
        Objects.Add(go);
        return go;
    }

    /// <summary>An item's prefab, its name a $token with that English text.</summary>
    private static ItemDrop Item(string prefab, string token, string text, float health = 0f, float stamina = 0f, float eitr = 0f, float burnTime = 0f, float regen = 0f)
    {
        Localization.instance.AddWord(token, text);
        var drop = new GameObject(prefab).AddComponent<ItemDrop>();
        drop.m_itemData.m_dropPrefab = drop.gameObject;
        drop.m_itemData.m_shared = new ItemDrop.SharedData
        {
            m_name = "$" + token, m_food = health, m_foodStamina = stamina, m_foodEitr = eitr,
            m_foodBurnTime = burnTime, m_foodRegen = regen, m_maxStackSize = 20
        };
        return drop;
    }

    /// <summary>A new local player at that Cooking level, with an empty inventory.</summary>
    public static Player NewPlayer(float cooking)
    {
        if (Player.m_localPlayer) UnityEngine.Object.Destroy(Player.m_localPlayer.gameObject);
        Player.m_localPlayer = Spawn("Player").AddComponent<Player>();
        Player.m_localPlayer.m_skills.m_skillData[Skills.SkillType.Cooking] = cooking;
        return Player.m_localPlayer;
    }

    public static ItemDrop.ItemData Give(Player player, ItemDrop prefab, int stack = 1, int quality = 1)
    {
        var item = prefab.m_itemData.Clone();
        item.m_stack = stack;
        item.m_quality = quality;
        player.GetInventory().AddItem(item);
        return item;
    }

    /// <summary>Crafts the item's recipe in the crafting menu.</summary>
    public static void Craft(Player player, ItemDrop prefab)
    {
        Gui.m_craftRecipe = ObjectDB.instance.GetRecipe(prefab.m_itemData);
        Gui.DoCrafting(player);
    }

    public static string Describe(IEnumerable<ItemDrop.ItemData> items) => string.Join(", ",
        items.Select(i => $"{Localization.instance.Localize(i.m_shared.m_name)} x{i.m_stack} quality {i.m_quality}"));

    /// <summary>Rewrites a setting's line in the plug-in's config file, as a player's editor does.</summary>
    public static void SetConfig(string key, object value)
    {
        var path = Plugin.Config.ConfigFilePath;
        var text = $"{key} = {Convert.ToString(value, CultureInfo.InvariantCulture)}";
        File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), $"(?m)^{key} = .*$", text));
    }

    /// <summary>One engine frame of dt seconds: Time advances, every object gets FixedUpdate and Update.</summary>
    public static void Frame(float dt)
    {
        Time.deltaTime = dt;
        Time.time += dt;
        foreach (var go in Objects.ToArray())
        {
            if (!go) continue;
            go.SendMessage("FixedUpdate");
            go.SendMessage("Update");
        }
    }

    /// <summary>Game seconds of frames, 10 a second, as fast as they run.</summary>
    public static void Run(float seconds)
    {
        for (int i = (int)Math.Round(seconds * 10); i > 0; i--) Frame(0.1f);
    }

    /// <summary>Frames in real time, 20 a second, until done or the seconds have passed; whether it is done.</summary>
    public static bool Until(Func<bool> done, float seconds)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end; Thread.Sleep(50)) Frame(0.05f);
        return done();
    }
}
