/*
 * Describes one ship upgrade: the ship type it fits, its kind, a decor variant, the items it costs
 * and the text shown after it is applied. ShipyardStation picks the extension whose m_requirements
 * hold the used item and removes every requirement's amount from the inventory. It then sends type
 * to the ship, plus decorType as an int for PaintOne and Head.
 */
using System.Collections.Generic;

namespace TortaVel
{
    public class ShipExtension
    {
        public ShipType shipType;
        public ShipExtensionType type;
        public ExtensionDecorType decorType;
        public List<Requirement> m_requirements = new List<Requirement>();
        public string descriptionBase = "";

        public enum ShipExtensionType
        {
            Health,
            Oars,
            Light,
            Anchor,
            Inventory,
            Inventory2,
            Shelter,
            Armor,
            ResistBlunt,
            ResistPierce,
            ResistSlash,
            Ram,
            Ramp,
            Ropes,
            Fishnet,
            PaintOne,
            Head
        }

        public enum ShipType
        {
            Raft,
            Karve,
            Knarr,
            Drakkar,
            Holk
        }

        // The factory casts 0..9 for the sail paints
        public enum ExtensionDecorType
        {
            Default,
            One,
            Two,
            Three
        }

        public class Requirement
        {
            public ItemDrop m_resItem;
            public int m_amount;
        }
    }
}
