// The example: CookingPerks in a game session, each job as a player meets it. Its commands are in README.md:
// play [SECONDS] (the default), server PORT, client PORT [SECONDS].
using System;
using System.Linq;
using UnityEngine;
using static CookingPerks.Example.Game;

namespace CookingPerks.Example;

internal static class Program
{
    private static void Main(string[] args)
    {
        string mode = args.FirstOrDefault() ?? "play";
        // The mode comes first; for server and client the port comes second, and a last argument
        // counts as seconds only when it comes after those. So "play 45" gives 45 s, "client 9000"
        // gives the default 10 s, "client 9000 20" gives 20 s, and no arguments run play for 30 s.
        float seconds = args.Length > (mode == "play" ? 1 : 2) ? float.Parse(args[^1]) : mode == "play" ? 30f : 10f;
        if (mode != "play")
        {
            // These are set before Start, so they are in place before the plug-in and the world
            // are spawned.
            ZNet.m_isServer = mode == "server";
            ZNet.m_port = int.Parse(args[1]);
        }
        Start();
        Console.WriteLine($"Config file: {Plugin.Config.ConfigFilePath}");
        if (mode == "server") Server();
        else if (mode == "client") Client(seconds);
        else Play(seconds);
    }

    private static void Play(float seconds)
    {
        Console.WriteLine("\n== Crafting Yggdrasil porridge at Cooking 60, then at Cooking 10 ==");
        // NewPlayer destroys the previous local player, so each level crafts with a fresh, empty
        // inventory.
        foreach (var level in new[] { 60f, 10f })
        {
            var crafter = NewPlayer(level);
            Craft(crafter, Porridge);
            Show(crafter);
        }

        Console.WriteLine("\n== Grilling raw meat at Cooking 60: taken at once, 12 s later, into a full inventory ==");
        var cook = NewPlayer(60f);
        var raw = Give(cook, RawMeat, 2);
        // The same item is used twice: each call takes one from the stack of 2 and fills one of
        // the grill's two slots.
        Grill.UseItem(cook, raw);
        Grill.UseItem(cook, raw);
        // 26 s of 0.1 s frames passes the 25 s cook time, so both slots hold cooked meat, which
        // would turn to coal only after 50 s.
        Run(26f);
        TakeFromGrill(cook, 0f);
        TakeFromGrill(cook, 12f);
        Grill.UseItem(cook, Give(cook, RawMeat));
        var full = NewPlayer(60f);
        // 32 stacks of 20 coal fill all 8 × 4 slots at the stack limit, so the inventory has no
        // room for the cooked meat.
        for (int i = 0; i < 32; i++) Give(full, Coal, 20);
        Run(26f);
        TakeFromGrill(full, 0f);

        Console.WriteLine("\n== Recooking 5 cooked meat at the grill: at Cooking 10, unlit at Cooking 80, lit ==");
        var chef = NewPlayer(10f);
        var meat = Give(chef, CookedMeat, 5);
        // Cooked meat is no conversion's m_from, so the stub's UseItem alone refuses it; the three
        // calls differ only in skill level and fire.
        Grill.UseItem(chef, meat);
        chef.m_skills.m_skillData[Skills.SkillType.Cooking] = 80f;
        Grill.m_haveFire = false;
        Grill.UseItem(chef, meat);
        Grill.m_haveFire = true;
        Grill.UseItem(chef, meat);
        Show(chef);

        Console.WriteLine("\n== Recooking Yggdrasil porridge at the cauldron: unlit, lit ==");
        var porridge = Give(chef, Porridge, 3);
        Cauldron.m_haveFire = false;
        // The stub's CraftingStation.UseItem always returns false.
        Cauldron.UseItem(chef, porridge);
        Cauldron.m_haveFire = true;
        Cauldron.UseItem(chef, porridge);
        Show(chef);

        Console.WriteLine("\n== Eating cooked meat (quality 1) and Yggdrasil porridge (quality 4) at Cooking 80 ==");
        var eater = NewPlayer(80f);
        eater.EatFood(Give(eater, CookedMeat));
        // Give's last argument makes this porridge quality 4.
        eater.EatFood(Give(eater, Porridge, 1, 4));
        // m_time is printed right after eating, once StartFoodCaloriesPatch has replaced the burn
        // time with calories, when the plug-in is enabled.
        Console.WriteLine($"  Calories {string.Join(" / ", eater.m_foods.Select(f => f.m_time))}; three minutes spending 20 stamina every 5 s, " +
            "then three Rested, Resting and in Shelter:");
        for (int minute = 1; minute <= 6; minute++)
        {
            if (minute == 4)
                foreach (var effect in new[] { SEMan.s_statusEffectRested, SEMan.s_statusEffectResting, SEMan.s_statusEffectShelter })
                    eater.GetSEMan().AddStatusEffect(effect);
            // Each minute is 12 runs of 5 s; in the first three minutes, 20 stamina is spent
            // before each run.
            for (int i = 0; i < 12; i++)
            {
                if (minute < 4) eater.UseStamina(20f);
                Run(5f);
            }
            Console.WriteLine($"  minute {minute}: health {eater.GetHealth():0.0}, stamina {eater.GetStamina():0.0}, " +
                $"eitr {eater.GetEitr():0.0}, m_time {string.Join(" / ", eater.m_foods.Select(f => $"{f.m_time:0.0}"))}, HUD {HudTexts()}");
        }
        Console.WriteLine("  ShowCaloriesOnHud = false, edited in the config file:");
        SetConfig("ShowCaloriesOnHud", false);
        // Waits for up to 5 s of real-time frames for the edited file to take effect on the HUD.
        Until(() => HudTexts().EndsWith("m"), 5f);
        Console.WriteLine($"  HUD {HudTexts()}");
        // Set back to true, and the wait lets the HUD change back before the next section.
        SetConfig("ShowCaloriesOnHud", true);
        Until(() => !HudTexts().EndsWith("m"), 5f);

        Console.WriteLine("\n== Cooking raised from 20 to 26, then two quiet seconds ==");
        var learner = NewPlayer(20f);
        Run(2f);
        // The level is raised between frames, so the 4 s that follow see 26 where the first 2 s
        // saw 20.
        learner.m_skills.m_skillData[Skills.SkillType.Cooking] = 26f;
        Run(4f);

        Console.WriteLine($"\n== Running frames for {seconds} s: edit {Plugin.Config.ConfigFilePath} to see it reloaded ==");
        // done never returns true, so this only runs frames until the time is up.
        Until(() => false, seconds);
    }

    private static void TakeFromGrill(Player player, float after)
    {
        // Interact drops the first done slot's item at once; the after seconds then pass with it
        // on the ground before the pickup.
        Grill.Interact(player, false, false);
        Run(after);
        // DropItem appends to s_instances, so the last entry is the drop just made; if Interact
        // made none it is an older drop, and with none in the world Last throws.
        var drop = ItemDrop.s_instances.Last();
        // A successful pickup destroys the drop, and its OnDestroy removes it from s_instances.
        bool picked = player.Pickup(drop.gameObject, true, false);
        Console.WriteLine($"  {(picked ? "Picked up" : "Could not pick up")} {Describe(new[] { drop.m_itemData })} after {after} s");
    }

    private static void Show(Player player) => Console.WriteLine("  Inventory: " + Describe(player.GetInventory().GetAllItems()));

    /// <summary>
    /// Empty texts, for unused food slots, are left out.
    /// </summary>
    private static string HudTexts() => string.Join(" | ", Game.Hud.m_foodTime.Select(t => t.text).Where(t => t != ""));

    private static void Server()
    {
        Spawn("_NetworkManager").AddComponent<ZNet>();
        Console.WriteLine($"Hosting on port {ZNet.m_port}; edit {Plugin.Config.ConfigFilePath} to send the change to clients.");
        while (true) Until(() => false, 60f);
    }

    private static void Client(float seconds)
    {
        var player = NewPlayer(30f);
        var net = Spawn("_NetworkManager");
        net.AddComponent<ZNet>();
        Console.WriteLine($"Joined the server on port {ZNet.m_port} at Cooking 30.");
        // One second of frames runs after joining, before the first craft.
        Until(() => false, 1f);
        Craft(player, Porridge);
        Console.WriteLine($"Crafted while connected: {Describe(player.GetInventory().GetAllItems())}");
        Until(() => false, seconds);
        // Destroy sends OnDestroy to the object's components, the ZNet among them, before marking
        // them destroyed.
        UnityEngine.Object.Destroy(net);
        Console.WriteLine("Left the server.");
        // GetAllItems returns the inventory's own list, so clearing it empties the inventory and
        // the second craft's result is shown alone.
        player.GetInventory().GetAllItems().Clear();
        Craft(player, Porridge);
        Console.WriteLine($"Crafted after leaving: {Describe(player.GetInventory().GetAllItems())}");
    }
}
