/*
 * A powered machine whose crafting recipe comes from a chosen blueprint, with that choice saved
 * per block. The chosen recipe is turned into a temporary machine recipe kept at index 1 of
 * localMachineRecipies. The selected item's ID, or -1 for none, is written to the save dictionary,
 * keyed by layer offset and position. InitFromFile rebuilds that slot from the saved ID before the
 * base class loads. ItemsUpdated refreshes both the slot and the saved value on every inventory
 * change.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AutoCrafter : PoweredMachine
{
    private ItemBase itemToBeOutput = null;

    public RecipeBase selectedRecipe;
    int itemID;

    public MachineRecipeBase fillerRecipe;

    public override void Init(MachineBase machineBase, PlayerController contRef)
    {
        base.Init(machineBase, contRef);
        // A new machine starts with -1 saved, which InitFromFile reads as no recipe selected.
        GameManager.instance.savedList.savableBlocks.intBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = -1;
    }

    public override void InitFromFile(MachineBase machineBase, PlayerController contRef)
    {
        localMachineRecipies.AddRange(machineBase.recipes);


        //init the recipe from the saved file
        int recipeID = GameManager.instance.LoadGame().savableBlocks.intBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        // The saved value is an item ID: a value of 42 loads item 42, then finds the recipe named
        // after that item's name.
        if (recipeID >= 0)
        {
            itemID = recipeID;

            selectedRecipe = DataManager.instance.GetRecipeByName(DataManager.instance.GetItemByID(itemID).itemName);
            MachineRecipeBase newTempMachineRecipie = ConvertRecipeToMachineRecipe();
            if (localMachineRecipies.Count > 1)
            {
                localMachineRecipies[1] = newTempMachineRecipie;
            }
            else
            {
                localMachineRecipies.Add(newTempMachineRecipie);
            }
            recipe = newTempMachineRecipie;
        }

        else if (recipeID == -1)
        {
            // With no recipe, index 0 is duplicated into index 1, so the list still has the slot
            // that ItemsUpdated later overwrites.
            fillerRecipe = localMachineRecipies[0];
            localMachineRecipies.Add(fillerRecipe);
            recipe = null;

        }

        base.InitFromFile(machineBase, contRef);
    }

    public override void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        if (selectedRecipe != null)
        {
            GameManager.instance.savedList.savableBlocks.intBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = selectedRecipe.finalItem.item.itemID;
            MachineRecipeBase machineRecipe = ConvertRecipeToMachineRecipe();
            itemID = selectedRecipe.finalItem.item.itemID;
            if (localMachineRecipies.Count > 1)
            {
                localMachineRecipies[1] = machineRecipe;
            }
            else
            {
                localMachineRecipies.Add(machineRecipe);
            }
            // A finished run still waiting for output room keeps the recipe it owes.
            if (!processComplete)
            {
                recipe = machineRecipe;
            }
        }
        else
        {
            itemID = -1;
            GameManager.instance.savedList.savableBlocks.intBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = itemID;
            if (!processComplete)
            {
                recipe = null;
            }
        }
        CheckIfShouldProcess();
        base.ItemsUpdated(InventoryItems, itemDatas);
    }

    public override bool Interact(ItemBase item)
    {
        base.Interact(item);

        // The blueprint slot is looked up as the fourth child of the UI, and the preview image is
        // shown only when a recipe is chosen.
        BlueprintSlot blueprintObject = ui.transform.GetChild(3).GetComponent<BlueprintSlot>();
        blueprintObject.Init(this);
        if (selectedRecipe)
        {
            blueprintObject.SetupImageDisplay(itemID);
        }

        return false;
    }

    private MachineRecipeBase ConvertRecipeToMachineRecipe()
    {
        MachineRecipeBase machineRecp = null;
        // A new instance is created on every call, so each inventory update puts a new object in
        // slot 1.
        machineRecp = ScriptableObject.CreateInstance<MachineRecipeBase>();

        machineRecp.finalItem = new ItemAndAmount(selectedRecipe.finalItem.item, selectedRecipe.finalItem.amount, -1);
        machineRecp.name = "TempMachineRecipe " + machineRecp.finalItem.item.itemName;

        machineRecp.powerMultiplier = 1;
        machineRecp.timeMultiplier = 1;
        machineRecp.recipeItems = selectedRecipe.recipeItems;
        // An empty altItems list gives the crafted recipe no alternative outputs, and multipliers
        // of 1 keep base power and time.
        machineRecp.altItems = new List<ItemAndAmount>();

        return machineRecp;
    }
}
