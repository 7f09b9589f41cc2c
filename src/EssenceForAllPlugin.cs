/*
 * Entry point that binds the config entries, builds the set of essence prefab names and applies
 * every Harmony patch in the assembly. The static fields are read by the patch classes. The name
 * set is rebuilt whenever the EssenceItems setting changes. Patches are removed when the plugin is
 * destroyed.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EssenceForAll
{
    // Makes the configured essence drops always drop and multiplies their amount
    // by the number of players near the creature when it spawned.
    [BepInPlugin(ModGuid, ModName, PluginInfo.Version)]
    public class EssenceForAllPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id, so UnpatchSelf removes only patches made under it.
        /// </summary>
        public const string ModGuid = "com.prirotra.essenceforall";
        public const string ModName = "EssenceForAll";
        public const string ModVersion = "1.0.1";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<string> EssenceItems;
        internal static ConfigEntry<bool> MultiplyByPlayers;
        internal static ConfigEntry<float> PlayerRange;
        internal static ConfigEntry<bool> LogDrops;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true, "Master switch.");
            EssenceItems = Config.Bind("General", "EssenceItems",
                "OrbThunderBlood,OrbFrostFire",
                "Comma-separated item prefab names that always drop and are multiplied by the player count.");
            MultiplyByPlayers = Config.Bind("General", "MultiplyByPlayers", true,
                "If true, the essence amount is multiplied by the number of players near the creature when it spawned.");
            PlayerRange = Config.Bind("General", "PlayerRange", 200f,
                "Players within this many meters of a creature when it spawns are counted. 0 = every player in the world.");
            LogDrops = Config.Bind("General", "LogDrops", false, "Logs every boosted essence drop (for troubleshooting).");

            // Config entries and the name set are ready before patching, so patches never read
            // unbound entries.
            ParseEssences();
            // Reparsing on change lets edited names affect later IsEssence checks without a
            // restart.
            EssenceItems.SettingChanged += (_, __) => ParseEssences();
            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll(typeof(EssenceForAllPlugin).Assembly);
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        /// <summary>
        /// The set is replaced as a whole rather than mutated.
        /// </summary>
        private static HashSet<string> s_essences = new HashSet<string>();

        private static void ParseEssences()
        {
            // For example, "OrbThunderBlood, ,orbfrostfire" yields two names; blanks are dropped,
            // and matching ignores case.
            s_essences = new HashSet<string>(
                EssenceItems.Value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0),
                System.StringComparer.OrdinalIgnoreCase);
        }

        internal static bool IsEssence(CharacterDrop.Drop drop)
        {
            // A null drop or a null prefab counts as not an essence.
            return drop?.m_prefab != null && s_essences.Contains(drop.m_prefab.name);
        }
    }
}
