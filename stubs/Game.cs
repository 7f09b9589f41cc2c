// Stand-in for the game's classes that the plugin and the example call: creatures, players, the
// network and its objects, drops and the prefab scene.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    // Runs when the creature spawns; SpawnPatches hooks it.
    protected virtual void Awake()
    {
    }

    public virtual bool IsPlayer() => false;
}

public class Player : Character
{
    private static readonly List<Player> s_players = new();

    public static List<Player> GetAllPlayers() => s_players;

    public override bool IsPlayer() => true;

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    private void OnDestroy() => s_players.Remove(this);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private void Awake() => instance = this;

    private void OnDestroy() => instance = null;

    public int GetNrOfPlayers() => Player.GetAllPlayers().Count;
}

public class ZDO
{
    // The id of the peer that owns the object; 0 is this one.
    public long m_owner;
    private readonly Dictionary<string, int> m_ints = new();

    public int GetInt(string name, int defaultValue) => m_ints.GetValueOrDefault(name, defaultValue);

    public void Set(string name, int value) => m_ints[name] = value;
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    // An object gets its ZDO only while a network runs.
    private void Awake() => m_zdo = ZNet.instance != null ? new ZDO() : null;

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;

    public bool IsOwner() => m_zdo?.m_owner == 0;
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_onePerPlayer;
    }

    public List<Drop> m_drops = new();

    // Rolls the drops when the creature dies; DropPatches hooks it.
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        List<KeyValuePair<GameObject, int>> result = new();
        foreach (Drop drop in m_drops)
        {
            if (drop.m_prefab == null || System.Random.Shared.NextDouble() >= drop.m_chance) continue;
            int amount = drop.m_onePerPlayer
                ? Player.GetAllPlayers().Count
                : System.Random.Shared.Next(drop.m_amountMin, drop.m_amountMax + 1);
            if (amount > 0) result.Add(new(drop.m_prefab, amount));
        }
        return result;
    }
}

public class ZNetScene : MonoBehaviour
{
    public List<GameObject> m_prefabs = new();

    // Runs once the game's prefabs are loaded; ScenePatches hooks it.
    private void Awake()
    {
    }
}
