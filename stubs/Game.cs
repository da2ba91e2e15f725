// Stand-in for the game's own types (global namespace): characters, the player and the items,
// taming, animal AI, the network view, messages and skills, each keeping what it is given.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";
    public bool m_tamed;
    public bool IsTamed() => m_tamed;
    public Vector3 GetCenterPoint() => transform.position;
}

public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private readonly Inventory m_inventory = new Inventory();
    public readonly Dictionary<Skills.SkillType, float> m_skillLevels = new Dictionary<Skills.SkillType, float>();
    public readonly Dictionary<Skills.SkillType, float> m_skillRaised = new Dictionary<Skills.SkillType, float>();
    public readonly List<string> m_messages = new List<string>();

    public Inventory GetInventory() => m_inventory;
    public float GetSkillLevel(Skills.SkillType skill) => m_skillLevels.TryGetValue(skill, out var l) ? l : 0f;
    public float GetSkillFactor(Skills.SkillType skill) => Math.Min(GetSkillLevel(skill), 100f) / 100f;
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skillRaised[skill] = (m_skillRaised.TryGetValue(skill, out var r) ? r : 0f) + value;
    /// <summary>
    /// This stub only records the type and text in m_messages, whereas the game shows the message
    /// on its HUD.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg) => m_messages.Add(type + ": " + msg);
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item)) return false;
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }
}

public class ItemDrop : MonoBehaviour
{
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();
    public ItemData m_itemData = new ItemData();

    private void Awake() => s_instances.Add(this);

    public class ItemData
    {
        public int m_stack = 1;
        public SharedData m_shared = new SharedData();
        public class SharedData { public string m_name = ""; }
    }
}

public class Tameable : MonoBehaviour
{
    public bool m_hungry = true;
    public EffectList m_sootheEffect = new EffectList();
    public bool IsTamed() => GetComponent<Character>().IsTamed();
    public bool IsHungry() => m_hungry;

    /// <summary>
    /// The game takes no item from an untamed animal's user; hand-feeding is what the plug-in adds.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class EffectList
{
    public readonly List<Vector3> m_created = new List<Vector3>();
    public void Create(Vector3 basePos, Quaternion baseRot) => m_created.Add(basePos);
}

public class BaseAI : MonoBehaviour
{
    protected bool m_alerted;
    public bool IsAlerted() => m_alerted;
}

public class AnimalAI : BaseAI
{
    /// <summary>
    /// A hit alerts the animal.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDamaged(float damage, Character attacker) => m_alerted = true;
}

public class ZNetView : MonoBehaviour
{
    public readonly List<(float time, string method, object[] parameters)> m_sent = new List<(float, string, object[])>();
    /// <summary>
    /// This is always true in the stub, whereas the game's view is valid only while it has a
    /// network object behind it.
    /// </summary>
    public bool IsValid() => true;
    /// <summary>
    /// This records the call, with the current clock, in m_sent instead of sending it over the
    /// network as the game does.
    /// </summary>
    public void InvokeRPC(string method, params object[] parameters) => m_sent.Add((Time.time, method, parameters));
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Skills
{
    public enum SkillType { None }
}
