/*
 * Tests the paddle force formula and the ship's name plate in the shared world. The force cases
 * pin the formula's floor and cap, and the crew test checks that the ship's backward force follows
 * who entered or left its trigger, not who sits in a chair. The name plate test renames the ship
 * as the owner, then swaps the game's player profile to a stranger and back.
 */
using TortaVel;
using UnityEngine;
using Xunit;
using static TortaVel.Tests.World;

namespace TortaVel.Tests
{
    // The paddle force and the name plate's rules
    public class ShipPartsTests : WorldTest
    {
        [Fact]
        public void Paddle_force_has_a_floor_and_a_cap()
        {
            // The cases fit 0.5 + 0.25 × (n − 1), kept between 0.5 and 3: n = 2 gives 0.75, n = 11
            // gives exactly 3, and n = 20 stays at 3.
            Assert.Equal(0.5f, Launch.CalculateForce(0));
            Assert.Equal(0.5f, Launch.CalculateForce(1));
            Assert.Equal(0.75f, Launch.CalculateForce(2));
            Assert.Equal(3f, Launch.CalculateForce(11));
            Assert.Equal(3f, Launch.CalculateForce(20));
        }

        [Fact]
        public void Without_oars_only_boarding_and_leaving_set_the_force()
        {
            GameObject karve = Place("Karve", 2100f);
            Player[] crew = { Me, Sailor(), Sailor() };
            foreach (Player sailor in crew)
            {
                // Entering the ship's trigger counts a sailor aboard; three crew give 0.5 + 0.25 ×
                // 2 = 1.
                karve.SendMessage("OnTriggerEnter", sailor.GetComponent<Collider>());
            }
            crew[1].AttachStart(karve.transform, "attach_chair");
            Time.Play(1f);
            Assert.Equal(1f, karve.GetComponent<Ship>().m_backwardForce);

            // One sailor leaving brings the force down to the two-person value of 0.75 at once,
            // with no time played.
            karve.SendMessage("OnTriggerExit", crew[2].GetComponent<Collider>());
            Assert.Equal(0.75f, karve.GetComponent<Ship>().m_backwardForce);
        }

        [Fact]
        public void Only_the_owner_renames_the_ship()
        {
            GameObject karve = Place("Karve", 2200f);
            ShipOwnerName plate = Part<GameObject>(karve, "nameplate").GetComponent<ShipOwnerName>();
            plate.Interact(Me, false, false);
            TextInput.instance.OnEnter("Seawolf");
            PlayerProfile owner = Game.instance.m_playerProfile;
            // A profile with another name and id makes the local player a stranger to the plate;
            // the finally block puts the owner back for later tests.
            Game.instance.m_playerProfile = new PlayerProfile("Stranger", 77L);
            try
            {
                Assert.False(plate.Interact(Me, false, false));
                Assert.False(TextInput.instance.IsVisible());
                Assert.StartsWith("Restricted\nSeawolf", plate.GetHoverText());
            }
            finally
            {
                Game.instance.m_playerProfile = owner;
            }
            // The stranger's refused attempt leaves the owner's name in place.
            Assert.Equal("Seawolf", plate.GetText());
        }
    }
}
