/*
 * Builds the catalogue of ship upgrades: for each of the Karve, Drakkar, Knarr and Holk hulls it
 * creates ShipExtension entries and gives each one a requirement list. Each requirement is
 * resolved to an ItemDrop by prefab name, first in the ZNetScene prefab list and then in the
 * supplied scroll objects. Every entry is added to the shared list and to the list for its ship
 * type, and its description text is written into the required schematic item. init must run first,
 * because it stores the two lookup sources that every requirement builder reads; all other methods
 * are private and run only from init.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TortaVel;

public class ShipExtensionFactory
{
    /// <summary>
    /// First source searched by CreateRequirement; it must be set by init before any extension is
    /// built, or the lookup dereferences null.
    /// </summary>
    public ZNetScene zNetScene;

    /// <summary>
    /// Fallback lookup source, searched only when a name is absent from the scene prefabs.
    /// </summary>
    public List<GameObject> scrolls = new List<GameObject>();
        
    /// <summary>
    /// Holds every extension of every ship type, in creation order, so its order follows the call
    /// order in init and in the per-ship builders.
    /// </summary>
    public List<ShipExtension> list = new List<ShipExtension>();

    /// <summary>
    /// The four per-ship lists hold the same extension objects as list, split by hull; each builder
    /// adds an entry to exactly one of them.
    /// </summary>
    public List<ShipExtension> listKarve = new List<ShipExtension>();
        
    public List<ShipExtension> listKnarr = new List<ShipExtension>();
        
    public List<ShipExtension> listDrakkar = new List<ShipExtension>();
        
    public List<ShipExtension> listHolk = new List<ShipExtension>();


    /// <summary>
    /// Stores the lookup sources and then fills all five lists. Nothing is cleared first, so a
    /// second call appends a second full set of duplicates. When every name resolves, one run adds
    /// 16 Karve, 22 Drakkar, 17 Knarr and 18 Holk entries, 73 in list.
    /// </summary>
    public void init(ZNetScene zNetScene, List<GameObject> scrolls)
    {
        // These assignments must come before the create calls, since each create call resolves its
        // requirement through these two fields.
        this.zNetScene = zNetScene;
        this.scrolls = scrolls;

        // The ship order here sets the grouping of the combined list: all Karve entries first,
        // then Drakkar, Knarr and Holk.
        createKarveExtensions();
        createDrakkarExtensions();

        createKnarrExtensions();
        
        createHolkExtensions();

    }

    /// <summary>
    /// The call order inside each per-ship builder is the order its entries appear in that ship's
    /// list. For example, the Holk lamp is listHolk[0] and the ropes entry comes last.
    /// </summary>
    private void createHolkExtensions()
    {
        createLamp("Holk");
        createShield("Holk");
        createHolkSupply();
        createAnchor("Holk");
        createSailPaints("Holk",10);
        createOars("Holk");
        createHolkTent();
        createArmor("Holk");
        createHolkRopes();

    }
    
    /// <summary>
    /// The Karve set has no tent, ropes or head decorations. It has six single upgrades plus the
    /// ten sail paints.
    /// </summary>
    private void createKarveExtensions()
    {
        
        createLamp("Karve");
        createShield("Karve");
        createKarveSupply();
        createAnchor("Karve");
        createArmor("Karve");
        createSailPaints("Karve",10);
        createOars("Karve");
    }

    private void createKnarrExtensions()
    {
        createLamp("Knarr");
        createShield("Knarr");
        createKnarrSupply();
        createAnchor("Knarr");
        createSailPaints("Knarr",10);
        createOars("Knarr");
        createArmor("Knarr");
        createKnarrTent();
    }

    /// <summary>
    /// The Drakkar has the most entries: two cargo upgrades, a tent and four head styles in
    /// addition to the shared upgrades. The head styles are added last, after the armor.
    /// </summary>
    private void createDrakkarExtensions()
    {
        createLamp("Drakkar");
        createOars("Drakkar");
        createShield("Drakkar");
        createDrakkarSupply();
        createAnchor("Drakkar");
        createDrakkarSupply2();
        createDrakkarTent();
        createSailPaints("Drakkar",10);
        createArmor("Drakkar");
        createDrakkarHeadStyle();
    }

    /// <summary>
    /// The single-ship builders all follow one pattern. They build a one-item requirement list on a
    /// schematic, create the extension, set its text, copy that text onto the schematic item, and
    /// then add the entry to list and to one ship list.
    /// </summary>
    private void createKnarrSupply()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicKnarrBag",1));

        // The supplies slot is typed as blunt resistance; the type, not the text, is what
        // identifies this slot to other code.
        ShipExtension supplySlot = createExtension(ShipExtension.ShipExtensionType.ResistBlunt, ShipExtension.ShipType.Knarr, reqs, ShipExtension.ExtensionDecorType.Default);
        supplySlot.descriptionBase = "Adds supplies. Increase ship blunt resistance";
        createItemDescription(reqs, supplySlot.descriptionBase);
        list.Add(supplySlot);
        listKnarr.Add(supplySlot);
    }
    
    /// <summary>
    /// The health figure in the text is only text; nothing in this class sets any ship value.
    /// </summary>
    private void createKnarrTent()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicKnarrTent",1));

        ShipExtension supplySlot = createExtension(ShipExtension.ShipExtensionType.Shelter, ShipExtension.ShipType.Knarr, reqs, ShipExtension.ExtensionDecorType.Default);
        supplySlot.descriptionBase = "Adds Tent. Increase health by 200";
        createItemDescription(reqs, supplySlot.descriptionBase);
        list.Add(supplySlot);
        listKnarr.Add(supplySlot);
    }
    
    private void createHolkTent()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicHolkTent",1));

        ShipExtension supplySlot = createExtension(ShipExtension.ShipExtensionType.Shelter, ShipExtension.ShipType.Holk, reqs, ShipExtension.ExtensionDecorType.Default);
        supplySlot.descriptionBase = "Adds Tent. Increase health by 200";
        createItemDescription(reqs, supplySlot.descriptionBase);
        list.Add(supplySlot);
        listHolk.Add(supplySlot);
    }
    
    /// <summary>
    /// This is the one Holk-only upgrade that init actually reaches; it is created last in the Holk
    /// set.
    /// </summary>
    private void createHolkRopes()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicHolkRopes",1));

        ShipExtension supplySlot = createExtension(ShipExtension.ShipExtensionType.Ropes, ShipExtension.ShipType.Holk, reqs, ShipExtension.ExtensionDecorType.Default);
        supplySlot.descriptionBase = "Adds side ropes. Allows you to get to upper deck from water level";
        createItemDescription(reqs, supplySlot.descriptionBase);
       
        list.Add(supplySlot);
        listHolk.Add(supplySlot);

    }

    

    private void createKnarrPaintJob()
    {
        
    }
    
    private void createKarveSupply()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicKarveBag",1));

        ShipExtension supplySlot = createExtension(ShipExtension.ShipExtensionType.ResistBlunt, ShipExtension.ShipType.Karve, reqs, ShipExtension.ExtensionDecorType.Default);
        supplySlot.descriptionBase = "Adds supplies. Increase ship blunt resistance";
        createItemDescription(reqs, supplySlot.descriptionBase);
        list.Add(supplySlot);
        listKarve.Add(supplySlot);
    }

    /// <summary>
    /// The shared builders take the ship as a string. A name that matches no case leaves anchorSlot
    /// null, so nothing is added to any list and no description is written.
    /// </summary>
    private void createAnchor(string shipname)
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        ShipExtension anchorSlot = null;
        switch (shipname)
        {
            case "Karve":   reqs.Add(CreateRequirement("SchematicKarveAnchor",1));
                anchorSlot = createExtension(ShipExtension.ShipExtensionType.Anchor, ShipExtension.ShipType.Karve, reqs, ShipExtension.ExtensionDecorType.Default);
                listKarve.Add(anchorSlot);
                break;
            case "Knarr":  reqs.Add(CreateRequirement("SchematicKnarrAnchor",1));
                anchorSlot = createExtension(ShipExtension.ShipExtensionType.Anchor, ShipExtension.ShipType.Knarr, reqs, ShipExtension.ExtensionDecorType.Default);
                listKnarr.Add(anchorSlot);
                break;
            case "Drakkar": reqs.Add(CreateRequirement("SchematicDrakkarAnchor",1));
                anchorSlot = createExtension(ShipExtension.ShipExtensionType.Anchor, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
                listDrakkar.Add(anchorSlot);
                break;
            case "Holk":    reqs.Add(CreateRequirement("SchematicHolkAnchor",1));
                anchorSlot = createExtension(ShipExtension.ShipExtensionType.Anchor, ShipExtension.ShipType.Holk, reqs, ShipExtension.ExtensionDecorType.Default);
                listHolk.Add(anchorSlot);
                break;
        }

        // Text, description and the combined-list add happen once here, after the switch, because
        // they are the same for every hull.
        if (anchorSlot != null)
        {
            anchorSlot.descriptionBase = "Adds Anchor. You gain ability to stop your ship in place";
            createItemDescription(reqs, anchorSlot.descriptionBase);
            list.Add(anchorSlot);
        }
    }

    private void createKarvePaintJob()
    {
        
    }

    /// <summary>
    /// Follows the same switch-then-null-check pattern as createAnchor, with the lights schematic
    /// for each hull.
    /// </summary>
    private void createLamp(string shipname)
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        ShipExtension lampSlot = null;
        switch (shipname)
        {
            case "Karve": reqs.Add(CreateRequirement("SchematicKarveLights",1));
                lampSlot = createExtension(ShipExtension.ShipExtensionType.Light, ShipExtension.ShipType.Karve, reqs, ShipExtension.ExtensionDecorType.Default);
                listKarve.Add(lampSlot);
                break;
            case "Knarr": reqs.Add(CreateRequirement("SchematicKnarrLights",1));
                lampSlot = createExtension(ShipExtension.ShipExtensionType.Light, ShipExtension.ShipType.Knarr, reqs, ShipExtension.ExtensionDecorType.Default);
                listKnarr.Add(lampSlot);
                break;
            case "Drakkar": reqs.Add(CreateRequirement("SchematicDrakkarLights",1));
                lampSlot = createExtension(ShipExtension.ShipExtensionType.Light, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
                listDrakkar.Add(lampSlot);
                break;
            case "Holk": reqs.Add(CreateRequirement("SchematicHolkLights",1));
                lampSlot = createExtension(ShipExtension.ShipExtensionType.Light, ShipExtension.ShipType.Holk, reqs, ShipExtension.ExtensionDecorType.Default);
                listHolk.Add(lampSlot);
                break;
        }

        if (lampSlot != null)
        {
            lampSlot.descriptionBase = "Adds Lights. Adds Warm effect";
            createItemDescription(reqs, lampSlot.descriptionBase);
            list.Add(lampSlot);
        }


    }

    /// <summary>
    /// Here the description is set inside each case rather than after the switch, because the text
    /// differs by hull. Karve and Knarr say 200, while Drakkar and Holk say 300.
    /// </summary>
    private void createShield(string shipname)
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        ShipExtension shieldSlot = null;
        switch (shipname)
        {
            case "Karve": reqs.Add(CreateRequirement("SchematicKarveShields",1));
                shieldSlot = createExtension(ShipExtension.ShipExtensionType.Health, ShipExtension.ShipType.Karve, reqs, ShipExtension.ExtensionDecorType.Default);
                shieldSlot.descriptionBase = "Adds Shields. Increase ships health by 200";
                listKarve.Add(shieldSlot);
                break;
            case "Knarr":  reqs.Add(CreateRequirement("SchematicKnarrShields",1));
                shieldSlot = createExtension(ShipExtension.ShipExtensionType.Health, ShipExtension.ShipType.Knarr, reqs, ShipExtension.ExtensionDecorType.Default);
                shieldSlot.descriptionBase = "Adds Shields. Increase ships health by 200";
                listKnarr.Add(shieldSlot);
                break;
            case "Drakkar": reqs.Add(CreateRequirement("SchematicDrakkarShields",1));
                shieldSlot = createExtension(ShipExtension.ShipExtensionType.Health, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
                shieldSlot.descriptionBase = "Adds Shields. Increase ships health by 300";
                listDrakkar.Add(shieldSlot);
                break;
            case "Holk": reqs.Add(CreateRequirement("SchematicHolkShields",1));
                shieldSlot = createExtension(ShipExtension.ShipExtensionType.Health, ShipExtension.ShipType.Holk, reqs, ShipExtension.ExtensionDecorType.Default);
                shieldSlot.descriptionBase = "Adds Shields. Increase ships health by 300";
                listHolk.Add(shieldSlot);
                break;
        }

        // The description was already assigned in the switch, so only the schematic text and the
        // combined-list add remain.
        if (shieldSlot != null)
        {
            createItemDescription(reqs, shieldSlot.descriptionBase);
            list.Add(shieldSlot);
        }

    }

    private void createHolkRamp()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicHolkCage",1));

        ShipExtension supplySlot = createExtension(ShipExtension.ShipExtensionType.Ramp, ShipExtension.ShipType.Holk, reqs, ShipExtension.ExtensionDecorType.Default);
        supplySlot.descriptionBase = "Adds cage and ramp for transporting animals";
        createItemDescription(reqs, supplySlot.descriptionBase);
        list.Add(supplySlot);
        listHolk.Add(supplySlot);
    }

    /// <summary>
    /// Same pattern as the Knarr and Karve supplies, with the Holk bag schematic.
    /// </summary>
    private void createHolkSupply()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicHolkBag",1));

        ShipExtension supplySlot = createExtension(ShipExtension.ShipExtensionType.ResistBlunt, ShipExtension.ShipType.Holk, reqs, ShipExtension.ExtensionDecorType.Default);
        supplySlot.descriptionBase = "Adds supplies. Increase ship blunt resistance";
        createItemDescription(reqs, supplySlot.descriptionBase);
        list.Add(supplySlot);
        listHolk.Add(supplySlot);
    }
    
    private void createHolkPaintJob()
    {
     createSailPaints("Holk",10);
    }

    /// <summary>
    /// Creates one paint extension per index from 0 to number-1. The index picks the schematic
    /// name, the decor value and the description together. All callers pass 10, which matches the
    /// ten names GetSailSchematicName knows.
    /// </summary>
    private void createSailPaints(string shipname,int number)
    {

        for (int i = 0; i < number; i++)
        {
            // A fresh list is needed on each pass, because createExtension stores this list object
            // itself as the extension's requirements; a shared list would give every paint the
            // same requirements.
            List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
            ShipExtension shipSailPaint = null;
            switch (shipname)
            {
                // Worked example: for "Knarr" at i = 3, the requirement is
                // "SchematicKnarrSailGreen", the decor value is 3, and the description is the
                // green text.
                case "Karve": reqs.Add(CreateRequirement(GetSailSchematicName(shipname,i),1));
                    // The loop index is cast straight to the decor enum, so paint i carries enum
                    // value i; the enum must have a value for each index used.
                    shipSailPaint = createExtension(ShipExtension.ShipExtensionType.PaintOne, ShipExtension.ShipType.Karve, reqs, (ShipExtension.ExtensionDecorType) i);
                    listKarve.Add(shipSailPaint);
                    break;
                case "Knarr": reqs.Add(CreateRequirement(GetSailSchematicName(shipname,i),1));
                    shipSailPaint = createExtension(ShipExtension.ShipExtensionType.PaintOne, ShipExtension.ShipType.Knarr, reqs, (ShipExtension.ExtensionDecorType) i);
                    listKnarr.Add(shipSailPaint);
                    break;
                case "Drakkar": reqs.Add(CreateRequirement(GetSailSchematicName(shipname,i),1));
                    shipSailPaint = createExtension(ShipExtension.ShipExtensionType.PaintOne, ShipExtension.ShipType.Drakkar, reqs, (ShipExtension.ExtensionDecorType) i);
                    listDrakkar.Add(shipSailPaint);
                    break;
                case "Holk": reqs.Add(CreateRequirement(GetSailSchematicName(shipname,i),1));
                    shipSailPaint = createExtension(ShipExtension.ShipExtensionType.PaintOne, ShipExtension.ShipType.Holk, reqs, (ShipExtension.ExtensionDecorType) i);
                    listHolk.Add(shipSailPaint);
                    break;
            }

            // The combined-list add and the description follow the same null check as the other
            // shared builders, so an unknown ship name skips the whole pass.
            if (shipSailPaint != null)
            {
                shipSailPaint.descriptionBase = getSailDescription(i);
                createItemDescription(reqs, shipSailPaint.descriptionBase);
                list.Add(shipSailPaint);
            }
        }
    }

    /// <summary>
    /// Builds the schematic prefab name as "Schematic" + ship + a sail suffix chosen by index. For
    /// example, ("Holk", 6) gives "SchematicHolkSailWolf". Indexes outside 0 to 9 leave the name
    /// empty.
    /// </summary>
    private string GetSailSchematicName(string shipname, int number)
    {
        string name = "";
        switch (number)
        {
            case 0: name = "Schematic"+shipname+"SailDefault";
                break;
            case 1: name = "Schematic"+shipname+"SailBlue";
                break;
            case 2: name = "Schematic"+shipname+"SailBlack";
                break;
            case 3: name = "Schematic"+shipname+"SailGreen";
                break;
            case 4: name = "Schematic"+shipname+"SailTransparent";
                break;
            case 5: name = "Schematic"+shipname+"SailWhite";
                break;
            case 6: name = "Schematic"+shipname+"SailWolf";
                break;
            case 7: name = "Schematic"+shipname+"SailRaven";
                break;
            case 8: name = "Schematic"+shipname+"SailHound";
                break;
            case 9: name = "Schematic"+shipname+"SailDruid";
                break;
        }

        // An out-of-range index only logs an error and still returns the empty string, which
        // CreateRequirement then searches for.
        if (name == "" || name == null)
        {
            Debug.LogError("Something went wrong with schematic name for sail");
        }
        
        return name;
    }

    /// <summary>
    /// Maps the same 0 to 9 index to the player-facing text. Unlike the name builder, any other
    /// index silently returns an empty string with no log.
    /// </summary>
    private string getSailDescription(int number)
    {
        string desc = "";
        switch (number)
        {
            case 0: desc = "Set default(Red) sail color";
                break;
            case 1: desc = "Set blue sail color";
                break;
            case 2: desc = "Set black sail color";
                break;
            case 3: desc = "Set green sail color";
                break;
            case 4: desc = "Set transparent sail color";
                break;
            case 5: desc = "Set white sail color";
                break;
            case 6: desc = "Set Cross sail pattern";
                break;
            case 7: desc = "Set Yellow  sail color";
                break;
            case 8: desc = "Set Gray sail color";
                break;
            case 9: desc = "Set Vegvisir sail pattern";
                break;
        }

        return desc;
    }
    
    /// <summary>
    /// Same switch-then-null-check pattern, using each hull's armor schematic and one shared
    /// description.
    /// </summary>
    private void createArmor(string shipname)
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        ShipExtension armorSlot = null;
        switch (shipname)
        {
            case "Karve": reqs.Add(CreateRequirement("SchematicKarveArmor",1));
                armorSlot = createExtension(ShipExtension.ShipExtensionType.Armor, ShipExtension.ShipType.Karve, reqs, ShipExtension.ExtensionDecorType.Default);
                listKarve.Add(armorSlot);
                break;
            case "Knarr": reqs.Add(CreateRequirement("SchematicKnarrArmor",1));
                armorSlot = createExtension(ShipExtension.ShipExtensionType.Armor, ShipExtension.ShipType.Knarr, reqs, ShipExtension.ExtensionDecorType.Default);
                listKnarr.Add(armorSlot);
                break;
            case "Drakkar": reqs.Add(CreateRequirement("SchematicDrakkarArmor",1));
                armorSlot = createExtension(ShipExtension.ShipExtensionType.Armor, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
                listDrakkar.Add(armorSlot);
                break;
            case "Holk": reqs.Add(CreateRequirement("SchematicHolkArmor",1));
                armorSlot = createExtension(ShipExtension.ShipExtensionType.Armor, ShipExtension.ShipType.Holk, reqs, ShipExtension.ExtensionDecorType.Default);
                listHolk.Add(armorSlot);
                break;
        }

        if (armorSlot != null)
        {
            armorSlot.descriptionBase = "Add Carapace armor. Increase ships health and resistance against pierce damage";
            createItemDescription(reqs, armorSlot.descriptionBase);
            list.Add(armorSlot);
        }

    }
    
    /// <summary>
    /// The Drakkar case looks up "SchematicDrakkarOar", without the trailing s used for the other
    /// hulls, so the prefab or scroll must carry exactly that name.
    /// </summary>
    private void createOars(string shipname)
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        ShipExtension oarsSlot = null;
        switch (shipname)
        {
            case "Karve": reqs.Add(CreateRequirement("SchematicKarveOars",1));
                oarsSlot = createExtension(ShipExtension.ShipExtensionType.Oars, ShipExtension.ShipType.Karve, reqs, ShipExtension.ExtensionDecorType.Default);
                listKarve.Add(oarsSlot);
                break;
            case "Knarr": reqs.Add(CreateRequirement("SchematicKnarrOars",1));
                oarsSlot = createExtension(ShipExtension.ShipExtensionType.Oars, ShipExtension.ShipType.Knarr, reqs, ShipExtension.ExtensionDecorType.Default);
                listKnarr.Add(oarsSlot);
                break;
            case "Drakkar": reqs.Add(CreateRequirement("SchematicDrakkarOar",1));
                oarsSlot = createExtension(ShipExtension.ShipExtensionType.Oars, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
                listDrakkar.Add(oarsSlot);
                break;
            case "Holk": reqs.Add(CreateRequirement("SchematicHolkOars",1));
                oarsSlot = createExtension(ShipExtension.ShipExtensionType.Oars, ShipExtension.ShipType.Holk, reqs, ShipExtension.ExtensionDecorType.Default);
                listHolk.Add(oarsSlot);
                break;
        }
        
        if (oarsSlot != null)
        {
            oarsSlot.descriptionBase = "Add Oars. Increase ships movement capability";
            createItemDescription(reqs, oarsSlot.descriptionBase);
            list.Add(oarsSlot);
        }
    }
    /// <summary>
    /// The Drakkar cargo upgrades are split by type: barrels are blunt resistance here and crates
    /// are slash resistance in the next builder.
    /// </summary>
    private void createDrakkarSupply()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicDrakkarBarrels",1));

        ShipExtension supplySlot = createExtension(ShipExtension.ShipExtensionType.ResistBlunt, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
        supplySlot.descriptionBase = "Adds Barrels. Increase blunt resistance and health";
        createItemDescription(reqs, supplySlot.descriptionBase);
        list.Add(supplySlot);
        listDrakkar.Add(supplySlot);
    }
    
    /// <summary>
    /// This is the only builder that uses the ResistSlash type.
    /// </summary>
    private void createDrakkarSupply2()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicDrakkarCrates",1));

        ShipExtension supplySlot = createExtension(ShipExtension.ShipExtensionType.ResistSlash, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
        supplySlot.descriptionBase = "Adds Crates. Increase slash resistance and health";
        createItemDescription(reqs, supplySlot.descriptionBase);
        list.Add(supplySlot);
        listDrakkar.Add(supplySlot);
    }
    
    /// <summary>
    /// Uses the same Shelter type as the Knarr and Holk tents; only the schematic and the text
    /// differ.
    /// </summary>
    private void createDrakkarTent()
    {

        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicDrakkarTent",1));

        ShipExtension shelterSlot = createExtension(ShipExtension.ShipExtensionType.Shelter, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
        shelterSlot.descriptionBase = "Adds Tent. Gain shelter status. Increase health by 300";
        createItemDescription(reqs, shelterSlot.descriptionBase);
        list.Add(shelterSlot);
        listDrakkar.Add(shelterSlot);
    }

    private void createDrakkarFishnet()
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicDrakkarFishnet",1));

        ShipExtension fishnetSlot = createExtension(ShipExtension.ShipExtensionType.Ram, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
        fishnetSlot.descriptionBase = "Adds fishnet. You can fuel it with fishing bait to catch fish while sailing. Require at leas t1 empty slot in ship's cargo!";
        createItemDescription(reqs, fishnetSlot.descriptionBase);
        list.Add(fishnetSlot);
        listDrakkar.Add(fishnetSlot);
    }
    private void createDrakkarRam()
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicDrakkarRam",1));

        ShipExtension ramSlot = createExtension(ShipExtension.ShipExtensionType.Ram, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
        ramSlot.descriptionBase = "Adds Iron Spike Ram. You gain ability to ram with front spikes. REQUIRE ARMOR UPGRADE";
        createItemDescription(reqs, ramSlot.descriptionBase);
        list.Add(ramSlot);
        listDrakkar.Add(ramSlot);
    }

    private void createDrakkarPaintJob()
    {
        
    }
    
    /// <summary>
    /// Adds four Head extensions that share one type and differ only in decor value. The call order
    /// (Default, Dragon, Cernyx, Osberg) does not match the decor order.
    /// </summary>
    private void createDrakkarHeadStyle()
    {
        drakkarHeadDefault();
        drakkarHeadDragon();
        drakarHeadCernyx();
        drakkarHeadOsberg();
    }

    private void drakkarHeadDefault()
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicDrakkarHeadSkull",1));

        ShipExtension shelterSlot = createExtension(ShipExtension.ShipExtensionType.Head, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Default);
        shelterSlot.descriptionBase = "Set Default Head decoration";
        createItemDescription(reqs, shelterSlot.descriptionBase);
        list.Add(shelterSlot);
        listDrakkar.Add(shelterSlot);

    }
    
    private void drakkarHeadDragon()
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicDrakkarHeadDragon",1));

        // Dragon takes decor value Two, Cernyx takes One and Osberg takes Three, so the list
        // position of a head says nothing about its decor value.
        ShipExtension shelterSlot = createExtension(ShipExtension.ShipExtensionType.Head, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Two);
        shelterSlot.descriptionBase = "Set Dragon Head decoration";
        createItemDescription(reqs, shelterSlot.descriptionBase);
        list.Add(shelterSlot);
        listDrakkar.Add(shelterSlot);
    }
    
    private void drakarHeadCernyx()
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicDrakkarHeadCernyx",1));

        ShipExtension shelterSlot = createExtension(ShipExtension.ShipExtensionType.Head, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.One);
        shelterSlot.descriptionBase = "Set Cernyx Head decoration";
        createItemDescription(reqs, shelterSlot.descriptionBase);
        list.Add(shelterSlot);
        listDrakkar.Add(shelterSlot);
    }
    
    private void drakkarHeadOsberg()
    {
        List<ShipExtension.Requirement> reqs = new List<ShipExtension.Requirement>();
        reqs.Add(CreateRequirement("SchematicDrakkarHeadOsberg",1));

        ShipExtension shelterSlot = createExtension(ShipExtension.ShipExtensionType.Head, ShipExtension.ShipType.Drakkar, reqs, ShipExtension.ExtensionDecorType.Three);
        shelterSlot.descriptionBase = "Set Osberg Head decoration";
        createItemDescription(reqs, shelterSlot.descriptionBase);
        list.Add(shelterSlot);
        listDrakkar.Add(shelterSlot);
    }
    
    /// <summary>
    /// Wraps the four fields into a new extension; descriptionBase is left for the caller to set.
    /// Every call in this class passes the decor type explicitly, so the default is never used.
    /// </summary>
    private ShipExtension createExtension(ShipExtension.ShipExtensionType extensionType, ShipExtension.ShipType shipType, List<ShipExtension.Requirement> requirements, ShipExtension.ExtensionDecorType decorType = ShipExtension.ExtensionDecorType.Default)
    {
        ShipExtension ext = new ShipExtension();
        ext.shipType = shipType;
        ext.type = extensionType;
        ext.decorType = decorType;
        // The caller's list is stored by reference, so later changes to that list would show up on
        // the extension.
        ext.m_requirements = requirements;
        return ext;
    }

    /// <summary>
    /// Resolves a prefab name to its ItemDrop and pairs it with a count; every call here uses a
    /// count of 1.
    /// </summary>
    private ShipExtension.Requirement CreateRequirement(string name, int amount)
    {
        ShipExtension.Requirement requirement = new ShipExtension.Requirement();
        // Scene prefabs are searched first by exact name match, so a scene prefab wins over a
        // scroll that has the same name.
        GameObject gameObject = zNetScene.m_prefabs.Find((GameObject x) => x.name == name);
        if (gameObject == null)
        {
            // Runs only on a miss. If the name is in neither list, gameObject stays null and the
            // GetComponent call on the next line throws.
            gameObject = scrolls.Find((GameObject x) => x.name == name);
        }
        // The found object must carry an ItemDrop component, since createItemDescription reads its
        // item data and object name.
        requirement.m_resItem = gameObject.GetComponent<ItemDrop>();
        requirement.m_amount = amount;
        return requirement;
    }

    /// <summary>
    /// Writes the player-facing text onto the schematic item. Non-schematic requirements are
    /// collected as "amount x item name" lines, and each schematic receives the base text plus
    /// whatever was collected up to that point. Only requirements listed before a schematic show up
    /// in its text.
    /// </summary>
    private void createItemDescription (List<ShipExtension.Requirement> listReq, string baseDescription)
    {
        // Every caller passes a single schematic requirement, so the written text is always the
        // base description followed by this header and "Schematic x 1".
        string add = "\n Require: \n";
        foreach (ShipExtension.Requirement extension in listReq)
        {
            // Decides schematic versus ingredient by a substring test on the prefab name, so any
            // ingredient whose name contains "Schematic" is treated as a schematic.
            if (!extension.m_resItem.gameObject.name.Contains("Schematic"))
            {
                //required item
                string t = extension.m_amount.ToString()+ " x " + extension.m_resItem.m_itemData.m_shared.m_name + "\n";
                add = add + t;
            }
            else
            {
                //schematic for building
                add = add + "Schematic x 1";
                // The text goes into the item's shared data rather than onto the extension, so the
                // description the player reads is the one on the schematic item. Building a second
                // extension on the same schematic would overwrite this text.
                extension.m_resItem.m_itemData.m_shared.m_description = baseDescription+add;
            }
        }
    }

}
