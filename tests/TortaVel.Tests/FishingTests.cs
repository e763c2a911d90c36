/*
 * Tests the fishnet trap and the ship's fishnet through their public members in the shared world
 * that World sets up. Each test places its objects at its own x, so that biomes, nearby drops and
 * chests from other tests stay apart. Trap tests load bait through the trap's switch, let time
 * pass with Time.Play and read the trap's chest. Ship tests load the net directly, set the ship's
 * speed, then call Interact to empty the net into the ship's chest before counting.
 */
using System.Linq;
using TortaVel;
using UnityEngine;
using Xunit;
using static TortaVel.Tests.World;

namespace TortaVel.Tests
{
    // The fishnet trap's and the ship fishnet's rules
    public class FishingTests : WorldTest
    {
        /// <summary>
        /// Each UseItem call on this switch with a bait stack loads one bait, as the loops below
        /// count.
        /// </summary>
        private static Switch AddBait(GameObject trap) => trap.transform.Find("add_ore").GetComponent<Switch>();

        /// <summary>
        /// Catches land in the inventory of the trap's child chest named piece_chest.
        /// </summary>
        private static Inventory Basket(GameObject trap) => trap.transform.Find("piece_chest").GetComponent<Container>().GetInventory();

        // A Drakkar on the given land with its fishnet shown, as the manager shows it
        private static ShipFishnet Net(float x, Heightmap.Biome biome = Heightmap.Biome.Ocean)
        {
            Land(x, biome);
            GameObject drakkar = Place("VikingShip", x);
            // GetComponentInChildren without includeInactive skips inactive objects, so the net
            // must be switched on before it can be found.
            Part<GameObject>(drakkar, "fishnet").SetActive(true);
            return drakkar.GetComponentInChildren<ShipFishnet>();
        }

        [Theory]
        [InlineData(Heightmap.Biome.Swamp, 2300f, true)]
        [InlineData(Heightmap.Biome.Meadows, 2400f, false)]
        public void The_trap_catches_the_baits_own_fish_only_in_its_biome(Heightmap.Biome biome, float x, bool ownFish)
        {
            // Seeds Unity's random generator so the mix of fish caught is the same on every run.
            Random.InitState(7);
            Land(x, biome);
            GameObject trap = Place("FishnetTrap", x);
            // Both rows use swamp bait; only the swamp row expects Fish6, so the bait's own fish
            // comes only in its biome.
            ItemDrop.ItemData bait = Give("FishingBaitSwamp", 20);
            for (int i = 0; i < 20; i++)
            {
                AddBait(trap).UseItem(Me, bait);
            }

            // The test expects each bait to be spent within 120 seconds: 20 × 120 = 2400 seconds
            // plus a 5 second margin, after which all 20 baits are fish.
            Time.Play(20 * 120f + 5f);

            string[] caught = Basket(trap).GetAllItems().Select(i => i.m_dropPrefab.name).ToArray();
            Assert.Equal(20, Basket(trap).NrOfItemsIncludingStacks());
            Assert.Equal(ownFish, caught.Contains("Fish6"));
            // Whatever the biome, every catch is one of these four fish.
            Assert.All(caught, fish => Assert.Contains(fish, new[] { "Fish1", "Fish2", "Fish3", "Fish6" }));
        }

        [Fact]
        public void The_trap_refuses_a_wrong_item_and_more_bait_than_it_holds()
        {
            GameObject trap = Place("FishnetTrap", 2500f);
            // FineWood is no bait, so the switch refuses it and shows the won't-work message.
            Assert.False(AddBait(trap).UseItem(Me, Give("FineWood")));
            Assert.Equal("$msg_wontwork", Shown);

            ItemDrop.ItemData bait = Give("FishingBait", 21);
            for (int i = 0; i < 20; i++)
            {
                // One bait per use, so 20 uses succeed and fill the trap's 20 slots shown in its
                // hover text.
                Assert.True(AddBait(trap).UseItem(Me, bait));
            }
            // The 21st bait is refused as full and stays with the player, leaving exactly one.
            Assert.False(AddBait(trap).UseItem(Me, bait));
            Assert.Equal("$msg_itsfull", Shown);
            Assert.Equal(1, Me.GetInventory().CountItems("$item_fishingbait"));
        }

        [Fact]
        public void A_full_basket_stops_the_trap_and_a_destroyed_trap_drops_its_bait()
        {
            GameObject trap = Place("FishnetTrap", 2600f);
            // Eight single items leave the basket no room, as the unchanged count of 8 below
            // shows.
            foreach (string item in new[] { "Wood", "Stone", "Coal", "Resin", "Iron", "Bronze", "Tar", "Wisp" })
            {
                Basket(trap).AddItem(ObjectDB.instance.GetItemPrefab(item), 1);
            }
            AddBait(trap).UseItem(Me, Give("FishingBait", 3));
            // The first use takes one bait from the stack of three; the second looks the stack up
            // again by name, so the trap holds 2 baits and the player 1.
            AddBait(trap).UseItem(Me, Me.GetInventory().GetItem("$item_fishingbait"));

            // With no room, 300 seconds pass without a catch: the count stays 8 and both baits
            // remain.
            Time.Play(300f);
            Assert.Equal(8, Basket(trap).NrOfItemsIncludingStacks());
            Assert.StartsWith("FishnetTrap (2/20)", AddBait(trap).GetHoverText());

            trap.GetComponent<WearNTear>().Remove();
            // Removing the trap through WearNTear drops its two loaded baits near its x.
            Assert.Equal(2, Dropped("FishingBait", 2600f));
        }

        [Fact]
        public void A_trap_catching_up_keeps_the_bait_it_has_no_room_to_turn_into_fish()
        {
            GameObject trap = Place("FishnetTrap", 2650f);
            ItemDrop.ItemData bait = Give("FishingBait", 3);
            for (int i = 0; i < 3; i++)
            {
                AddBait(trap).UseItem(Me, bait);
            }
            Time.Play(2f);
            foreach (string item in new[] { "Wood", "Stone", "Coal", "Resin", "Iron", "Bronze", "Tar", "Wisp" })
            {
                Basket(trap).AddItem(ObjectDB.instance.GetItemPrefab(item), 1);
            }
            // The trap spends 400 seconds with a full basket before one slot is freed.
            Time.Play(400f);

            Basket(trap).RemoveItem(Basket(trap).GetAllItems()[0], 1);
            // The freed slot takes one fish: the count returns to 8 − 1 + 1 = 8, and the trap
            // keeps 3 − 1 = 2 baits rather than losing those it had no room for.
            Time.Play(1f);
            Assert.Equal(8, Basket(trap).NrOfItemsIncludingStacks());
            Assert.StartsWith("FishnetTrap (2/20)", AddBait(trap).GetHoverText());
        }

        /// <summary>
        /// Stopped at 0.5 in the ocean, sailing in meadows and sailing at time 0 each give no fish
        /// from one bait in 65 seconds; at time 0, two baits in 125 seconds give one, so these
        /// conditions slow the net rather than stop it.
        /// </summary>
        [Theory]
        [InlineData(Ship.Speed.Stop, Heightmap.Biome.Ocean, 0.5f, 1, 0, 2700f)]
        [InlineData(Ship.Speed.Full, Heightmap.Biome.Meadows, 0.5f, 1, 0, 2800f)]
        [InlineData(Ship.Speed.Full, Heightmap.Biome.Ocean, 0f, 1, 0, 2900f)]
        [InlineData(Ship.Speed.Full, Heightmap.Biome.Ocean, 0f, 2, 1, 3000f)]
        public void The_ship_fishnet_catches_slower_out_of_the_ocean_and_at_night(Ship.Speed speed, Heightmap.Biome biome, float timeOfDay, int baits, int fish, float x)
        {
            ShipFishnet net = Net(x, biome);
            GameObject drakkar = net.m_ship.gameObject;
            ItemDrop.ItemData bait = Give("FishingBait", baits);
            for (int i = 0; i < baits; i++)
            {
                net.UseItem(Me, bait);
            }
            drakkar.GetComponent<Ship>().m_speed = speed;
            EnvMan.instance.m_debugTime = timeOfDay;
            try
            {
                // Each bait gets 60 seconds plus a 5 second margin; the slower rows must fall
                // short of this.
                Time.Play(baits * 60f + 5f);
            }
            finally
            {
                // Puts the time of day back to 0.5 even if Play throws, so later tests in the
                // shared world are not left at night.
                EnvMan.instance.m_debugTime = 0.5f;
            }

            // Interact empties the net into the ship's piece_chest, where the fish are counted.
            net.Interact(Me, false, false);
            Assert.Equal(fish, drakkar.transform.Find("piece_chest").GetComponent<Container>().GetInventory().NrOfItemsIncludingStacks());
        }

        [Fact]
        public void The_ship_fishnet_works_only_while_sailing_and_counts_no_time_stopped()
        {
            ShipFishnet net = Net(3200f);
            ItemDrop.ItemData bait = Give("FishingBait", 2);
            net.UseItem(Me, bait);
            net.UseItem(Me, bait);
            Ship ship = net.m_ship;
            ship.m_speed = Ship.Speed.Full;
            Time.Play(2f);
            // While sailing, the net's enabled look is shown and its disabled look hidden.
            Assert.True(net.m_enabled.activeSelf);
            Assert.False(net.m_disabled.activeSelf);

            ship.m_speed = Ship.Speed.Stop;
            Time.Play(600f);
            Assert.False(net.m_enabled.activeSelf);
            ship.m_speed = Ship.Speed.Full;
            Time.Play(2f);
            // Had the 600 stopped seconds counted, two baits at 60 seconds each would be fish by
            // now; the net is still empty after 2 more seconds at full speed.
            net.Interact(Me, false, false);
            Assert.Equal("Fishnet is empty", Shown);
        }

        [Fact]
        public void The_ship_fishnet_holds_no_more_fish_than_its_maximum()
        {
            ShipFishnet net = Net(3300f);
            net.m_ship.m_speed = Ship.Speed.Full;
            ItemDrop.ItemData bait = Give("FishingBait", net.m_maxFish + 2);
            for (int i = 0; i < net.m_maxFish; i++)
            {
                net.UseItem(Me, bait);
            }
            Time.Play(net.m_maxFish * 60f + 5f);
            // The net is full after maxFish × 60 + 5 seconds; these two extra baits get 125
            // seconds, enough for two more at that rate, yet the hover text still shows the
            // maximum.
            net.UseItem(Me, bait);
            net.UseItem(Me, bait);
            Time.Play(125f);

            Assert.Contains($" x {net.m_maxFish} )", net.GetHoverText());
        }

        [Fact]
        public void The_ship_fishnet_refuses_a_wrong_item_and_waits_for_a_busy_chest()
        {
            ShipFishnet net = Net(3100f);
            Assert.False(net.UseItem(Me, Give("FineWood")));
            Assert.Equal("$msg_wrongitem", Shown);

            net.UseItem(Me, Give("FishingBait"));
            net.m_ship.m_speed = Ship.Speed.Full;
            Time.Play(65f);
            Container chest = net.m_ship.transform.Find("piece_chest").GetComponent<Container>();
            // While the chest is marked in use, Interact returns false and moves nothing; once it
            // is released, the one fish caught in the 65 seconds moves over.
            chest.SetInUse(true);
            Assert.False(net.Interact(Me, false, false));
            Assert.Equal(0, chest.GetInventory().NrOfItemsIncludingStacks());
            chest.SetInUse(false);
            Assert.True(net.Interact(Me, false, false));
            Assert.Equal(1, chest.GetInventory().NrOfItemsIncludingStacks());
        }
    }
}
