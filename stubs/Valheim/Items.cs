// Stand-in for Valheim's items and crafting: ItemDrop, Inventory (slots and stacks), ObjectDB, Recipe, Piece,
// PieceTable, CraftingStation and Container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    // The item drops lying in the world.
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        if (!m_itemData.m_dropPrefab && ObjectDB.instance)
        {
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(name.Replace("(Clone)", ""));
        }
        s_instances.Add(this);
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public static void OnCreateNew(GameObject go)
    {
        OnCreateNew(go.GetComponent<ItemDrop>());
    }

    public static void OnCreateNew(ItemDrop item)
    {
        item.m_itemData.m_worldLevel = Game.m_worldLevel;
    }

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public int m_worldLevel;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public ItemData Clone()
        {
            return (ItemData)MemberwiseClone();
        }
    }

    [Serializable]
    public class SharedData
    {
        public string m_name = "";
        public string m_description = "";
        public int m_maxStackSize = 50;
        public PieceTable m_buildPieces;
    }
}

public class Inventory
{
    private readonly string m_name;
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>
    /// The background sprite is dropped in this stub, whereas the game's Inventory constructor
    /// stores it.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool HaveEmptySlot() => m_inventory.Count < m_width * m_height;

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        return CanAddItem(prefab.GetComponent<ItemDrop>().m_itemData, stack);
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        int max = item.m_shared.m_maxStackSize;
        int room = (m_width * m_height - m_inventory.Count) * max
            + m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name).Sum(i => max - i.m_stack);
        return room >= (stack < 0 ? item.m_stack : stack);
    }

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item) ? item : null;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item))
        {
            return false;
        }
        int left = item.m_stack;
        foreach (ItemDrop.ItemData stack in m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name))
        {
            int add = Math.Min(item.m_shared.m_maxStackSize - stack.m_stack, left);
            stack.m_stack += add;
            left -= add;
        }
        while (left > 0)
        {
            ItemDrop.ItemData slot = item.Clone();
            slot.m_stack = Math.Min(left, item.m_shared.m_maxStackSize);
            m_inventory.Add(slot);
            left -= slot.m_stack;
        }
        return true;
    }

    public ItemDrop.ItemData GetItem(string name) => m_inventory.FirstOrDefault(i => i.m_shared.m_name == name);

    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    public int NrOfItemsIncludingStacks() => m_inventory.Sum(i => i.m_stack);

    /// <summary>
    /// In this stub the stack falls by the full amount with no cap and no check that the item is
    /// held here, and true comes back every time. The game's inventory caps the amount at the stack
    /// and returns false for an item it does not hold.
    /// </summary>
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        return true;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_inventory.Where(i => i.m_shared.m_name == name).ToArray())
        {
            int take = Math.Min(item.m_stack, amount);
            RemoveItem(item, take);
            amount -= take;
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    private Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        UpdateRegisters();
    }

    private void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
        {
            m_itemByHash[item.name.GetStableHashCode()] = item;
            item.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = item;
        }
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());

    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out GameObject item) ? item : null;
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public int m_comfort;
    public bool m_canBeRemoved = true;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Container : MonoBehaviour
{
    public string m_name = "Chest";
    public int m_width = 3;
    public int m_height = 2;
    public GameObject m_destroyedLootPrefab;
    public Inventory m_inventory;
    private bool m_inUse;

    private void Awake()
    {
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() => m_inventory;

    public bool IsInUse() => m_inUse;

    public void SetInUse(bool inUse) => m_inUse = inUse;
}
