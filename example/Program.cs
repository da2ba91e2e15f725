/*
 * The start. Host does the host's part: it creates the plug-in as the mod loader does, calls its
 * Start as Unity would, adds the tokens of the game's language files and sets up an untamed boar
 * and a local player. Main then runs the plug-in's jobs and prints what came back.
 */
using System;
using System.Reflection;
using TameableAnimals;
using TameableAnimalsImpactfulSkillsFix;
using UnityEngine;

public static class Host
{
    public const string Food = "$item_raspberries";

    public static void Load()
    {
        var plugin = new GameObject().AddComponent<CompatibilityPlugin>();
        // AddComponent runs only Awake, so the plug-in's Start is found by reflection as a
        // non-public instance method and invoked once; if Start were public, this lookup would
        // return null and Invoke would throw.
        typeof(CompatibilityPlugin).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        // Translations is the singleton's one shared dictionary, so tokens added after Start are
        // still seen by later lookups; TryTranslate returns any token not added here unchanged.
        var tokens = Jotunn.Managers.LocalizationManager.Instance.Translations;
        tokens["$animal_boar"] = "Boar";
        // {0} takes the animal's translated name; {1} takes seconds in the not-ready text and a
        // percentage in the fed text, as in the tests' "will eat again in 8 s" and "15% taming
        // chance".
        tokens["$taming_feed_frightened"] = "{0} is too frightened to eat";
        tokens["$taming_feed_not_ready"] = "{0} will eat again in {1} s";
        tokens["$taming_fed"] = "You fed {0}: {1}% taming chance";
    }

    /// <summary>
    /// An untamed, hungry boar at the origin that eats raspberries.
    /// </summary>
    public static TameableAnimal Animal()
    {
        var go = new GameObject();
        // The name is a token, shown as "Boar" once Load has added it.
        go.AddComponent<Character>().m_name = "$animal_boar";
        go.AddComponent<Tameable>();
        go.AddComponent<ZNetView>();
        go.AddComponent<AnimalAI>();
        // TameableAnimal must be added last: its Awake looks up Character, Tameable and AnimalAI
        // straight away, and any of them added after it would stay null in its fields.
        var animal = go.AddComponent<TameableAnimal>();
        // Only this shared name counts as food, since GetFoodSharedNames builds its set from
        // m_foods.
        animal.m_foods.Add(Food);
        return animal;
    }

    /// <summary>
    /// The local player, with the given Animal Handling level and the given items.
    /// </summary>
    public static Player Player(float level, params ItemDrop.ItemData[] items)
    {
        // Each call replaces the static local player, and its transform stays at the origin, the
        // same point as every animal made by Animal.
        var player = global::Player.m_localPlayer = new GameObject().AddComponent<Player>();
        // GetSkillFactor caps the level at 100, so 50 gives a factor of 0.5 and 120 gives 1.
        player.m_skillLevels[ImpactfulSkills.patches.AnimalWhisper.AnimalHandling] = level;
        // GetAllItems returns the inventory's own list, so these items are really carried, and
        // RemoveOneItem later finds them by reference.
        player.GetInventory().GetAllItems().AddRange(items);
        return player;
    }

    /// <summary>
    /// The m_shared = { ... } initializer sets the name on the SharedData already created by the
    /// field initializer rather than making a new one.
    /// </summary>
    public static ItemDrop.ItemData Item(string name, int stack = 1) => new ItemDrop.ItemData { m_stack = stack, m_shared = { m_name = name } };

    public static ItemDrop Drop(string name, float distance)
    {
        // AddComponent runs Awake, which adds the drop to ItemDrop.s_instances; it stays there
        // until that list is cleared, which Main never does.
        var drop = new GameObject().AddComponent<ItemDrop>();
        drop.m_itemData = Item(name);
        // Animals stand at the origin, so distance is the drop's straight-line distance from them;
        // for example, 6 gives a Vector3.Distance of 6.
        drop.transform.position = new Vector3(distance, 0f, 0f);
        return drop;
    }
}

public static class Program
{
    public static void Main()
    {
        Host.Load();
        var boar = Host.Animal();
        var berries = Host.Item(Host.Food, 3);
        var player = Host.Player(50f, berries);
        // This is the live inventory list, so clearing it or adding to it changes what the player
        // carries.
        var items = player.GetInventory().GetAllItems();

        Console.WriteLine("Calm, food carried: threat = " + boar.IsThreat(player));
        items.Clear();
        Console.WriteLine("Calm, no food: threat = " + boar.IsThreat(player));
        // The berries are now only on the ground, 6 units from the boar.
        Host.Drop(Host.Food, 6f);
        Console.WriteLine("Calm, food dropped 6 units away: threat = " + boar.IsThreat(player));

        // The hit is stamped at 100 s. With TamingCalmAttackedCooldown at 30 s, the memory ends at
        // 130 s, so the 120 s check falls inside it and the 130 s check falls at its end.
        Time.time = 100f;
        boar.m_animalAI.OnDamaged(5f, player);
        Time.time = 120f;
        Console.WriteLine("Attack memory, 20 s after a hit: threat = " + boar.IsThreat(player));
        Time.time = 130f;
        Console.WriteLine("Attack memory, 30 s after a hit: threat = " + boar.IsThreat(player));

        var pig = Host.Animal();
        // The berries still have a stack of 3, since the threat checks take nothing.
        items.Add(berries);
        Feed("Hand-feed", pig, player, berries);
        // This is the first RPC the pig's view recorded; indexing throws if hand-feeding sent
        // none.
        var rpc = pig.GetComponent<ZNetView>().m_sent[0];
        // The indexer throws if the skill was never raised.
        Console.WriteLine($"  RPC {rpc.method}({rpc.parameters[0]}), Animal Handling XP +{player.m_skillRaised[ImpactfulSkills.patches.AnimalWhisper.AnimalHandling]}");
        // The pig was fed at 130 s with a 10 s cooldown, so HandFeedCooldownLeft gives 130 + 10 -
        // 132.5 = 7.5 s here.
        Time.time = 132.5f;
        Feed("Hand-feed again at once", pig, player, berries);
        // This alerts the pig while its cooldown is still running.
        pig.m_animalAI.OnDamaged(5f, player);
        Feed("Hand-feed when alerted", pig, player, berries);
        // A fresh boar gets a stone that is neither one of its foods nor in the inventory.
        Feed("Hand-feed a stone", Host.Animal(), player, Host.Item("$item_stone"));
    }

    private static void Feed(string what, TameableAnimal animal, Player player, ItemDrop.ItemData item)
    {
        // Counting first lets the line print only the first message this call added, or "none".
        int messages = player.m_messages.Count;
        // The stub's UseItem returns false, so a true result or a message comes from the plug-in's
        // postfix on it.
        bool handled = animal.m_tameable.UseItem(player, item);
        // m_stack is read after the call, so it shows what feeding took.
        Console.WriteLine($"{what}: handled = {handled}, message = {(player.m_messages.Count > messages ? player.m_messages[messages] : "none")}, items left: {item.m_stack}");
    }
}
