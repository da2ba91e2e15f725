// Stand-in for the ImpactfulSkills mod: its taming settings, the Animal Handling skill and the
// skill factor past level 100.
using BepInEx.Configuration;
using UnityEngine;

namespace ImpactfulSkills
{
    public static class ValConfig
    {
        public static ConfigEntry<int> TamingCalmLevel = new ConfigEntry<int>(10);
        public static ConfigEntry<float> TamingCalmAttackedCooldown = new ConfigEntry<float>(30f);
        public static ConfigEntry<bool> AnimalHandlingBonusesPastLevel100 = new ConfigEntry<bool>(false);
        public static ConfigEntry<float> TamingHandFeedMinPercent = new ConfigEntry<float>(5f);
        public static ConfigEntry<float> TamingHandFeedMaxPercent = new ConfigEntry<float>(25f);
        public static ConfigEntry<float> TamingHandFeedXP = new ConfigEntry<float>(1f);
    }

    public static class SkillCaps
    {
        public static float GetBonusSkillFactor(Player player, Skills.SkillType skill, ConfigEntry<bool> pastLevel100) =>
            pastLevel100.Value ? player.GetSkillLevel(skill) / 100f : player.GetSkillFactor(skill);
    }
}

namespace ImpactfulSkills.patches
{
    public static class AnimalWhisper
    {
        public static Skills.SkillType AnimalHandling = (Skills.SkillType)1701;
    }

    public static class AnimalTaming
    {
        private const float HandFeedCooldown = 10f;

        public static bool HandFeedingEnabled { get; set; } = true;
        public static bool CalmEnabled { get; set; } = true;

        /// <summary>
        /// Seconds left of the cooldown that starts with the animal's last ISKILL_HandFeed RPC.
        /// </summary>
        public static float HandFeedCooldownLeft(Tameable tameable)
        {
            var sent = tameable.GetComponent<ZNetView>().m_sent.FindLast(s => s.method == "ISKILL_HandFeed");
            return sent.method == null ? 0f : Mathf.Max(0f, sent.time + HandFeedCooldown - Time.time);
        }

        public static int PublishedLevel(Player player) => (int)player.GetSkillLevel(AnimalWhisper.AnimalHandling);
    }
}
