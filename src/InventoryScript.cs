/*
 * Keeps one grid of inventory slots for a Unity UI and handles the item rules and the crafting
 * list that use it. Three lists indexed by slot number hold the state: items, itemDatas and slots,
 * the slot GameObjects. An empty slot is an ItemBase whose itemID is -1, and each filled slot has
 * an ItemData object as child 0 that holds the amount and metadata. Start or one of the Setup
 * methods builds the slots first, then may restore them from the save. After that, AddItem and the
 * Use and Remove methods change the stacks, and a MAIN inventory often hands work to its toolbar.
 * For the CRAFTING type, the slots hold recipe displays instead, and sort order values decide
 * which recipes are listed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InventoryScript : MonoBehaviour {
    /// <summary>
    /// Number of slots that Start, SetupInventoryScript and SetupInventory create; the character,
    /// machine and split setups ignore it.
    /// </summary>
    public int slotCount;
    public GameObject grid;
    public InventoryType inventoryType;
    /// <summary>
    /// items, itemDatas and slots must stay the same length and in the same slot order, because
    /// every method indexes all three with one index.
    /// </summary>
    public List<ItemBase> items = new List<ItemBase>();
    public List<RecipeBase> recipes = new List<RecipeBase>();
    public List<ItemData> itemDatas = new List<ItemData>();
    /// <summary>
    /// When set and no save exists, a MAIN inventory is filled with a fixed test stock at setup.
    /// </summary>
    [SerializeField]
    private bool testInventory;

    /// <summary>
    /// Slot objects. For CRAFTING these are recipe slots from AddCraftingSlot, not Slot components.
    /// </summary>
    public List<GameObject> slots = new List<GameObject>();
    [SerializeField]
    private GameObject slotPrefab;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private GameObject recipeSlotPrefab;

    //Selected Crafting Stuff
    private GameObject selectedRecipeSlot;
    /// <summary>
    /// Recipe that CraftSelectedRecipe uses. It is set by the two Select methods and cleared by
    /// DeselectRecipesToCraft.
    /// </summary>
    public RecipeBase selectedRecipe;
    /// <summary>
    /// Recipe display objects now shown in the slots. They are tracked so their sort orders can be
    /// restored before they are destroyed.
    /// </summary>
    private List<GameObject> activeRecipes = new List<GameObject>();

    public UIManager uiManager;
    public Tooltip tooltip;

    /// <summary>
    /// Set at the end of every setup path so that Start does not run SetupInventory a second time.
    /// </summary>
    private bool started;

    /// <summary>
    /// Shared scratch field. ResizeRect and ReScaleRect overwrite it with the rect of whatever
    /// object they last touched.
    /// </summary>
    public RectTransform rectTransform;

    /// <summary>
    /// Toolbar used by a MAIN inventory. AddItem puts overflow there, and UseItemInMainInventories
    /// falls back to it.
    /// </summary>
    public InventoryScript toolbarInv;

    public PlayerController playerControllerRef;

    public RecipeManager recipeManager;

    /// <summary>
    /// Inventory whose slot 0 receives crafted items.
    /// </summary>
    public GameObject finalItemContainer;
    /// <summary>
    /// Cached on the first CraftSelectedRecipe call from the container's slot 0, together with its
    /// slot number and InventoryScript.
    /// </summary>
    private GameObject exportSlot;
    private InventoryScript exportSlotInvScript;
    private int exportSlotNum;

    /// <summary>
    /// UI that is told of changes by InventoryUpdated for the NONE, CONTAINER and CHARACTER types.
    /// </summary>
    private IAltUI lastAltUi;

    /// <summary>
    /// Slot objects placed ahead of time and used by SetupMachineInv and SetupSplitInv instead of
    /// instantiated slots.
    /// </summary>
    public List<GameObject> machineSlots = new List<GameObject>();

    /// <summary>
    /// True while LoadInventory refills slots, so that restored items are not reported to
    /// ProgressManager as pickups.
    /// </summary>
    private bool settingUp;

    private StackManager stackManager;

    /// <summary>
    /// Key of this inventory's entry in the saved game's SavedInventories.
    /// </summary>
    public string inventoryName;

    public Button craftButton;
    /// <summary>
    /// Creates slotCount slots, then restores them from the save when one exists. With no save, a
    /// MAIN inventory gets a starting stack of 3 in slot 0.
    /// </summary>
    public void SetupInventoryScript()
    {
        for(int i=0; i<slotCount; i++)
        {
            AddSlot(i);
        }

        if (BayatGames.SaveGameFree.SaveGame.Exists("SaveData"))
        {
            settingUp = true;
            LoadInventory();
        }
        else if (inventoryType == InventoryType.MAIN)
        {
            AddMultipleItems(53, 0, 3);
            if(testInventory)
            {
                // The toolbar gets its slots first because AddItem on MAIN with slot -1 may hand
                // items to the toolbar. With no slots, the toolbar's isFullCheckWithItem would
                // report it full.
                if (toolbarInv.started == false)
                {
                    toolbarInv.SetupInventory();
                }
                //Test Inv
                AddMultipleItems(243, -1, 64);
                AddMultipleItems(259, -1, 64);
                AddMultipleItems(300, -1, 64);
                AddMultipleItems(285, -1, 64);
                AddMultipleItems(292, -1, 64);
                AddMultipleItems(260, -1, 64);
                AddMultipleItems(4, -1, 64);
                AddMultipleItems(12, -1, 10);
                AddMultipleItems(132, -1, 2);

                AddMultipleItems(148, -1, 16);
                AddMultipleItems(134, -1, 1);
                AddMultipleItems(116, -1, 1);

                AddMultipleItems(1, -1, 64);
                AddMultipleItems(53, -1, 64);
                AddMultipleItems(6, -1, 1);
                AddMultipleItems(248, -1, 1);
                AddMultipleItems(90, -1, 64);
                AddMultipleItems(54, -1, 64);
            }
        }

        // Start checks this flag, so SetupInventory does not add a second set of slots.
        started = true;
    }

    /// <summary>
    /// Builds a container inventory with slotNum fresh slots and no save restore. It keeps the UI
    /// to notify through InventoryUpdated.
    /// </summary>
    public void SetupContainerInv(IAltUI container, int slotNum, PlayerController playerController)
    {
        lastAltUi = container;
        playerControllerRef = playerController;
        tooltip = Tooltip.instance;

        for (int i = 0; i < slotNum; i++)
        {
            AddSlot(i);
        }

        started = true;
    }

    /// <summary>
    /// Uses the slot objects already under grid instead of instantiating them, giving each an empty
    /// item and wiring its number, owner and player.
    /// </summary>
    public void SetupCharacterInv(IAltUI characterUI, PlayerController playerController)
    {
        lastAltUi = characterUI;
        playerControllerRef = playerController;
        tooltip = Tooltip.instance;

        for (int i = 0; i < grid.transform.childCount; i++)
        {
            items.Add(ScriptableObject.CreateInstance<ItemBase>());
            items[i].itemID = -1;
            itemDatas.Add(null);
            Slot newSlot = grid.transform.GetChild(i).GetComponent<Slot>();
            newSlot.slotNum = i;
            newSlot.inv = this;
            newSlot.playerContRef = playerControllerRef;
            slots.Add(grid.transform.GetChild(i).gameObject);
        }

        started = true;
    }

    /// <summary>
    /// Same wiring as SetupCharacterInv, but over the machineSlots list in its order.
    /// </summary>
    public void SetupMachineInv(IAltUI altUI, PlayerController playerController)
    {
        lastAltUi = altUI;
        playerControllerRef = playerController;
        tooltip = Tooltip.instance;

        for (int i = 0; i < machineSlots.Count; i++)
        {
            items.Add(ScriptableObject.CreateInstance<ItemBase>());
            items[i].itemID = -1;
            itemDatas.Add(null);
            Slot newSlot = machineSlots[i].GetComponent<Slot>();
            newSlot.slotNum = i;
            newSlot.inv = this;
            newSlot.playerContRef = playerControllerRef;
            slots.Add(machineSlots[i]);
        }
        started = true;
    }
    /// <summary>
    /// Setup for the types Start does not route to SetupInventoryScript. It takes the tooltip and,
    /// if unset, the grid from uiManager, then builds slots, a restored toolbar or the recipe list
    /// depending on the type.
    /// </summary>
    private void SetupInventory()
    {
        if(uiManager != null)
        {
            tooltip = uiManager.Tooltip.GetComponent<Tooltip>();
            if(grid == null)
            {
                grid = uiManager.GetComponent<UIManager>().Grid;
            }
        }

        for(int i=0; i<slotCount; i++)
        {
            // Crafting inventories get their slots from PopulateCraftingWindow, one per recipe, so
            // none are made here.
            if(inventoryType != InventoryType.CRAFTING)
            {
                AddSlot(i);
            }
        }

        if(inventoryType == InventoryType.TOOLBAR)
        {
            if (BayatGames.SaveGameFree.SaveGame.Exists("SaveData"))
            {
                settingUp = true;
                LoadInventory();
            }


        }
        if(inventoryType == InventoryType.CRAFTING)
        {
            PopulateCraftingWindow(recipeManager.currentArray, recipeManager.usingWorkBench);
            tooltip = Tooltip.instance;
        }
        started = true;
    }

    /// <summary>
    /// STANDARD and MAIN run the full setup. NONE and CONTAINER wait for an explicit Setup call.
    /// Every other type falls through to SetupInventory unless something already started it, such
    /// as MAIN setting up its toolbar.
    /// </summary>
    void Start () {                     

        if(inventoryType == InventoryType.STANDARD || inventoryType == InventoryType.MAIN)
        {
            SetupInventoryScript();
        }
        else if(inventoryType == InventoryType.NONE || inventoryType == InventoryType.CONTAINER)
        {
            return;
        }
        if(started == false)
        {
            SetupInventory();
        }
		
	}

    /// <summary>
    /// Only a toolbar has a selected slot that the player controller must refresh after its
    /// contents change.
    /// </summary>
    public void RefreshSlot()
    {
        if(inventoryType == InventoryType.TOOLBAR)
        {
            playerControllerRef.RefreshSelectedSlot();
        }
    }

    /// <summary>
    /// Forwards a change notice to the listener the Setup call attached: the stack manager for
    /// SPLIT, or the alt UI for NONE, CONTAINER and CHARACTER. Other types do nothing.
    /// </summary>
    public void InventoryUpdated()
    {
        if(inventoryType == InventoryType.NONE)
        {
            lastAltUi.ItemsUpdated(items, itemDatas);
        }
        else if(inventoryType == InventoryType.SPLIT)
        {
            stackManager.InventoryUpdated();
        }
        else if(inventoryType == InventoryType.CONTAINER)
        {
            lastAltUi.ItemsUpdated(items, itemDatas);
        }
        else if (inventoryType == InventoryType.CHARACTER)
        {
            lastAltUi.ItemsUpdated(items, itemDatas);
        }
    }

    /// <summary>
    /// Appends an empty entry to items and itemDatas, then a new slot object parented under grid.
    /// Callers must pass i equal to the current count so that items[i] is the entry just added.
    /// </summary>
    public void AddSlot(int i)
    {
        items.Add(ScriptableObject.CreateInstance<ItemBase>());
        items[i].itemID = -1;
        itemDatas.Add(null);

        GameObject newSlot;

        if(inventoryType == InventoryType.TOOLBAR)
        {
            newSlot = Instantiate(slotPrefab);
            Slot newSlotScript = newSlot.GetComponent<Slot>();
            newSlotScript.slotNum = i;
            newSlotScript.inv = this;
            newSlotScript.playerContRef = playerControllerRef;
        }
        else
        {
            newSlot = Instantiate(slotPrefab);
            Slot newSlotScript = newSlot.GetComponent<Slot>();
            newSlotScript.slotNum = i;
            newSlotScript.inv = this;
            newSlotScript.playerContRef = playerControllerRef;
        }
        // With false for worldPositionStays, the slot takes the grid's layout. ReScaleRect then
        // forces unit scale.
        newSlot.transform.SetParent(grid.transform, false);
        ReScaleRect(newSlot);
        slots.Add(newSlot);
    }

    /// <summary>
    /// Removes one stack of the item. First it looks for a stack whose amount equals amount exactly
    /// and clears that slot. Failing that, it takes amount from the first stack that holds more. If
    /// neither is found, nothing changes.
    /// </summary>
    public void RemoveItemStack(int itemNumber, int amount)
    {

        // Example: stacks of 5 and 10 with amount 5 clear the first stack. With amount 3, the
        // first stack drops to 2.
        bool foundCorrectStack = false;
        for(int i=0; i<items.Count; i++)
        {
            if(items[i].itemID == itemNumber && 
                slots[i].transform.GetChild(0).GetComponent<ItemData>().Amount == amount)
            {
                items[i] = ScriptableObject.CreateInstance<ItemBase>();
                items[i].itemID = -1;
                Destroy(slots[i].transform.GetChild(0).gameObject);
                itemDatas[i] = null;
                foundCorrectStack = true;
                break;
            }
        }
        if(foundCorrectStack == false)
        {
            for(int i=0; i<items.Count; i++)
            {
                if(items[i].itemID == itemNumber && slots[i].transform.GetChild(0).GetComponent<ItemData>().Amount > amount)
                {
                    itemDatas[i].Amount -= amount;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Removes every stack by its exact amount, so each one hits the first pass of RemoveItemStack.
    /// A MAIN inventory also clears its toolbar.
    /// </summary>
    public void ClearInventorys()
    {
        for(int i=0; i<items.Count; i++)
        {
            if(items[i].itemID != -1)
            {
                RemoveItemStack(items[i].itemID, itemDatas[i].Amount);
            }
        }
        if(inventoryType == InventoryType.MAIN)
        {
            toolbarInv.ClearInventorys();
        }
    }

    /// <summary>
    /// Adds one unit of the item and returns the new item object only when a new stack is created.
    /// It returns null when the unit is stacked onto an existing stack, dropped into the world, or
    /// not placed. slotNum -1 means choose a slot. metaData -1 means a tool starts at its default
    /// durability.
    /// </summary>
    public GameObject AddItem(int itemNumber, int slotNum = -1, float metaData = -1)
    {
        // Get item
        ItemBase itemToAdd = DataManager.instance.GetItemByID(itemNumber);
        bool addToSameSlot = false;

        // Full here means no empty slot and no stack of this item below its stack limit. The unit
        // then goes to the toolbar or is dropped at the player, even if an explicit slot was asked
        // for.
        if(isFullCheckWithItem(itemNumber))
        {
            // An auto-placed item for a full main bag goes to the toolbar if it has room.
            if (inventoryType == InventoryType.MAIN && slotNum == -1 && toolbarInv.isFullCheckWithItem(itemNumber) == false)
            {
                return toolbarInv.AddItem(itemNumber, -1, metaData);
            }
            WorldManager.instance.SpawnDropObject(itemToAdd, metaData, 1, playerControllerRef.transform.position, (int)LayerTypes.FRONT_BLOCK);
            return null;
        }

        // For adding to a non existing slot
        if (slotNum == -1)
        {
            // getStackSlot prefers an open stack of this item, returns -1 when only empty slots
            // remain and -2 when neither exists.
            slotNum = getStackSlot(itemNumber);

            if(slotNum == -2) 
            {
                WorldManager.instance.SpawnDropObject(itemToAdd, metaData, 1, playerControllerRef.transform.position, (int)LayerTypes.FRONT_BLOCK);
                return null;
            }
            else if (slotNum != -1)
            {
                addToSameSlot = true;
            }
        }

        // Stacking branch: only the amount and its label change, and no new object is made.
        if (addToSameSlot)
        {
            if (items[slotNum].itemID == itemNumber) {
                // Pickups are reported only for the player's MAIN and TOOLBAR inventories and
                // never while a save is being restored.
                if (!settingUp)
                {
                    if (inventoryType == InventoryType.MAIN || inventoryType == InventoryType.TOOLBAR)
                    {
                        ProgressManager.instance.ItemPickedup(itemToAdd);
                    }
                }
                ItemData itemData = slots[slotNum].transform.GetChild(0).GetComponent<ItemData>();
                itemData.Amount++;
                itemData.transform.GetChild(0).GetComponent<Text>().text = itemData.Amount.ToString();
                itemDatas[slotNum] = itemData;
                return null;
            }
        }
        else if (slotNum != -1)
        {
            // Explicit slot branch, used by the load path and the starting stack. An empty slot
            // gets a new item object. A slot holding the same item is incremented without a stack
            // limit check.
            if (items[slotNum].itemID == -1)
            {//adding to empty slot
                if (!settingUp)
                {
                    if (inventoryType == InventoryType.MAIN || inventoryType == InventoryType.TOOLBAR)
                    {
                        ProgressManager.instance.ItemPickedup(itemToAdd);
                    }
                }
                items[slotNum] = itemToAdd;
                GameObject itemObj = Instantiate(itemPrefab);
                ItemData data = itemObj.GetComponent<ItemData>();
                data.item = itemToAdd;
                data.slot = slotNum;
                data.Amount = 1;
                // The amount label stays blank for a single item and shows the number once the
                // stack grows past 1.
                data.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
                data.invScript = this;
                data.tooltip = tooltip;
                // Only tools carry metadata. A passed value such as a saved durability wins over
                // the tool's default durability.
                ToolBase toolItem = itemToAdd as ToolBase;
                if (toolItem != null)
                {
                    if (metaData != -1)
                    {
                        data.metaData = metaData;
                    }
                    else
                    {
                        data.metaData = toolItem.durability;
                    }
                }
                itemDatas[slotNum] = data;
                // The item is moved onto the slot's position and stretched by ResizeRect, so the
                // world position kept by this call does not decide where it ends up.
                itemObj.transform.SetParent(slots[slotNum].transform, true);
                itemObj.transform.SetAsFirstSibling();
                itemObj.transform.position = slots[slotNum].transform.position;
                itemObj.GetComponent<Image>().sprite = itemToAdd.itemSprite;
                ResizeRect(itemObj);
                return itemObj;
            }
            else if (items[slotNum].itemID == itemNumber)
            {
                if (!settingUp)
                {
                    if (inventoryType == InventoryType.MAIN || inventoryType == InventoryType.TOOLBAR)
                    {
                        ProgressManager.instance.ItemPickedup(itemToAdd);
                    }
                }
                ItemData itemData = slots[slotNum].transform.GetChild(0).GetComponent<ItemData>();
                itemData.Amount++;
                itemData.transform.GetChild(0).GetComponent<Text>().text = itemData.Amount.ToString();
                itemDatas[slotNum] = itemData;
                return null;
            }
        }
        else
        {
            // Reached when no open stack exists but an empty slot does. A MAIN inventory still
            // fills its toolbar before using its own empty slots.
            if (inventoryType == InventoryType.MAIN)
            {
                if (toolbarInv.isFullCheckWithItem(itemNumber) == false)
                {
                    return toolbarInv.AddItem(itemNumber, -1, metaData);
                }
            }
            // The first empty slot in index order takes the new stack.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].itemID == -1)
                {
                    if (!settingUp)
                    {
                        if (inventoryType == InventoryType.MAIN || inventoryType == InventoryType.TOOLBAR)
                        {
                            ProgressManager.instance.ItemPickedup(itemToAdd);
                        }
                    }
                    items[i] = itemToAdd;
                    GameObject itemObj = Instantiate(itemPrefab);
                    ItemData data = itemObj.GetComponent<ItemData>();
                    data.item = itemToAdd;
                    data.slot = i;
                    data.Amount = 1;
                    data.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
                    data.invScript = this;
                    data.tooltip = tooltip;
                    ToolBase toolItem = itemToAdd as ToolBase;
                    if (toolItem != null)
                    {
                        if (metaData != -1)
                        {
                            data.metaData = metaData;
                        }
                        else
                        {
                            data.metaData = toolItem.durability;
                        }
                    }
                    itemDatas[i] = data;
                    itemObj.transform.SetParent(slots[i].transform, false);
                    itemObj.transform.SetAsFirstSibling();
                    itemObj.transform.position = slots[i].transform.position;
                    itemObj.GetComponent<Image>().sprite = itemToAdd.itemSprite;
                    ResizeRect(itemObj);
                    // A new toolbar item may land in the selected slot, so the player's held item
                    // is refreshed.
                    if (inventoryType == InventoryType.TOOLBAR)
                    {
                        playerControllerRef.RefreshSelectedSlot();
                    }
                    return itemObj;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Stretches the item to its slot's rect with anchors at both corners. A sizeDelta of -10
    /// leaves it 10 units smaller than the slot in width and height, and scale is reset to 1.
    /// </summary>
    public void ResizeRect(GameObject go)
    {
        rectTransform = go.GetComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0,0);
        rectTransform.anchorMax = new Vector2(1,1);
        rectTransform.sizeDelta = new Vector2(-10, -10);
        rectTransform.localScale = new Vector3(1,1,1);
    }

    /// <summary>
    /// Only resets scale to 1, which is needed for instantiated slots whose scale can change when
    /// they are parented.
    /// </summary>
    public void ReScaleRect(GameObject go)
    {
        rectTransform = go.GetComponent<RectTransform>();
        rectTransform.localScale = new Vector3(1,1,1);
    }

    /// <summary>
    /// Removes one unit from the given slot, and -1 is ignored. The last unit destroys the item
    /// object and empties the slot. Otherwise the amount and label drop by 1.
    /// </summary>
    public void UseItemInSlot(int slot)
    {
        if(slot == -1)
        {
            return;
        }
        if(items[slot].itemID != -1)
        {
            ItemData itemData = slots[slot].transform.GetChild(0).GetComponent<ItemData>();
            if (itemData.Amount == 1)
            {
                items[slot] = ScriptableObject.CreateInstance<ItemBase>();
                items[slot].itemID = -1;
                Destroy(slots[slot].transform.GetChild(0).gameObject);
                RefreshSlot();
            }
            else
            {
                itemData.Amount--;
                itemData.transform.GetChild(0).GetComponent<Text>().text = itemData.Amount.ToString();
                itemDatas[slot] = itemData;
            }
        }
    }
    /// <summary>
    /// Removes one unit from the first slot in index order that holds the item, in this inventory
    /// only.
    /// </summary>
    public void UseItem(int itemNumber)
    {
        if (itemNumber == -1)
        {
            return;
        }
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].itemID == itemNumber)
            {
                ItemData itemData = slots[i].transform.GetChild(0).GetComponent<ItemData>();
                if (itemData.Amount == 1)
                {
                    items[i] = ScriptableObject.CreateInstance<ItemBase>();
                    items[i].itemID = -1;
                    Destroy(slots[i].transform.GetChild(0).gameObject);
                    RefreshSlot();
                }
                else
                {
                    itemData.Amount--;
                    itemData.transform.GetChild(0).GetComponent<Text>().text = itemData.Amount.ToString();
                    itemDatas[i] = itemData;
                }
                break;
            }
        }
    }
    /// <summary>
    /// Calls AddItem quantity times. With slotNum -1, each unit chooses its own slot, so units can
    /// spread across stacks, the toolbar or the ground.
    /// </summary>
    public void AddMultipleItems(int itemNum, int slotNum, int quantity)
    {
        for (int i = 0; i < quantity; i++)
        {
            AddItem(itemNum, slotNum, -1);
        }
    }

    /// <summary>
    /// Takes quantity units one at a time through UseItemInMainInventories, so each unit may come
    /// from this inventory or the toolbar.
    /// </summary>
    public void UseMultipleItems(int itemNum, int quantity)
    {
        for (int i = 0; i < quantity; i++)
        {
            UseItemInMainInventories(itemNum);
        }
    }

    /// <summary>
    /// Like UseItem, but when this inventory has none of the item and is not the toolbar, it
    /// removes the unit from the toolbar instead.
    /// </summary>
    public void UseItemInMainInventories(int itemNumber)
    {
        bool foundInv = false;
        if (itemNumber == -1)
        {
            return;
        }
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].itemID == itemNumber)
            {
                ItemData itemData = slots[i].transform.GetChild(0).GetComponent<ItemData>();
                if (itemData.Amount == 1)
                {
                    items[i] = ScriptableObject.CreateInstance<ItemBase>();
                    items[i].itemID = -1;
                    Destroy(slots[i].transform.GetChild(0).gameObject);
                    RefreshSlot();
                    foundInv = true;
                }
                else
                {
                    itemData.Amount--;
                    itemData.transform.GetChild(0).GetComponent<Text>().text = itemData.Amount.ToString();
                    itemDatas[i] = itemData;
                    foundInv = true;
                }
                break;
            }
        }

        if(foundInv == false)
        {
            if(inventoryType != InventoryType.TOOLBAR)
            {
                toolbarInv.UseItem(itemNumber);
            }
        }
    }

    /// <summary>
    /// True when any slot holds an item with the same itemID.
    /// </summary>
    bool checkIfItemAdded(ItemBase item)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].itemID == item.itemID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reports which of the player's inventories holds the item. A non-MAIN inventory asks the
    /// player's main inventory. MAIN is checked before its toolbar, and STANDARD is returned when
    /// neither holds it.
    /// </summary>
    public InventoryType FindItemInMainInventories(ItemBase item)
    {
        if(inventoryType != InventoryType.MAIN)
        {
            return playerControllerRef.InventoryRef.FindItemInMainInventories(item);
        }
        for(int i = 0; i<items.Count; i++)
        {
            if(items[i].itemID == item.itemID)
            {
                return InventoryType.MAIN;
            }
        }
        for(int i=0; i<toolbarInv.items.Count; i++)
        {
            if (toolbarInv.items[i].itemID == item.itemID)
            {
                return InventoryType.TOOLBAR;
            }
        }
        return InventoryType.STANDARD;
    }

    /// <summary>
    /// Index of the first slot holding the item, or -1 when none does.
    /// </summary>
    public int FindItemSlot(int itemID)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].itemID == itemID)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Refills slots from this inventory's saved entry. The saved list matches the slots in index
    /// order, and each unit is re-added to its explicit slot with its saved metadata.
    /// </summary>
    public void LoadInventory()
    {
        List<InventoryData> savedInventoryItems = GameManager.instance.LoadGame().SavedInventories[inventoryName].inventoryItems;

        int slotNumber = 0;
        foreach(var item in savedInventoryItems)
        {
            for(int i=0; i< item.quantity; i++)
            {
                // Empty entries are saved as (-1, -1, -1), so their quantity loop never runs.
                // slotNumber still advances, which keeps the later entries on their own slots.
                if (item.itemID != -1)
                {
                    AddItem(item.itemID, slotNumber, item.metaData);
                }
            }
            slotNumber++;
        }
        // Setup callers set this to true before the call. Resetting it here turns pickup reporting
        // back on for later additions.
        settingUp = false;
    }
    /// <summary>
    /// Overwrites the metadata of the item in the slot, such as a tool's remaining durability. The
    /// slot must hold an item object as child 0.
    /// </summary>
    public void ChangeMetaData(float newValue, int slotNum)
    {
        ItemData itemData = slots[slotNum].transform.GetChild(0).GetComponent<ItemData>();
        itemData.metaData = newValue;
        itemDatas[slotNum] = itemData;
    }
    /// <summary>
    /// Writes one entry per slot in index order so that LoadInventory can restore each stack to the
    /// same slot. Example: 5 units of item X with metadata m give (X, 5, m), and an empty slot
    /// gives (-1, -1, -1).
    /// </summary>
    public Inventory SaveInventory()
    {
        Inventory newInv = new Inventory();
        for (int i = 0; i < items.Count; i++)
        {
            // A slot counts as filled when it has item data, not by its itemID.
            if(itemDatas[i] != null)
                newInv.inventoryItems.Add(new InventoryData(items[i].itemID, itemDatas[i].Amount, itemDatas[i].metaData));
            else
                newInv.inventoryItems.Add(new InventoryData(-1, -1, -1));
        }
        return newInv;
    }

    /// <summary>
    /// True only when every slot holds an item, whatever their amounts.
    /// </summary>
    public bool isFullCheck()
    {
        for(int i=0; i<items.Count; i++)
        {
            if(items[i].itemID == -1)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// False as soon as the item could still go somewhere: an empty slot, a slot without item data,
    /// or a stack of this item below its stackLimit. An inventory with no slots reports true.
    /// </summary>
    public bool isFullCheckWithItem(int ItemID)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].itemID == -1)
            {
                return false;
            }
            else if(itemDatas[i] == null)
            {
                return false;
            }
            else if(items[i].itemID == ItemID && items[i].stackLimit > itemDatas[i].Amount)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Chooses a slot for one more unit. It returns the index of an open stack of this item, or -1
    /// when only empty slots are left, or -2 when nothing can take it. AddItem relies on these
    /// three values.
    /// </summary>
    public int getStackSlot(int ItemID)
    {
        int slotFound = -1;

        bool hasNullSlots = false;
        // The loop does not stop at a match, so the last open stack wins. Example: open stacks at
        // slots 2 and 5 give 5, even with empty slots present.
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].itemID == -1)
            {
                hasNullSlots = true;
            }
            else if(itemDatas[i] == null)
            {
                hasNullSlots = true;
            }
            else if (items[i].itemID == ItemID && items[i].stackLimit > itemDatas[i].Amount)
            {
                slotFound = i;
            }
        }

        if(slotFound != -1)
        {
            return slotFound;
        }

        if(hasNullSlots)
        {
            return -1;
        }

        return -2;
    }
    /// <summary>
    /// Destroys each item object and slot object. The three lists keep their entries.
    /// </summary>
    public void DeactiveInventory()
    {
        for(int i=0; i<slots.Count; i++)
        {
            if (items[i].itemID != -1)
            {
                Destroy(slots[i].transform.GetChild(0).gameObject);
            }
            Destroy(slots[i]);
        }
    }
    /// <summary>
    /// Drops each stack into the world at the player's position with its amount and metadata, then
    /// removes that many units through UseMultipleItems. The removal takes the first matching
    /// units, which may sit in another slot or, for a non-toolbar inventory, in the toolbar.
    /// </summary>
    public void EmptyItems()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (items[i].itemID != -1)
            {
                WorldManager.instance.SpawnDropObject(items[i], itemDatas[i].metaData, itemDatas[i].Amount, playerControllerRef.transform.position, (int)LayerTypes.FRONT_BLOCK);
                UseMultipleItems(items[i].itemID, itemDatas[i].Amount);
            }
        }
        // A split inventory's stack manager is told once after all stacks are emptied.
        if(inventoryType == InventoryType.SPLIT)
        {
            stackManager.InventoryUpdated();
        }
    }



    #region Crafting Window Stuff

    /// <summary>
    /// Rebuilds the recipe list: it keeps only recipes that need no workbench unless one is in use,
    /// stores them in recipeManager.currentArray, replaces every slot with a recipe slot, and
    /// places one recipe display per recipe. It ends by asking the recipe manager to mark what the
    /// player can craft from the toolbar and main inventory.
    /// </summary>
    public void PopulateCraftingWindow(RecipeBase[] array, bool isUsingWorkBench)
    {
        //CraftingArray Stuff
        List<RecipeBase> usableRecipes = new List<RecipeBase>();
        //if not using workbench, dont add to list
        if(!isUsingWorkBench)
        {
            for (int i=0; i<array.Length; i++)
            {
                if(array[i].requiresWorkbench == false)
                {
                    usableRecipes.Add(array[i]);
                }
            }
        }
        else
        {
            usableRecipes.AddRange(array);
        }
        // The filtered recipes are kept in this separate array. The sort below runs on the array
        // held before this call, and this array then replaces it.
        RecipeBase[] newArray = usableRecipes.ToArray();
        //Sort recipes by sort order, then by name
        System.Array.Sort(recipeManager.currentArray, delegate (RecipeBase x, RecipeBase y)
        {
            if (x.sortOrder.CompareTo(y.sortOrder) == 0)
                return x.finalItem.item.name.CompareTo(y.finalItem.item.name);

            return x.sortOrder.CompareTo(y.sortOrder);
        });
        recipeManager.currentArray = newArray;

        //clear crafting slots
        ClearCraftingSlots();

        //Add slots
        for (int i = 0; i < recipeManager.currentArray.Length; i++)
        {
            // One recipe slot per recipe, so slot i and newArray[i] line up for the display loop
            // below.
            AddCraftingSlot(i);
        }

        for (int i=0; i<newArray.Length; i++)
        {
            // The display comes from the "Recipe" prefab in Resources and goes into slot i.
            GameObject newRecipeItem = Instantiate(Resources.Load("Recipe", typeof(GameObject))) as GameObject;
            RecipeData newData = newRecipeItem.GetComponent<RecipeData>();
            newData.recipe = newArray[i];
            // This back link lets CraftSelectedRecipe read isCraftable through
            // selectedRecipe.recipeData.
            newData.recipe.recipeData = newData;
            newData.invScript = this;
            newData.slot = i;
            newData.tooltip = tooltip;
            // The starting sort order is recorded once per display. SetRecipeCraftable offsets
            // from it, and the clear methods restore it.
            if(newData.sortOrderSet == false)
            {
                newData.startingSortOrder = newArray[i].sortOrder;
                newData.sortOrderSet = true;
            }
            newRecipeItem.transform.SetParent(slots[i].transform, false);
            newRecipeItem.transform.SetAsFirstSibling();
            newRecipeItem.GetComponent<Image>().sprite = newData.recipe.finalItem.item.itemSprite;
            // Yields of 1 leave the label blank. Larger yields show the count.
            if(newData.recipe.finalItem.amount > 1)
            {
                newRecipeItem.transform.GetChild(0).GetComponent<Text>().text = newData.recipe.finalItem.amount.ToString();
            }
            activeRecipes.Add(newRecipeItem);
        }
        recipeManager.DoesPlayerHaveItems(playerControllerRef.ToolBarInv, playerControllerRef.InventoryRef);
    }

    /// <summary>
    /// Restores each recipe's starting sort order, then destroys its display and empties the list.
    /// The slots themselves stay.
    /// </summary>
    public void ClearCraftingWindow()
    {
        //Clear Stuff
        //reset recipe datas 1st
        for(int i = activeRecipes.Count, j=0; i>j; j++)
        {
            // The bound i is taken once as the starting count, so j walks every display from index
            // 0.
            RecipeData data = activeRecipes[j].GetComponent<RecipeData>();
            data.recipe.sortOrder = data.startingSortOrder;
            Destroy(activeRecipes[j]);
        }
        activeRecipes.Clear();
    }

    /// <summary>
    /// Destroys every slot object and empties slots. Destroy is deferred by Unity, but the list is
    /// cleared at once.
    /// </summary>
    private void ClearCraftingSlots()
    {
        foreach(var slot in slots)
        {
            Destroy(slot);
        }
        slots.Clear();
    }

    /// <summary>
    /// Adds one recipe slot under grid with the given number. Unlike AddSlot, it adds no item
    /// entries.
    /// </summary>
    public void AddCraftingSlot(int i)
    {
        GameObject newSlot = Instantiate(recipeSlotPrefab);
        newSlot.transform.SetParent(grid.transform, false);

        RecipeSlot newSlotScript = newSlot.GetComponent<RecipeSlot>();
        newSlotScript.slotNum = i;
        slots.Add(newSlot);
    }

    /// <summary>
    /// Marks the recipe in slotID as selected and shows its ingredients without re-checking what is
    /// craftable. ShuffleCraftingArray uses it to restore a selection.
    /// </summary>
    public void SubSelectRecipeToCraft(int slotID, RecipeData data)
    {
        selectedRecipeSlot = slots[slotID];
        selectedRecipe = data.recipe;

        slots[slotID].GetComponent<RecipeSlot>().OutlineOn();

        RecipeManager.instance.UpdateIngredientList(selectedRecipe, playerControllerRef.ToolBarInv, playerControllerRef.InventoryRef);

        EventManager.TriggerEvent("IngredientSelected");
    }

    /// <summary>
    /// Like SubSelectRecipeToCraft, but it also re-checks which recipes the player can craft before
    /// the ingredient event fires.
    /// </summary>
    public void SelectRecipeToCraft(int slotID, RecipeData data)
    {
        selectedRecipeSlot = slots[slotID];
        selectedRecipe = data.recipe;

        slots[slotID].GetComponent<RecipeSlot>().OutlineOn();

        RecipeManager.instance.UpdateIngredientList(selectedRecipe, playerControllerRef.ToolBarInv, playerControllerRef.InventoryRef);
        recipeManager.DoesPlayerHaveItems(playerControllerRef.ToolBarInv, playerControllerRef.InventoryRef);

        EventManager.TriggerEvent("IngredientSelected");
    }

    /// <summary>
    /// Turns off the last selected slot's outline and clears the selected recipe. The slot
    /// reference is kept for later use.
    /// </summary>
    public void DeselectRecipesToCraft()
    {
        if(selectedRecipeSlot != null)
        {
            selectedRecipeSlot.GetComponent<RecipeSlot>().OutlineOff();
        }
        if(selectedRecipe != null)
        {
            selectedRecipe = null;
        }
    }

    /// <summary>
    /// Crafts the selected recipe into slot 0 of finalItemContainer. Craftability is re-checked
    /// first, a different item already in the output is moved to the player first, and afterwards
    /// the flags and ingredient list are refreshed.
    /// </summary>
    public void CraftSelectedRecipe()
    {
        if(selectedRecipe != null && finalItemContainer != null)
        {
            // The export slot is looked up once and reused on later crafts.
            if(exportSlot == null)
            {
                exportSlot = finalItemContainer.GetComponent<InventoryScript>().slots[0];
                exportSlotNum = exportSlot.GetComponent<Slot>().slotNum;
                exportSlotInvScript = finalItemContainer.GetComponent<InventoryScript>();
            }
            // Updates recipeData.isCraftable from the current inventories before it is read below.
            recipeManager.DoesPlayerHaveItems(playerControllerRef.ToolBarInv, playerControllerRef.InventoryRef);
            if(selectedRecipe.recipeData.isCraftable)
            {
                if(exportSlotInvScript.items[exportSlotNum].itemID == -1 ||
                    exportSlotInvScript.items[exportSlotNum].itemID == selectedRecipe.finalItem.item.itemID)
                {
                    CraftItem();
                }
                else
                {
                    //output container is filled, but with diff item, spit that item out, then craft
                    int amountInOutput = exportSlotInvScript.itemDatas[exportSlotNum].Amount;
                    int itemIDInOutput = exportSlotInvScript.items[exportSlotNum].itemID;
                    float metaDataInOutput = exportSlotInvScript.itemDatas[exportSlotNum].metaData;
                    // The output stack moves one unit at a time: it is added to the player's main
                    // inventory with its metadata, then taken out of the output slot. Example: 3
                    // units in the output give 3 AddItem and 3 UseItem calls.
                    for(int i=0; i<amountInOutput; i++)
                    {
                        playerControllerRef.InventoryRef.AddItem(itemIDInOutput, -1, metaDataInOutput);
                        exportSlotInvScript.UseItem(itemIDInOutput);
                    }
                    CraftItem();
                }
            }
            // Ingredients have just been used up, so the craftable flags and the ingredient list
            // shown for the selected slot's recipe are refreshed.
            recipeManager.DoesPlayerHaveItems(playerControllerRef.ToolBarInv, playerControllerRef.InventoryRef);
            recipeManager.UpdateIngredientList(selectedRecipeSlot.transform.GetChild(0).GetComponent<RecipeData>().recipe, playerControllerRef.ToolBarInv, playerControllerRef.InventoryRef);
        }
    }

    /// <summary>
    /// Takes the ingredients from the player through UseMultipleItems, so units come from the main
    /// inventory and then the toolbar. It then adds the recipe's yield to the export inventory one
    /// unit at a time.
    /// </summary>
    private void CraftItem()
    {
        Dictionary<ItemBase, int> recipeIngredients = recipeManager.getItemsForRecipe(
                playerControllerRef.ToolBarInv, playerControllerRef.InventoryRef, selectedRecipe);
        foreach (var ingItem in recipeIngredients)
        {
            playerControllerRef.InventoryRef.UseMultipleItems(ingItem.Key.itemID, ingItem.Value);
        }
        // Each unit is its own AddItem and ItemCrafted call. Example: a yield of 4 makes 4 of
        // each. Units the export inventory cannot hold are dropped at the player by AddItem.
        for (int i = 0; i < selectedRecipe.finalItem.amount; i++)
        {

            exportSlotInvScript.AddItem(selectedRecipe.finalItem.item.itemID, -1, -1);
            ProgressManager.instance.ItemCrafted(selectedRecipe.finalItem.item);
        }
        recipeManager.DoesPlayerHaveItems(playerControllerRef.ToolBarInv, playerControllerRef.InventoryRef);
    }

    /// <summary>
    /// Marks the recipe display in slotNumber as craftable or not. A craftable recipe gets full
    /// opacity and its starting sort order lowered by 10000, so the ascending sort in
    /// ShuffleCraftingArray lists it before the others. Example: a starting order of 5 becomes
    /// -9995.
    /// </summary>
    public void SetRecipeCraftable(bool isCraftable, int slotNumber)
    {
        RecipeData recipeData = slots[slotNumber].transform.GetChild(0).GetComponent<RecipeData>();
        if(isCraftable)
        {
            slots[slotNumber].transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, 1);
            recipeData.recipe.sortOrder = recipeData.startingSortOrder - 10000;
        }
        else
        {
            slots[slotNumber].transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            recipeData.recipe.sortOrder = recipeData.startingSortOrder;
        }
        recipeData.isCraftable = isCraftable;
    }

    /// <summary>
    /// Sorts currentArray, puts the recipes back into the existing slots in the new order, then
    /// restores the earlier selection.
    /// </summary>
    public void ShuffleCraftingArray()
    {
        // Ascending by sortOrder, with ties ordered by the final item's name. Craftable recipes,
        // offset by -10000, come first.
        System.Array.Sort(recipeManager.currentArray, delegate (RecipeBase x, RecipeBase y)
        {
            if (x.sortOrder.CompareTo(y.sortOrder) == 0)
                return x.finalItem.item.name.CompareTo(y.finalItem.item.name);

            return x.sortOrder.CompareTo(y.sortOrder);
        });

        // The sort above already used the offset orders. The orders are reset only now, when the
        // old displays are discarded.
        for (int i = activeRecipes.Count, j = 0; i > j; j++)
        {
            RecipeData data = activeRecipes[j].GetComponent<RecipeData>();
            data.recipe.sortOrder = data.startingSortOrder;
            Destroy(activeRecipes[j]);
        }
        activeRecipes.Clear();

        for (int i = 0; i < recipeManager.currentArray.Length; i++)
        {
            GameObject newRecipeItem = Instantiate(Resources.Load("Recipe", typeof(GameObject))) as GameObject;
            RecipeData newData = newRecipeItem.GetComponent<RecipeData>();
            newData.recipe = recipeManager.currentArray[i];
            newData.recipe.recipeData = newData;
            newData.invScript = this;
            newData.slot = i;
            newData.tooltip = tooltip;
            if (newData.sortOrderSet == false)
            {
                newData.startingSortOrder = recipeManager.currentArray[i].sortOrder;
                newData.sortOrderSet = true;
            }
            // Slots are reused, so the slot count must still equal currentArray.Length, as
            // PopulateCraftingWindow left it.
            newRecipeItem.transform.SetParent(slots[i].transform, false);
            // Unity destroys objects only at the end of the frame. Putting the new display first
            // keeps it at child 0, which the selection loop below reads.
            newRecipeItem.transform.SetAsFirstSibling();
            newRecipeItem.GetComponent<Image>().sprite = newData.recipe.finalItem.item.itemSprite;
            if (newData.recipe.finalItem.amount > 1)
            {
                newRecipeItem.transform.GetChild(0).GetComponent<Text>().text = newData.recipe.finalItem.amount.ToString();
            }
            activeRecipes.Add(newRecipeItem);
        }


        //Select recipe if isnt
        foreach (var slot in slots)
        {
            // Finds the slot that now shows the selected recipe and selects it again, since its
            // index may have changed.
            if (slot.transform.GetChild(0).GetComponent<RecipeData>() != null && slot.transform.GetChild(0).GetComponent<RecipeData>().recipe == selectedRecipe)
            {
                DeselectRecipesToCraft();
                SubSelectRecipeToCraft(slot.transform.GetChild(0).GetComponent<RecipeData>().slot, slot.transform.GetChild(0).GetComponent<RecipeData>());
            }
        }
    }
    #endregion

    /// <summary>
    /// Wires the machineSlots as a split inventory reporting to stackManager, then restores them
    /// from the save. Its type is neither MAIN nor TOOLBAR, so restored items are not reported as
    /// pickups.
    /// </summary>
    public void SetupSplitInv(StackManager stackManager, PlayerController playerController)
    {
        this.stackManager = stackManager;
        playerControllerRef = playerController;
        tooltip = Tooltip.instance;

        for (int i = 0; i < machineSlots.Count; i++)
        {
            items.Add(ScriptableObject.CreateInstance<ItemBase>());
            items[i].itemID = -1;
            itemDatas.Add(null);
            Slot newSlot = machineSlots[i].GetComponent<Slot>();
            newSlot.slotNum = i;
            newSlot.inv = this;
            newSlot.playerContRef = playerControllerRef;
            slots.Add(machineSlots[i]);
        }


        if (BayatGames.SaveGameFree.SaveGame.Exists("SaveData"))
        {
            LoadInventory();
        }

        started = true;
    }
}
