/*
 * Lets a player spend a schematic at the station to upgrade a nearby ship. UseItem finds the
 * ShipExtension in m_conversions that lists the used item and picks the closest
 * ShipExtensionManager in m_ships that offers it within m_range. It then checks and removes every
 * requirement from the user's inventory and broadcasts the change to the ship over RPC. m_ships is
 * static, so all stations search the same list; each refusal and the success are reported as
 * center messages.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TortaVel
{
    public class ShipyardStation : MonoBehaviour, Hoverable, Interactable
    {
        public static List<ShipExtensionManager> m_ships = new List<ShipExtensionManager>();
        public List<ShipExtension> m_conversions = new List<ShipExtension>();
        public string m_name = "Shipyard";
        public float m_range = 20f;

        private Piece m_piece;

        private void Awake()
        {
            m_piece = GetComponent<Piece>();
            if (m_piece != null && m_piece.m_name != "")
            {
                m_name = m_piece.m_name;
            }
        }

        public string GetHoverText()
        {
            return Localization.instance.Localize(m_name + "\n[<color=yellow><b>1-8</b></color>] Use schematic on a ship nearby");
        }

        public string GetHoverName()
        {
            return m_name;
        }

        public bool Interact(Humanoid user, bool repeat, bool alt)
        {
            if (repeat)
                return false;
            user.Message(MessageHud.MessageType.Center, "Use a schematic to upgrade a ship nearby");
            return true;
        }

        // Schematic used at the station: upgrades the nearest ship of its type in range
        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            // The used item must be one of the extension's requirements, matched by prefab name,
            // so it is also removed below with the other costs; the first matching conversion
            // wins.
            ShipExtension extension = m_conversions.Find(x => x.m_requirements.Exists(r => r.m_resItem.gameObject.name == item.m_dropPrefab.name));
            if (extension == null)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
                return false;
            }

            ShipExtensionManager ship = null;
            // Starting at m_range and comparing with <= lets a ship exactly at the range count,
            // and on equal distance the later manager in the list wins. With ships at 6 and 15
            // units and a range of 20, the one at 6 is chosen.
            float nearest = m_range;
            foreach (ShipExtensionManager manager in m_ships)
            {
                float distance = Vector3.Distance(manager.transform.position, transform.position);
                // Contains compares ShipExtension objects by reference, so the ship must list this
                // very extension instance.
                if (distance <= nearest && manager.shipExtensions.Contains(extension))
                {
                    ship = manager;
                    nearest = distance;
                }
            }
            if (ship == null)
            {
                user.Message(MessageHud.MessageType.Center, "No " + extension.shipType + " in range of the shipyard");
                return false;
            }

            Inventory inventory = user.GetInventory();
            // Every amount is checked before any is removed, so a refusal leaves the inventory
            // unchanged.
            foreach (ShipExtension.Requirement requirement in extension.m_requirements)
            {
                if (inventory.CountItems(requirement.m_resItem.m_itemData.m_shared.m_name) < requirement.m_amount)
                {
                    user.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
                    return false;
                }
            }
            foreach (ShipExtension.Requirement requirement in extension.m_requirements)
            {
                inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount);
            }

            if (extension.type == ShipExtension.ShipExtensionType.PaintOne || extension.type == ShipExtension.ShipExtensionType.Head)
            {
                // Everybody sends the RPC to all peers; decorType goes as its number, so Two is
                // sent as 2.
                ship.m_nview.InvokeRPC(ZNetView.Everybody, "ShipyardSetExtensionDecor", extension.type.ToString(), (int)extension.decorType);
            }
            else
            {
                ship.m_nview.InvokeRPC(ZNetView.Everybody, "ShipyardSetExtension", extension.type.ToString());
            }
            user.Message(MessageHud.MessageType.Center, extension.shipType + ": " + extension.descriptionBase);
            return true;
        }
    }
}
