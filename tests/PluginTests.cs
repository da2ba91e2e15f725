/*
 * Drives the stand-in game objects through the plug-in as the start joins it: Host.Load creates
 * the plug-in and calls Start once. Its state is static, so every test stays in this one class,
 * where xunit runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using ImpactfulSkills;
using ImpactfulSkills.patches;
using TameableAnimals;
using UnityEngine;
using Xunit;

public class PluginTests
{
    /// <summary>
    /// This holds the console output of Host.Load, including the plug-in's start-up log line.
    /// </summary>
    private static readonly string Log;

    static PluginTests()
    {
        // A static constructor runs once before the first test, so Host.Load and Start run once
        // for the whole class; if Load throws, every test fails with a
        // TypeInitializationException.
        var console = Console.Out;
        var output = new StringWriter();
        // Redirecting the console catches the plug-in's log line; the old writer is put back
        // before Log is read, so later output goes to the real console.
        Console.SetOut(output);
        Host.Load();
        Console.SetOut(console);
        Log = output.ToString();
    }

    public PluginTests()
    {
        // xunit makes a new instance per test, so this runs before each one: drops left by an
        // earlier test would count as nearby food, and a late clock would shift cooldowns.
        ItemDrop.s_instances.Clear();
        Time.time = 0f;
    }

    [Fact]
    public void StartPatchesTheThreeMethodsAndLogs()
    {
        Assert.Contains("TameableAnimals <-> ImpactfulSkills Hand-Feeding & Calm patches active!", Log);
        // Each of the three methods must carry a postfix owned by the plug-in's Harmony id; an
        // unpatched method has no patch info, and the lookup fails.
        foreach (var m in new[] { AccessTools.Method(typeof(Tameable), "UseItem"), AccessTools.Method(typeof(TameableAnimal), "IsThreat"), AccessTools.Method(typeof(AnimalAI), "OnDamaged") })
            Assert.Contains("ZalleDex.TameableAnimalsImpactfulSkillsFix", Harmony.GetPatchInfo(m).Postfixes.Select(p => p.owner));
    }

    [Fact]
    public void AHitKeepsASkilledPlayerAThreatUntilTheCooldownHasPassed()
    {
        var animal = Host.Animal();
        var player = Host.Player(50f, Host.Item(Host.Food));
        // With a hit at 100 s and TamingCalmAttackedCooldown at 30 s, 129.9 s is still inside the
        // memory and 130 s already ends it.
        Time.time = 100f;
        animal.m_animalAI.OnDamaged(5f, player);
        Time.time = 129.9f;
        Assert.True(animal.IsThreat(player));
        Time.time = 130f;
        Assert.False(animal.IsThreat(player));
    }

    [Fact]
    public void HitsWithoutAttackerOrOnTamedAnimalsAreNotRemembered()
    {
        var animal = Host.Animal();
        var player = Host.Player(50f, Host.Item(Host.Food));
        // A hit with no attacker and a hit while tamed must both leave no memory, so after
        // untaming, the skilled player carrying food is calm.
        animal.m_animalAI.OnDamaged(5f, null);
        animal.m_character.m_tamed = true;
        animal.m_animalAI.OnDamaged(5f, player);
        animal.m_character.m_tamed = false;
        Assert.False(animal.IsThreat(player));
    }

    [Fact]
    public void ASkilledPlayerCarryingFoodIsNoThreat()
    {
        // Level 10 equals TamingCalmLevel, so reaching the level is enough.
        Assert.False(Host.Animal().IsThreat(Host.Player(10f, Host.Item(Host.Food))));
    }

    [Fact]
    public void CalmNeedsTheLevelAndFoodForAHungryAnimal()
    {
        var animal = Host.Animal();
        // Level 9 is below TamingCalmLevel 10.
        Assert.True(animal.IsThreat(Host.Player(9f, Host.Item(Host.Food))));
        // A stone is not one of the boar's foods.
        var player = Host.Player(10f, Host.Item("$item_stone"));
        Assert.True(animal.IsThreat(player));
        // The drop at 10.5 units is out of reach and the one at 10 is within it, so the food
        // search counts drops up to exactly 10 units.
        Host.Drop(Host.Food, 10.5f);
        Assert.True(animal.IsThreat(player));
        Host.Drop(Host.Food, 10f);
        Assert.False(animal.IsThreat(player));
        // With no drops and only a stone, the animal calms because it is not hungry: food is
        // required only of a hungry animal.
        ItemDrop.s_instances.Clear();
        animal.m_tameable.m_hungry = false;
        Assert.False(animal.IsThreat(player));
    }

    [Fact]
    public void HandFeedingTakesAFoodSendsTheChanceAndTrainsTheSkill()
    {
        var animal = Host.Animal();
        var berries = Host.Item(Host.Food, 2);
        var player = Host.Player(50f, berries);
        Assert.True(animal.m_tameable.UseItem(player, berries));
        // Feeding takes one of the two berries.
        Assert.Equal(1, berries.m_stack);
        var rpc = Assert.Single(animal.GetComponent<ZNetView>().m_sent);
        // Level 50 gives a factor of 0.5, and 5 + (25 - 5) × 0.5 = 15, which matches the 0.15
        // chance and the "15%" text.
        Assert.Equal(("ISKILL_HandFeed", 0.15f), (rpc.method, (float)rpc.parameters[0]));
        Assert.Single(animal.m_tameable.m_sootheEffect.m_created);
        // One XP, matching TamingHandFeedXP.
        Assert.Equal(1f, player.m_skillRaised[AnimalWhisper.AnimalHandling]);
        Assert.Equal("TopLeft: You fed Boar: 15% taming chance", Assert.Single(player.m_messages));
    }

    [Fact]
    public void FrightenedAndNotReadyAnimalsEatNothing()
    {
        var animal = Host.Animal();
        var berries = Host.Item(Host.Food, 3);
        var player = Host.Player(50f, berries);
        animal.m_tameable.UseItem(player, berries);
        // The animal was fed at 0 s, so 7.5 s of the 10 s cooldown are left, and the message
        // rounds this up to 8 s.
        Time.time = 2.5f;
        Assert.True(animal.m_tameable.UseItem(player, berries));
        // The hit alerts the animal, which the test expects to frighten it off its food.
        animal.m_animalAI.OnDamaged(5f, player);
        Assert.True(animal.m_tameable.UseItem(player, berries));
        // Skip(1) drops the first fed message; both refused calls still return true, yet they take
        // no berry and send no RPC.
        Assert.Equal(new[] { "Center: Boar will eat again in 8 s", "Center: Boar is too frightened to eat" }, player.m_messages.Skip(1));
        Assert.Equal(2, berries.m_stack);
        Assert.Single(animal.GetComponent<ZNetView>().m_sent);
    }

    [Fact]
    public void NonFoodsAndTamedAnimalsAreLeftToTheGame()
    {
        var animal = Host.Animal();
        var stone = Host.Item("$item_stone");
        var berries = Host.Item(Host.Food);
        var player = Host.Player(50f, stone, berries);
        // Unhandled uses return false, so the game goes on with its own handling, and nothing is
        // taken or said.
        Assert.False(animal.m_tameable.UseItem(player, stone));
        animal.m_character.m_tamed = true;
        Assert.False(animal.m_tameable.UseItem(player, berries));
        Assert.Equal(2, player.GetInventory().GetAllItems().Count);
        Assert.Empty(player.m_messages);
    }

    [Fact]
    public void SkillCapsFactorGoesPastLevel100ElseTheSkillFactorIsUsed()
    {
        var past100 = ValConfig.AnimalHandlingBonusesPastLevel100;
        try
        {
            // Level 120 with bonuses past 100 gives a factor of 1.2, so 5 + 20 × 1.2 = 29%.
            past100.Value = true;
            var player = Host.Player(120f, Host.Item(Host.Food, 2));
            // The first item is the two-berry stack; each feed goes to a fresh animal, so no
            // cooldown applies.
            Host.Animal().m_tameable.UseItem(player, player.GetInventory().GetAllItems()[0]);
            // With the entry null, the test expects the capped factor: min(120, 100) / 100 = 1,
            // which gives 5 + 20 = 25%.
            ValConfig.AnimalHandlingBonusesPastLevel100 = null;
            Host.Animal().m_tameable.UseItem(player, player.GetInventory().GetAllItems()[0]);
            Assert.Equal(new[] { "TopLeft: You fed Boar: 29% taming chance", "TopLeft: You fed Boar: 25% taming chance" }, player.m_messages);
        }
        finally
        {
            // ValConfig is static and shared by every test, so both the value and the field are
            // put back even when an assertion fails.
            past100.Value = false;
            ValConfig.AnimalHandlingBonusesPastLevel100 = past100;
        }
    }
}
