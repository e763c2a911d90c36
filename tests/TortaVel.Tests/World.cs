/*
 * Shared test setup: one fixture loads the plug-in's Launch component and starts the world once,
 * every test class joins its collection, and World provides static helpers the tests import.
 * Because all tests share one world and its singletons, parallel runs are disabled and each test
 * works at its own x. The helpers place prefabs, fill the local player's inventory, read ship
 * parts by field name through reflection and count dropped items near a position.
 */
using System.Linq;
using System.Reflection;
using TortaVel;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TortaVel.Tests
{
    // The plug-in is loaded as BepInEx does and the world started as Valheim does, once for the whole run.
    public class WorldFixture
    {
        public WorldFixture()
        {
            new GameObject("BepInEx_Manager").AddComponent<Launch>();
            FejdStartup.StartWorld();
            // Lets tests set EnvMan's m_debugTime to choose the time of day.
            EnvMan.instance.m_debugTimeOfDay = true;
        }
    }

    [CollectionDefinition("world")]
    public class WorldCollection : ICollectionFixture<WorldFixture>
    {
    }

    // Each test starts with an empty inventory
    [Collection("world")]
    public abstract class WorldTest
    {
        protected WorldTest()
        {
            // Clears the list from GetAllItems in place; placed objects and drops from earlier
            // tests stay in the world.
            Player.m_localPlayer.GetInventory().GetAllItems().Clear();
        }
    }

    public static class World
    {
        public static Player Me => Player.m_localPlayer;

        /// <summary>
        /// The text of the centre message, where refusals and fishnet notes appear.
        /// </summary>
        public static string Shown => MessageHud.instance.m_messageCenterText.text;

        public static GameObject Place(string prefab, float x)
        {
            return Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), new Vector3(x, 0f, 0f), Quaternion.identity);
        }

        public static ItemDrop.ItemData Give(string item, int amount = 1)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(item);
            Me.GetInventory().AddItem(prefab, amount);
            // Returns the player's stack found by the item's shared name, which the tests then
            // pass to UseItem, not the prefab's own data.
            return Me.GetInventory().GetItem(prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
        }

        public static bool Upgrade(GameObject shipyard, string schematic)
        {
            return shipyard.GetComponent<ShipyardStation>().UseItem(Me, Give(schematic));
        }

        public static float Health(GameObject ship) => ship.GetComponent<WearNTear>().m_health;

        public static T Part<T>(GameObject ship, string field) where T : class
        {
            // Reads a public field of the ship's ShipExtensionManager by name; the result is null
            // if the value is not a T.
            return typeof(ShipExtensionManager).GetField(field).GetValue(ship.GetComponent<ShipExtensionManager>()) as T;
        }

        public static Player Sailor()
        {
            // An extra player with a collider, so it can be passed to a ship's trigger messages.
            GameObject go = new GameObject("Sailor");
            go.AddComponent<Collider>();
            return go.AddComponent<Player>();
        }

        public static GameObject Land(float x, Heightmap.Biome biome)
        {
            GameObject land = new GameObject("Heightmap");
            land.transform.position = new Vector3(x, 0f, 0f);
            land.AddComponent<Heightmap>().m_biome = biome;
            return land;
        }

        public static int Dropped(string item, float x)
        {
            // Instantiate names copies "<prefab>(Clone)"; only drops within 5 units of x along the
            // x axis count.
            return ItemDrop.s_instances.Count(d => d.name == item + "(Clone)" && System.Math.Abs(d.transform.position.x - x) < 5f);
        }

        // A part of the manager that no schematic offers in this version, shown as the manager does
        public static void Show(ShipExtensionManager manager, string setter)
        {
            // Calls a non-public, parameterless instance method of the manager by name.
            typeof(ShipExtensionManager).GetMethod(setter, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null);
        }
    }
}
