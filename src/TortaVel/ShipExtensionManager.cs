/*
 * Adds persistent upgrades and cosmetic choices to a networked ship. Each upgrade is a bool in the
 * ship's ZDO, keyed by its ShipExtensionType name, and each decor choice is an int under a key of
 * the same kind. Every two seconds UpdateStatus polls those keys and broadcasts an RPC for any
 * upgrade this instance has not yet applied. The RPC handler finds the matching ShipExtension
 * entry, turns on child objects, changes Ship steering, WearNTear health and resistances,
 * Rigidbody mass and Piece comfort, then writes the flag back. When the ship is destroyed, each
 * flagged extension's requirements are spawned as item drops and the instance leaves
 * ShipyardStation's static list.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TortaVel
{
    /// <summary>
    /// Lives on the ship object beside ZNetView, WearNTear, Piece, Ship and Rigidbody, all fetched
    /// in Awake. shipExtensions must hold entries before Awake runs, or the RPCs are never
    /// registered and polling never starts.
    /// </summary>
    [Serializable]
    public class ShipExtensionManager : MonoBehaviour
    {
        /// <summary>
        /// Network view whose ZDO stores every upgrade flag, decor id and the creator name. When
        /// the view is invalid the getters return false or 0 and the setters do nothing.
        /// </summary>
        public ZNetView m_nview;

        public Piece m_piece;

        public EffectList m_activateEffect = new EffectList();

        public EffectList m_deactivateEffect = new EffectList();

        public WearNTear m_wearNtear;

        public Ship m_ship;

        /// <summary>
        /// Catalogue of extensions. Lookups take the first entry whose type (and, for decor,
        /// decorType) matches. That entry's shipType, not the live ship, decides which variant is
        /// applied.
        /// </summary>
        public List<ShipExtension> shipExtensions;

        // parts
        public Container container;

        public GameObject nameplate;

        /// <summary>
        /// Its Renderer's material receives the texture chosen from textures in setSailPattern.
        /// </summary>
        public GameObject sail;

        /// <summary>
        /// Parent searched by child name for the Drakkar tent pieces, the storage object (shields
        /// and cargo) and TraderLamp. A missing child makes Find return null, and the following
        /// .gameObject access throws.
        /// </summary>
        public GameObject customize;

        /// <summary>
        /// Shown together with the Drakkar tent pieces in setDrakkarTent.
        /// </summary>
        public GameObject roof;

        public GameObject lampheat;

        /// <summary>
        /// Must contain a child named HitControler, which setVikingRam hands to
        /// VehicleMovementDamage.
        /// </summary>
        public GameObject ram;

        /// <summary>
        /// Activated together with cage by setRamp.
        /// </summary>
        public GameObject ramp;

        public GameObject cage;

        public GameObject shields;

        public GameObject lights;

        public GameObject anchor;

        public GameObject bag;

        public GameObject oars;

        public GameObject tent;

        public GameObject ropes;

        public GameObject fishnet;

        public GameObject armor;

        /// <summary>
        /// Sail textures indexed by the PaintOne decor id. An id at or beyond Count throws in
        /// setSailPattern, and a null slot leaves the current texture in place.
        /// </summary>
        public List<Texture> textures = new List<Texture>();
        //heads
        public string currentHeadName = "skull_head";
        // update variables
        float baseHealth = 0f;

        /// <summary>
        /// baseMass, like baseHealth above, is captured once in Awake before any upgrade, so
        /// calculateHealth can rebuild totals from the unupgraded values.
        /// </summary>
        float baseMass = 0f;

        /// <summary>
        /// Per-upgrade bonuses summed by calculateHealth. They start at 0 and are assigned fixed
        /// amounts (100, 200 or 300) by the upgrade methods, never added onto.
        /// </summary>
        int shieldHealth = 0;

        int tentHealth = 0;

        int ramHealth = 0;

        int armorHealth = 0;

        int supplyHealth = 0;

        int supply2Health = 0;

        /// <summary>
        /// Each is 0 or 1, and addComfort sums them into Piece.m_comfort, so comfort ranges from 0
        /// to 3.
        /// </summary>
        int tentComfort = 0;

        int shieldComfort = 0;

        int lightComfort = 0;

        /// <summary>
        /// In-memory guards so checkActiveExtensions sends each upgrade RPC only once per instance.
        /// A freshly loaded ship starts with all of them false and re-applies every flag found in
        /// its ZDO on its first poll.
        /// </summary>
        bool supply2Upgrade = false;

        bool tentUpgrade = false;

        bool ramUpgrade = false;

        bool oarUpgrade = false;

        bool anchorUpgrade = false;

        bool supplyUpgrade = false;

        bool shieldUpgrade = false;

        bool lightUpgrade = false;

        bool armorUpgrade = false;

        bool fishnetUpgrade = false;

        bool ropesUpgrade = false;

        /// <summary>
        /// Wires components and events, records base health and mass, registers the two RPCs, joins
        /// ShipyardStation.m_ships and starts polling. Base values are read before any upgrade
        /// touches them. The early return on an empty catalogue skips RPC registration, list
        /// membership and polling entirely.
        /// </summary>
        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            // With no valid ZDO there is nothing to read or sync, so the component stays inert and
            // wires nothing.
            if (!m_nview.IsValid())
            {
                return;
            }
            m_wearNtear = GetComponent<WearNTear>();
            m_wearNtear.m_onDamaged += OnDamaged;
            // When WearNTear reports destruction, refunds are spawned for every flagged extension.
            m_wearNtear.m_onDestroyed += checkForDropReturn;
            m_piece = GetComponent<Piece>();
            m_ship = GetComponent<Ship>();
            baseHealth = m_wearNtear.m_health;
            baseMass = GetComponent<Rigidbody>().mass;
            // Starting comfort. The first addComfort call replaces it with the sum of the three
            // comfort fields, which can be 0.
            m_piece.m_comfort = 1;
            if (m_piece == null || m_ship == null)
            {
                Debug.LogWarning("Missing Piece/Ship component!");
                return;
            }
            m_piece.m_canBeRemoved = true;
            if (shipExtensions == null || shipExtensions.Count == 0)
            {
                Debug.LogWarning("Extensions not loaded to ship!");
                return;
            }
            // Both RPCs are registered only after the catalogue check passes, so a ship with no
            // extensions never responds to them.
            m_nview.Register("ShipyardSetExtension", new Action<long, string>(RPC_ShipyardSetExtension));
            m_nview.Register("ShipyardSetExtensionDecor", new Action<long, string, int>(RPC_ShipyardSetExtensionDecor));
            // The Contains guard keeps a repeated Awake on the same instance from adding a
            // duplicate. RemoveMe takes the instance out again in OnDestroy.
            if (!ShipyardStation.m_ships.Contains(this))
            {
                ShipyardStation.m_ships.Add(this);
            }
            // Setting the creator if the object is brand new
            if (m_nview != null && m_nview.IsValid() && (GetCreator() == null || GetCreator() == ""))
            {
                // Names the local player as creator only when the ZDO has no creator string yet.
                // Later loads keep the stored name.
                this.Setup(Game.instance.GetPlayerProfile().GetName());
            }
            // Runs UpdateStatus by method name, first at 0 seconds and then every 2 seconds.
            InvokeRepeating("UpdateStatus", 0f, 2f);
        }

        private void UpdateStatus()
        {
            checkActiveExtensions();
        }

        /// <summary>
        /// Sends to every peer, this one included, so each peer applies the visual and stat changes
        /// itself through SetExtension.
        /// </summary>
        private void ExtendShip(string value)
        {
            m_nview.InvokeRPC(ZNetView.Everybody, "ShipyardSetExtension", value);
        }

        /// <summary>
        /// Maps persisted flags to RPCs. Each guarded block fires at most once per instance.
        /// Comfort fields are set before sending, so a handler running on this peer already counts
        /// them in addComfort. Decor is re-sent on every poll with whatever int is stored, so paint
        /// and head are reapplied every two seconds.
        /// </summary>
        void checkActiveExtensions()
        {
            if (!shieldUpgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Health.ToString()))
                {
                    shieldComfort = 1;
                    // The local guard is set right after sending, whether or not the handler
                    // accepts the type, so later polls skip this block.
                    this.ExtendShip(ShipExtension.ShipExtensionType.Health.ToString());
                    shieldUpgrade = true;
                }
            }
            if (!oarUpgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Oars.ToString()))
                {
                    this.ExtendShip(ShipExtension.ShipExtensionType.Oars.ToString());
                    oarUpgrade = true;
                }
            }
            if (!lightUpgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Light.ToString()))
                {
                    lightComfort = 1;
                    this.ExtendShip(ShipExtension.ShipExtensionType.Light.ToString());
                    lightUpgrade = true;
                }
            }
            if (!anchorUpgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Anchor.ToString()))
                {
                    this.ExtendShip(ShipExtension.ShipExtensionType.Anchor.ToString());
                    anchorUpgrade = true;
                }
            }
            if (!supplyUpgrade)
            {
                // Either the Inventory flag or the ResistBlunt flag triggers the ResistBlunt RPC,
                // so both keys lead to the same cargo upgrade. Inventory2 and ResistSlash pair up
                // the same way below.
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Inventory.ToString()) || this.getBoolZDOvalue(ShipExtension.ShipExtensionType.ResistBlunt.ToString()))
                {
                    this.ExtendShip(ShipExtension.ShipExtensionType.ResistBlunt.ToString());
                    supplyUpgrade = true;
                }
            }
            if (!supply2Upgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Inventory2.ToString()) || this.getBoolZDOvalue(ShipExtension.ShipExtensionType.ResistSlash.ToString()))
                {
                    this.ExtendShip(ShipExtension.ShipExtensionType.ResistSlash.ToString());
                    supply2Upgrade = true;
                }
            }
            if (!tentUpgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Shelter.ToString()))
                {
                    tentComfort = 1;
                    this.ExtendShip(ShipExtension.ShipExtensionType.Shelter.ToString());
                    tentUpgrade = true;
                }
            }
            if (!ramUpgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Ram.ToString()))
                {
                    this.ExtendShip(ShipExtension.ShipExtensionType.Ram.ToString());
                    ramUpgrade = true;
                }
            }
            if (!fishnetUpgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Fishnet.ToString()))
                {
                    this.ExtendShip(ShipExtension.ShipExtensionType.Fishnet.ToString());
                    fishnetUpgrade = true;
                }
            }
            if (!armorUpgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Armor.ToString()))
                {
                    this.ExtendShip(ShipExtension.ShipExtensionType.Armor.ToString());
                    armorUpgrade = true;
                }
            }
            if (!ropesUpgrade)
            {
                if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Ropes.ToString()))
                {
                    this.ExtendShip(ShipExtension.ShipExtensionType.Ropes.ToString());
                    ropesUpgrade = true;
                }
            }
            // Setting up the sail pattern
            int paint = this.getIntZDOvalue(ShipExtension.ShipExtensionType.PaintOne.ToString());
            // Unguarded and sent every poll. With nothing stored the id is 0, and
            // SetExtensionDecor does nothing unless a PaintOne entry with decorType 0 exists.
            m_nview.InvokeRPC(ZNetView.Everybody, "ShipyardSetExtensionDecor", ShipExtension.ShipExtensionType.PaintOne.ToString(), paint);
            // Setting up the head model
            int head = this.getIntZDOvalue(ShipExtension.ShipExtensionType.Head.ToString());
            // Head ids 0 to 3 pick a model, but only Drakkar entries apply it.
            m_nview.InvokeRPC(ZNetView.Everybody, "ShipyardSetExtensionDecor", ShipExtension.ShipExtensionType.Head.ToString(), head);
        }

        //RPC_ShipyardSetExtension
        private void RPC_ShipyardSetExtension(long uid, string extensionName)
        {
            // Enum.Parse throws ArgumentException on a name that is not a member, so senders must
            // pass ShipExtensionType.ToString() values. The sender id is not used.
            ShipExtension.ShipExtensionType extType = (ShipExtension.ShipExtensionType)Enum.Parse(typeof(ShipExtension.ShipExtensionType), extensionName);
            this.SetExtension(extType);
        }

        //RPC_ShipyardSetExtensionDecor
        private void RPC_ShipyardSetExtensionDecor(long uid, string extensionName, int id)
        {
            this.SetExtensionDecor(extensionName, id);
        }

        //isOarActive
        public bool isOarActive()
        {
            // Reads the persisted flag rather than oarUpgrade, so it is true as soon as the ZDO
            // says so, even before the RPC has run.
            return this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Oars.ToString());
        }

        private void setZDOvalue(string name, bool value)
        {
            // Writes only while the stored bool is false, so this method cannot clear a flag once
            // it is true. A call with false on an unset key just stores false.
            if (m_nview.IsValid() && !m_nview.GetZDO().GetBool(name, false))
            {
                m_nview.GetZDO().Set(name, value);
            }
        }

        private void setIntZDOvalue(string name, int value)
        {
            if (m_nview.IsValid())
            {
                m_nview.GetZDO().Set(name, value);
            }
        }

        private bool getBoolZDOvalue(string name)
        {
            // Unset keys and an invalid view both read as false.
            return m_nview.IsValid() && m_nview.GetZDO().GetBool(name, false);
        }

        private int getIntZDOvalue(string name)
        {
            if (m_nview.IsValid())
            {
                // Defaults to 0, which is the skull head and index 0 of textures.
                return m_nview.GetZDO().GetInt(name, 0);
            }
            return 0;
        }

        //set the current head 
        private void currentActiveHead(int id)
        {
            // Ids outside 0 to 3 fall back to skull_head; for example, id 7 gives the same result
            // as 0.
            switch (id)
            {
                case 0:
                    currentHeadName = "skull_head";
                    break;
                case 1:
                    currentHeadName = "carnyx_head";
                    break;
                case 2:
                    currentHeadName = "dragon_head";
                    break;
                case 3:
                    currentHeadName = "oseberg_head";
                    break;
                default:
                    currentHeadName = "skull_head";
                    break;
            }
        }

        //Set Extension for the ships.
        public void SetExtension(ShipExtension.ShipExtensionType extType)
        {
            // Only the first catalogue entry of this type is used. If there is no entry, nothing
            // changes and no flag is written.
            ShipExtension shipExtension = shipExtensions.Find((ShipExtension x) => x.type == extType);
            if (shipExtension == null)
            {
                return;
            }
            bool ret = false;
            // Each case applies its change and returns true only when the entry's ship type
            // supports it. Types without a case here, such as Inventory, Inventory2, ResistPierce,
            // Head and PaintOne, return before any flag is written.
            switch (shipExtension.type)
            {
                case ShipExtension.ShipExtensionType.Health:
                    debugNote(shipExtension);
                    ret = extensionCheckHealth(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.Light:
                    debugNote(shipExtension);
                    ret = extensionCheckLight(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.Oars:
                    debugNote(shipExtension);
                    ret = extensionCheckOars(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.ResistBlunt:
                    debugNote(shipExtension);
                    ret = extensionCheckResistance(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.ResistSlash:
                    debugNote(shipExtension);
                    ret = extensionCheckResistance(shipExtension.shipType, 2);
                    break;
                case ShipExtension.ShipExtensionType.Shelter:
                    debugNote(shipExtension);
                    ret = extensionCheckTent(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.Anchor:
                    debugNote(shipExtension);
                    ret = extensionCheckAnchor(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.Ram:
                    debugNote(shipExtension);
                    ret = extensionCheckRam(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.Ramp:
                    debugNote(shipExtension);
                    ret = extensionCheckRamp(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.Fishnet:
                    debugNote(shipExtension);
                    ret = extensionCheckFishnet(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.Armor:
                    debugNote(shipExtension);
                    ret = extensionCheckArmor(shipExtension.shipType);
                    break;
                case ShipExtension.ShipExtensionType.Ropes:
                    debugNote(shipExtension);
                    ret = extensionCheckRopes(shipExtension.shipType);
                    break;
                default:
                    return;
            }
            // Writing the flag only on success keeps an unsupported pairing, for example a Raft
            // Ram entry, from being flagged and later refunded by checkForDropReturn.
            if (ret)
            {
                this.setZDOvalue(shipExtension.type.ToString(), true);
            }
        }

        //Set Extension Decor
        public void SetExtensionDecor(string extensionName, int id)
        {
            ShipExtension.ShipExtensionType extType = (ShipExtension.ShipExtensionType)Enum.Parse(typeof(ShipExtension.ShipExtensionType), extensionName);
            // Needs an entry whose decorType equals id numerically, so each selectable head or
            // paint needs its own catalogue entry. For example, id 2 with entries only for 0 and 1
            // does nothing.
            ShipExtension shipExtension = shipExtensions.Find((ShipExtension x) => x.type == extType && (int)x.decorType == id);
            if (shipExtension == null)
            {
                return;
            }
            bool ret = false;
            switch (shipExtension.type)
            {
                case ShipExtension.ShipExtensionType.Head:
                    this.debugNote(shipExtension);
                    ret = extensionChangeHead(shipExtension.shipType, (int)shipExtension.decorType);
                    break;
                case ShipExtension.ShipExtensionType.PaintOne:
                    this.debugNote(shipExtension);
                    ret = extensionPaintSail(shipExtension.shipType, (int)shipExtension.decorType);
                    break;
                default:
                    return;
            }
            if (ret)
            {
                // Stores the id so every later poll in checkActiveExtensions re-sends this same
                // choice.
                this.setIntZDOvalue(shipExtension.type.ToString(), (int)shipExtension.decorType);
            }
        }

        /// <summary>
        /// Accepts any ship type and always reports success. The texture swap itself happens in
        /// setSailPattern.
        /// </summary>
        private bool extensionPaintSail(ShipExtension.ShipType type, int decorType)
        {
            this.setSailPattern(decorType);
            return true;
        }

        /// <summary>
        /// Only Drakkar has the head models. Other types return false, so the id is not stored.
        /// </summary>
        private bool extensionChangeHead(ShipExtension.ShipType type, int decorType)
        {
            if (type.Equals(ShipExtension.ShipType.Drakkar))
            {
                this.setVikingHead(decorType);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns on the oar model and retunes steering. The arguments are rudder speed, maximum
        /// rudder rotation and steer force; for example, a Holk gets 1.1, 50 and 1.65. Raft and any
        /// unlisted type return false and leave the Ship values unchanged.
        /// </summary>
        private bool extensionCheckOars(ShipExtension.ShipType type)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Knarr:
                    setOars(2.3f, 40, 0.2f);
                    return true;
                case ShipExtension.ShipType.Karve:
                    setOars(1.1f, 50, 0.3f);
                    return true;
                case ShipExtension.ShipType.Drakkar:
                    setOars(1.1f, 50, 1.1f);
                    return true;
                case ShipExtension.ShipType.Holk:
                    setOars(1.1f, 50, 1.65f);
                    return true;
                case ShipExtension.ShipType.Raft:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Karve, Knarr and Holk only show the lights. Drakkar also shows the heat object and
        /// lights the TraderLamp.
        /// </summary>
        private bool extensionCheckLight(ShipExtension.ShipType type)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Karve:
                case ShipExtension.ShipType.Knarr:
                case ShipExtension.ShipType.Holk:
                    this.setLamps();
                    return true;
                case ShipExtension.ShipType.Drakkar:
                    this.setVikingLamps();
                    return true;
                case ShipExtension.ShipType.Raft:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Karve and Raft get no tent and return false. The tent setters recompute health
        /// themselves, so this fallback recompute runs only on the false path.
        /// </summary>
        private bool extensionCheckTent(ShipExtension.ShipType type)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Knarr:
                case ShipExtension.ShipType.Holk:
                    this.setBasicTent();
                    return true;
                case ShipExtension.ShipType.Drakkar:
                    this.setDrakkarTent();
                    return true;
                case ShipExtension.ShipType.Raft:
                case ShipExtension.ShipType.Karve:
                    break;
            }
            this.calculateHealth();
            return false;
        }

        /// <summary>
        /// The shield bonus is 200 for Karve and Knarr and 300 for Drakkar and Holk. For example,
        /// with baseHealth 1000 and no other upgrades, a Drakkar ends at 1300 health and baseMass +
        /// 150 mass.
        /// </summary>
        private bool extensionCheckHealth(ShipExtension.ShipType type)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Karve:
                case ShipExtension.ShipType.Knarr:
                    shieldHealth = 200;
                    this.setKarveShields();
                    calculateHealth();
                    return true;
                case ShipExtension.ShipType.Drakkar:
                    shieldHealth = 300;
                    this.setShieldsVikingShip();
                    calculateHealth();
                    return true;
                case ShipExtension.ShipType.Holk:
                    shieldHealth = 300;
                    this.setKarveShields();
                    calculateHealth();
                    return true;
                case ShipExtension.ShipType.Raft:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Only Karve, Drakkar and Knarr get a fishnet; Holk and Raft return false.
        /// </summary>
        private bool extensionCheckFishnet(ShipExtension.ShipType type)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Karve:
                case ShipExtension.ShipType.Drakkar:
                case ShipExtension.ShipType.Knarr:
                    setFishnet();
                    return true;
                case ShipExtension.ShipType.Raft:
                    break;
                case ShipExtension.ShipType.Holk:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Only Holk accepts ropes.
        /// </summary>
        private bool extensionCheckRopes(ShipExtension.ShipType type)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Holk:
                    setRopes();
                    return true;
                case ShipExtension.ShipType.Karve:
                case ShipExtension.ShipType.Drakkar:
                case ShipExtension.ShipType.Knarr:
                case ShipExtension.ShipType.Raft:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Adds 100 health (Karve, Knarr) or 200 (Drakkar, Holk) plus very-resistant pierce.
        /// armorHealth is set before setArmor, so the recompute inside it already includes the
        /// bonus.
        /// </summary>
        private bool extensionCheckArmor(ShipExtension.ShipType type)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Karve:
                case ShipExtension.ShipType.Knarr:
                    armorHealth = 100;
                    this.setArmor();
                    return true;
                case ShipExtension.ShipType.Drakkar:
                    armorHealth = 200;
                    this.setArmor();
                    return true;
                case ShipExtension.ShipType.Raft:
                    break;
                case ShipExtension.ShipType.Holk:
                    armorHealth = 200;
                    this.setArmor();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only Holk accepts the ramp, which also shows the cage.
        /// </summary>
        private bool extensionCheckRamp(ShipExtension.ShipType type)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Holk:
                    this.setRamp();
                    return true;
                case ShipExtension.ShipType.Karve:
                case ShipExtension.ShipType.Drakkar:
                case ShipExtension.ShipType.Knarr:
                case ShipExtension.ShipType.Raft:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Only Drakkar accepts the ram.
        /// </summary>
        private bool extensionCheckRam(ShipExtension.ShipType type)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Drakkar:
                    this.setVikingRam();
                    return true;
                case ShipExtension.ShipType.Raft:
                case ShipExtension.ShipType.Karve:
                case ShipExtension.ShipType.Knarr:
                case ShipExtension.ShipType.Holk:
                    break;
            }
            return false;
        }

        /// <summary>
        /// The Karve, Drakkar and Holk setters all activate the same anchor object. Raft returns
        /// false.
        /// </summary>
        private bool extensionCheckAnchor(ShipExtension.ShipType type)
        {
            switch (type)
            {
                //Anchor
                case ShipExtension.ShipType.Karve:
                case ShipExtension.ShipType.Knarr:
                    this.setKarveAnchor();
                    return true;
                case ShipExtension.ShipType.Drakkar:
                    this.setVikingAnchor();
                    return true;
                case ShipExtension.ShipType.Raft:
                    break;
                case ShipExtension.ShipType.Holk:
                    this.setHolkAnchor();
                    return true;
            }
            return false;
        }

        private void setRopes()
        {
            this.ropes.SetActive(true);
        }

        private void setFishnet()
        {
            this.fishnet.SetActive(true);
        }

        /// <summary>
        /// Relies on armorHealth already being set by the caller; mass ignores armor, only health
        /// grows.
        /// </summary>
        private void setArmor()
        {
            this.armor.SetActive(true);
            resistancePierce();
            this.calculateHealth();
        }

        private void setRamp()
        {
            this.ramp.SetActive(true);
            this.cage.SetActive(true);
        }

        /// <summary>
        /// Adds 100 health, then makes sure one VehicleMovementDamage exists, reusing an existing
        /// one so repeated RPCs do not stack components. Its damage object is the ram's
        /// HitControler child, and its speed threshold is 5 before setup() runs.
        /// </summary>
        private void setVikingRam()
        {
            this.ram.SetActive(true);
            this.ramHealth = 100;
            this.calculateHealth();
            VehicleMovementDamage ramDamage = base.gameObject.GetComponent<VehicleMovementDamage>();
            if (ramDamage == null)
            {
                ramDamage = base.gameObject.AddComponent<VehicleMovementDamage>();
            }
            ramDamage.m_runDamageObject = this.ram.transform.Find("HitControler").gameObject;
            ramDamage.m_speedTreshold = 5f;
            ramDamage.setup();
        }

        //Aux
        private bool extensionCheckResistance(ShipExtension.ShipType type, int size = 1)
        {
            switch (type)
            {
                case ShipExtension.ShipType.Karve:
                case ShipExtension.ShipType.Knarr:
                    if (size == 1)
                    {
                        setKarveCargo();
                        supplyHealth = 100;
                        resistanceBlunt();
                        calculateHealth();
                        return true;
                    }
                    break;
                case ShipExtension.ShipType.Drakkar:
                    this.setVikingCargo(size);
                    calculateHealth();
                    return true;
                case ShipExtension.ShipType.Holk:
                    if (size == 1)
                    {
                        this.setKarveCargo();
                        resistanceBlunt();
                        supplyHealth = 200;
                        calculateHealth();
                    }
                    return true;
            }
            return false;
        }

        private void debugNote(ShipExtension shipExtension)
        {
        }

        // Calculating the health
        private void calculateHealth()
        {
            // Rebuilds both totals from the Awake baselines each time, so repeated calls give the
            // same result. Mass adds half the int bonus sum using integer division; for example,
            // shields 200 + tent 300 + cargo 100 = 600 adds 300. armorHealth counts toward health
            // only.
            m_wearNtear.m_health = this.baseHealth + this.shieldHealth + this.tentHealth + this.ramHealth + this.supplyHealth + this.supply2Health + this.armorHealth;
            base.GetComponent<Rigidbody>().mass = this.baseMass + (this.shieldHealth + this.tentHealth + this.ramHealth + this.supplyHealth + this.supply2Health) / 2;
        }

        //blunt
        void resistanceBlunt()
        {
            // Replaces the blunt modifier instead of combining it. The slash and pierce helpers
            // below do the same for their damage types.
            m_wearNtear.m_damages.m_blunt = HitData.DamageModifier.Resistant;
        }

        void resistanceSlash()
        {
            m_wearNtear.m_damages.m_slash = HitData.DamageModifier.Resistant;
        }

        void resistancePierce()
        {
            m_wearNtear.m_damages.m_pierce = HitData.DamageModifier.VeryResistant;
        }

        // check if ship type
        bool isKarve()
        {
            // Matches a substring of the GameObject name, so a name with a "(Clone)" suffix still
            // matches.
            return base.gameObject.name.Contains("Karve");
        }

        // check if ship type
        bool isRaft()
        {
            return base.gameObject.name.Contains("Raft");
        }

        // check if ship type
        bool isVikingShip()
        {
            return base.gameObject.name.Contains("VikingShip");
        }

        // set basic tent
        private bool setBasicTent()
        {
            // Sets tentHealth before calculateHealth. Comfort uses tentComfort, which
            // checkActiveExtensions sets before sending the RPC.
            tentHealth = 200;
            tent.SetActive(true);
            this.addComfort();
            this.calculateHealth();
            return true;
        }

        //setDrakkarTent
        private bool setDrakkarTent()
        {
            tentHealth = 300;
            // All four children must exist under customize. A missing one makes Find return null,
            // and the .gameObject access throws before anything is shown.
            GameObject ten2 = customize.transform.Find("ShipTen2 (1)").gameObject;
            GameObject ten2Beam = customize.transform.Find("ShipTen2_beam").gameObject;
            GameObject tenHolder1 = customize.transform.Find("ShipTentHolders").gameObject;
            GameObject tenHolder2 = customize.transform.Find("ShipTentHolders (1)").gameObject;
            ten2.SetActive(true);
            ten2Beam.SetActive(true);
            tenHolder1.SetActive(true);
            tenHolder2.SetActive(true);
            roof.SetActive(true);
            this.addComfort();
            this.calculateHealth();
            return true;
        }

        //add comfort
        private void addComfort()
        {
            // Overwrites rather than adds. For example, shields and lights give 2 and replace
            // Awake's initial 1, while a Drakkar cargo upgrade alone calls this with all three at
            // 0 and sets comfort to 0.
            m_piece.m_comfort = tentComfort + shieldComfort + lightComfort;
        }

        //setKarveShields
        private void setKarveShields()
        {
            shields.SetActive(true);
            this.addComfort();
        }

        //setShieldsVikingShip
        private void setShieldsVikingShip()
        {
            // Uses the same storage object as setVikingCargo. Passing true to
            // GetComponentsInChildren includes inactive descendants, so hidden shields are found;
            // only names containing "Shield" are turned on.
            GameObject shieldsHolder = customize.transform.Find("storage").gameObject;
            shieldsHolder.SetActive(true);
            foreach (Transform trans in shieldsHolder.GetComponentsInChildren<Transform>(true))
            {
                if (trans.gameObject.name.Contains("Shield"))
                {
                   trans.gameObject.SetActive(true);
                }
            }
            addComfort();
        }

        //set oars
        private void setOars(float rudder, float rotation, float force)
        {
            oars.SetActive(true);
            m_ship.m_rudderSpeed = rudder;
            m_ship.m_rudderRotationMax = rotation;
            m_ship.m_stearForce = force;
        }

        //set lamps
        private void setLamps()
        {
            lights.SetActive(true);
        }

        //set viking lamps
        private void setVikingLamps()
        {
            lampheat.SetActive(true);
            lights.SetActive(true);
            GameObject traderLamp = customize.transform.Find("TraderLamp").gameObject;
            traderLamp.SetActive(true);
            traderLamp.transform.Find("insects").gameObject.SetActive(true);
            Light lamp = traderLamp.transform.Find("Point light").gameObject.GetComponent<Light>();
            // The lamp gets a fixed range of 6 and intensity of 3. The insects and Point light
            // children must exist under TraderLamp.
            lamp.range = 6f;
            lamp.intensity = 3f;
        }

        //set raft anchor
        private void setRaftAnchor()
        {
            // Child rigidbodies are made kinematic and mesh colliders convex before the anchor is
            // shown, so its physics parts are not driven by the simulation once active.
            Rigidbody[] bodies = this.anchor.GetComponentsInChildren<Rigidbody>();
            for (int i = 0; i < bodies.Length; i++)
            {
                bodies[i].isKinematic = true;
            }
            MeshCollider[] colliders = this.anchor.GetComponentsInChildren<MeshCollider>();
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].convex = true;
            }
            this.anchor.SetActive(true);
        }

        //set karve anchor
        private void setKarveAnchor()
        {
            this.anchor.SetActive(true);
        }

        //set viking anchor
        private void setVikingAnchor()
        {
            this.anchor.SetActive(true);
        }

        //set holk anchor
        private void setHolkAnchor()
        {
            this.anchor.SetActive(true);
        }

        //set raft cargo
        private void setRaftCargo()
        {
            this.bag.SetActive(true);
        }

        //set karve cargo
        public void setKarveCargo()
        {
            this.bag.SetActive(true);
        }

        //set vikingCargo        
        public void setVikingCargo(int size = 1)
        {
            // Size 1 turns on parts matching "barrell" with blunt resistance and 100 supplyHealth.
            // Size 2 turns on parts matching "default" with slash resistance and 100
            // supply2Health. Any other size does nothing, and the caller recomputes health
            // afterwards.
            string partName = null;
            if (size == 1)
            {
                partName = "barrell";
                resistanceBlunt();
                supplyHealth = 100;
            }
            if (size == 2)
            {
                partName = "default";
                resistanceSlash();
                supply2Health = 100;
            }
            if (partName != null)
            {
                GameObject storage = this.customize.transform.Find("storage").gameObject;
                storage.SetActive(true);
                Transform[] parts = storage.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < parts.Length; i++)
                {
                    Transform part = parts[i];
                    // Matching the parent name too turns on the direct children of a matching
                    // object. The array includes storage itself, whose parent is customize, so
                    // part.parent is set for every element.
                    if (part.gameObject.name.Contains(partName) || part.parent.name.Contains(partName))
                    {
                        part.gameObject.SetActive(true);
                    }
                }
                addComfort();
            }
        }

        // set sail pattern
        private void setSailPattern(int decorType)
        {
            //Setup the color pattern
            Renderer renderer = this.sail.GetComponent<Renderer>();
            // Renderer.material returns this renderer's own material instance, so the texture
            // change does not reach other ships sharing the asset.
            Material material = renderer.material;
            if (textures[decorType] != null)
            {
                material.mainTexture = textures[decorType];
            }
        }

        // set the head
        private void setVikingHead(int decorType)
        {
            // Resolves the id to a name, then walks the four known heads and shows only that one,
            // so all three hull variants display the same head.
            this.currentActiveHead(decorType);
            string[] headNames = new string[]
            {
                "skull_head",
                "carnyx_head",
                "dragon_head",
                "oseberg_head"
            };
            // The path ship/visual with hull_new, hull_worn and hull_broken, each holding all four
            // head children, must exist, or Find returns null and the loop throws.
            Transform visual = this.transform.Find("ship").Find("visual");
            Transform newHull = visual.Find("hull_new");
            Transform wornHull = visual.Find("hull_worn");
            Transform brokenHull = visual.Find("hull_broken");
            for (int i = 0; i < headNames.Length; i++)
            {
                string headName = headNames[i];
                if (headName == currentHeadName) {
                    this.setHeadVisibility(true, headName, newHull, wornHull, brokenHull);
                }
                else { 
                    this.setHeadVisibility(false, headName, newHull, wornHull, brokenHull);
                }
                
            }
        }

        // set the head
        private void setHeadVisibility(bool value, string headName, Transform fresh, Transform worn, Transform broken)
        {
            fresh.Find(headName).gameObject.SetActive(value);
            worn.Find(headName).gameObject.SetActive(value);
            broken.Find(headName).gameObject.SetActive(value);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        /// <summary>
        /// Stores the creator under the game's shared creator-name key. Awake calls this only when
        /// GetCreator returns empty.
        /// </summary>
        public void Setup(string name)
        {
            m_nview.GetZDO().Set(ZDOVars.s_creatorName, name);
        }

        public string GetCreator()
        {
            // Returns an empty string when no creator is stored.
            return m_nview.GetZDO().GetString(ZDOVars.s_creatorName, "");
        }

        private void OnDamaged()
        {

        }

        /// <summary>
        /// Refunds read the ZDO flags through m_nview. If the view is no longer valid here, every
        /// flag reads false and nothing drops.
        /// </summary>
        private void OnDestroy()
        {
            this.checkForDropReturn();
            this.RemoveMe();
        }

        // Check for the resources to drop back if the object is destroyed
        void DropCheck(List<ShipExtension.Requirement> requirements)
        {
            // Spawns one item object per requirement at the ship's position and rotation and sets
            // its stack to the required amount; for example, a requirement of 20 yields one drop
            // stacked to 20. Each requirement's prefab must carry an ItemDrop.
            foreach (ShipExtension.Requirement requirement in requirements)
            {
                // Set drop amount
                GameObject obj = UnityEngine.Object.Instantiate(requirement.m_resItem.gameObject, transform.position, transform.rotation);
                ItemDrop drop = obj.GetComponent<ItemDrop>();
                drop.m_itemData.m_stack = requirement.m_amount;
            }
        }

        // validadte drop
        void validateDrop(ShipExtension.ShipExtensionType type)
        {
            // Deciding what to give back.
            ShipExtension target = shipExtensions.Find((ShipExtension x) => x.type == type);
            // Only the first catalogue entry of the type is refunded, and a type with no entry
            // drops nothing.
            if (target != null)
            {
                this.DropCheck(target.m_requirements);
            }
        }

        // check for drop back
        private void checkForDropReturn()
        {
            // Refunds every extension whose ZDO flag is true, each on its own. Inventory and
            // ResistBlunt are separate keys, so a ship flagged under both gets both refunds.
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Health.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Health);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Oars.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Oars);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Light.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Light);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Anchor.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Anchor);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Inventory.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Inventory);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Inventory2.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Inventory2);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Shelter.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Shelter);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Armor.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Armor);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.ResistBlunt.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.ResistBlunt);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.ResistPierce.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.ResistPierce);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.ResistSlash.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.ResistSlash);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Ram.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Ram);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Ramp.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Ramp);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Ropes.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Ropes);
            }
            if (this.getBoolZDOvalue(ShipExtension.ShipExtensionType.Fishnet.ToString()))
            {
                this.validateDrop(ShipExtension.ShipExtensionType.Fishnet);
            }
        }

        private void RemoveMe()
        {
            // Pairs with the Add in Awake. List.Remove returns false without error when the
            // instance is not in the list, as happens when Awake returned early.
            ShipyardStation.m_ships.Remove(this);
        }
    }
}
