/*
 * Patches CharacterDrop.GenerateDropList so that configured essence drops pass their drop roll and
 * their rolled amounts are multiplied by a player count. Before the original method runs, the
 * prefix sets each essence drop's chance to 1 and saves the old chances in Harmony's __state.
 * Afterwards, the postfix restores those chances and scales the matching entries in the result
 * list. The player count comes from the creature's ZDO key written by SpawnPatches, or from a live
 * count if none is stored. A second patch logs every prefab's essence drops when ZNetScene wakes.
 */
using BepInEx.Logging;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace EssenceForAll
{
    [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
    internal static class DropPatches
    {
        [HarmonyPrefix]
        private static void Prefix(CharacterDrop __instance, out List<KeyValuePair<CharacterDrop.Drop, float>> __state)
        {
            // __state is an out parameter, so it must be assigned on every path; null tells the
            // postfix that nothing was changed.
            __state = null;
            if (!EssenceForAllPlugin.Enabled.Value) return;
            foreach (CharacterDrop.Drop drop in __instance.m_drops)
            {
                if (!EssenceForAllPlugin.IsEssence(drop)) continue;
                (__state ?? (__state = new List<KeyValuePair<CharacterDrop.Drop, float>>())).Add(
                    new KeyValuePair<CharacterDrop.Drop, float>(drop, drop.m_chance));
                // Raises the chance for the original roll only; the postfix puts the saved value
                // back.
                drop.m_chance = 1f;
            }
        }

        [HarmonyPostfix]
        private static void Postfix(CharacterDrop __instance, List<KeyValuePair<GameObject, int>> __result,
            List<KeyValuePair<CharacterDrop.Drop, float>> __state)
        {
            // Null means the mod is disabled or the creature has no essence drops, so the result
            // is left as rolled.
            if (__state == null) return;
            foreach (KeyValuePair<CharacterDrop.Drop, float> s in __state)
                s.Key.m_chance = s.Value;

            // Chances are restored before this check, so they are reset even when no result
            // exists.
            if (__result == null) return;

            int players = 1;
            if (EssenceForAllPlugin.MultiplyByPlayers.Value)
            {
                ZNetView view = __instance.GetComponent<ZNetView>();
                // A stored value is the count from spawn time; 0 means nothing was stored or the
                // view is invalid, which falls back to counting players around the creature now.
                int stored = view != null && view.IsValid() ? view.GetZDO().GetInt(SpawnPatches.PlayersKey, 0) : 0;
                players = stored > 0 ? stored : SpawnPatches.CountPlayers(__instance.transform.position);
            }

            StringBuilder log = EssenceForAllPlugin.LogDrops.Value ? new StringBuilder() : null;
            for (int i = 0; i < __result.Count; i++)
            {
                GameObject prefab = __result[i].Key;
                // When no essence drop matches, FirstOrDefault returns a default pair whose Key is
                // null, so non-essence items are skipped.
                CharacterDrop.Drop drop = __state.FirstOrDefault(s => s.Key.m_prefab == prefab).Key;
                if (drop == null || drop.m_onePerPlayer) continue;
                // For example, a rolled amount of 2 with 3 counted players becomes 6.
                int amount = __result[i].Value * players;
                __result[i] = new KeyValuePair<GameObject, int>(prefab, amount);
                log?.Append($" {prefab.name} x{amount}");
            }
            if (log != null)
                EssenceForAllPlugin.Log.LogInfo($"{__instance.name}: {players} player(s):{log}");
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ScenePatches
    {
        // Logs the essence drops of every creature prefab once prefabs are loaded.
        [HarmonyPostfix]
        private static void Postfix(ZNetScene __instance)
        {
            foreach (GameObject prefab in __instance.m_prefabs)
            {
                CharacterDrop drops = prefab != null ? prefab.GetComponent<CharacterDrop>() : null;
                if (drops == null) continue;
                // Each entry reads as name, amount range and chance as a whole percentage; an
                // empty join means the prefab has no essence drops.
                string essences = string.Join(", ",
                    drops.m_drops.Where(EssenceForAllPlugin.IsEssence)
                        .Select(d => $"{d.m_prefab.name} {d.m_amountMin}-{d.m_amountMax} at {d.m_chance:P0}"));
                if (essences.Length > 0)
                    EssenceForAllPlugin.Log.LogInfo($"{prefab.name} drops {essences}");
            }
        }
    }
}
