// Stand-in for the game's own classes, under the names the plug-in uses: only the members the
// plug-in, the other stand-ins, the example and the tests call. There is one peer and no network.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Character : MonoBehaviour
{
}

public class Humanoid : Character
{
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory()
    {
        return m_inventory;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    /// <summary>
    /// Each call appends a new stack with no size limit, unlike the game, whose AddItem builds the
    /// item from its prefab and can fail when there is no room.
    /// </summary>
    public void AddItem(string name, int stack)
    {
        m_items.Add(new ItemDrop.ItemData { m_name = name, m_stack = stack });
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_items;
    }

    public int CountItems(string name)
    {
        return m_items.Where(i => i.m_name == name).Sum(i => i.m_stack);
    }

    public void RemoveItem(ItemDrop.ItemData item)
    {
        m_items.Remove(item);
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_items.Where(i => i.m_name == name).ToList())
        {
            int taken = Math.Min(amount, item.m_stack);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack == 0) RemoveItem(item);
        }
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData;

    public class ItemData
    {
        public string m_name;
        public int m_stack;
    }

    /// <summary>
    /// Makes a bare object named after the item and ignores rotation, unlike the game, which
    /// instantiates the item's drop prefab at that position and rotation.
    /// </summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        GameObject go = new GameObject(item.m_name);
        go.transform.position = position;
        ItemDrop drop = go.AddComponent<ItemDrop>();
        drop.m_itemData = new ItemData { m_name = item.m_name, m_stack = amount };
        return drop;
    }
}

public class Piece : MonoBehaviour
{
    public long m_creator;

    public long GetCreator()
    {
        return m_creator;
    }
}

// With one peer, every network object exists and is owned here.
public class ZNetView : MonoBehaviour
{
    public bool IsValid()
    {
        return true;
    }

    public void ClaimOwnership()
    {
    }
}

public class Container : MonoBehaviour
{
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory()
    {
        return m_inventory;
    }
}

public class Skills
{
    public enum SkillType
    {
        None,
        BloodMagic
    }
}

public class Tameable : MonoBehaviour
{
    public float m_unsummonDistance;
    public float m_unsummonOnOwnerLogoutSeconds;
    public Skills.SkillType m_levelUpOwnerSkill;
    public float m_levelUpFactor = 1f;

    private void Awake()
    {
        // The creature's own set-up has nothing to do here; the plug-in patches this call.
    }
}

public class Door : MonoBehaviour
{
    public ItemDrop m_keyItem;

    /// <summary>
    /// Matches the key by the ItemDrop object's name, unlike the game, which looks for the item's
    /// shared name in the inventory.
    /// </summary>
    public bool HaveKey(Humanoid user)
    {
        return !m_keyItem || user.GetInventory().CountItems(m_keyItem.name) > 0;
    }
}

public class OfferingBowl : MonoBehaviour
{
    public GameObject m_bossPrefab;
    public ItemDrop m_bossItem;
    public int m_bossItems = 1;
    public bool m_useItemStands;
    private Humanoid m_interactUser;
    private bool m_spawnQueued;
    private Vector3 m_spawnPoint;

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || IsBossSpawnQueued()) return false;
        if (!m_bossItem || user.GetInventory().CountItems(m_bossItem.name) < m_bossItems) return false;
        m_interactUser = user;
        InitiateSpawnBoss(GetSpawnPosition(), true);
        return true;
    }

    public string GetHoverText()
    {
        return name + "\n[<color=yellow><b>E</b></color>] Offer " + m_bossItems + " " + (m_bossItem ? m_bossItem.name : "");
    }

    // The host's part: the game spawns the queued boss a moment after the offering.
    public GameObject SpawnBoss()
    {
        if (!m_spawnQueued) return null;
        m_spawnQueued = false;
        GameObject boss = new GameObject(m_bossPrefab.name + "(Clone)");
        boss.transform.position = m_spawnPoint;
        boss.AddComponent<Character>();
        return boss;
    }

    private bool IsBossSpawnQueued()
    {
        return m_spawnQueued;
    }

    private Vector3 GetSpawnPosition()
    {
        return transform.position + Vector3.up;
    }

    private void InitiateSpawnBoss(Vector3 point, bool removeItemsFromInventory)
    {
        if (removeItemsFromInventory) m_interactUser.GetInventory().RemoveItem(m_bossItem.name, m_bossItems);
        m_spawnPoint = point;
        m_spawnQueued = true;
    }
}

public class Terminal
{
    private static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public readonly List<string> m_output = new List<string>();

    public void AddString(string text)
    {
        m_output.Add(text);
    }

    // Runs one typed line as the console does: the first word names the command.
    public void TryRunCommand(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        ConsoleCommand command;
        if (words.Length > 0 && commands.TryGetValue(words[0], out command))
            command.m_action(new ConsoleEventArgs(words, this));
    }

    public class ConsoleCommand
    {
        internal readonly Action<ConsoleEventArgs> m_action;

        public ConsoleCommand(string command, string description, Action<ConsoleEventArgs> action)
        {
            m_action = action;
            commands[command] = this;
        }
    }

    public class ConsoleEventArgs
    {
        private readonly string[] m_args;

        public ConsoleEventArgs(string[] args, Terminal context)
        {
            m_args = args;
            Context = context;
        }

        public Terminal Context { get; }

        public int Length
        {
            get { return m_args.Length; }
        }

        public string this[int i]
        {
            get { return m_args[i]; }
        }
    }
}
