using System.Linq;
using HarmonyLib;
using TortaVel;
using UnityEngine;
using Xunit;
using static TortaVel.Tests.World;

namespace TortaVel.Tests
{
    // One test for each thing the mod does, through the plug-in and world as the game joins them.
    public class FeatureTests : WorldTest
    {
        [Fact]
        public void Start_loads_the_bundle_replaces_shaders_and_patches_the_game()
        {
            Assert.Equal(Launch.piecesNames.Length, Launch.pieces.Count(p => p != null));
            Assert.Equal(Launch.scrollNames.Length, Launch.scrolls.Count(p => p != null));
            Assert.Equal(Launch.itemNames.Length, Launch.items.Count(p => p != null));
            Assert.Equal(Launch.sailNames.Length, Launch.texturesDrakkar.Count);
            Renderer sail = Launch.holk.transform.Find("ship/Sail/sail_full").GetComponent<Renderer>();
            Assert.Same(Shader.Find("Custom/Piece"), sail.sharedMaterial.shader);
            Assert.Null(Launch.pieces.Find(p => p.name == "FishnetTrap").GetComponent<Smelter>());
            Assert.NotNull(Launch.holk.transform.Find("DvergerExtension/ramp_door").GetComponent<ShipRamp>());
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(ZNetScene), "Awake")).Prefixes, p => p.owner == Launch.PluginGUID);
        }

        [Fact]
        public void Schematics_items_and_their_recipes_join_ObjectDB()
        {
            foreach (GameObject item in Launch.scrolls.Concat(Launch.items))
            {
                Assert.Same(item, ObjectDB.instance.GetItemPrefab(item.name));
                Assert.Contains(item, ObjectDB.instance.m_items);
            }
            Recipe shields = ObjectDB.instance.m_recipes.Single(r => r.name == "Recipe_SchematicKarveShields");
            Assert.Equal("$piece_scribetable", shields.m_craftingStation.m_name);
            Assert.Equal(new[] { ("SailInk", 1), ("FineWood", 2) }, shields.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
            Recipe anchor = ObjectDB.instance.m_recipes.Single(r => r.name == "Recipe_SledgeAnchor");
            Assert.Equal("$piece_forge", anchor.m_craftingStation.m_name);
            Assert.Equal(new[] { ("Iron", 20), ("RoundLog", 5) }, anchor.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
        }

        [Fact]
        public void The_world_gets_the_hammer_pieces_ships_and_extension_catalogue()
        {
            PieceTable hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            foreach (string piece in Launch.piecesNames.Concat(new[] { "ShipyardStation", "piece_scribetable", "Holk", "Knarr" }))
            {
                Assert.Contains(hammer.m_pieces, p => p.name == piece);
            }
            Piece log = Launch.pieces.Find(p => p.name == "tar_wood_wall_log4").GetComponent<Piece>();
            Assert.Equal("piece_workbench", log.m_craftingStation.name);
            Assert.Equal(new[] { ("CoalPaste", 2), ("RoundLog", 4) }, log.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
            Assert.Equal("forge", Launch.holk.GetComponent<Piece>().m_craftingStation.name);

            GameObject karve = ZNetScene.instance.GetPrefab("Karve");
            GameObject drakkar = ZNetScene.instance.GetPrefab("VikingShip");
            Container karveChest = karve.transform.Find("piece_chest").GetComponent<Container>();
            Container drakkarChest = drakkar.transform.Find("piece_chest").GetComponent<Container>();
            Assert.Equal((4, 2, 8, 3), (karveChest.m_width, karveChest.m_height, drakkarChest.m_width, drakkarChest.m_height));
            Assert.Equal("Drakkar", drakkar.GetComponent<Piece>().m_name);
            Assert.True(ZNetScene.instance.GetPrefab("Raft").GetComponent<Piece>().m_canBeRemoved);
            foreach (string ship in new[] { "Karve", "VikingShip", "Knarr", "Holk" })
            {
                Assert.NotNull(ZNetScene.instance.GetPrefab(ship).GetComponent<ShipExtensionManager>());
            }

            Assert.Equal((16, 17, 22, 18), (Launch.listKarve.Count, Launch.listKnarr.Count, Launch.listDrakkar.Count, Launch.listHolk.Count));
            Assert.StartsWith("Adds Shields. Increase ships health by 200", ObjectDB.instance.GetItemPrefab("SchematicKarveShields").GetComponent<ItemDrop>().m_itemData.m_shared.m_description);
        }

        [Fact]
        public void A_schematic_at_the_shipyard_upgrades_the_ship_and_a_loaded_ship_applies_it_again()
        {
            GameObject yard = Place("ShipyardStation", 100f);
            GameObject karve = Place("Karve", 106f);
            float health = Health(karve);

            Assert.True(Upgrade(yard, "SchematicKarveShields"));
            Assert.True(karve.GetComponent<ShipExtensionManager>().shields.activeSelf);
            Assert.Equal(health + 200f, Health(karve));
            Assert.Equal(0, Me.GetInventory().CountItems("$item_schematickarveshields"));

            ZNetView.m_initZDO = karve.GetComponent<ZNetView>().GetZDO();
            GameObject loaded = Place("Karve", 3000f);
            Assert.False(loaded.GetComponent<ShipExtensionManager>().shields.activeSelf);
            Time.Play(0.5f);
            Assert.True(loaded.GetComponent<ShipExtensionManager>().shields.activeSelf);
            Assert.Equal(health + 200f, Health(loaded));
        }

        [Fact]
        public void Sail_and_head_schematics_change_the_drakkar()
        {
            GameObject yard = Place("ShipyardStation", 200f);
            GameObject drakkar = Place("VikingShip", 206f);

            Assert.True(Upgrade(yard, "SchematicDrakkarSailBlue"));
            Assert.Same(Launch.texturesDrakkar[1], drakkar.GetComponent<ShipExtensionManager>().sail.GetComponent<Renderer>().material.mainTexture);
            Assert.True(Upgrade(yard, "SchematicDrakkarHeadDragon"));
            Transform hull = drakkar.transform.Find("ship/visual/hull_new");
            Assert.True(hull.Find("dragon_head").gameObject.activeSelf);
            Assert.False(hull.Find("skull_head").gameObject.activeSelf);
        }

        [Fact]
        public void A_removed_ship_drops_its_schematics_and_leaves_the_shipyard()
        {
            GameObject yard = Place("ShipyardStation", 300f);
            GameObject karve = Place("Karve", 306f);
            Upgrade(yard, "SchematicKarveShields");
            Upgrade(yard, "SchematicKarveOars");
            ShipExtensionManager manager = karve.GetComponent<ShipExtensionManager>();

            karve.GetComponent<WearNTear>().Remove();

            Assert.Equal(1, Dropped("SchematicKarveShields", 306f));
            Assert.Equal(1, Dropped("SchematicKarveOars", 306f));
            Assert.DoesNotContain(manager, ShipyardStation.m_ships);
        }

        [Fact]
        public void The_anchor_stops_and_holds_the_ship_until_pulled()
        {
            GameObject yard = Place("ShipyardStation", 400f);
            GameObject karve = Place("Karve", 406f);
            Upgrade(yard, "SchematicKarveAnchor");
            Ship ship = karve.GetComponent<Ship>();
            ship.m_speed = Ship.Speed.Full;
            Interactable anchor = karve.GetComponent<ShipExtensionManager>().anchor.GetComponent<Interactable>();

            Assert.True(anchor.Interact(Me, false, false));
            Assert.Equal(Ship.Speed.Stop, ship.m_speed);
            Assert.Equal(RigidbodyConstraints.FreezePositionX, karve.GetComponent<Rigidbody>().constraints & RigidbodyConstraints.FreezePositionX);
            Assert.Equal("Anchor was dropped", Shown);

            anchor.Interact(Me, false, false);
            Assert.Equal(RigidbodyConstraints.None, karve.GetComponent<Rigidbody>().constraints);
            Assert.Equal("Anchor was picked up", Shown);
        }

        [Fact]
        public void The_name_plate_is_claimed_and_named()
        {
            GameObject karve = Place("Karve", 500f);
            ShipOwnerName plate = karve.GetComponent<ShipExtensionManager>().nameplate.GetComponent<ShipOwnerName>();
            Assert.StartsWith("Unclaimed ship", plate.GetHoverText());

            Assert.True(plate.Interact(Me, false, false));
            TextInput.instance.OnEnter("Seawolf");

            Assert.Equal("Seawolf", karve.GetComponent<ZNetView>().GetZDO().GetString("ShipName"));
            Assert.Equal("Seawolf", plate.m_textWidget.text);
            Assert.Contains("Change Name", plate.GetHoverText());
        }

        [Fact]
        public void Seated_players_raise_the_paddle_force_of_a_ship_with_oars()
        {
            GameObject yard = Place("ShipyardStation", 600f);
            GameObject karve = Place("Karve", 606f);
            Upgrade(yard, "SchematicKarveOars");
            Player[] crew = { Me, Sailor(), Sailor() };
            foreach (Player sailor in crew)
            {
                karve.SendMessage("OnTriggerEnter", sailor.GetComponent<Collider>());
            }
            Assert.Equal(1f, karve.GetComponent<Ship>().m_backwardForce);

            crew[0].AttachStart(karve.transform, "attach_chair");
            crew[1].AttachStart(karve.transform, "attach_chair");
            Time.Play(1f);
            Assert.Equal(0.75f, karve.GetComponent<Ship>().m_backwardForce);
            Me.AttachStop();
        }

        [Fact]
        public void Bait_in_the_fishnet_trap_turns_into_fish_in_its_basket()
        {
            Land(700f, Heightmap.Biome.Meadows);
            GameObject trap = Place("FishnetTrap", 700f);
            Assert.True(trap.transform.Find("add_ore").GetComponent<Switch>().UseItem(Me, Give("FishingBait")));

            Time.Play(125f);

            Inventory basket = trap.transform.Find("piece_chest").GetComponent<Container>().GetInventory();
            Assert.Equal(1, basket.NrOfItemsIncludingStacks());
            Assert.Contains(basket.GetAllItems()[0].m_dropPrefab.name, new[] { "Fish1", "Fish2", "Fish3" });
        }

        [Fact]
        public void The_drakkar_fishnet_catches_while_sailing_and_empties_into_the_chest()
        {
            Land(800f, Heightmap.Biome.Ocean);
            GameObject drakkar = Place("VikingShip", 800f);
            drakkar.GetComponent<ShipExtensionManager>().fishnet.SetActive(true);
            ShipFishnet net = drakkar.GetComponentInChildren<ShipFishnet>();
            Assert.True(net.UseItem(Me, Give("FishingBait")));
            drakkar.GetComponent<Ship>().m_speed = Ship.Speed.Full;

            Time.Play(65f);
            Assert.True(net.Interact(Me, false, false));

            Inventory chest = drakkar.transform.Find("piece_chest").GetComponent<Container>().GetInventory();
            Assert.Equal(1, chest.NrOfItemsIncludingStacks());
        }

        [Fact]
        public void The_holk_ramp_opens_and_the_drakkar_ram_hits_only_at_speed()
        {
            GameObject holk = Place("Holk", 900f);
            ShipExtensionManager manager = holk.GetComponent<ShipExtensionManager>();
            Show(manager, "setRamp");
            Interactable ramp = manager.ramp.GetComponent<Interactable>();
            Assert.True(ramp.Interact(Me, false, false));
            Assert.True(manager.ramp.transform.Find("open").gameObject.activeSelf);
            Assert.True(holk.GetComponent<ZNetView>().GetZDO().GetBool("rampOpen"));
            // Another client owns the ship and closes the ramp: this one follows the ZDO
            ZDO zdo = holk.GetComponent<ZNetView>().GetZDO();
            zdo.SetOwner(ZNet.GetUID() + 1);
            zdo.Set("rampOpen", false);
            Time.Play(1f);
            Assert.False(manager.ramp.transform.Find("open").gameObject.activeSelf);

            GameObject drakkar = Place("VikingShip", 950f);
            Show(drakkar.GetComponent<ShipExtensionManager>(), "setVikingRam");
            GameObject hit = drakkar.GetComponent<ShipExtensionManager>().ram.transform.Find("HitControler").gameObject;
            drakkar.GetComponent<Rigidbody>().velocity = new Vector3(6f, 0f, 0f);
            Time.Play(1f);
            Assert.True(hit.activeSelf);
            drakkar.GetComponent<Rigidbody>().velocity = Vector3.zero;
            Time.Play(1f);
            Assert.False(hit.activeSelf);
        }
    }
}
