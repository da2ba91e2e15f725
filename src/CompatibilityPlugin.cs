/*
 * Links the two mods by finding their types and members through reflection in Start, then patching
 * three game methods with Harmony postfixes. When an untamed animal is damaged by an attacker, the
 * time is stored in a weak table keyed by its Character. The calm postfix reads that time so that
 * a skilled player counts as a threat again for a while after an attack. The hand-feed postfix
 * takes over item uses the game refused when the item is one of the animal's foods: it consumes
 * one item, sends a skill-scaled taming chance over an RPC and trains the skill. Every reflected
 * member is static and set once in Start, and most later uses check it for null.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;

namespace TameableAnimalsImpactfulSkillsFix
{
    [BepInPlugin("ZalleDex.TameableAnimalsImpactfulSkillsFix", "TameableAnimals ImpactfulSkills Compatibility", "1.1.0")]
    [BepInDependency("MidnightMods.ImpactfulSkills", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("adrirf7.TameableAnimals", BepInDependency.DependencyFlags.SoftDependency)]
    public class CompatibilityPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Entries disappear along with their Character, so dead animals leave nothing behind; only
        /// the first array element is used, holding the Time.time of the latest hit.
        /// </summary>
        private static readonly ConditionalWeakTable<Character, float[]> _attacked = new ConditionalWeakTable<Character, float[]>();

        private static Type _taType;
        private static PropertyInfo _usesAnimalAI, _handFeedEnabled, _calmEnabled, _past100Prop;
        private static FieldInfo _animalAI, _charField, _tameField, _dropsField, _skillField;
        private static FieldInfo _calmLvl, _calmCd, _past100Field, _minPct, _maxPct, _xpField, _locInst;
        private static MethodInfo _getFoods, _cdLeft, _pubLvl, _bonusFactor, _translate;

        private void Start()
        {
            var harmony = new Harmony("ZalleDex.TameableAnimalsImpactfulSkillsFix");

            _taType = AccessTools.TypeByName("TameableAnimals.TameableAnimal");
            var tamingPatches = AccessTools.TypeByName("ImpactfulSkills.patches.AnimalTaming");
            var animalWhisper = AccessTools.TypeByName("ImpactfulSkills.patches.AnimalWhisper");
            var valConfig = AccessTools.TypeByName("ImpactfulSkills.ValConfig");
            var skillCaps = AccessTools.TypeByName("ImpactfulSkills.SkillCaps");
            var locMgr = AccessTools.TypeByName("Jotunn.Managers.LocalizationManager");

            // The four required types come from soft dependencies, so if any is missing the plugin
            // returns without patching or logging; SkillCaps and the localization manager are
            // optional.
            if (_taType == null || tamingPatches == null || animalWhisper == null || valConfig == null) return;

            _dropsField = AccessTools.Field(typeof(ItemDrop), "s_instances");
            _usesAnimalAI = AccessTools.Property(_taType, "UsesAnimalAI");
            _animalAI = AccessTools.Field(_taType, "m_animalAI");
            _charField = AccessTools.Field(_taType, "m_character");
            _tameField = AccessTools.Field(_taType, "m_tameable");
            _getFoods = AccessTools.Method(_taType, "GetFoodSharedNames");

            _handFeedEnabled = AccessTools.Property(tamingPatches, "HandFeedingEnabled");
            _calmEnabled = AccessTools.Property(tamingPatches, "CalmEnabled");
            _cdLeft = AccessTools.Method(tamingPatches, "HandFeedCooldownLeft");
            _pubLvl = AccessTools.Method(tamingPatches, "PublishedLevel");
            _skillField = AccessTools.Field(animalWhisper, "AnimalHandling");

            _calmLvl = AccessTools.Field(valConfig, "TamingCalmLevel");
            _calmCd = AccessTools.Field(valConfig, "TamingCalmAttackedCooldown");
            _past100Field = AccessTools.Field(valConfig, "AnimalHandlingBonusesPastLevel100");
            // Both a field and a property are looked up under one name; the hand-feed code prefers
            // the field when it exists.
            _past100Prop = AccessTools.Property(valConfig, "AnimalHandlingBonusesPastLevel100");
            _minPct = AccessTools.Field(valConfig, "TamingHandFeedMinPercent");
            _maxPct = AccessTools.Field(valConfig, "TamingHandFeedMaxPercent");
            _xpField = AccessTools.Field(valConfig, "TamingHandFeedXP");

            if (skillCaps != null)
                _bonusFactor = AccessTools.Method(skillCaps, "GetBonusSkillFactor");

            if (locMgr != null)
            {
                _locInst = AccessTools.Field(locMgr, "Instance");
                _translate = AccessTools.Method(locMgr, "TryTranslate", new[] { typeof(string) });
            }

            // Priority.Low (200) is below Harmony's default of 400, so this postfix runs after postfixes
            // of normal priority.
            harmony.Patch(AccessTools.Method(typeof(Tameable), "UseItem"),
                postfix: new HarmonyMethod(typeof(CompatibilityPlugin), nameof(HandFeedPostfix)) { priority = Priority.Low });

            harmony.Patch(AccessTools.Method(_taType, "IsThreat", new[] { typeof(Character) }),
                postfix: new HarmonyMethod(typeof(CompatibilityPlugin), nameof(CalmPostfix)));

            harmony.Patch(AccessTools.Method(typeof(AnimalAI), "OnDamaged"),
                postfix: new HarmonyMethod(typeof(CompatibilityPlugin), nameof(DamagedPostfix)));

            Logger.LogInfo("TameableAnimals <-> ImpactfulSkills Hand-Feeding & Calm patches active!");
        }

        /// <summary>
        /// Uses the cached Instance field, or else looks up an Instance property. If there is no
        /// manager, no method, or the result is not a string, the key comes back unchanged.
        /// </summary>
        private static string Tr(string k)
        {
            var inst = _locInst != null ? _locInst.GetValue(null) : AccessTools.Property(AccessTools.TypeByName("Jotunn.Managers.LocalizationManager"), "Instance")?.GetValue(null);
            return inst != null && _translate != null ? _translate.Invoke(inst, new object[] { k }) as string ?? k : k;
        }

        /// <summary>
        /// The static field holds a config entry object, whose Value property is read by
        /// reflection; a missing field, a null entry or no Value property gives the default.
        /// </summary>
        private static float CfgF(FieldInfo f, float def)
        {
            var c = f?.GetValue(null);
            return c == null ? def : Convert.ToSingle(AccessTools.Property(c.GetType(), "Value")?.GetValue(c) ?? def);
        }

        private static int CfgI(FieldInfo f, int def)
        {
            var c = f?.GetValue(null);
            return c == null ? def : Convert.ToInt32(AccessTools.Property(c.GetType(), "Value")?.GetValue(c) ?? def);
        }

        /// <summary>
        /// Only hits with an attacker on untamed animals are recorded, so taming clears nothing but
        /// ends further updates.
        /// </summary>
        private static void DamagedPostfix(AnimalAI __instance, Character attacker)
        {
            if (__instance != null && attacker != null)
            {
                var c = __instance.GetComponent<Character>();
                if (c != null && !c.IsTamed()) _attacked.GetValue(c, k => new float[1])[0] = UnityEngine.Time.time;
            }
        }

        /// <summary>
        /// This can only turn a threat verdict from true to false, and only for players.
        /// </summary>
        private static void CalmPostfix(object __instance, Character other, ref bool __result)
        {
            if (!__result || _calmEnabled == null || !(bool)_calmEnabled.GetValue(null)) return;
            var p = other as Player;
            var c = _charField?.GetValue(__instance) as Character;
            var t = _tameField?.GetValue(__instance) as Tameable;
            if (c == null || t == null || c.IsTamed() || p == null) return;
            // Without PublishedLevel the level counts as 0, so with the default calm level of 10
            // the player stays a threat.
            if ((int)(_pubLvl?.Invoke(null, new object[] { p }) ?? 0) < CfgI(_calmLvl, 10)) return;
            // Example with the default 30 s: an attack at t=100 keeps the player a threat at t=120
            // (20 < 30) and allows calm from t=130.
            if (_attacked.TryGetValue(c, out float[] a) && (UnityEngine.Time.time - a[0]) < CfgF(_calmCd, 30f)) return;

            // A sated animal is calmed without any food check; a hungry one needs food in the
            // player's inventory or nearby.
            if (t.IsHungry())
            {
                var foods = _getFoods?.Invoke(__instance, null) as HashSet<string>;
                if (foods == null || foods.Count == 0) return;
                bool has = p.GetInventory().GetAllItems().Exists(i => foods.Contains(i.m_shared.m_name));
                // Dropped items are searched only if the inventory has none, and count only within
                // 10 units of the animal.
                if (!has && _dropsField?.GetValue(null) is IEnumerable insts)
                {
                    foreach (var o in insts)
                    {
                        var it = o as ItemDrop;
                        if (it != null && foods.Contains(it.m_itemData.m_shared.m_name) && UnityEngine.Vector3.Distance(it.transform.position, c.transform.position) <= 10f)
                        {
                            has = true;
                            break;
                        }
                    }
                }
                if (!has) return;
            }
            __result = false;
        }

        /// <summary>
        /// Acts only when the game's own UseItem returned false, and only for the local player on
        /// an untamed animal.
        /// </summary>
        private static void HandFeedPostfix(Tameable __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            if (__result || item == null || user == null || user != Player.m_localPlayer || __instance == null || __instance.IsTamed()) return;
            var character = __instance.GetComponent<Character>();
            var nv = __instance.GetComponent<ZNetView>();
            if (character == null || nv == null || !nv.IsValid() || _handFeedEnabled == null || !(bool)_handFeedEnabled.GetValue(null)) return;
            var ta = __instance.GetComponent(_taType);
            if (ta == null || _usesAnimalAI == null || !(bool)_usesAnimalAI.GetValue(ta)) return;
            var foods = _getFoods?.Invoke(ta, null) as HashSet<string>;
            if (foods == null || !foods.Contains(item.m_shared.m_name)) return;

            // From here on the use counts as handled, even on the frightened and cooldown
            // branches, which consume nothing.
            __result = true;
            var player = Player.m_localPlayer;
            var name = Tr(character.m_name);
            var ai = _animalAI?.GetValue(ta) as BaseAI;
            if (ai != null && ai.IsAlerted())
            {
                player.Message(MessageHud.MessageType.Center, Tr("$taming_feed_frightened").Replace("{0}", name));
                return;
            }
            // A missing cooldown method means no cooldown; the remaining seconds are rounded up
            // for display, so 2.1 shows as 3.
            float cd = _cdLeft != null ? (float)_cdLeft.Invoke(null, new object[] { __instance }) : 0f;
            if (cd > 0f)
            {
                player.Message(MessageHud.MessageType.Center, Tr("$taming_feed_not_ready").Replace("{0}", name).Replace("{1}", UnityEngine.Mathf.CeilToInt(cd).ToString()));
                return;
            }
            // The item is removed before the RPC, so a failed removal sends nothing and grants no
            // experience.
            if (player.GetInventory().RemoveOneItem(item))
            {
                var skill = (Skills.SkillType)_skillField.GetValue(null);
                object past = _past100Field != null ? _past100Field.GetValue(null) : _past100Prop?.GetValue(null);
                // SkillCaps' factor is used when both it and the past-100 setting were found;
                // otherwise the game's GetSkillFactor is used.
                float factor = _bonusFactor != null && past != null ? (float)_bonusFactor.Invoke(null, new object[] { player, skill, past }) : player.GetSkillFactor(skill);
                // Example with defaults 5 and 25: factor 0.5 gives 15; because the lerp is
                // unclamped, factor 1.2 gives 29. Only the lower bound is held at 0.
                float chance = UnityEngine.Mathf.Max(0f, UnityEngine.Mathf.LerpUnclamped(CfgF(_minPct, 5f), CfgF(_maxPct, 25f), factor));
                // The RPC gets a fraction, so 15 percent is sent as 0.15.
                nv.InvokeRPC("ISKILL_HandFeed", chance / 100f);
                __instance.m_sootheEffect.Create(character.GetCenterPoint(), UnityEngine.Quaternion.identity);
                player.RaiseSkill(skill, CfgF(_xpField, 1f));
                // The chance is shown rounded to a whole percent.
                player.Message(MessageHud.MessageType.TopLeft, Tr("$taming_fed").Replace("{0}", name).Replace("{1}", UnityEngine.Mathf.RoundToInt(chance).ToString()));
            }
        }
    }
}
