/*
 * Runs a bait-fed fish trap on a networked object. A switch takes bait items from a player, and
 * the owner appends their prefab names to a queue kept in ZDO keys "item0", "item1", ... with the
 * count in s_queued. Every second each peer refreshes the visuals. The owner also turns the real
 * network time since the last tick into one-second steps, capped at 3600, that advance a bake
 * timer. Each time the timer reaches m_secPerProduct, the head bait is dequeued and a fish picked
 * by biome odds goes into the container. When the piece is destroyed, the owner drops the
 * remaining bait as items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TortaVel;

[Serializable]
public class FishnetTrap : MonoBehaviour
{
    public string m_name = "FishnetTrap";
    public string m_addOreTooltip = "Add Fishbait";
    public string m_emptyOreTooltip = "Empty the basket";
    /// <summary>
    /// Largest bait queue accepted; with 0 the trap counts as active and ticks with an empty queue,
    /// but a fish is only made when bait is queued.
    /// </summary>
    public int m_maxOre = 20;
    /// <summary>
    /// Number of one-second ticks per fish; at 120, one bait turns into a fish after two minutes of
    /// ticks.
    /// </summary>
    public float m_secPerProduct = 120f;

    public Switch m_addOreSwitch;
    public Switch m_emptyOreSwitch;
    public Transform m_outputPoint;
    public GameObject m_enabledObject;
    public GameObject m_disabledObject;
    public GameObject m_haveFuelObject;
    public GameObject m_haveOreObject;
    public GameObject m_noOreObject;
    public Animator[] m_animators;
    public EffectList m_oreAddedEffects = new();
    public EffectList m_fuelAddedEffects = new();
    public EffectList m_produceEffects = new();

    public float m_addOreAnimationDuration;
    /// <summary>
    /// Starts far in the past so the add-animation window in UpdateState is closed until bait is
    /// first added.
    /// </summary>
    private float m_addedOreTime = -1000f;
    private StringBuilder m_sb = new();

    public List<ItemConversion> m_conversion;

    private ZNetView m_nview;
    public Container m_container;
    public GameObject m_full;
    /// <summary>
    /// Container item count that SetNetState uses for its fill stages.
    /// </summary>
    public int m_maxFish = 50;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // With no view or ZDO, no handlers, RPCs or update loop are set up.
        if (m_nview == null || m_nview.GetZDO() == null)
            return;
        if (m_addOreSwitch)
        {
            m_addOreSwitch.m_onUse += OnAddOre;
            m_addOreSwitch.m_onHover = OnHoverAddOre;
        }

        if (m_emptyOreSwitch)
        {
            m_emptyOreSwitch.m_onUse += OnEmpty;
            m_emptyOreSwitch.m_onHover += OnHoverEmptyOre;
        }

        m_nview.Register<string>("AddOre", RPC_AddOre);
        m_nview.Register("EmptyProcessed", RPC_EmptyProcessed);
        // A missing container stops Awake before the destruction hook and the update loop, so the
        // trap then produces nothing.
        if (m_container == null)
        {
            Debug.LogWarning("There is no container");
            return;
        }

        WearNTear wearNTear = GetComponent<WearNTear>();
        if (wearNTear)
            wearNTear.m_onDestroyed += OnDestroyed;
        InvokeRepeating("UpdateFishnetTrap", 1f, 1f);
    }

    private void DropAllItems()
    {
        // Each pass reads the head and then dequeues it, so the queue shrinks to zero; names with
        // no matching conversion are removed without a drop.
        while (GetQueueSize() > 0)
        {
            string queuedOre = GetQueuedOre();
            RemoveOneOre();
            var itemConversion = GetItemConversion(queuedOre);
            if (itemConversion != null)
            {
                // One unit above the trap plus a random offset within a 0.3 radius, so the dropped
                // items do not stack on one spot.
                Vector3 position = transform.position + Vector3.up + UnityEngine.Random.insideUnitSphere * 0.3f;
                Quaternion rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f);
                ItemDrop.OnCreateNew(UnityEngine.Object.Instantiate(itemConversion.m_from.gameObject, position, rotation));
            }
        }
    }

    private void OnDestroyed()
    {
        if (!m_nview.IsOwner())
            return;
        DropAllItems();
    }

    private bool IsItemAllowed(ItemDrop.ItemData item) => IsItemAllowed(item.m_dropPrefab.name);

    private bool IsItemAllowed(string itemName)
    {
        foreach (ItemConversion itemConversion in m_conversion)
        {
            if (itemConversion.m_from.gameObject.name == itemName)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first inventory match in conversion-list order, looked up by the item's shared
    /// name rather than the prefab name used elsewhere.
    /// </summary>
    private ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        foreach (ItemConversion itemConversion in m_conversion)
        {
            var name = itemConversion.m_from.m_itemData.m_shared.m_name;
            ItemDrop.ItemData itemData = inventory.GetItem(name);
            if (itemData != null)
                return itemData;
        }

        return null;
    }

    private bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        // With no item passed in, the first acceptable item in the user's inventory is used.
        if (item == null)
        {
            item = FindCookableItem(user.GetInventory());
            if (item == null)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_noprocessableitems");
                return false;
            }
        }

        if (!IsItemAllowed(item.m_dropPrefab.name))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wontwork");
            return false;
        }

        ZLog.Log("trying to add " + item.m_shared.m_name);
        if (GetQueueSize() >= m_maxOre)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }

        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);
        // One unit leaves the local inventory here, and the owner appends it to the queue through
        // RPC_AddOre.
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("AddOre", item.m_dropPrefab.name);
        // Opens the window in which UpdateState keeps the animators running.
        m_addedOreTime = Time.time;
        if (m_addOreAnimationDuration > 0f)
            SetAnimation(true);
        return true;
    }

    private float GetBakeTimer()
    {
        return !m_nview.IsValid() ? 0.0f : m_nview.GetZDO().GetFloat(ZDOVars.s_bakeTimer);
    }

    private void SetBakeTimer(float t)
    {
        if (!m_nview.IsValid())
            return;
        m_nview.GetZDO().Set(ZDOVars.s_bakeTimer, t);
    }

    private float GetFuel()
    {
        return !m_nview.IsValid() ? 0.0f : m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);
    }

    private void SetFuel(float fuel)
    {
        if (!m_nview.IsValid())
            return;
        m_nview.GetZDO().Set(ZDOVars.s_fuel, fuel);
    }

    private int GetQueueSize()
    {
        return !m_nview.IsValid() ? 0 : m_nview.GetZDO().GetInt(ZDOVars.s_queued);
    }

    private void RPC_AddOre(long sender, string name)
    {
        if (!m_nview.IsOwner())
            return;
        if (!IsItemAllowed(name))
        {
            ZLog.Log("Item not allowed " + name);
        }
        else
        {
            QueueOre(name);
            m_oreAddedEffects.Create(transform.position, transform.rotation);
            ZLog.Log("Added ore " + name);
        }
    }

    private void QueueOre(string name)
    {
        int queueSize = GetQueueSize();
        // Appends by writing at slot index = current count and then incrementing; with 2 queued,
        // the name goes to "item2" and the count becomes 3.
        m_nview.GetZDO().Set("item" + queueSize, name);
        m_nview.GetZDO().Set(ZDOVars.s_queued, queueSize + 1);
    }

    private string GetQueuedOre()
    {
        // An empty string stands for an empty queue, and callers test for it.
        return GetQueueSize() == 0 ? "" : m_nview.GetZDO().GetString(ZDOVars.s_item0);
    }

    private void RemoveOneOre()
    {
        int queueSize = GetQueueSize();
        if (queueSize == 0)
            return;
        // Shifts every entry one slot toward the front; with 3 queued, item0←item1, item1←item2,
        // item2←item3 (the slot past the end), then the count becomes 2.
        for (int index = 0; index < queueSize; ++index)
        {
            string next = m_nview.GetZDO().GetString("item" + (index + 1));
            m_nview.GetZDO().Set("item" + index, next);
        }

        m_nview.GetZDO().Set(ZDOVars.s_queued, queueSize - 1);
    }

    private bool OnEmpty(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        if (GetProcessedQueueSize() <= 0)
            return false;
        m_nview.InvokeRPC("EmptyProcessed");
        return true;
    }

    private void RPC_EmptyProcessed(long sender)
    {
        if (!m_nview.IsOwner())
        {
        }
    }

    /// <summary>
    /// Measures the seconds since the stamp stored by the previous call and then restamps. The
    /// first call defaults to now and yields 0. Time passed while no update ran is counted on the
    /// next call.
    /// </summary>
    private double GetDeltaTime()
    {
        var now = ZNet.instance.GetTime();
        DateTime dateTime = new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_startTime,now.Ticks));
        var seconds = (now - dateTime).TotalSeconds;
        m_nview.GetZDO().Set(ZDOVars.s_startTime, now.Ticks);
        return seconds;
    }

    private float GetAccumulator()
    {
        return !m_nview.IsValid() ? 0.0f : m_nview.GetZDO().GetFloat(ZDOVars.s_accTime);
    }

    private void SetAccumulator(float t)
    {
        if (!m_nview.IsValid())
            return;
        m_nview.GetZDO().Set(ZDOVars.s_accTime, t);
    }

    private void UpdateFishnetTrap()
    {
        if (!m_nview.IsValid())
            return;
        UpdateState();
        if (!m_nview.IsOwner())
            return;
        // While the container is full this returns before GetDeltaTime, so the stamp is not
        // refreshed and that time counts once a slot frees, up to the 3600 cap.
        if (!m_container.m_inventory.HaveEmptySlot())
        {
            return;
        }
        
        double deltaTime = GetDeltaTime();
        float accumulator = GetAccumulator() + (float)deltaTime;
        // Caps catch-up at one hour of ticks; 5000 elapsed seconds gives 3600 ticks.
        if (accumulator > 3600f)
        {
            accumulator = 3600f;
        }

        // Each whole second is one tick and the fraction carries over; 2.4 gives two ticks and
        // saves 0.4. The loop also stops early when the container fills.
        while (accumulator >= 1f && m_container.m_inventory.HaveEmptySlot())
        {
            --accumulator;
            var queuedOre = GetQueuedOre();
            // The bake timer only advances while bait is queued.
            if ((m_maxOre == 0 || queuedOre != "") && m_secPerProduct > 0f)
            {
                if (queuedOre != "")
                {
                    float bakeTimer = GetBakeTimer() + 1f;
                    SetBakeTimer(bakeTimer);
                    // At m_secPerProduct 120, the 120th tick resets the timer, dequeues the head
                    // bait and adds one fish.
                    if (bakeTimer >= m_secPerProduct)
                    {
                        SetBakeTimer(0.0f);
                        RemoveOneOre();
                        QueueProcessed(queuedOre);
                    }
                }
            }
        }
        SetAccumulator(accumulator);
    }

    
    /// <summary>
    /// Output goes straight into the container as a stack of one.
    /// </summary>
    private void QueueProcessed(string ore)
    {
        AddToContainer(ore,1);
    }

    private void SpawnProcessed()
    {
        if (!m_nview.IsValid())
            return;
        // Reads a pending ore name and amount from the ZDO, spawns them as one stack at the output
        // point, then clears both keys.
        int amount = m_nview.GetZDO().GetInt(ZDOVars.s_spawnAmount);
        if (amount <= 0)
            return;
        Spawn(m_nview.GetZDO().GetString(ZDOVars.s_spawnOre), amount);
        m_nview.GetZDO().Set(ZDOVars.s_spawnOre, "");
        m_nview.GetZDO().Set(ZDOVars.s_spawnAmount, 0);
    }

    /// <summary>
    /// Read by OnEmpty and the empty-switch hover text.
    /// </summary>
    private int GetProcessedQueueSize()
    {
        return !m_nview.IsValid() ? 0 : m_nview.GetZDO().GetInt(ZDOVars.s_spawnAmount);
    }

    private void Spawn(string ore, int stack)
    {
        ItemConversion itemConversion = GetItemConversion(ore);
        if (itemConversion == null)
            return;
        m_produceEffects.Create(transform.position, transform.rotation);
        ItemDrop itemDrop = UnityEngine.Object.Instantiate(itemConversion.m_to.gameObject, m_outputPoint.position, m_outputPoint.rotation)
            .GetComponent<ItemDrop>();
        itemDrop.m_itemData.m_stack = stack;
        ItemDrop.OnCreateNew(itemDrop);
    }

    private void AddToContainer(string ore, int stack)
    {
        ItemConversion itemConversion = GetItemConversion(ore);
        if (itemConversion == null)
            return;
        m_produceEffects.Create(transform.position, transform.rotation);
        // The fish is chosen from the conversion matched by the bait's prefab name.
        var fish = getFish(itemConversion);
        if (fish == null)
        {
            Debug.LogWarning("Something went wrong no fish found!");
            return;
        }
        ItemDrop.ItemData clone = fish.m_itemData.Clone();
        clone.m_stack = stack;
        // When the inventory cannot take it, the fish is not added; the caller has already
        // dequeued the bait.
        if (m_container.GetInventory().CanAddItem(clone))
        {
            m_container.GetInventory().AddItem(clone);
        }
    }

    private ItemDrop getFish(ItemConversion itemConversion)
    {
        // Random.Range(0, 100) yields 0 to 99. Outside the conversion's biome, 11 of 100 rolls
        // (≤10) try a conversion whose biome equals the current one and return its m_to; otherwise
        // a random entry from m_options is returned.
        if (!CheckBiome(itemConversion.m_biome))
        {
            var random = UnityEngine.Random.Range(0, 100);
            if (random <= 10)
            {
                var fishInBio = GetItemConversionByBiomes(GetBiome());
                if (fishInBio != null)
                {
                    return fishInBio.m_to;
                }
            }
            return itemConversion.m_options[UnityEngine.Random.Range(0, itemConversion.m_options.Count)];
        }
        else
        {    
            // Inside its biome, 25 of 100 rolls (≥75) return m_to and the other 75 return a random
            // entry from m_options.
            var random = UnityEngine.Random.Range(0, 100);
            if (random >= 75)
            {
                return itemConversion.m_to;
            }
            else
            {
                return itemConversion.m_options[UnityEngine.Random.Range(0, itemConversion.m_options.Count)];
                
            }     
        }
     
    }

    /// <summary>
    /// Bitwise test: any overlap counts, so one conversion can list several biomes.
    /// </summary>
    private bool CheckBiome(Heightmap.Biome biome)
        => (Heightmap.FindBiome(transform.position) & biome) != 0;

    private Heightmap.Biome GetBiome()
        => Heightmap.FindBiome(transform.position);

    private ItemConversion GetItemConversion(string itemName)
    {
        foreach (ItemConversion itemConversion in m_conversion)
        {
            if (itemConversion.m_from.gameObject.name == itemName)
                return itemConversion;
        }

        return null;
    }
    
    private ItemConversion GetItemConversionByBiomes(Heightmap.Biome biome)
    {
        foreach (ItemConversion itemConversion in m_conversion)
        {
            // Exact equality, unlike CheckBiome, and the first match in list order wins.
            if (itemConversion.m_biome == biome)
                return itemConversion;
        }

        return null;
    }

    /// <summary>
    /// Fill stages with m_maxFish 50: more than 1 item shows "low", at least 25 shows "mid", at
    /// least 37.5 (so 38) shows "max", and at 50 the whole net is hidden. An inactive trap also
    /// hides it.
    /// </summary>
    private void SetNetState()
    {
        if (!IsActive())
        {
            m_full.SetActive(false);
            return;
        }
        m_full.SetActive(true);
        // Counts units across stacks, not slots.
        var fishCount = m_container.m_inventory.NrOfItemsIncludingStacks();
        if (fishCount > 1)
        {
            m_full.transform.Find("low").gameObject.SetActive(true);
        }
        else
        {
            m_full.transform.Find("low").gameObject.SetActive(false);
        }

        if (fishCount >= m_maxFish*0.5)
        {
            m_full.transform.Find("mid").gameObject.SetActive(true);
        }
        else
        {
            m_full.transform.Find("mid").gameObject.SetActive(false);
        }
        
        if (fishCount >= m_maxFish*0.75)
        {
            m_full.transform.Find("max").gameObject.SetActive(true);
        }
        else
        {
            m_full.transform.Find("max").gameObject.SetActive(false);

        }

        if (fishCount >= m_maxFish)
        {
            m_full.SetActive(false);
        }
    }

    private void UpdateState()
    {
        bool active = IsActive();
        m_enabledObject.SetActive(active);
        if (m_disabledObject)
            m_disabledObject.SetActive(!active);
        if (m_haveFuelObject)
            m_haveFuelObject.SetActive(GetFuel() > 0f);
        if (m_haveOreObject)
            m_haveOreObject.SetActive(GetQueueSize() > 0);
        if (m_noOreObject)
            m_noOreObject.SetActive(GetQueueSize() == 0);
        // Keeps the animators running for m_addOreAnimationDuration after a local add, even while
        // the synced queue still reads empty.
        if (m_addOreAnimationDuration > 0f && Time.time - m_addedOreTime < m_addOreAnimationDuration)
            active = true;
        SetAnimation(active);
        SetNetState();
    }

    private void SetAnimation(bool active)
    {
        foreach (Animator animator in m_animators)
        {
            // Animators on inactive objects are skipped.
            if (animator.gameObject.activeInHierarchy)
            {
                animator.SetBool("active", active);
                animator.SetFloat("activef", active ? 1f : 0.0f);
            }
        }
    }

    /// <summary>
    /// Active when bait is queued, or at all times when m_maxOre is 0.
    /// </summary>
    public bool IsActive() => m_maxOre == 0 || GetQueueSize() > 0;

    private string OnHoverEmptyOre()
        => Localization.instance.Localize(string.Format("{0} ({1} $piece_FishnetTrap_ready) \n[<color=yellow><b>$KEY_Use</b></color>] {2}", m_name, GetProcessedQueueSize(), m_emptyOreTooltip));

    private string OnHoverAddOre()
    {
        m_sb.Clear();
        // The shared builder is cleared first because it is reused on every hover.
        m_sb.Append(string.Format("{0} ({1}/{2}) ", m_name, GetQueueSize(), m_maxOre));
        m_sb.Append("\n[<color=yellow><b>$KEY_Use</b></color>] " + m_addOreTooltip);
        return Localization.instance.Localize(m_sb.ToString());
    }

    [System.Serializable]
    public class ItemConversion
    {
        /// <summary>
        /// Matched against the trap's current biome by CheckBiome and GetItemConversionByBiomes.
        /// </summary>
        public Heightmap.Biome m_biome;
        /// <summary>
        /// Bait prefab; its object name is what gets queued and matched.
        /// </summary>
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_seconds;
        /// <summary>
        /// Pool for the random picks in getFish.
        /// </summary>
        public List<ItemDrop> m_options;
    }
}
