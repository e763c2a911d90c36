/*
 * Prepares ship and shipyard prefabs for upgrades. The add*Extensions methods point every
 * AnchorSwitch in an extension object at the ship's Ship and ZNetView. For Raft, Karve and Drakkar
 * that object is first copied under the ship at its origin, and every type but Raft also gets a
 * ShipExtensionManager, added only when missing. setupNamePlate and setupFishnet wire those
 * components to a ship, and the setupShip* methods switch stock visuals off by fixed child names,
 * leaving only the skull head active on each hull.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TortaVel
{
    public class ShipProcessor
    {
        public GameObject shipyard;
        public List<Texture> texturesDrakkar = new List<Texture>();
        public List<ShipExtension> list = new List<ShipExtension>();

        /// <summary>
        /// setupShipHeads looks up every name here under every hull in hullNames, so each hull
        /// needs all four heads or Find gives null and the call throws.
        /// </summary>
        private string[] headNames = { "skull_head", "carnyx_head", "dragon_head", "oseberg_head" };
        private string[] hullNames = { "hull_new", "hull_worn", "hull_broken" };
        private string[] tentNames = { "ShipTen2 (1)", "ShipTen2_beam", "ShipTentHolders", "ShipTentHolders (1)" };

        public void setupShipyard(ZNetScene scene, GameObject shipyard)
        {
            // Adding only when missing means a second call on the same prefab does not add a
            // second station.
            if (shipyard.GetComponent<ShipyardStation>() == null)
            {
                shipyard.AddComponent<ShipyardStation>();
            }
        }

        public void addRaftExtensions(GameObject extension, GameObject ship, ZNetScene scene)
        {
            setupAnchors(copyExtension(extension, ship), ship);
        }

        public void addKarveExtensions(GameObject extension, GameObject ship, ZNetScene scene)
        {
            setupAnchors(copyExtension(extension, ship), ship);
            addManager(ship);
        }

        public void addDrakkarExtensions(GameObject extension, GameObject ship, ZNetScene scene)
        {
            setupAnchors(copyExtension(extension, ship), ship);
            addManager(ship);
        }

        public void addKnarrExtensions(GameObject extension, GameObject ship, ZNetScene scene)
        {
            // The Knarr's object is neither copied nor moved here; only its anchors are pointed at
            // this ship.
            setupAnchors(extension, ship);
            addManager(ship);
        }

        public void addHolkExtensions(GameObject extension, GameObject ship, ZNetScene scene)
        {
            setupAnchors(extension, ship);
            addManager(ship);
        }

        // The copy stays part of the ship prefab and keeps the name the Awake paths look for
        private GameObject copyExtension(GameObject extension, GameObject ship)
        {
            GameObject copy = Object.Instantiate(extension, ship.transform);
            copy.name = extension.name;
            // Instantiate with a parent keeps the source's local offset; setPosition zeroes it so
            // the copy sits on the ship's origin.
            setPosition(copy, ship);
            return copy;
        }

        private void addManager(GameObject ship)
        {
            if (ship.GetComponent<ShipExtensionManager>() == null)
            {
                ship.AddComponent<ShipExtensionManager>();
            }
        }

        private void setupAnchors(GameObject extension, GameObject ship)
        {
            // The true argument includes anchors on inactive children. Every anchor takes the Ship
            // and ZNetView of the ship root, or null if the root lacks them.
            foreach (AnchorSwitch anchor in extension.GetComponentsInChildren<AnchorSwitch>(true))
            {
                anchor.m_ship = ship.GetComponent<Ship>();
                anchor.m_nview = ship.GetComponent<ZNetView>();
            }
        }

        public void setPosition(GameObject extension, GameObject ship)
        {
            // SetParent keeps the world rotation and scale; only the local position is reset to
            // the parent's origin.
            extension.transform.SetParent(ship.transform);
            extension.transform.localPosition = Vector3.zero;
        }

        // Added while the plate is inactive, so its Awake runs with the ship set
        public void setupNamePlate(GameObject plate, Ship ship)
        {
            // The plate's own active state is saved and restored at the end, so an inactive plate
            // stays inactive.
            bool active = plate.activeSelf;
            plate.SetActive(false);
            ShipOwnerName owner = plate.GetComponent<ShipOwnerName>();
            if (owner == null)
            {
                owner = plate.AddComponent<ShipOwnerName>();
            }
            owner.m_ship = ship;
            owner.m_nview = ship.GetComponent<ZNetView>();
            // The first Text found among the plate's children, inactive ones included, becomes the
            // label; with none it stays null.
            owner.m_textWidget = plate.GetComponentInChildren<Text>(true);
            plate.SetActive(active);
        }

        // The net takes the trap's baits and catches the fish the trap gives
        public void setupFishnet(GameObject fishnet, Ship ship)
        {
            ShipFishnet net = fishnet.AddComponent<ShipFishnet>();
            net.m_name = "Fishnet";
            net.m_ship = ship;
            net.m_enabled = fishnet.transform.Find("enabled").gameObject;
            net.m_disabled = fishnet.transform.Find("disabled").gameObject;
            net.m_full = fishnet.transform.Find("full").gameObject;
            net.m_fueled = fishnet.transform.Find("fueled").gameObject;
            net.m_spawnPoint = fishnet.transform.Find("spawnpoint");
            net.m_acceptedItem = Launch.fishConversions.ConvertAll(x => x.m_from.gameObject);
            // The fish and the starting bait come from the first conversion only, so an empty
            // fishConversions throws here; the options are copied into a new list for the net.
            net.m_fishes = new List<ItemDrop>(Launch.fishConversions[0].m_options);
            net.m_fishbait = Launch.fishConversions[0].m_from;
        }

        public void setupShipHeads(GameObject ship)
        {
            Transform visual = ship.transform.Find("ship/visual");
            foreach (string hull in hullNames)
            {
                foreach (string head in headNames)
                {
                    visual.Find(hull).Find(head).gameObject.SetActive(head == "skull_head");
                }
            }
        }

        public void setupShipLamps(GameObject customize)
        {
            customize.transform.Find("TraderLamp").gameObject.SetActive(false);
            // The insects child is switched off too, so it stays off if the lamp is switched on
            // again later.
            customize.transform.Find("TraderLamp/insects").gameObject.SetActive(false);
        }

        public void setupShipShieldsAndCrates(GameObject customize)
        {
            // GetComponentsInChildren also returns the storage transform itself, so storage is
            // switched off along with every part below it.
            foreach (Transform part in customize.transform.Find("storage").GetComponentsInChildren<Transform>(true))
            {
                part.gameObject.SetActive(false);
            }
        }

        public void setupShipTent(GameObject customize)
        {
            foreach (string tent in tentNames)
            {
                customize.transform.Find(tent).gameObject.SetActive(false);
            }
        }
    }
}
