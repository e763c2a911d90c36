/*
 * Builds Recipe objects for the plug-in's schematics and items. createRecipes hands the game's
 * item prefabs to ObjectRecipes and picks the workbench and forge out of its hammerTables by name.
 * It then gives every scroll the same scribe-table recipe and gives each item it knows by name a
 * fixed recipe of two ingredients. createRecipe assembles each Recipe, and getRequirement looks
 * every ingredient up by prefab name in dbItems.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TortaVel
{
    public class RecipeBuilder
    {
        public List<Recipe> createRecipes(List<GameObject> dbItems, List<GameObject> scrolls, GameObject scribeTable, List<GameObject> items)
        {
            ObjectRecipes stations = new ObjectRecipes();
            stations.initItems(dbItems);
            CraftingStation scribe = scribeTable.GetComponent<CraftingStation>();
            // If no hammer table has this exact name, Find gives null and GetComponent throws, so
            // no recipes are returned at all.
            CraftingStation workbench = stations.hammerTables.Find(x => x.name == "piece_workbench").GetComponent<CraftingStation>();
            CraftingStation forge = stations.hammerTables.Find(x => x.name == "forge").GetComponent<CraftingStation>();

            List<Recipe> recipes = new List<Recipe>();
            // Scrolls come first in the returned list, then items in input order; every scroll
            // costs 1 SailInk and 2 FineWood at the scribe table.
            foreach (GameObject scroll in scrolls)
            {
                recipes.Add(createRecipe(scroll, scribe, dbItems, "SailInk", 1, "FineWood", 2));
            }
            foreach (GameObject item in items)
            {
                // Names are matched exactly; an item whose name has no case here gets no recipe,
                // and a name listed twice in items gets two recipes.
                switch (item.name)
                {
                    case "SailInk":
                        recipes.Add(createRecipe(item, scribe, dbItems, "Coal", 2, "Resin", 1));
                        break;
                    case "CoalPaste":
                        recipes.Add(createRecipe(item, workbench, dbItems, "Coal", 2, "Resin", 2));
                        break;
                    case "HelmetPirateBandana":
                        recipes.Add(createRecipe(item, workbench, dbItems, "LeatherScraps", 4, "DeerHide", 2));
                        break;
                    case "HelmetPirateHat":
                        recipes.Add(createRecipe(item, workbench, dbItems, "LeatherScraps", 6, "Feathers", 4));
                        break;
                    case "CapeSailor":
                        recipes.Add(createRecipe(item, workbench, dbItems, "LeatherScraps", 8, "DeerHide", 4));
                        break;
                    case "ShieldSteering":
                        recipes.Add(createRecipe(item, forge, dbItems, "FineWood", 10, "IronNails", 10));
                        break;
                    case "SledgeAnchor":
                        recipes.Add(createRecipe(item, forge, dbItems, "Iron", 20, "RoundLog", 5));
                        break;
                    case "SwordSaber":
                        recipes.Add(createRecipe(item, forge, dbItems, "Iron", 10, "Bronze", 5));
                        break;
                }
            }
            return recipes;
        }

        private Recipe createRecipe(GameObject item, CraftingStation station, List<GameObject> dbItems, string first, int firstAmount, string second, int secondAmount)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            // For example, SwordSaber gives Recipe_SwordSaber, which makes one SwordSaber at the
            // forge from 10 Iron and 5 Bronze.
            recipe.name = "Recipe_" + item.name;
            recipe.m_item = item.GetComponent<ItemDrop>();
            recipe.m_amount = 1;
            recipe.m_craftingStation = station;
            recipe.m_resources = new[] { getRequirement(first, firstAmount, dbItems), getRequirement(second, secondAmount, dbItems) };
            return recipe;
        }

        private Piece.Requirement getRequirement(string name, int amount, List<GameObject> dbItems)
        {
            Piece.Requirement requirement = new Piece.Requirement();
            // A missing ingredient name makes Find give null and this line throw.
            requirement.m_resItem = dbItems.Find(x => x.name == name).GetComponent<ItemDrop>();
            requirement.m_amount = amount;
            return requirement;
        }
    }
}
