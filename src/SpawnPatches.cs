using HarmonyLib;
using System.Linq;
using UnityEngine;

namespace EssenceForAll
{
    [HarmonyPatch]
    internal static class SpawnPatches
    {
        // Where the multiplier is stored on the creature's ZDO.
        internal const string PlayersKey = "EssenceForAll_Players";

        // Record how many players are near a creature the moment it spawns, so the
        // drop generation later finds the value stored on the ZDO.
        [HarmonyPatch(typeof(Character), "Awake")]
        [HarmonyPostfix]
        private static void Awake_Postfix(Character __instance)
        {
            if (__instance.IsPlayer()) return;
            CharacterDrop drops = __instance.GetComponent<CharacterDrop>();
            if (drops == null || !DropsEssence(drops)) return;

            ZNetView view = __instance.GetComponent<ZNetView>();
            ZDO zdo = view != null && view.IsValid() ? view.GetZDO() : null;
            // Only the owner writes the count, and only once. A value above zero is kept when the
            // creature loads again, so the count stays the one taken at first spawn.
            if (zdo == null || !view.IsOwner() || zdo.GetInt(PlayersKey, 0) > 0) return;

            zdo.Set(PlayersKey, CountPlayers(__instance.transform.position));
        }

        private static bool DropsEssence(CharacterDrop drops)
        {
            foreach (CharacterDrop.Drop d in drops.m_drops)
                if (EssenceForAllPlugin.IsEssence(d)) return true;
            return false;
        }

        internal static int CountPlayers(Vector3 position)
        {
            float range = EssenceForAllPlugin.PlayerRange.Value;
            // A range of zero or below counts every player ZNet knows of, near or not.
            if (range <= 0f && ZNet.instance != null)
            {
                return Mathf.Max(1, ZNet.instance.GetNrOfPlayers());
            }
            int count = Player.GetAllPlayers()
                .Count(p => p != null && Vector3.Distance(p.transform.position, position) <= range);
            // The count is never below 1, so multiplying can never zero out or remove a drop.
            return Mathf.Max(1, count);
        }
    }
}
