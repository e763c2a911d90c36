/*
 * Extends the game's ships and building with a BepInEx plugin that loads one embedded asset bundle
 * and patches the game through Harmony. Awake loads the bundle's ships, extension models, pieces,
 * schematic scrolls, items and sail textures into static fields, then installs the patches. When
 * ZNetScene wakes, those prefabs are registered, and on the first pass only, recipes are built and
 * vanilla ships are edited. When ObjectDB wakes or copies another database, the items and recipes
 * are added to it. When a ship's ShipExtensionManager wakes, it is wired to its extension parts by
 * ship name, and ship patches set rowing backward force from the count of players aboard or
 * seated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Random = UnityEngine.Random;


namespace TortaVel
{
    /// <summary>
    /// Plugin entry point. All state is static, so the nested patch classes and the hand-registered
    /// ship patches can reach the loaded prefabs and lists without an instance. The static lists
    /// are created when the type initialises and are filled by LoadPrefabs during Awake.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Launch : BaseUnityPlugin
    {
        public const string PluginGUID = "brivovel.beldevio.TortaVel";
        public const string PluginName = "TortaVel";
        public const string PluginVersion = "1.3.1";

        /// <summary>
        /// Harmony instance keyed by the plugin GUID, so UnpatchSelf in OnDestroy removes only the
        /// patches registered under this id.
        /// </summary>
        private readonly Harmony harmony = new Harmony(PluginGUID);
        /// <summary>
        /// Guards the one-time block of the ZNetScene prefix. It is static and never reset, so ship
        /// edits, recipe creation and build table additions happen once per process. Any later
        /// ZNetScene.Awake runs only the registration outside the guard.
        /// </summary>
        public static bool wasLoaded = false;
        public Launch()
        {
        }

        private static AssetBundle assetBundle;
        /// <summary>
        /// Builds the per-ship extension lists on the first ZNetScene pass. Until then the list
        /// fields below hold empty lists of their own, and then they are replaced by reference with
        /// the factory's lists.
        /// </summary>
        public static ShipExtensionFactory shipExtensionFactory = new ShipExtensionFactory();
        /// <summary>
        /// Each ShipyardStation receives this list in Awake. The field is reassigned on the first
        /// ZNetScene pass, so a station that woke before that keeps the earlier list object.
        /// </summary>
        public static List<ShipExtension> list = new List<ShipExtension>();
        public static List<ShipExtension> listKarve = new List<ShipExtension>();
        public static List<ShipExtension> listKnarr = new List<ShipExtension>();
        public static List<ShipExtension> listDrakkar = new List<ShipExtension>();
        public static List<ShipExtension> listHolk = new List<ShipExtension>();

        /// <summary>
        /// Extensions for vanilla ships are separate bundle assets. knarrExtension and
        /// holkExtensions, by contrast, are child objects of the loaded Knarr and Holk prefabs.
        /// </summary>
        public static GameObject karveExtension;
        public static GameObject knarrExtension;
        public static GameObject raftExtension;
        public static GameObject drakkarExtensions;
        public static GameObject holkExtensions;

        public static GameObject shipyard;
        public static GameObject scribeTable;
        public static GameObject holk;
        public static GameObject knarr;
        public static GameObject projectileAnchor;

        /// <summary>
        /// Only texturesDrakkar is filled in LoadPrefabs. That same list is handed to every ship
        /// type's manager as its sail texture set and to the ship processor.
        /// </summary>
        public static List<Texture> texturesKarve = new List<Texture>();
        public static List<Texture> texturesDrakkar = new List<Texture>();
        public static List<Texture> texturesRaft = new List<Texture>();

        public static List<GameObject> scrolls = new List<GameObject>();
        /// <summary>
        /// Shared with objectRecipes by reference. It grows each time ObjectDB.CopyOtherDB runs,
        /// because newly built recipes are appended to it.
        /// </summary>
        public static List<Recipe> recipes = new List<Recipe>();

        public static ShipProcessor shipProcessor = new ShipProcessor();
        public static ObjectRecipes objectRecipes = new ObjectRecipes();
        public static ShaderReplacment shaderReplacment = new ShaderReplacment();

        /// <summary>
        /// Handed by reference to every FishnetTrap in Awake, so all traps share one conversion
        /// list.
        /// </summary>
        public static List<FishnetTrap.ItemConversion> fishConversions = new List<FishnetTrap.ItemConversion>();
        public static RecipeBuilder recipeBuilder = new RecipeBuilder();

        public static List<GameObject> items = new List<GameObject>();
        /// <summary>
        /// Item prefab names, loaded from the bundle's items folder. In ZNetScene an item is
        /// skipped if a prefab with its name is already registered.
        /// </summary>
        public static string[] itemNames = new[]
        {
            "SailInk",
            "CoalPaste",
            "HelmetPirateBandana",
            "HelmetPirateHat",
            "SledgeAnchor",
            "CapeSailor",
            "ShieldSteering",
            "SwordSaber"
        };

        /// <summary>
        /// Schematic scroll prefab names, grouped by ship type (Drakkar, Karve, Knarr, Holk) and
        /// loaded from the schematics folder.
        /// </summary>
        public static string[] scrollNames = new[] {
            "SchematicDrakkarAnchor",
        "SchematicDrakkarArmor",
        "SchematicDrakkarBarrels",
        "SchematicDrakkarCrates",
        "SchematicDrakkarLights",
        "SchematicDrakkarOar",
        "SchematicDrakkarShields",
        "SchematicDrakkarTent",
        "SchematicDrakkarHeadCernyx",
        "SchematicDrakkarHeadDragon",
        "SchematicDrakkarHeadOsberg",
        "SchematicDrakkarHeadSkull",
        "SchematicDrakkarSailBlack",
        "SchematicDrakkarSailBlue",
        "SchematicDrakkarSailGreen",
        "SchematicDrakkarSailDefault",
        "SchematicDrakkarSailTransparent",
        "SchematicDrakkarSailWhite",
        "SchematicDrakkarSailHound",
        "SchematicDrakkarSailDruid",
        "SchematicDrakkarSailWolf",
        "SchematicDrakkarSailRaven",

        "SchematicKarveAnchor",
        "SchematicKarveArmor",
        "SchematicKarveBag",
        "SchematicKarveLights",
        "SchematicKarveOars",
        "SchematicKarveShields",
        "SchematicKarveSailBlack",
        "SchematicKarveSailBlue",
        "SchematicKarveSailDefault",
        "SchematicKarveSailGreen",
        "SchematicKarveSailTransparent",
        "SchematicKarveSailWhite",
        "SchematicKarveSailHound",
        "SchematicKarveSailDruid",
        "SchematicKarveSailWolf",
        "SchematicKarveSailRaven",

        "SchematicKnarrAnchor",
        "SchematicKnarrArmor",
        "SchematicKnarrBag",
        "SchematicKnarrLights",
        "SchematicKnarrOars",
        "SchematicKnarrShields",
        "SchematicKnarrTent",
        "SchematicKnarrSailBlack",
        "SchematicKnarrSailBlue",
        "SchematicKnarrSailDefault",
        "SchematicKnarrSailDruid",
        "SchematicKnarrSailGreen",
        "SchematicKnarrSailHound",
        "SchematicKnarrSailRaven",
        "SchematicKnarrSailTransparent",
        "SchematicKnarrSailWhite",
        "SchematicKnarrSailWolf",

        "SchematicHolkAnchor",
        "SchematicHolkArmor",
        "SchematicHolkLights",
        "SchematicHolkOars",
        "SchematicHolkShields",
        "SchematicHolkTent",
        "SchematicHolkBag",
        "SchematicHolkRopes",
        "SchematicHolkSailBlack",
        "SchematicHolkSailBlue",
        "SchematicHolkSailGreen",
        "SchematicHolkSailDefault",
        "SchematicHolkSailTransparent",
        "SchematicHolkSailWhite",
        "SchematicHolkSailHound",
        "SchematicHolkSailDruid",
        "SchematicHolkSailWolf",
        "SchematicHolkSailRaven",};

        public static List<GameObject> pieces = new List<GameObject>();
        /// <summary>
        /// Build piece prefab names, loaded from the pieces folder. Each loaded piece is added to
        /// the hammer's build table once and to the ZNetScene prefab list on every pass.
        /// </summary>
        public static string[] piecesNames = new[] {
            "tar_wood_wall_log4",
            "tar_wood_wall_log2",
            "tar_wood_pole_log4",
            "tar_wood_pole_log2",
            "tar_wood_floor",
            "tar_ladder",
            "tar_wood_log_26",
            "tar_wood_log_45",
            "tar_wood_pole_log1",
            "tar_wood_ramp",
            "piece_chest_tarred",
            "piece_chest_cargo",
            "piece_iron_wall_torch",
            "decor_dragon",
            "bridge_rope",
            "bridge_rope_support",
            "bridge_rope_support_side",
            "cloth_roof",
            "cloth_roof_corner",
            "cloth_roof_corner2",
            "cloth_roof_triangle_sloope",
            "fishnet_wall",
            "piece_banner_sail1",
            "piece_banner_sail2",
            "piece_ropewall",
            "piece_ropewall_big",
            "piece_wisplampceiling",
            "FishnetTrap",

};

        /// <summary>
        /// Sail texture names, loaded as PNG assets from the sails folder. This order sets the
        /// order of texturesDrakkar, except that a missing texture is skipped and later ones move
        /// up.
        /// </summary>
        public static string[] sailNames = new[] {
            "default_drakkar",
            "blue_drakkar",
            "torn_drakkar",
            "green_drakkar",
            "transparent_drakkar",
            "white_drakkar",
            "sailCross",
            "yellow_drakkar",
            "sailDark",
            "sailVegvisir"};
        /// <summary>
        /// Prefix, so the station's conversion list is in place before the original Awake body
        /// runs.
        /// </summary>
        [HarmonyPatch(typeof(ShipyardStation), "Awake")]
        public static class ShipyardStation_Awake_Path
        {
            public static void Prefix(ShipyardStation __instance)
            {
                __instance.m_conversions = Launch.list;
            }
        }

        /// <summary>
        /// Same prefix pattern as the shipyard patch: each trap is given the shared fishConversions
        /// list before its own Awake runs.
        /// </summary>
        [HarmonyPatch(typeof(FishnetTrap), "Awake")]
        public static class FishnetTrap_Awake_Path
        {
            public static void Prefix(FishnetTrap __instance)
            {

                __instance.m_conversion = Launch.fishConversions;
            }
        }

        /// <summary>
        /// Picks a setup path by the ship object's exact name. The names carry the "(Clone)" suffix
        /// of instantiated copies, so uncloned objects and ships of any other name are left
        /// untouched. The four tests are independent, but at most one can match.
        /// </summary>
        [HarmonyPatch(typeof(ShipExtensionManager), "Awake")]
        public static class ShipExtensionManager_Awake_Path
        {
            public static void Prefix(ShipExtensionManager __instance)
            {
                if (__instance.gameObject.name == "Karve(Clone)")
                {
                    setupKarvePath(__instance);
                }
                if (__instance.gameObject.name == "VikingShip(Clone)")
                {
                    setupDrakkarPath(__instance);
                }
                if (__instance.gameObject.name == "Knarr(Clone)")
                {
                    setupKnarrPath(__instance);
                }
                if (__instance.gameObject.name == "Holk(Clone)")
                {
                    setupHolkPath(__instance);
                }
            }
        }

        /// <summary>
        /// Prefix, so every addition to m_prefabs is made before the original Awake body runs.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static class ZNetScene_Awake_Path
        {
            public static void Prefix(ZNetScene __instance)
            {
                if (__instance == null) return;

                // Nothing is registered if the bundle's shipyard failed to load, since the steps
                // below use it.
                if (Launch.shipyard == null)
                {
                    Debug.LogWarning("THERE IS NO SHIPYARD");
                    return;
                }

                // Piece recipes are prepared from the scene's prefab list before any piece or ship
                // is touched.
                objectRecipes.initPieces(__instance.m_prefabs);
                // The hammer's PieceTable is the build menu that receives the shipyard, scribe
                // table, Holk, Knarr and the bundle's pieces.
                GameObject tool = __instance.m_prefabs.Find(x => x.name == "Hammer");

                PieceTable buildPieces = tool.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;

                // Both stations borrow the raven prefab from the vanilla workbench's guide point.
                setupRavenGuide(Launch.shipyard, __instance.m_prefabs);
                setupRavenGuide(Launch.scribeTable, __instance.m_prefabs);

                // Scrolls are appended without the name check that items get below.
                foreach (GameObject scroll in Launch.scrolls)
                {
                    __instance.m_prefabs.Add(scroll);
                }

                foreach (GameObject item in Launch.items)
                {

                    // An existing prefab of the same name wins, so an item the scene already holds
                    // is not registered twice.
                    GameObject oldItem = __instance.m_prefabs.Find(x => x.name == item.name);
                    if (oldItem != null) continue;
                    __instance.m_prefabs.Add(item);
                }

                if (!wasLoaded)
                {
                    // The factory receives the scene and the scrolls and builds the combined and
                    // per-ship extension lists. These are copied by reference into the shared
                    // fields and the ship processor, so all of them point at the same list
                    // objects.
                    shipExtensionFactory.init(__instance, scrolls);
                    Launch.list = shipExtensionFactory.list;
                    Launch.shipProcessor.list = shipExtensionFactory.list;
                    Launch.listKarve = shipExtensionFactory.listKarve;
                    Launch.listKnarr = shipExtensionFactory.listKnarr;
                    Launch.listDrakkar = shipExtensionFactory.listDrakkar;
                    Launch.listHolk = shipExtensionFactory.listHolk;
                    // Recipes for the bundle's ships and stations are created before those prefabs
                    // enter the build table.
                    Launch.objectRecipes.createHolkRecipe(Launch.holk);
                    Launch.objectRecipes.createKnarrRecipe(Launch.knarr);
                    Launch.objectRecipes.createShipyardRecipe(Launch.shipyard);
                    Launch.objectRecipes.createScribeTableRecipe(Launch.scribeTable);

                    Launch.shipProcessor.setupShipyard(__instance, Launch.shipyard); 

                    // These adds sit inside the guard because a second pass would append the same
                    // entries to the hammer's table again.
                    buildPieces.m_pieces.Add(Launch.shipyard);
                    buildPieces.m_pieces.Add(Launch.scribeTable);

                    GameObject karve = __instance.m_prefabs.Find(x => x.name == "Karve");
                    GameObject raft = __instance.m_prefabs.Find(x => x.name == "Raft");
                    GameObject drakkar = __instance.m_prefabs.Find(x => x.name == "VikingShip");
                    Launch.objectRecipes.createKarveRecipe(karve);
                    Launch.objectRecipes.createDrakkarRecipe(drakkar);
                    // Holk and Knarr are added only when no piece with the same name is already in
                    // the table.
                    GameObject holkInBuildPieces = buildPieces.m_pieces.Find(x => x.name == Launch.holk.name);
                    if (holkInBuildPieces == null)
                    {
                        buildPieces.m_pieces.Add(Launch.holk);
                    }
                    GameObject knarInBuildPieces = buildPieces.m_pieces.Find(x => x.name == Launch.knarr.name);
                    if (knarInBuildPieces == null)
                    {
                        buildPieces.m_pieces.Add(Launch.knarr);
                    }
                    // Piece recipes are edited before the pieces join the build table.
                    objectRecipes.editBuildPieceRecipes(Launch.pieces);
                    foreach (GameObject piece in Launch.pieces)
                    {
                        buildPieces.m_pieces.Add(piece);
                    }

                    // Each vanilla ship is edited only if the scene holds it, with a warning
                    // otherwise. The raft is also made removable before its extensions are added.
                    if (raft != null)
                    {
                        raft.GetComponent<Piece>().m_canBeRemoved = true;
                        Launch.shipProcessor.addRaftExtensions(Launch.raftExtension, raft, __instance);
                    }
                    else
                    {
                        Debug.LogWarning("[SHIP] NO RAFT TO EDIT");
                    }

                    if (karve != null)
                    {
                        // The Karve's chest grid becomes 4 by 2, giving 8 slots.
                        GameObject karveContainer = karve.transform.Find("piece_chest").gameObject;
                        karveContainer.GetComponent<Container>().m_width = 4;
                        karveContainer.GetComponent<Container>().m_height = 2;
                        Launch.shipProcessor.addKarveExtensions(Launch.karveExtension, karve, __instance);
                    }
                    else
                    {
                        Debug.LogWarning("[SHIP] NO KARVE TO EDIT");
                    }

                    // Knarr and Holk come from the bundle rather than the scene, so these checks
                    // test the loaded prefabs.
                    if (Launch.knarr != null)
                    {
                        Launch.shipProcessor.addKnarrExtensions(Launch.knarrExtension, Launch.knarr, __instance);
                    }
                    else
                    {
                        Debug.LogWarning("[SHIP] NO KNARR TO EDIT");
                    }
                    if (Launch.holk != null)
                    {
                        Launch.shipProcessor.addHolkExtensions(Launch.holkExtensions, Launch.holk, __instance);
                    }
                    else
                    {
                        Debug.LogWarning("[SHIP] NO HOLK TO EDIT");
                    }

                    if (drakkar != null)
                    {
                        // The ship found as VikingShip gets the piece name Drakkar, and its chest
                        // becomes 8 by 3, giving 24 slots.
                        drakkar.GetComponent<Piece>().m_name = "Drakkar";
                        GameObject drakkContainer = drakkar.transform.Find("piece_chest").gameObject;
                        drakkContainer.GetComponent<Container>().m_width = 8;
                        drakkContainer.GetComponent<Container>().m_height = 3;
                        Launch.shipProcessor.addDrakkarExtensions(Launch.drakkarExtensions, drakkar, __instance);
                    }
                    else
                    {
                        Debug.LogWarning("[SHIP] NO DRAKKAR TO EDIT");
                    }
                    // Set only after every step above. If one of them throws, the guard stays open
                    // and the block runs again on the next pass.
                    wasLoaded = true;
                }

                // Outside the guard: the bundle's pieces, anchor projectile, stations and ships
                // are added to this scene's prefab list on every pass.
                foreach (GameObject piece in Launch.pieces)
                {
                    __instance.m_prefabs.Add(piece);
                }

                __instance.m_prefabs.Add(Launch.projectileAnchor);
                __instance.m_prefabs.Add(Launch.shipyard);
                __instance.m_prefabs.Add(Launch.scribeTable);
                // The Holk and Knarr chests drop the scene's CargoCrate prefab when destroyed.
                // This is assigned before each ship is added to the prefab list.
                Launch.holk.transform.Find("piece_chest").GetComponent<Container>().m_destroyedLootPrefab = __instance.m_prefabs.Find(x => x.name == "CargoCrate");
                __instance.m_prefabs.Add(Launch.holk);

                Launch.knarr.transform.Find("piece_chest").GetComponent<Container>().m_destroyedLootPrefab = __instance.m_prefabs.Find(x => x.name == "CargoCrate");
                __instance.m_prefabs.Add(Launch.knarr);

            }
        }
        /// <summary>
        /// Runs after ObjectDB copies another database. This is the only place where recipeBuilder
        /// output joins the recipe list.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        public static class Object_CopyOtherDB_Path
        {
            public static void Postfix()
            {
                if (!IsObjectDBValid()) return;
                // objectRecipes gets the same list object, so recipes appended below are visible
                // through it as well.
                objectRecipes.recipes = Launch.recipes;

                objectRecipes.initItems(ObjectDB.instance.m_items);

                foreach (GameObject item in Launch.scrolls)
                {
                    AddNewPrefab(item);
                }
                foreach (GameObject item in Launch.items)
                {
                    AddNewPrefab(item);
                }

                // New recipes are appended to the shared list on every call. Duplicate names are
                // settled as each recipe is written into ObjectDB, since AddRecipeToObjectDB first
                // removes any recipe of the same name.
                Launch.recipes.AddRange(Launch.recipeBuilder.createRecipes(ObjectDB.instance.m_items, Launch.scrolls, Launch.scribeTable, Launch.items));

                foreach (Recipe recipe in Launch.recipes)
                {
                    AddRecipeToObjectDB(recipe);
                }
            }
        }

        /// <summary>
        /// After ObjectDB.Awake, scrolls and items are registered and whatever recipes the shared
        /// list already holds are written in. No new recipes are built here.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        public static class Object_Awake_Path
        {
            public static void Postfix()
            {
                if (!IsObjectDBValid()) return;
                objectRecipes.initItems(ObjectDB.instance.m_items);
                objectRecipes.recipes = Launch.recipes;
                foreach (GameObject item in Launch.scrolls)
                {
                    AddNewPrefab(item);
                }
                foreach (GameObject item in Launch.items)
                {
                    AddNewPrefab(item);
                }

                foreach (Recipe recipe in Launch.recipes)
                {
                    AddRecipeToObjectDB(recipe);
                }
            }
        }

        /// <summary>
        /// Called by Unity when the plugin object wakes. All loading and patching happens through
        /// init.
        /// </summary>
        private void Awake()
        {
            init();
        }


        /// <summary>
        /// Loading comes before patching. The shipyard and sail textures must already exist when
        /// they are copied into the ship processor, and the patches read the loaded prefabs.
        /// </summary>
        private void init()
        {
            LoadAllAssetBundles();
            shipProcessor.shipyard = shipyard;
            shipProcessor.texturesDrakkar = texturesDrakkar;
            // This is the factory's list at startup. The first ZNetScene pass reassigns it to the
            // list built by the factory's init.
            shipProcessor.list = shipExtensionFactory.list;
            harmony.PatchAll();
            // PatchAll takes only classes marked [HarmonyPatch]: the ship patches of this class are registered here
            harmony.Patch(AccessTools.Method(typeof(Ship), "OnTriggerEnter"), postfix: new HarmonyMethod(typeof(Launch), nameof(Ship_EnterExit)));
            harmony.Patch(AccessTools.Method(typeof(Ship), "OnTriggerExit"), postfix: new HarmonyMethod(typeof(Launch), nameof(Ship_EnterExit)));
            harmony.Patch(AccessTools.Method(typeof(Ship), "UpdateOwner"), postfix: new HarmonyMethod(typeof(Launch), nameof(Ship_UpdateOwner)));
        }

        /// <summary>
        /// Removes every patch registered under this plugin's Harmony id, including the three added
        /// by hand in init.
        /// </summary>
        private void OnDestroy()
        {
            harmony.UnpatchSelf();
        }

        /// <summary>
        /// ObjectDB counts as ready only when it exists, has items and recipes, and resolves an
        /// item named Amber. Both ObjectDB patches return early otherwise.
        /// </summary>
        private static bool IsObjectDBValid()
        {
            return ObjectDB.instance != null && ObjectDB.instance.m_items.Count != 0 && ObjectDB.instance.m_recipes.Count != 0
                && ObjectDB.instance.GetItemPrefab("Amber") != null;
        }

        public static void LoadAllAssetBundles()
        {
            assetBundle = GetAssetBundleFromResources("shipyardnew");
            LoadPrefabs();
        }

        /// <summary>
        /// Finds the one embedded resource whose name ends with the given file name. Single throws
        /// if none or more than one matches, which stops loading. The resource stream is then
        /// handed to Unity to load the bundle synchronously.
        /// </summary>
        public static AssetBundle GetAssetBundleFromResources(string filename)
        {
            var execAssembly = Assembly.GetExecutingAssembly();

            var resourceName = execAssembly.GetManifestResourceNames()
                .Single(str => str.EndsWith(filename));
            var stream = execAssembly.GetManifestResourceStream(resourceName);
            return AssetBundle.LoadFromStream(stream);
        }


        /// <summary>
        /// Loads the bundle's assets into the static fields. Holk and Knarr come first, because
        /// their extension objects are children of those prefabs.
        /// </summary>
        private static void LoadPrefabs()
        {
            holk = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/Holk.prefab");
            knarr = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/KnarrBal.prefab");
            // Renamed so that scene lookups, the build table check and the "Knarr(Clone)" test in
            // the ShipExtensionManager patch all use the name Knarr.
            knarr.name = "Knarr";
            // The Holk's ramp door gets its ShipRamp on the prefab, before holkExtensions is taken
            // from the same hierarchy.
            setupGateDoor(holk);

            shaderReplacment.ReplaceShadersInObject(holk);
            shaderReplacment.ReplaceShadersInObject(knarr);

            raftExtension = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/RaftExtension/RaftExtension.prefab");
            projectileAnchor = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/projectile_anchor.prefab");
            karveExtension = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/KarveExtensions/karveExtension.prefab");
            knarrExtension = knarr.transform.Find("knarrExtension").gameObject;
            holkExtensions = holk.transform.Find("DvergerExtension").gameObject;
            // Shaders are replaced on the prefabs themselves, so instances spawned from them later
            // carry the replaced shaders.
            shaderReplacment.ReplaceShadersInObject(knarrExtension);
            shipyard = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/pieces/ShipyardStation.prefab");
            drakkarExtensions = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/DrakkarExtensions/DrakkarExtensions.prefab");


            scribeTable = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/pieces/piece_scribetable.prefab");
            shaderReplacment.ReplaceShadersInObject(scribeTable);
            shaderReplacment.ReplaceShadersInObject(karveExtension);
            shaderReplacment.ReplaceShadersInObject(shipyard);
            shaderReplacment.ReplaceShadersInObject(drakkarExtensions);

            foreach (string sailName in sailNames)
            {
                Texture sail = assetBundle.LoadAsset<Texture>("Assets/TortaVel/sails/" + sailName + ".png");
                // A missing sail is logged and skipped rather than added.
                if (sail == null)
                {
                    Debug.LogWarning("Sail not found: " + sailName);
                    continue;
                }
                texturesDrakkar.Add(sail);
            }

            foreach (string pieceName in piecesNames)
            {
                GameObject piece = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/pieces/" + pieceName + ".prefab");
                if (piece == null)
                {
                    Debug.LogWarning("Not found: " + pieceName);
                }
                // The FishnetTrap prefab loses its Smelter component at once, before shader
                // replacement and registration.
                if (pieceName == "FishnetTrap")
                {
                    UnityEngine.Object.DestroyImmediate(piece.GetComponent<Smelter>());
                }
                shaderReplacment.ReplaceShadersInObject(piece);
                pieces.Add(piece);
            }

            // Scrolls, and items below, follow the same load, log, shader replacement and add
            // steps as pieces.
            foreach (string scrollName in scrollNames)
            {
                GameObject scroll = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/schematics/" + scrollName + ".prefab");
                if (scroll == null)
                {
                    Debug.LogWarning("Not found: " + scrollName);
                }
                shaderReplacment.ReplaceShadersInObject(scroll);
                scrolls.Add(scroll);
            }

            foreach (string itemName in itemNames)
            {
                GameObject item = assetBundle.LoadAsset<GameObject>("Assets/TortaVel/prefabs/items/" + itemName + ".prefab");
                if (item == null)
                {
                    Debug.LogWarning("Not found: " + itemName);
                }
                shaderReplacment.ReplaceShadersInObject(item);
                items.Add(item);
            }
        }

        /// <summary>
        /// Adds a ShipRamp to the Holk's ramp_door child and copies the door's name, open and close
        /// effects and open-enable value into it. The ramp uses the ship root's ZNetView rather
        /// than one of its own.
        /// </summary>
        public static void setupGateDoor(GameObject gameObject)
        {
            GameObject gate = gameObject.transform.Find("DvergerExtension/ramp_door").gameObject;
            if (gate == null)
            {
                Debug.LogWarning("Cant find ramp !");
            }
            else
            {
                Door door = gate.GetComponent<Door>();

                ShipRamp ramp = gate.AddComponent<ShipRamp>();
                ramp.m_nview = gameObject.GetComponent<ZNetView>();
                ramp.m_name = door.m_name;
                ramp.m_openEffects = door.m_openEffects;
                ramp.m_openEnable = door.m_openEnable;
                ramp.m_closeEffects = door.m_closeEffects;
            }
        }
        /// <summary>
        /// Copies the raven prefab from the vanilla piece_workbench's GuidePoint onto the
        /// GuidePoint child of the given station. If the workbench has none, the station's guide
        /// point is left as it was.
        /// </summary>
        public static void setupRavenGuide(GameObject gameObject, List<GameObject> gameObjects)
        {
            GameObject guide = gameObject.transform.Find("GuidePoint").gameObject;
            GameObject workbench = gameObjects.Find(x => x.name == "piece_workbench");
            GameObject wbGuide = workbench.transform.Find("GuidePoint").gameObject;
            GameObject ravenPrefab = wbGuide.GetComponent<GuidePoint>().m_ravenPrefab;
            if (ravenPrefab == null)
            {
                Debug.LogWarning("Ravens not found");
            }
            else
            {
                guide.GetComponent<GuidePoint>().m_ravenPrefab = ravenPrefab;
            }
        }

        /// <summary>
        /// Wires a Drakkar's manager to its extension parts. The lookup tries the DrakkarExtensions
        /// child, then a cloned child, and only then instantiates the template at the origin and
        /// has the ship processor position it.
        /// </summary>
        public static void setupDrakkarPath(ShipExtensionManager __instance)
        {
            GameObject extensions = __instance.transform.Find("DrakkarExtensions").gameObject;
            if (extensions == null)
            {
                extensions = __instance.transform.Find("DrakkarExtensions(Clone)").gameObject;
                if (extensions == null)
                {
                    extensions = UnityEngine.Object.Instantiate(drakkarExtensions, Vector3.zero, Quaternion.identity);
                    shipProcessor.setPosition(extensions, __instance.gameObject);
                }
            }
            if (extensions == null)
            {
                Debug.LogWarning("I PATCHED AND NOT FOUND EXTENSIONS FOR DRAKKAR");
            }
            if (extensions != null)
            {
                // Each part field points at a named child of the extension root. The nameplate is
                // switched on as soon as it is found.
                __instance.lights = extensions.transform.Find("Torches").gameObject;
                __instance.anchor = extensions.transform.Find("Anchor").gameObject;
                __instance.oars = extensions.transform.Find("Oars").gameObject;
                __instance.roof = extensions.transform.Find("Roof").gameObject;
                __instance.lampheat = extensions.transform.Find("LampWarm").gameObject;
                __instance.fishnet = extensions.transform.Find("fishnet").gameObject;
                __instance.armor = extensions.transform.Find("carapacehull").gameObject;
                __instance.ram = extensions.transform.Find("BatteringRam").gameObject;
                __instance.nameplate = extensions.transform.Find("shipplate").gameObject;
                __instance.nameplate.SetActive(true);
            }


            // Drakkar-specific extension list, while the texture list is the shared sail list used
            // by every ship type.
            __instance.shipExtensions = listDrakkar;
            Transform visual = __instance.gameObject.transform.Find("ship").Find("visual");
            GameObject customize = visual.Find("Customize").gameObject;
            // The Customize object under ship/visual is activated and stored, then passed to the
            // processor to set up lamps, shields, crates and tent.
            customize.SetActive(true);
            __instance.customize = customize;
            __instance.sail = visual.Find("Mast").Find("Sail").Find("sail_full").gameObject;
            __instance.textures = texturesDrakkar;
            Ship ship = __instance.gameObject.GetComponent<Ship>();
            // Nameplate and fishnet setup take the Ship component and the objects assigned above.
            shipProcessor.setupNamePlate(__instance.nameplate, ship);
            shipProcessor.setupFishnet(__instance.fishnet, ship);
            shipProcessor.setupShipHeads(__instance.gameObject);
            shipProcessor.setupShipLamps(__instance.customize);
            shipProcessor.setupShipShieldsAndCrates(__instance.customize);
            shipProcessor.setupShipTent(__instance.customize);
        }
        /// <summary>
        /// Same fallback lookup as the Drakkar path, using the DvergerExtension child. The Holk's
        /// sail is found through the Ship's own sail object instead of a fixed path.
        /// </summary>
        public static void setupHolkPath(ShipExtensionManager __instance)
        {
            GameObject extensions = __instance.transform.Find("DvergerExtension").gameObject;

            if (extensions == null)
            {
                Debug.LogWarning("Extension not found on ship");
                extensions = __instance.transform.Find("DvergerExtension(Clone)").gameObject;
                if (extensions == null)
                {
                    Debug.LogWarning("Extension not found on clone"); 
                    extensions = UnityEngine.Object.Instantiate(holkExtensions, Vector3.zero, Quaternion.identity);
                    shipProcessor.setPosition(extensions, __instance.gameObject);
                }
            }
            if (extensions == null)
            {
                Debug.LogWarning("I PATCHED AND NOT FOUND EXTENSIONS FOR HOLK");
            }

            Ship ship = __instance.gameObject.GetComponent<Ship>();

            if (extensions != null)
            {
                __instance.lights = extensions.transform.Find("Lamps").gameObject;
                __instance.anchor = extensions.transform.Find("anchor").gameObject;
                __instance.shields = extensions.transform.Find("ShieldSet").gameObject;
                __instance.oars = extensions.transform.Find("Oars").gameObject;
                __instance.ramp = extensions.transform.Find("ramp_door").gameObject;
                __instance.cage = extensions.transform.Find("zagroda").gameObject;
                __instance.ropes = extensions.transform.Find("siderope").gameObject;
                __instance.bag = extensions.transform.Find("storage").gameObject;
                __instance.tent = extensions.transform.Find("maintent").gameObject;
                __instance.armor = extensions.transform.Find("carapacehull").gameObject;
                __instance.nameplate = extensions.transform.Find("shipplate").gameObject;
                __instance.nameplate.SetActive(true);
                // Here the nameplate is set up only when an extension root was found.
                shipProcessor.setupNamePlate(__instance.nameplate, ship);

            }

            __instance.shipExtensions = listHolk;
            __instance.sail = ship.m_sailObject.transform.Find("sail_full").gameObject;
            __instance.textures = texturesDrakkar;
        }

        /// <summary>
        /// For a Karve, anchor, lights, bag, shields and oars are taken from the extension only
        /// when the manager has no object for them yet, so existing references are kept. Armor and
        /// nameplate are always replaced.
        /// </summary>
        public static void setupKarvePath(ShipExtensionManager __instance)
        {
            GameObject extensions = __instance.transform.Find("karveExtension").gameObject;
            if (extensions == null)
            {
                extensions = __instance.transform.Find("karveExtension(Clone)").gameObject;
                if (extensions == null)
                {
                    extensions = UnityEngine.Object.Instantiate(karveExtension);
                    shipProcessor.setPosition(extensions, __instance.gameObject);
                }
            }
            __instance.shipExtensions = listKarve;
            Transform visual = __instance.gameObject.transform.Find("ship");
            __instance.sail = visual.Find("mast").Find("Sail").Find("sail_full").gameObject;
            __instance.textures = texturesDrakkar;
            if (extensions == null)
            {
                Debug.LogWarning("I PATCHED AND NOT FOUND EXTENSIONS FOR KARVE");
            }
            else
            {
                if (__instance.anchor == null)
                {
                    __instance.anchor = extensions.transform.Find("anchor").gameObject;
                }
                if (__instance.lights == null)
                {
                    // The rear lamp inside the extension's lamp group is switched off before the
                    // group is assigned as the lights.
                    GameObject lampe = extensions.transform.Find("lamps").gameObject;
                    lampe.transform.Find("lampBack").gameObject.SetActive(false);
                    __instance.lights = extensions.transform.Find("lamps").gameObject;
                }
                if (__instance.bag == null)
                {
                    __instance.bag = extensions.transform.Find("simplebackpack").gameObject;
                }
                if (__instance.shields == null)
                {
                    __instance.shields = extensions.transform.Find("shieldset").gameObject;
                }
                if (__instance.oars == null)
                {
                    __instance.oars = extensions.transform.Find("Oars").gameObject;
                }
                __instance.armor = extensions.transform.Find("carapacehull").gameObject;
                __instance.nameplate = extensions.transform.Find("shipplate").gameObject;
                __instance.nameplate.SetActive(true);
                shipProcessor.setupNamePlate(__instance.nameplate, __instance.gameObject.GetComponent<Ship>());
            }
        }
        /// <summary>
        /// Knarr setup mirrors the Karve path and also fills the tent. It sets up no nameplate, and
        /// an instantiated fallback is not positioned by the ship processor.
        /// </summary>
        public static void setupKnarrPath(ShipExtensionManager __instance)
        {
            GameObject extensions = __instance.transform.Find("knarrExtension").gameObject;
            if (extensions == null)
            {
                extensions = __instance.transform.Find("knarrExtension(Clone)").gameObject;
                if (extensions == null)
                {
                    extensions = UnityEngine.Object.Instantiate(knarrExtension);
                }
            }
            __instance.shipExtensions = listKnarr;
            Transform visual = __instance.gameObject.transform.Find("ship");
            __instance.sail = visual.Find("mast").Find("Sail").Find("sail_full").gameObject;
            __instance.textures = texturesDrakkar;
            if (extensions == null)
            {
                Debug.LogWarning("I PATCHED AND NOT FOUND EXTENSIONS FOR KNARR");
            }
            else
            {
                if (__instance.anchor == null)
                {
                    __instance.anchor = extensions.transform.Find("anchor").gameObject;
                }
                if (__instance.lights == null)
                {
                    __instance.lights = extensions.transform.Find("lamps").gameObject;
                }
                if (__instance.bag == null)
                {
                    __instance.bag = extensions.transform.Find("simplebackpack").gameObject;
                }
                if (__instance.shields == null)
                {
                    __instance.shields = extensions.transform.Find("shieldset").gameObject;
                }
                if (__instance.oars == null)
                {
                    __instance.oars = extensions.transform.Find("Oars").gameObject;
                }
                if (__instance.tent == null)
                {
                    __instance.tent = extensions.transform.Find("tentfull").gameObject;
                }
                __instance.armor = extensions.transform.Find("carapacehull").gameObject;
            }
        }
        /// <summary>
        /// Gives a piece the shader of the original's New/stair1 renderer. Nothing changes when
        /// isSpecific is true or the piece is piece_iron_wall_torch. Otherwise every renderer in
        /// the hierarchy, inactive ones included, is converted except those excluded by name.
        /// </summary>
        public static void editPieceShader(GameObject piece, GameObject original, bool isSpecific = false)
        {
            Renderer validRenderer = original.transform.Find("New").Find("stair1").GetComponent<Renderer>();
            Shader validShader = validRenderer.material.shader;
            if (!isSpecific && piece.name != "piece_iron_wall_torch")
            {
                Renderer[] childrenRenderer = piece.transform.GetComponentsInChildren<Renderer>(true);
                           
                foreach (Renderer childRenderer in childrenRenderer)
                {
                    // Renderers whose names contain CircleStone, or equal one of the listed names,
                    // keep their own material.
                    if (!childRenderer.name.Contains("CircleStone") && childRenderer.name != "lampModel" && childRenderer.name != "flare"
                        && childRenderer.name != "glow" && childRenderer.name != "tentMain" && childRenderer.name != "Viking_Axe" && childRenderer.name != "Cube") {
                        // The main texture is read before the shader swap and written back after
                        // it, then _RippleFreq is set to 0. Reading material in Unity gives each
                        // renderer its own material instance.
                        Texture mainTexture = childRenderer.material.mainTexture;
                        childRenderer.material.shader = validShader;
                        childRenderer.material.mainTexture = mainTexture;
                        childRenderer.material.SetFloat("_RippleFreq", 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Postfix on entering and leaving the ship's trigger. It reads the player list as the
        /// original left it and sets backward force from its full count.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Ship), "OnTriggerEnter")]
        [HarmonyPatch(typeof(Ship), "OnTriggerExit")]
        public static void Ship_EnterExit(Collider collider, Ship __instance, List<Player> ___m_players)
        {
            // Colliders without a Player component leave the force untouched.
            if (!collider.GetComponent<Player>()) return;
            __instance.m_backwardForce = CalculateForce(___m_players.Count);
        }

        /// <summary>
        /// Reflection handle to the private m_attachAnimation field, resolved once when the class
        /// initialises.
        /// </summary>
        private static FieldInfo AttachAnimField = AccessTools.Field(typeof(Player), "m_attachAnimation");

        /// <summary>
        /// While the ship's oars extension is active, only players attached with the attach_chair
        /// animation count toward backward force, and this write replaces the value from the
        /// trigger patch. Ships without a manager, or with oars inactive, keep that earlier value.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Ship), "UpdateOwner")]
        public static void Ship_UpdateOwner(Ship __instance, List<Player> ___m_players)
        {
            
            ShipExtensionManager manager = __instance.GetComponent<ShipExtensionManager>();
            if (manager != null && manager.isOarActive()) {
                // Example: three players aboard, two seated with attach_chair and one attached
                // with another animation, give a count of 2 and a force of 0.75.
                var count = ___m_players.FindAll(p => p.IsAttached() && (string)AttachAnimField.GetValue(p) == "attach_chair").Count;
                __instance.m_backwardForce = CalculateForce(count);
                // Logged on every UpdateOwner call while the oars are active.
                Debug.Log("Ship ID:" + __instance.GetInstanceID().ToString() + " sitting player count:" + count.ToString() + " paddle force:" + __instance.m_backwardForce.ToString());
            }
        }

        /// <summary>
        /// Both switches return true, so CalculateForce always takes the linear branch.
        /// </summary>
        public static bool isPaddleForceActive()
        {
            return true;
        }

        public static bool isLinear()
        {
            return true;
        }

        /// <summary>
        /// Maps a rower count to backward force. Zero or fewer rowers give the same base 0.5 as one
        /// rower.
        /// </summary>
        public static float CalculateForce(int playerCount)
        {
            if (playerCount <= 0 || !isPaddleForceActive())
                return 0.5f;
            if (isLinear())
            {
                // Linear: 0.5 plus 0.25 per rower after the first, capped at 3. For example, 1
                // gives 0.5, 3 gives 1.0, 11 reaches exactly 3.0, and 20 would give 5.25 but is
                // capped to 3.
                return Mathf.Min(0.5f +  0.25f * (playerCount - 1), 3f);
            }
            else
            {
                // Geometric series: 0.55 times (1 - r^n) / (1 - r) with r = 0.875. One rower gives
                // 0.55, two give about 1.03, and the force approaches 0.55 / 0.125 = 4.4 as n
                // grows.
                float firstForce = 0.55f;
                // The clamp keeps the ratio strictly between 0 and 1, so the denominator below
                // cannot be zero.
                float ratio = Mathf.Clamp(0.875f, 1E-05f, 0.99999f);
                return firstForce * (float)((1.0 - Mathf.Pow(ratio, playerCount)) / (1.0 - ratio));
            }
        }

        /// <summary>
        /// Removing every recipe with the same name first means repeated registration replaces a
        /// recipe rather than duplicating it.
        /// </summary>
        private static void AddRecipeToObjectDB(Recipe recipe)
        {
            ObjectDB.instance.m_recipes.RemoveAll(x => x.name == recipe.name);
            ObjectDB.instance.m_recipes.Add(recipe);
        }

        /// <summary>
        /// Registers an item prefab in ObjectDB. Null prefabs are ignored, prefabs without ItemDrop
        /// are logged as errors, and a prefab whose name already resolves is left alone, so both
        /// ObjectDB patches can call this repeatedly.
        /// </summary>
        private static void AddNewPrefab(GameObject newPrefab)
        {

            if (newPrefab == null)
            {
                return;
            }

            ItemDrop itemDrop = newPrefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                if (ObjectDB.instance.GetItemPrefab(newPrefab.name) == null)
                {
                    ObjectDB.instance.m_items.Add(newPrefab);
                    // The private m_itemByHash dictionary is read by reflection and given an entry
                    // under the name's stable hash, keeping it in step with m_items.
                    var m_itemByHash =
                          (Dictionary<int, GameObject>)typeof(ObjectDB)
                             .GetField("m_itemByHash", BindingFlags.Instance | BindingFlags.NonPublic)
                             .GetValue(ObjectDB.instance);
                    m_itemByHash[newPrefab.name.GetStableHashCode()] = newPrefab;
                }
            }
            else
            {
                Debug.LogError(newPrefab.name + " - ItemDrop not found on prefab");
            }
        }


    }
}
