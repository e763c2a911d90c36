/*
 * Sets the build costs and crafting stations of build pieces, ships and tables, and configures the
 * fish trap's bait-to-fish conversions, finding every prefab by its exact name. initPieces must
 * run before any other method here, because the piece, ship and conversion code all search the
 * list it stores; initItems stores a second list and uses it only to find the hammer's build
 * pieces that carry a CraftingStation. editBuildPieceRecipes routes each piece by name: names
 * containing "tar_" get workbench recipes, and the rest start at the forge and are matched case by
 * case. FishnetTrap also gets its trap component, raven guide, conversions and loot prefab. Every
 * requirement comes from GetRequirement, which looks up the resource prefab by name and fails if
 * it is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TortaVel {
    /// <summary>
    /// No constructor sets the lists, so zNetItems, ObjectDbItems and hammerTables stay null until
    /// their init method runs.
    /// </summary>
    public class ObjectRecipes {
        /// <summary>
        /// Prefab list that every station, resource, fish and loot lookup in this class searches.
        /// It is null until initPieces, so a recipe or trap method called before that throws on
        /// Find.
        /// </summary>
        public List<GameObject> zNetItems;
        /// <summary>
        /// Set by initItems, where it is only used to find the "Hammer" prefab.
        /// </summary>
        public List<GameObject> ObjectDbItems;
        public List<Recipe> recipes;
        /// <summary>
        /// Build pieces on the hammer's list whose GameObject has a CraftingStation component,
        /// filled by initItems.
        /// </summary>
        public List<GameObject> hammerTables;

        /// <summary>
        /// The order here is the order of the trap's conversion list. A name with no matching case
        /// in singleConversion gets null back and is left out of the list.
        /// </summary>
        private string[] fishBaitNames = {
            "FishingBait",
            "FishingBaitSwamp",
            "FishingBaitPlains",
            "FishingBaitOcean",
            "FishingBaitMistlands",
            "FishingBaitForest",
            "FishingBaitDeepNorth",
            "FishingBaitCave",
            "FishingBaitAshlands"
        };


        /// <summary>
        /// Must be called before editBuildPieceRecipes, the ship and table methods, and the fish
        /// trap setup, because all of them search zNetItems.
        /// </summary>
        public void initPieces(List<GameObject> items) {
            // Keeps the caller's list itself rather than a copy, so later changes to that list
            // show up in every lookup.
            zNetItems = items;
        }

        /// <summary>
        /// Needs a prefab named exactly "Hammer" in items. If there is none, Find returns null and
        /// the GetComponent call that follows throws.
        /// </summary>
        public void initItems(List<GameObject> items) {
            ObjectDbItems = items;
            GameObject hammer = ObjectDbItems.Find(x => x.name == "Hammer");
            // FindAll returns a new list, which is empty if no hammer build piece has a
            // CraftingStation component.
            hammerTables = hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.FindAll(x =>
                x.GetComponent<CraftingStation>() != null);
        }

        /// <summary>
        /// Each non-null object needs a Piece component, and every resource and station it names
        /// must exist in zNetItems. Otherwise Find or GetComponent returns null and the next access
        /// throws, which stops the loop partway.
        /// </summary>
        public void editBuildPieceRecipes(List<GameObject> buildables) {
            foreach (var item in buildables) {
                // A null entry is only logged and skipped, so one missing prefab does not stop the
                // others from being processed.
                if (item == null) {
                    Debug.LogWarning($"BUILD PIECE IS NULL SOMETHING DID NOT LOAD");
                    continue;
                }

                // A new list for each item keeps one piece's requirements from leaking into the
                // next.
                List<Piece.Requirement> requirements = new List<Piece.Requirement>();
                Piece piece = item.GetComponent<Piece>();


                // Contains is an ordinal, case-sensitive substring test, so "tar_" anywhere in the
                // name selects this branch. This branch ends with continue, so these pieces never
                // reach the forge default below.
                if (item.name.Contains("tar_")) {
                    piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                        .GetComponent<CraftingStation>();
                    // For example, "tar_wood_wall_log4" gets CoalPaste 2 and RoundLog 4. A "tar_"
                    // name with no case leaves the list empty.
                    switch (item.name) {
                        case "tar_wood_wall_log4":
                            requirements.Add(GetRequirement("CoalPaste", 2, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 4, 0, zNetItems));
                            break;
                        case "tar_wood_wall_log2":
                            requirements.Add(GetRequirement("CoalPaste", 1, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                            break;
                        case "tar_wood_pole_log4":
                            requirements.Add(GetRequirement("CoalPaste", 2, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 4, 0, zNetItems));
                            break;
                        case "tar_wood_pole_log2":
                            requirements.Add(GetRequirement("CoalPaste", 1, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                            break;
                        case "tar_wood_floor":
                            requirements.Add(GetRequirement("CoalPaste", 1, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                            break;
                        case "tar_ladder":
                            requirements.Add(GetRequirement("CoalPaste", 2, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 3, 0, zNetItems));
                            break;
                        case "tar_wood_log_26":
                            requirements.Add(GetRequirement("CoalPaste", 1, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                            break;
                        case "tar_wood_log_45":
                            requirements.Add(GetRequirement("CoalPaste", 1, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                            break;
                        case "tar_wood_pole_log1":
                            requirements.Add(GetRequirement("CoalPaste", 1, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 1, 0, zNetItems));
                            break;
                        case "tar_wood_ramp":
                            requirements.Add(GetRequirement("CoalPaste", 1, 0, zNetItems));
                            requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                            break;
                    }

                    // Runs for every "tar_" piece, including names with no case. Those get an
                    // empty array, which replaces any cost they already had.
                    piece.m_resources = requirements.ToArray();
                    continue;
                }

                // Forge is the default for all non-"tar_" pieces. Cases that use the workbench
                // overwrite it. The default case keeps the forge but leaves m_resources unchanged.
                piece.m_craftingStation = zNetItems.Find(x => x.name == "forge").GetComponent<CraftingStation>();

                switch (item.name) {
                    case "decor_dragon":
                        requirements.Add(GetRequirement("Coal", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("Iron", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    // Both chest names fall through to the same workbench recipe.
                    case "piece_chest_cargo":
                    case "piece_chest_tarred":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("CoalPaste", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("IronNails", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "piece_iron_wall_torch":
                        requirements.Add(GetRequirement("CoalPaste", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("Iron", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "bridge_rope":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "bridge_rope_support":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 6, 0, zNetItems));
                        requirements.Add(GetRequirement("RoundLog", 2, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "bridge_rope_support_side":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("RoundLog", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "cloth_roof":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 6, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "cloth_roof_corner":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 6, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "cloth_roof_corner2":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 6, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "cloth_roof_triangle_sloope":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 6, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "fishnet_wall":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 1, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 6, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "piece_banner_sail1":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 2, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 2, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "piece_banner_sail2":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 2, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 2, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "piece_ropewall":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 2, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 2, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "piece_ropewall_big":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 2, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 2, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    case "piece_wisplampceiling":
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("Wisp", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 3, 0, zNetItems));
                        requirements.Add(GetRequirement("BronzeNails", 8, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        break;
                    // Turns the Piece component off through Behaviour.enabled before its recipe is
                    // set. The trap component is then added or reused in setupFishtrap.
                    case "FishnetTrap":
                        piece.enabled = false;
                        piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench")
                            .GetComponent<CraftingStation>();
                        requirements.Add(GetRequirement("FineWood", 4, 0, zNetItems));
                        requirements.Add(GetRequirement("LeatherScraps", 8, 0, zNetItems));
                        requirements.Add(GetRequirement("IronNails", 14, 0, zNetItems));
                        requirements.Add(GetRequirement("CoalPaste", 4, 0, zNetItems));
                        // FishingBait is both part of the trap's cost and the first bait in
                        // fishBaitNames.
                        requirements.Add(GetRequirement("FishingBait", 10, 0, zNetItems));
                        piece.m_resources = requirements.ToArray();
                        // Runs after m_resources is assigned, so an exception during trap setup
                        // still leaves the recipe in place.
                        setupFishtrap(piece);
                        break;
                    default:
                        // An unknown name gets the forge station from above but keeps whatever
                        // resources it already had.
                        Debug.LogWarning("Unknown piece: " + item.name);
                        break;
                }
            }
        }

        /// <summary>
        /// Reuses an existing FishnetTrap component if there is one. Only a newly added component
        /// gets its child references wired, found by child name. If a child is missing,
        /// transform.Find returns null and the next access throws.
        /// </summary>
        private void setupFishtrap(Piece piece) {
            FishnetTrap fishtrap = piece.gameObject.GetComponent<FishnetTrap>();
            if (fishtrap == null) {
                fishtrap = piece.gameObject.AddComponent<FishnetTrap>();
                fishtrap.m_container = piece.transform.Find("piece_chest").GetComponent<Container>();
                fishtrap.m_addOreSwitch = piece.transform.Find("add_ore").GetComponent<Switch>();
                fishtrap.m_haveOreObject = piece.transform.Find("have_ore").gameObject;
                fishtrap.m_enabledObject = piece.transform.Find("_enabled").gameObject;
                fishtrap.m_full = piece.transform.Find("full").gameObject;
            }

            // This call and the steps below run for both new and reused trap components, so
            // calling this again redoes the guide, the conversions and the loot prefab.
            Launch.setupRavenGuide(fishtrap.gameObject, zNetItems);

            setupFishtrapConversions(fishtrap);

            // If "CargoCrate" is not in zNetItems, Find returns null and that null is stored
            // without error. If a reused component has no m_container, this line throws.
            fishtrap.m_container.m_destroyedLootPrefab =
                zNetItems.Find(x => x.name == "CargoCrate");
        }

        /// <summary>
        /// Builds a new list on each call, so earlier conversions are replaced rather than added
        /// to.
        /// </summary>
        private void setupFishtrapConversions(FishnetTrap fishtrap) {
            var conversions = new List<FishnetTrap.ItemConversion>();
            foreach (var bait in fishBaitNames) {
                var conversion = singleConversion(bait);
                // Null comes back only for names singleConversion does not know. Failed lookups
                // throw inside setupFishConversion instead.
                if (conversion != null) {
                    conversions.Add(conversion);
                }
            }

            // The same list instance goes to both Launch.fishConversions and the trap, so a change
            // made through one is seen through the other. Each call replaces what Launch held
            // before.
            Launch.fishConversions = conversions;
            fishtrap.m_conversion = conversions;
        }

        /// <summary>
        /// Pairs a bait with its target fish and a Heightmap.Biome value. For example,
        /// "FishingBaitCave" gives "Fish4_cave" with Biome.Mountain. Every bait shares the same
        /// Fish1, Fish2 and Fish3 option names. It logs once per call and returns null for any
        /// other name.
        /// </summary>
        private FishnetTrap.ItemConversion singleConversion(string name) {
            string[] fishnames = { "Fish1", "Fish2", "Fish3" };
            Debug.Log("i am working with: " + name);
            switch (name) {
                case "FishingBait":
                    return setupFishConversion(name, "Fish2", fishnames, Heightmap.Biome.Meadows);
                case "FishingBaitSwamp":
                    return setupFishConversion(name, "Fish6", fishnames, Heightmap.Biome.Swamp);
                case "FishingBaitPlains":
                    return setupFishConversion(name, "Fish7", fishnames, Heightmap.Biome.Plains);
                case "FishingBaitOcean":
                    return setupFishConversion(name, "Fish8", fishnames, Heightmap.Biome.Ocean);
                case "FishingBaitMistlands":
                    return setupFishConversion(name, "Fish12", fishnames, Heightmap.Biome.Mistlands);
                case "FishingBaitForest":
                    return setupFishConversion(name, "Fish5", fishnames, Heightmap.Biome.BlackForest);
                case "FishingBaitDeepNorth":
                    return setupFishConversion(name, "Fish10", fishnames, Heightmap.Biome.DeepNorth);
                case "FishingBaitCave":
                    return setupFishConversion(name, "Fish4_cave", fishnames, Heightmap.Biome.Mountain);
                case "FishingBaitAshlands":
                    return setupFishConversion(name, "Fish11", fishnames, Heightmap.Biome.AshLands);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sets m_seconds to 0 and stores the biome unchanged. Each of from, to and the option
        /// names must be a prefab in zNetItems with an ItemDrop, or the lookup throws.
        /// </summary>
        private FishnetTrap.ItemConversion setupFishConversion(string from, string to, string[] othernames,
            Heightmap.Biome biome) {
            var fishConversion = new FishnetTrap.ItemConversion();
            fishConversion.m_seconds = 0;
            fishConversion.m_biome = biome;
            fishConversion.m_from = zNetItems.Find(x => x.name == from).GetComponent<ItemDrop>();
            fishConversion.m_to = zNetItems.Find(x => x.name == to).GetComponent<ItemDrop>();
            // Options keep the order of othernames. For the list passed in here, that is Fish1,
            // then Fish2, then Fish3.
            fishConversion.m_options = new List<ItemDrop>();
            foreach (var name in othernames) {
                fishConversion.m_options.Add(zNetItems.Find(x => x.name == name).GetComponent<ItemDrop>());
            }

            return fishConversion;
        }

        /// <summary>
        /// Like the other create methods, this replaces the whole requirement array rather than
        /// adding to it. For this ship it is five resources, and the station is set to the forge.
        /// </summary>
        public void createDrakkarRecipe(GameObject ship) {
            Piece piece = ship.GetComponent<Piece>();
            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            requirements.Add(GetRequirement("FineWood", 35, 0, zNetItems));
            requirements.Add(GetRequirement("IronNails", 140, 0, zNetItems));
            requirements.Add(GetRequirement("CoalPaste", 35, 0, zNetItems));
            requirements.Add(GetRequirement("TrollHide", 20, 0, zNetItems));
            requirements.Add(GetRequirement("ElderBark", 40, 0, zNetItems));
            piece.m_resources = requirements.ToArray();
            piece.m_craftingStation = zNetItems.Find(x => x.name == "forge").GetComponent<CraftingStation>();
        }

        /// <summary>
        /// Same pattern as the other ship methods, but with a workbench station and a different set
        /// of five resources.
        /// </summary>
        public void createKarveRecipe(GameObject ship) {
            Piece piece = ship.GetComponent<Piece>();
            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            requirements.Add(GetRequirement("FineWood", 40, 0, zNetItems));
            requirements.Add(GetRequirement("BronzeNails", 100, 0, zNetItems));
            requirements.Add(GetRequirement("LeatherScraps", 16, 0, zNetItems));
            requirements.Add(GetRequirement("DeerHide", 10, 0, zNetItems));
            requirements.Add(GetRequirement("CoalPaste", 15, 0, zNetItems));
            piece.m_resources = requirements.ToArray();
            piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench").GetComponent<CraftingStation>();
        }

        /// <summary>
        /// Uses the workbench, with BronzeNails 140 as the largest of its five costs.
        /// </summary>
        public void createKnarrRecipe(GameObject ship) {
            Piece piece = ship.GetComponent<Piece>();
            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            requirements.Add(GetRequirement("FineWood", 40, 0, zNetItems));
            requirements.Add(GetRequirement("BronzeNails", 140, 0, zNetItems));
            requirements.Add(GetRequirement("LeatherScraps", 14, 0, zNetItems));
            requirements.Add(GetRequirement("TrollHide", 14, 0, zNetItems));
            requirements.Add(GetRequirement("CoalPaste", 25, 0, zNetItems));
            piece.m_resources = requirements.ToArray();
            piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench").GetComponent<CraftingStation>();
        }

        /// <summary>
        /// Uses the forge, with five costs that include YggdrasilWood, BlackMetal and Tar.
        /// </summary>
        public void createHolkRecipe(GameObject ship) {
            Piece piece = ship.GetComponent<Piece>();
            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            requirements.Add(GetRequirement("YggdrasilWood", 40, 0, zNetItems));
            requirements.Add(GetRequirement("BlackMetal", 20, 0, zNetItems));
            requirements.Add(GetRequirement("ElderBark", 50, 0, zNetItems));
            requirements.Add(GetRequirement("LoxPelt", 12, 0, zNetItems));
            requirements.Add(GetRequirement("Tar", 20, 0, zNetItems));
            piece.m_resources = requirements.ToArray();
            piece.m_craftingStation = zNetItems.Find(x => x.name == "forge").GetComponent<CraftingStation>();
        }

        /// <summary>
        /// Sets the given object's cost to five resources and its station to the forge, with the
        /// same lookup rules as the ship methods.
        /// </summary>
        public void createShipyardRecipe(GameObject shipyard) {
            Piece piece = shipyard.GetComponent<Piece>();
            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            requirements.Add(GetRequirement("FineWood", 30, 0, zNetItems));
            requirements.Add(GetRequirement("Bronze", 20, 0, zNetItems));
            requirements.Add(GetRequirement("Coal", 25, 0, zNetItems));
            requirements.Add(GetRequirement("DeerHide", 10, 0, zNetItems));
            requirements.Add(GetRequirement("Resin", 30, 0, zNetItems));
            piece.m_resources = requirements.ToArray();
            piece.m_craftingStation = zNetItems.Find(x => x.name == "forge").GetComponent<CraftingStation>();
        }

        /// <summary>
        /// Uses the workbench. Its five resources include both Wood and FineWood, so both prefab
        /// names must be present.
        /// </summary>
        public void createScribeTableRecipe(GameObject table) {
            Piece piece = table.GetComponent<Piece>();
            List<Piece.Requirement> requirements = new List<Piece.Requirement>();
            requirements.Add(GetRequirement("FineWood", 15, 0, zNetItems));
            requirements.Add(GetRequirement("Wood", 15, 0, zNetItems));
            requirements.Add(GetRequirement("BronzeNails", 35, 0, zNetItems));
            requirements.Add(GetRequirement("LeatherScraps", 15, 0, zNetItems));
            requirements.Add(GetRequirement("Feathers", 10, 0, zNetItems));
            piece.m_resources = requirements.ToArray();
            piece.m_craftingStation = zNetItems.Find(x => x.name == "piece_workbench").GetComponent<CraftingStation>();
        }

        /// <summary>
        /// Builds one Piece.Requirement that always sets m_recover to true. The resource is matched
        /// by exact, case-sensitive name. Every caller here passes amountPerLevel 0 and zNetItems.
        /// If itemlist is left at its default of null, Find throws.
        /// </summary>
        Piece.Requirement GetRequirement(string name, int amount, int amountPerLevel = 0,
            List<GameObject> itemlist = null) {
            Piece.Requirement req = new Piece.Requirement();
            req.m_amount = amount;
            req.m_amountPerLevel = amountPerLevel;
            req.m_recover = true;
            // If no prefab has this name, or it has no ItemDrop, this line throws. That failure
            // then ends the calling recipe method.
            req.m_resItem = itemlist.Find(x => x.name == name).GetComponent<ItemDrop>();
            return req;
        }
    }
}
