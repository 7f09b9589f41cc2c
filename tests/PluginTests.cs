/*
 * Checks EssenceForAllPlugin through the game objects it hooks: each test writes a cfg, adds the
 * plugin and usually a ZNet, places players along x, spawns creatures with chosen drops, then
 * reads the drop list, the count stored in the creature's ZDO, the cfg or the captured log.
 * Dispose destroys everything Make recorded, which takes players out of the static list and clears
 * ZNet.instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Harmony patches and the game's players are global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EssenceForAll.Tests
{
    // Each test plays the host's part as the example does; Dispose destroys what it made.
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// The path BaseUnityPlugin gives its ConfigFile, relative to the working directory.
        /// </summary>
        private static readonly string CfgPath = Path.Combine("BepInEx", "config", EssenceForAllPlugin.ModGuid + ".cfg");
        private readonly List<GameObject> _made = new();
        private readonly StringWriter _log = new();
        private EssenceForAllPlugin _plugin;

        public void Dispose() => _made.ForEach(UnityEngine.Object.Destroy);

        [Fact]
        public void Load_BindsDefaults_TakesFileValues_AndPatches()
        {
            // The file's value replaces the default, so only Leather counts as essence here.
            Load("[General]\nEssenceItems = Leather");
            Assert.Equal("Enabled = True,EssenceItems = Leather,MultiplyByPlayers = True,PlayerRange = 200,LogDrops = False",
                string.Join(",", File.ReadLines(CfgPath).Where(l => l.Contains(" = ") && l[0] != '#')));
            // Leather drops despite its 0% chance, once even with no players around; OrbFrostFire,
            // no longer listed, does not.
            Assert.Equal("Leather x1", Kill(Spawn(Drop("Leather", 0), Drop("OrbFrostFire", 0))));
        }

        [Fact]
        public void SettingEssenceItems_RebuildsTheSet()
        {
            Load();
            Set("EssenceItems", " leather, ,ORBFROSTFIRE ");
            // Entries are trimmed, matched without regard to case and blanks skipped; the prefab
            // named by an empty string is not matched.
            Assert.Equal("Leather x1 OrbFrostFire x1", Kill(Spawn(Drop("Leather", 0), Drop("", 0), Drop("OrbFrostFire", 0))));
        }

        [Fact]
        public void Unload_RemovesThePatches()
        {
            Load();
            CharacterDrop creature = Spawn(Drop("OrbFrostFire", 0));
            UnityEngine.Object.Destroy(_plugin.gameObject);
            // With the plugin destroyed the 0% drop is rolled as the game rolls it, so nothing
            // drops.
            Assert.Empty(Kill(creature));
        }

        [Fact]
        public void Spawn_StoresPlayersInRange_OnceByTheOwner_OfEssenceCreatures()
        {
            Load();
            // The creature sits at the origin, so with the default range of 200 the players at 10
            // and 150 count and the one at 250 does not.
            PlayersAt(10, 150, 250);
            Assert.Equal(2, Stored(Spawn(Drop("OrbFrostFire"))));
            // A ZDO owned by another peer gets no count.
            Assert.Equal(0, Stored(Spawn<Character>(zdo => zdo.m_owner = 2, Drop("OrbFrostFire"))));
            // A count already in the ZDO is kept, not recounted.
            Assert.Equal(5, Stored(Spawn<Character>(zdo => zdo.Set("EssenceForAll_Players", 5), Drop("OrbFrostFire"))));
            Assert.Equal(0, Stored(Spawn(Drop("Leather"))));
            Assert.Equal(0, Stored(Spawn<Player>(null, Drop("OrbFrostFire"))));
        }

        [Fact]
        public void Death_DropsEveryEssence_TimesTheCountStoredAtSpawn()
        {
            Load();
            PlayersAt(0, 10, 500);
            CharacterDrop creature = Spawn(Drop("OrbThunderBlood", 0), Drop("OrbFrostFire", 0, true), Drop("Leather"));
            creature.transform.position.x = 500;
            // The count of 2 stored at spawn is used although the creature dies at 500; the
            // one-per-player drop gives all 3 players and is not multiplied.
            Assert.Equal("OrbThunderBlood x2 OrbFrostFire x3 Leather x1", Kill(creature));
            Assert.Equal(0, creature.m_drops[0].m_chance);
        }

        [Fact]
        public void Death_FollowsTheSettings()
        {
            Load(network: false);
            PlayersAt(0, 490, 500, 510);
            // With no network at spawn no count is stored, so players are counted where it dies.
            CharacterDrop creature = Spawn(Drop("OrbFrostFire", 0));
            creature.transform.position.x = 500;
            // At 500 the players at 490, 500 and 510 are within 200; the one at 0 is not.
            Assert.Equal("OrbFrostFire x3", Kill(creature));

            Make("ZNet").AddComponent<ZNet>();
            // Range 0 counts all four players wherever they stand, and with a network up the count
            // is stored at spawn.
            Set("PlayerRange", 0f);
            Set("LogDrops", true);
            Assert.Equal("OrbFrostFire x4 Leather x1", Kill(Spawn(Drop("OrbFrostFire", 0), Drop("Leather"))));
            Assert.Equal("[Info   :EssenceForAll] Creature: 4 player(s): OrbFrostFire x4", _log.ToString().Trim());

            Set("MultiplyByPlayers", false);
            Assert.Equal("OrbFrostFire x1", Kill(Spawn(Drop("OrbFrostFire", 0))));
            Set("Enabled", false);
            Assert.Empty(Kill(Spawn(Drop("OrbFrostFire", 0))));
        }

        [Fact]
        public void SceneLoad_LogsEachPrefabsEssences()
        {
            Load();
            GameObject scene = new GameObject("ZNetScene");
            scene.SetActive(false);
            scene.AddComponent<ZNetScene>().m_prefabs.AddRange(new[]
                { Make("Rock"), Spawn(Drop("Leather")).gameObject, Spawn(Drop("OrbFrostFire", 0)).gameObject });
            scene.SetActive(true);
            // Rock has no drops and Leather is no essence, so only the OrbFrostFire creature is
            // logged, with its amount range and its chance as a percentage.
            Assert.Equal($"[Info   :EssenceForAll] Creature drops OrbFrostFire 1-1 at {0:P0}", _log.ToString().Trim());
        }

        private void Load(string cfg = "", bool network = true)
        {
            // Written before the plugin is added, since ConfigFile reads it in its constructor;
            // output is captured from then on.
            Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
            File.WriteAllText(CfgPath, cfg);
            Console.SetOut(_log);
            _plugin = Make("BepInEx").AddComponent<EssenceForAllPlugin>();
            // Added after the plugin; without it later ZNetViews get no ZDO.
            if (network) Make("ZNet").AddComponent<ZNet>();
        }

        // Binding a bound setting again returns its entry.
        private void Set<T>(string key, T value) => _plugin.Config.Bind("General", key, value, "").Value = value;

        private GameObject Make(string name)
        {
            GameObject go = new GameObject(name);
            _made.Add(go);
            return go;
        }

        private void PlayersAt(params float[] metres)
        {
            foreach (float x in metres)
                Make("Player").AddComponent<Player>().transform.position.x = x;
        }

        private CharacterDrop.Drop Drop(string item, float chance = 1, bool onePerPlayer = false) =>
            new CharacterDrop.Drop { m_prefab = Make(item), m_chance = chance, m_onePerPlayer = onePerPlayer };

        private CharacterDrop Spawn(params CharacterDrop.Drop[] drops) => Spawn<Character>(null, drops);

        // Spawns a creature at the origin; prepare gets its ZDO before the creature wakes.
        private CharacterDrop Spawn<T>(Action<ZDO> prepare, params CharacterDrop.Drop[] drops) where T : Character, new()
        {
            GameObject go = Make("Creature");
            // The view wakes at once, so its ZDO exists only if a ZNet is up; otherwise prepare
            // gets null.
            ZDO zdo = go.AddComponent<ZNetView>().GetZDO();
            prepare?.Invoke(zdo);
            // Deactivated so CharacterDrop and the Character wake in added order on
            // SetActive(true), with the drops already in place.
            go.SetActive(false);
            go.AddComponent<CharacterDrop>().m_drops.AddRange(drops);
            go.AddComponent<T>();
            go.SetActive(true);
            return go.GetComponent<CharacterDrop>();
        }

        private static int Stored(CharacterDrop creature) => creature.GetComponent<ZNetView>().GetZDO().GetInt("EssenceForAll_Players", 0);

        private static string Kill(CharacterDrop creature) =>
            string.Join(" ", creature.GenerateDropList().Select(d => $"{d.Key.name} x{d.Value}"));
    }
}
