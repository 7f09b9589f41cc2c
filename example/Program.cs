// The host's part that BepInEx and the game play; the README tells what it does.
using EssenceForAll;
using System;
using UnityEngine;

// Created first: a ZNetView only gets a ZDO if ZNet.instance is set when it wakes.
new GameObject("ZNet").AddComponent<ZNet>();
// Each argument is one player's x position; int.Parse throws on anything but a whole number.
foreach (string metres in args)
    new GameObject("Player").AddComponent<Player>().transform.position.x = int.Parse(metres);
new GameObject("BepInEx").AddComponent<EssenceForAllPlugin>();

GameObject creature = new GameObject("Creature");
// Inactive, so no component wakes until the drops are filled in and SetActive(true) runs below.
creature.SetActive(false);
creature.AddComponent<ZNetView>();
creature.AddComponent<CharacterDrop>().m_drops.AddRange(new[]
{
    new CharacterDrop.Drop { m_prefab = new GameObject("OrbThunderBlood"), m_chance = 0.05f },
    new CharacterDrop.Drop { m_prefab = new GameObject("OrbFrostFire"), m_onePerPlayer = true },
    new CharacterDrop.Drop { m_prefab = new GameObject("Leather"), m_amountMax = 3 },
});
creature.AddComponent<Character>();

GameObject scene = new GameObject("ZNetScene");
// Kept inactive until its prefab list holds the creature, so ZNetScene.Awake sees it.
scene.SetActive(false);
scene.AddComponent<ZNetScene>().m_prefabs.Add(creature);
scene.SetActive(true);

creature.SetActive(true);
foreach (var drop in creature.GetComponent<CharacterDrop>().GenerateDropList())
    Console.WriteLine($"{drop.Key.name} x{drop.Value}");
