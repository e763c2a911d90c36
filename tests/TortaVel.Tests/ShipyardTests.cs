/*
 * Tests how the shipyard station uses schematics on nearby ships. Each test places a station and
 * ships at chosen x offsets, gives the player a schematic through Give or Upgrade, and checks the
 * message shown, the part made visible through the manager's fields, the ship's health and what a
 * removed ship drops. A ship 6 units from the station is reached, and one 30 units away is not.
 */
using TortaVel;
using UnityEngine;
using Xunit;
using static TortaVel.Tests.World;

namespace TortaVel.Tests
{
    // The shipyard's rules and the upgrades it applies
    public class ShipyardTests : WorldTest
    {
        [Fact]
        public void An_item_that_is_no_schematic_is_refused()
        {
            GameObject yard = Place("ShipyardStation", 1000f);
            Place("Karve", 1006f);

            // FineWood is no schematic, so it is refused with the wrong-item message even with a
            // Karve in range.
            Assert.False(yard.GetComponent<ShipyardStation>().UseItem(Me, Give("FineWood")));
            Assert.Equal("$msg_wrongitem", Shown);
        }

        [Fact]
        public void A_schematic_needs_a_ship_of_its_type_in_range()
        {
            GameObject yard = Place("ShipyardStation", 1100f);
            GameObject drakkar = Place("VikingShip", 1106f);
            GameObject far = Place("Karve", 1130f);

            // The Drakkar 6 units away is the wrong type and the Karve 30 units away is out of
            // range, so the schematic is refused, stays in the inventory and shows no shields.
            Assert.False(Upgrade(yard, "SchematicKarveShields"));
            Assert.Equal("No Karve in range of the shipyard", Shown);
            Assert.Equal(1, Me.GetInventory().CountItems("$item_schematickarveshields"));
            Assert.False(Part<GameObject>(far, "shields").activeSelf);
        }

        [Fact]
        public void A_schematic_the_player_does_not_hold_is_refused()
        {
            GameObject yard = Place("ShipyardStation", 1200f);
            GameObject karve = Place("Karve", 1206f);
            GameObject prefab = ObjectDB.instance.GetItemPrefab("SchematicKarveShields");
            // A clone of the schematic's item data that the player's inventory does not contain;
            // the station refuses it with the missing-requirement message.
            ItemDrop.ItemData loose = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            loose.m_dropPrefab = prefab;

            Assert.False(yard.GetComponent<ShipyardStation>().UseItem(Me, loose));
            Assert.Equal("$msg_missingrequirement", Shown);
            Assert.False(Part<GameObject>(karve, "shields").activeSelf);
        }

        [Fact]
        public void The_nearest_ship_in_range_is_upgraded()
        {
            GameObject yard = Place("ShipyardStation", 1300f);
            GameObject farther = Place("Karve", 1312f);
            // The nearer Karve is placed after the farther one, so picking it shows that the
            // choice goes by distance, not by placement order.
            GameObject nearer = Place("Karve", 1306f);

            Assert.True(Upgrade(yard, "SchematicKarveLights"));
            Assert.True(Part<GameObject>(nearer, "lights").activeSelf);
            Assert.False(Part<GameObject>(farther, "lights").activeSelf);
        }

        /// <summary>
        /// Each row names the ship, its schematic, the manager field of the part it shows and the
        /// health it adds; the Holk anchor adds none.
        /// </summary>
        [Theory]
        [InlineData("Karve", "SchematicKarveArmor", "armor", 100f, 1400f)]
        [InlineData("Knarr", "SchematicKnarrArmor", "armor", 100f, 1500f)]
        [InlineData("Holk", "SchematicHolkArmor", "armor", 200f, 1600f)]
        [InlineData("Holk", "SchematicHolkTent", "tent", 200f, 1700f)]
        [InlineData("VikingShip", "SchematicDrakkarTent", "roof", 300f, 1800f)]
        [InlineData("Holk", "SchematicHolkAnchor", "anchor", 0f, 1900f)]
        public void An_upgrade_shows_its_part_raises_health_and_survives_a_reload(string prefab, string schematic, string part, float gain, float x)
        {
            GameObject yard = Place("ShipyardStation", x);
            GameObject ship = Place(prefab, x + 6f);
            float health = Health(ship);

            Assert.True(Upgrade(yard, schematic));
            Assert.True(Part<GameObject>(ship, part).activeSelf);
            Assert.Equal(health + gain, Health(ship));

            // Setting m_initZDO makes the next placed ship take over the upgraded ship's saved
            // data, as a ship loaded from the world would; the checks run after half a second of
            // play.
            ZNetView.m_initZDO = ship.GetComponent<ZNetView>().GetZDO();
            GameObject loaded = Place(prefab, x + 50f);
            Time.Play(0.5f);
            Assert.True(Part<GameObject>(loaded, part).activeSelf);
            Assert.Equal(health + gain, Health(loaded));
        }

        [Fact]
        public void A_removed_ship_returns_only_the_schematics_spent_on_it_and_an_unloaded_one_none()
        {
            GameObject yard = Place("ShipyardStation", 2000f);
            GameObject holk = Place("Holk", 2006f);
            GameObject plain = Place("Holk", 2040f);
            GameObject unloaded = Place("Holk", 2086f);
            // The station at 2000 upgrades the Holk 6 units away and the one at 2080 upgrades the
            // Holk at 2086, while the Holk at 2040 stays plain.
            Upgrade(yard, "SchematicHolkAnchor");
            Upgrade(Place("ShipyardStation", 2080f), "SchematicHolkAnchor");

            holk.GetComponent<WearNTear>().Remove();
            plain.GetComponent<WearNTear>().Remove();
            // Destroying through ZNetScene, as when a ship unloads, returns no schematic, unlike
            // removing it through WearNTear.
            ZNetScene.instance.Destroy(unloaded);

            Assert.Equal(1, Dropped("SchematicHolkAnchor", 2006f));
            Assert.Equal(0, Dropped("SchematicHolkAnchor", 2040f));
            Assert.Equal(0, Dropped("SchematicHolkAnchor", 2086f));
        }
    }
}
