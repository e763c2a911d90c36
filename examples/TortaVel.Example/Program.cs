/*
 * Runs the plug-in as the host would: it adds Launch to a GameObject, starts a world, and prints
 * how many of Launch's schematics, items and recipes ended up in ObjectDB, along with the hammer's
 * piece count and the extension counts for four ship types. It then places a shipyard and a Karve,
 * gives the player one SchematicKarveShields and uses it at the shipyard, printing the center
 * message and the Karve's health before and after the use.
 */
using System;
using System.Linq;
using TortaVel;
using UnityEngine;

namespace TortaVel.Example
{
    // The host's part: BepInEx adds the plug-in to a GameObject, then Valheim starts its world.
    public static class Program
    {
        public static void Main()
        {
            new GameObject("BepInEx_Manager").AddComponent<Launch>();
            Player player = FejdStartup.StartWorld();

            ObjectDB db = ObjectDB.instance;
            PieceTable hammer = db.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            Console.WriteLine("schematics in ObjectDB: " + Launch.scrolls.Count(x => db.GetItemPrefab(x.name) != null));
            Console.WriteLine("items in ObjectDB: " + Launch.items.Count(x => db.GetItemPrefab(x.name) != null));
            Console.WriteLine("their recipes: " + db.m_recipes.Count(r => Launch.recipes.Contains(r)));
            Console.WriteLine("pieces on the hammer: " + hammer.m_pieces.Count);
            Console.WriteLine("extensions: Karve " + Launch.listKarve.Count + ", Knarr " + Launch.listKnarr.Count
                + ", Drakkar " + Launch.listDrakkar.Count + ", Holk " + Launch.listHolk.Count);

            GameObject shipyard = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("ShipyardStation"), Vector3.zero, Quaternion.identity);
            // The Karve stands 6 units from the shipyard at the origin, which is inside the
            // station's default m_range of 20 that UseItem requires of the ship it upgrades.
            GameObject karve = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Karve"), new Vector3(6f, 0f, 0f), Quaternion.identity);
            WearNTear hull = karve.GetComponent<WearNTear>();
            Console.WriteLine("Karve health before: " + hull.m_health);

            player.GetInventory().AddItem(db.GetItemPrefab("SchematicKarveShields"), 1);
            ItemDrop.ItemData schematic = player.GetInventory().GetItem("$item_schematickarveshields");
            shipyard.GetComponent<ShipyardStation>().UseItem(player, schematic);
            // UseItem reports success and each refusal as a center message, so this line shows
            // which outcome happened.
            Console.WriteLine("shipyard: " + MessageHud.instance.m_messageCenterText.text);
            Console.WriteLine("Karve health after: " + hull.m_health);
        }
    }
}
