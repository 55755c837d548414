/*
 * Drives the crafting panel: it keeps recipes grouped by category and shows the chosen category's
 * recipes in the crafting inventory. It also marks which recipes can be made and fills up to nine
 * ingredient slots for a selected recipe. Ingredient counts come from getItemsForRecipe, which
 * flattens the toolbar, player and crafted-output inventories into two parallel lists and gathers
 * stacks per ingredient; DoesPlayerHaveItems and UpdateIngredientList both read its result.
 * Switching category through ChangeRecipeCatagory repaints the tabs and, once Awake has run,
 * clears the window, repopulates it and rechecks craftability. Awake must run first because it
 * resolves the crafted-output inventory and subscribes to the reset and level-load events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class RecipeManager : MonoBehaviour {

    public static RecipeManager instance = null;

    [Header("Ingredient  Objects")]
    [Space(50)]
    public Button[] ingredientButtons;
    private int numberOfRecipes;
    public bool usingWorkBench = false;
    private RecipeTrackerBase recipeTrackerBase;
    private RecipeBase currentRecipe;
    public List<Button> catagoryButtons;
    public Sprite[] tabSprites;
    public bool canCraftItem = false;
    private bool startUpComplete = false;
    public InventoryScript craftingInventory;
    private InventoryScript finalExport;
    public TutorialManager tutManager;
    public ItemBase selectedIngredient;

    [Header("Recipes")]
    [SerializeField]
    public RecipeBase[] recipeArray = new RecipeBase[0];
    public RecipeBase[] baseRecipes = new RecipeBase[0];
    public RecipeBase[] toolRecipes = new RecipeBase[0];
    public RecipeBase[] weaponsarmourRecipes = new RecipeBase[0];
    public RecipeBase[] blockRecipes = new RecipeBase[0];
    public RecipeBase[] poweredMachineRecipes = new RecipeBase[0];
    public RecipeBase[] cablepipesRecipes = new RecipeBase[0];
    public RecipeBase[] machineRecipes = new RecipeBase[0];
    public RecipeBase[] decorativeRecipes = new RecipeBase[0];

    /// <summary>
    /// ChangeRecipeCatagory points this at the same array as currentFullArray; DoesPlayerHaveItems
    /// walks it to flag each slot as craftable or not.
    /// </summary>
    public RecipeBase[] currentArray = new RecipeBase[0];
    /// <summary>
    /// CallPopulate hands this array to PopulateCraftingWindow.
    /// </summary>
    private RecipeBase[] currentFullArray = new RecipeBase[0];

    /// <summary>
    /// These lists are parallel: entry k in one is the item and entry k in the other is its data,
    /// filled from the toolbar, player and crafted-output inventories in that order.
    /// getItemsForRecipe removes entries as it consumes stacks, so both lists are rebuilt at the
    /// start of each call.
    /// </summary>
    private List<ItemBase> allItemsInInventory = new List<ItemBase>();
    private List<ItemData> itemDatasInInventory = new List<ItemData>();

    /// <summary>
    /// getItemsForRecipe returns this field itself and clears and refills it on every call, so a
    /// caller must finish reading the result before the next call.
    /// </summary>
    private Dictionary<ItemBase, int> itemsToReturn = new Dictionary<ItemBase, int>();

    private void Awake()
    {
        if (instance == null) { instance = this; }
        else if (instance != this) { Destroy(gameObject); }
        // The crafted-output container's inventory is counted alongside the player's own, so items
        // waiting there count as ingredients.
        finalExport = craftingInventory.finalItemContainer.GetComponent<InventoryScript>();
        EventManager.StartListening("ResetCrafting", ClearSelectedCrafting);
        // Set before the LevelLoaded subscription, so the category switch made by Loaded already
        // repopulates the window in ChangeTabSprites.
        startUpComplete = true;
        EventManager.StartListening("LevelLoaded", Loaded);
    }

    private void Loaded()
    {
        // Opens the base tab after each level load.
        ChangeRecipeCatagory("BASE");
    }

    public void UpdateIngredientList(RecipeBase recipe, InventoryScript toolBarInv, InventoryScript playerInv)
    {
        // The result holds, for each ingredient found, the amount gathered, capped at what the
        // recipe needs; an ingredient with no stack gets no key.
        Dictionary<ItemBase, int> ingredients = getItemsForRecipe(toolBarInv, playerInv, recipe);
        // All nine slots are reset first, so leftover entries from a longer recipe disappear.
        ClearIngredientList();

        int i = 0;

        foreach (ItemAndAmount ing in recipe.recipeItems)
        {
            IngredientSlot thisIngredientSlot = ingredientButtons[i].GetComponent<IngredientSlot>();
            Image image = ingredientButtons[i].transform.GetChild(0).GetComponent<Image>();
            Text amount = ingredientButtons[i].transform.GetChild(0).transform.GetChild(0).GetComponent<Text>();

            // Example: a recipe needing 5 wood with 5 gathered shows "5" in white; with 3
            // gathered, or none and so no key, it shows "5" in red. Both branches assign the
            // ingredient and icon the same way, so the slot stays clickable either way.
            if (ingredients.ContainsKey(ing.item) && ingredients[ing.item] >= ing.amount)
            {
                ingredientButtons[i].GetComponent<Image>().enabled = true;
                ingredientButtons[i].GetComponent<Button>().enabled = true;
                thisIngredientSlot.AssignIngredient(ing.item);
                image.sprite = ing.item.itemSprite;
                image.color = Color.white;
                amount.text = ing.amount.ToString();
                amount.color = Color.white;
                i++;
            }
            else
            {
                ingredientButtons[i].GetComponent<Image>().enabled = true;
                ingredientButtons[i].GetComponent<Button>().enabled = true;
                thisIngredientSlot.AssignIngredient(ing.item);
                image.sprite = ing.item.itemSprite;
                image.color = Color.white;
                amount.text = ing.amount.ToString();
                amount.color = Color.red;

                i++;
            }
        }
    }

    public void ClearIngredientList()
    {
        for (int i = 0; i < 9; i++)
        {
            Image image = ingredientButtons[i].transform.GetChild(0).GetComponent<Image>();
            Text amount = ingredientButtons[i].transform.GetChild(0).transform.GetChild(0).GetComponent<Text>();

            ingredientButtons[i].GetComponent<Image>().enabled = false;
            ingredientButtons[i].GetComponent<Button>().enabled = false;
            image.sprite = null;
            image.color = Color.clear;
            amount.text = string.Empty;
        }
    }

    public void ReselectRecipe()
    {
        if (craftingInventory.selectedRecipe != null)
        {
            craftingInventory.SelectRecipeToCraft(craftingInventory.selectedRecipe.recipeData.slot, craftingInventory.selectedRecipe.recipeData);
        }
    }

    public int GetNumberOfRecipes()
    {
        int length = 0;
        
        // Counts files in the project's Resources/Recipes folder on disk rather than loaded
        // assets; a missing folder yields 0.
        DirectoryInfo info = new DirectoryInfo(Application.dataPath + "/Resources/Recipes/");
        if (info.Exists)
        {
            FileInfo[] fileInfo = info.GetFiles();

            foreach (FileInfo file in fileInfo)
            {

                // .meta companion files are excluded, so each .asset file counts once.
                if (file.Extension.Contains("asset") && !file.Extension.Contains("meta"))
                {
                    length++;
                }
            }
        }

        numberOfRecipes = length;

        return length;

    }

    public void PopulateRecipeList()
    {
      
    }

    public void SaveMachineRecipes()
    {
        
    }

    public void DoesPlayerHaveItems(InventoryScript toolbarInv, InventoryScript playerInv)
    {
        craftingInventory.ShuffleCraftingArray();
        allItemsInInventory.Clear();
        itemDatasInInventory.Clear();

        allItemsInInventory.AddRange(toolbarInv.items);
        allItemsInInventory.AddRange(playerInv.items);
        allItemsInInventory.AddRange(finalExport.items);

        itemDatasInInventory.AddRange(toolbarInv.itemDatas);
        itemDatasInInventory.AddRange(playerInv.itemDatas);
        itemDatasInInventory.AddRange(finalExport.itemDatas);

        for (int i = 0; i < currentArray.Length; i++)
        {
            // A recipe is checked only when it needs no workbench, or when the workbench is in use
            // and the recipe lists ingredients; anything else is flagged uncraftable. A recipe
            // with no workbench and no ingredients gives 0 >= 0 and counts as craftable.
            if (!currentArray[i].requiresWorkbench || (usingWorkBench && currentArray[i].recipeItems.Count > 0))
            {
                int totalAmount = 0;
                int itemsPresent = 0;

                //FIND THE TOTAL AMOUNT OF INGREDIENTS NEEDED TO CRAFT
                foreach (ItemAndAmount itemAmount in currentArray[i].recipeItems)
                {
                    totalAmount = totalAmount + itemAmount.amount;
                }

                // This dictionary is the shared field, so it is summed at once, before the next
                // iteration's call overwrites it.
                var allIngredietsPresent = getItemsForRecipe(toolbarInv, playerInv, currentArray[i]);

                foreach (KeyValuePair<ItemBase, int> kv in allIngredietsPresent)
                {
                    itemsPresent += kv.Value;
                }

                // Each ingredient's gathered count is capped at its required amount, so the sum
                // reaches totalAmount only when every ingredient is fully covered. Example:
                // needing 2 iron and 3 wood while holding 5 iron and 1 wood gives 2 + 1 = 3, which
                // is less than 5.
                if (itemsPresent >= totalAmount)
                {
                    craftingInventory.SetRecipeCraftable(true, currentArray[i].recipeData.slot);
                }
                else
                {
                    craftingInventory.SetRecipeCraftable(false, currentArray[i].recipeData.slot);
                }
            }
            else
            {
                craftingInventory.SetRecipeCraftable(false, currentArray[i].recipeData.slot);
            }
        }
    }

    public Dictionary<ItemBase, int> getItemsForRecipe(InventoryScript toolBarInv, InventoryScript playerInv, RecipeBase recipe)
    {
        allItemsInInventory.Clear();
        itemDatasInInventory.Clear();

        allItemsInInventory.AddRange(toolBarInv.items);
        allItemsInInventory.AddRange(playerInv.items);
        allItemsInInventory.AddRange(finalExport.items);

        itemDatasInInventory.AddRange(toolBarInv.itemDatas);
        itemDatasInInventory.AddRange(playerInv.itemDatas);
        itemDatasInInventory.AddRange(finalExport.itemDatas);

        itemsToReturn.Clear();

        int amountFound = 0;
        int targetAmount = 0;

        Dictionary<ItemBase, int> tempItemsToReturn = new Dictionary<ItemBase, int>();

        // targetAmount and amountFound accumulate across all ingredients handled so far and are
        // not reset for each ingredient.
        for (int i = 0; i < recipe.recipeItems.Count; i++)
        {
            targetAmount = targetAmount + recipe.recipeItems[i].amount;
            // Finds the first stack of the item, searching the toolbar, then the player inventory,
            // then the crafted output.
            int j = allItemsInInventory.FindIndex(f => f == recipe.recipeItems[i].item);

            if (j != -1)
            {
                // A single stack that covers the need is recorded at exactly the required amount
                // and left in the lists. Dictionary.Add throws if the item is already a key, so
                // each item is expected once per recipe.
                if (itemDatasInInventory[j].Amount >= recipe.recipeItems[i].amount)
                {

                    tempItemsToReturn.Add(allItemsInInventory[j], recipe.recipeItems[i].amount);
                    itemsToReturn.Add(allItemsInInventory[j], recipe.recipeItems[i].amount);

                    amountFound = amountFound + recipe.recipeItems[i].amount;
                }
                else
                {
                    // Otherwise stacks are gathered one per pass. maxPasses, the flattened list's
                    // length, bounds the loop once no stack remains, because FindIndex then keeps
                    // returning -1.
                    int passes = 0;
                    int maxPasses = allItemsInInventory.Count;

                    do
                    {
                        passes++;
                        j = allItemsInInventory.FindIndex(f => f == recipe.recipeItems[i].item);

                        if (j != -1)
                        {
                            // The first stack found here is the same short stack seen above, so it
                            // is taken whole, still below the requirement, and removed so the next
                            // FindIndex reaches the next stack.
                            if (!tempItemsToReturn.ContainsKey(allItemsInInventory[j]))
                            {
                                tempItemsToReturn.Add(allItemsInInventory[j], itemDatasInInventory[j].Amount);
                                itemsToReturn.Add(allItemsInInventory[j], itemDatasInInventory[j].Amount);

                                amountFound = amountFound + itemDatasInInventory[j].Amount;

                                allItemsInInventory.RemoveAt(j);
                                itemDatasInInventory.RemoveAt(j);

                            }
                            else
                            {

                                int amountToAdd = itemDatasInInventory[j].Amount;

                                // Later stacks are capped at whatever is still missing. Example:
                                // needing 5 with stacks of 3 and 4, pass one takes 3 and pass two
                                // takes 4 capped to 2, which reaches 5 and ends the loop.
                                if (amountToAdd + tempItemsToReturn[allItemsInInventory[j]] > recipe.recipeItems[i].amount)
                                {

                                    amountToAdd = recipe.recipeItems[i].amount - tempItemsToReturn[allItemsInInventory[j]];
                                }

                                tempItemsToReturn[allItemsInInventory[j]] = tempItemsToReturn[allItemsInInventory[j]] + amountToAdd;

                                itemsToReturn[allItemsInInventory[j]] = itemsToReturn[allItemsInInventory[j]] + amountToAdd;

                                amountFound = amountFound + amountToAdd;

                                // A stack is removed even when only part of it was used, so its
                                // remainder is not offered to later ingredients in this call.
                                allItemsInInventory.RemoveAt(j);
                                itemDatasInInventory.RemoveAt(j);

                            }

                        }

                        // amountFound and targetAmount cover all ingredients so far, not just this one,
                        // so the loop can stop once earlier ingredients made up the total.
                        if (amountFound >= targetAmount || passes >= maxPasses)
                        {

                            break;
                        }
                    } while (amountFound < targetAmount);
                }
            }

        }

        return itemsToReturn;

    }

    public void ChangeRecipeCatagory(string catagory)
    {
        // Enum.Parse throws for a name that is not a RecipeCatagory member, including the empty
        // string GoToCraftIngredient passes when no recipe makes the item.
        RecipeCatagory recipeScope = (RecipeCatagory)System.Enum.Parse(typeof(RecipeCatagory), catagory);

        // Each case points both arrays at one category array and highlights its tab. Tab indices
        // don't follow case order: BLOCKS uses tab 2 and CABLESPIPES uses tab 3. Any other value
        // leaves the arrays and tabs unchanged but still clears the selection below.
        switch (recipeScope)
        {
            case RecipeCatagory.BASE:
                currentArray = baseRecipes;
                currentFullArray = baseRecipes;
                ChangeTabSprites(catagoryButtons[0]);
                break;

            case RecipeCatagory.TOOLS:
                currentArray = toolRecipes;
                currentFullArray = toolRecipes;
                ChangeTabSprites(catagoryButtons[1]);
                break;
            case RecipeCatagory.CABLESPIPES:
                currentArray = cablepipesRecipes;
                currentFullArray = cablepipesRecipes;
                ChangeTabSprites(catagoryButtons[3]);
                break;
            case RecipeCatagory.BLOCKS:
                currentArray = blockRecipes;
                currentFullArray = blockRecipes;
                ChangeTabSprites(catagoryButtons[2]);
                break;
            case RecipeCatagory.POWEREDMACHINE:
                currentArray = poweredMachineRecipes;
                currentFullArray = poweredMachineRecipes;
                ChangeTabSprites(catagoryButtons[4]);
                break;
            case RecipeCatagory.MACHINES:
                currentArray = machineRecipes;
                currentFullArray = machineRecipes;
                ChangeTabSprites(catagoryButtons[5]);
                break;
            case RecipeCatagory.DECORATIVE:
                currentArray = decorativeRecipes;
                currentFullArray = decorativeRecipes;
                ChangeTabSprites(catagoryButtons[6]);
                break;
            default:

                break;
        }

        // These calls run after ChangeTabSprites has already repopulated, leaving no recipe
        // selected and the ingredient slots blank.
        craftingInventory.DeselectRecipesToCraft();

        ClearIngredientList();
    }

    private void ChangeTabSprites(Button activeCatagory)
    {
        // tabSprites[0] marks the active tab and tabSprites[1] every other tab, so at least two
        // sprites are needed.
        foreach (Button button in catagoryButtons)
        {
            if (button != activeCatagory)
            {
                button.GetComponent<Image>().sprite = tabSprites[1];
                button.GetComponent<Image>().color = new Color32(145,145,145,255);
            }
        }

        activeCatagory.GetComponent<Image>().sprite = tabSprites[0];
        activeCatagory.GetComponent<Image>().color = new Color32(172, 171, 167, 255);

        // Until Awake sets the flag, only the tab images change. After that, each switch clears
        // the selection, repopulates from currentFullArray and rechecks craftability against the
        // player controller's toolbar and inventory.
        if (startUpComplete)
        {
            ClearSelectedCrafting();
            CallPopulate();
            DoesPlayerHaveItems(craftingInventory.playerControllerRef.ToolBarInv, craftingInventory.playerControllerRef.InventoryRef);
        }

    }

    public void ClearSelectedCrafting()
    {
        ClearIngredientList();
        craftingInventory.DeselectRecipesToCraft();
        craftingInventory.ClearCraftingWindow();
    }

    public void CallPopulate()
    {
        // Clears the current selection and window before filling it with currentFullArray.
        ClearSelectedCrafting();
        craftingInventory.PopulateCraftingWindow(currentFullArray, usingWorkBench);
    }

    public bool CheckIngredientIsCraftable(ItemBase item)
    {
        // Returns true when any recipe's final item is this item; callers can check this before
        // GoToCraftIngredient.
        for (int i = 0; i < recipeArray.Length; i++)
        {
            if (recipeArray[i].finalItem.item == item)
            {
                return true;
            }
        }

        return false;
    }

    public void GoToCraftIngredient(ItemBase item)
    {
        string recipeCatagory = string.Empty;
        RecipeBase recipe = null;

        // If several recipes make the same item, the first one in recipeArray wins.
        for (int i = 0; i < recipeArray.Length; i++)
        {

            if (recipeArray[i].finalItem.item == item)
            {
                recipeCatagory = recipeArray[i].catagory.ToString();
                recipe = recipeArray[i];
                break;
            }
        }

        // Switching category repopulates craftingInventory.slots, so the search below sees the new
        // category's recipes.
        ChangeRecipeCatagory(recipeCatagory);
        Tooltip.instance.Deactivate();

        foreach (GameObject g in craftingInventory.slots)
        {
          
            // Each slot's first child carries the RecipeData; the first slot whose recipe is the
            // found one is selected and its tooltip shown.
            if (g.transform.GetChild(0) != null)
            {
               
                if (g.transform.GetChild(0).GetComponent<RecipeData>().recipe == recipe)
                {
                    craftingInventory.SelectRecipeToCraft(g.transform.GetChild(0).GetComponent<RecipeData>().slot, g.transform.GetChild(0).GetComponent<RecipeData>());
                    Tooltip.instance.Activate(g.transform.GetChild(0).gameObject);
                    break;
                }
            }

        }

    }

}
