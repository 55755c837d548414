/*
 * Holds a fixed number of item slots for a placed block and keeps a per-layer save entry, keyed by
 * the block's position, in step with every change. Init or InitFromFile must run first, so the
 * slot list and the save entry exist before any other call. Items arrive through AddItem, or
 * through ItemsUpdated when the opened inventory UI reports its state. They leave through TakeItem
 * or UseItem. Adding tells registered pullers through ItemAddedToSelf, and removing tells
 * registered pushers through HasSpace. When the component is disabled outside application quit,
 * every held stack is dropped into the world and the save entry is removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Container :MonoBehaviour, IInteractable, IAltUI,IIntemOutput,IItemInput,ITile
{
    /// <summary>
    /// Set by OnApplicationQuit, so that OnDisable during quitting neither drops the contents nor
    /// deletes the save entry.
    /// </summary>
    protected bool shutdown;
    protected GameObject ui;
    public InventoryScript inventoryScript;
    /// <summary>
    /// True between Interact and UiClosed; while it is set, TakeItem and AddItem mirror their
    /// changes into inventoryScript.
    /// </summary>
    protected bool uiOpen;
    protected PlayerController playerController;
    public ContainerBase containerBase;
    /// <summary>
    /// An empty slot is a fresh ItemBase placeholder with itemID -1, amount -1 and metaData -1. The
    /// list length equals containerBase.slotCount, and slot i matches save slot i.
    /// </summary>
    protected List<ItemAndAmount> items = new List<ItemAndAmount>();    //This stores all of the items in the container
    
    

    //for backlink
    private Dictionary<FacingDirect, IItemPuller> itemPullers = new Dictionary<FacingDirect, IItemPuller>();
    /// <summary>
    /// Kept free of duplicates by AddPusher; each entry gets SpaceAdded whenever HasSpace runs.
    /// </summary>
    private List<IItemPusher> itemPushers = new List<IItemPusher>();

    public virtual void Init(ContainerBase containerBase,PlayerController contRef)
    {
        this.playerController = contRef;
        this.containerBase = containerBase;
        // The save dictionary index is the layer minus LayerTypes.BACK_BLOCK, so a block on the
        // BACK_BLOCK layer uses index 0. Dictionary.Add throws if a container is already saved at
        // this position.
        GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(this.transform.position, new SavableContainer(containerBase.slotCount));
        for (int i = 0; i < containerBase.slotCount; i++)
        {
            // Each placeholder is its own ItemBase instance. Its itemID is forced to -1 on the
            // next line, so IsEmpty, getStackSlot and the save writes treat the slot as empty.
            items.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1, -1));
            items[i].item.itemID = -1;
            
        }
        // Runs after the slots exist, so neighbouring tiles refresh against a fully set up
        // container.
        UpdateNeighbours();

    }


    /// <summary>
    /// Rebuilds the slots from the loaded save for this layer and position. Unlike Init it adds no
    /// save entry, so later writes need this position's entry to be present in savedList already.
    /// The items list must also start empty, since slots are appended.
    /// </summary>
    public virtual void InitFromFile(ContainerBase container, PlayerController contRef)
    {
        this.playerController = contRef;
        this.containerBase = container;
       
        for (int i = 0; i < GameManager.instance.LoadGame().savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items.Count; i++)
        {
            // A saved itemID of -1 becomes a placeholder slot; any other ID is resolved through
            // DataManager with the saved quantity and metadata.
            if (GameManager.instance.LoadGame().savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].itemID != -1)
            {
                items.Add(new ItemAndAmount(DataManager.instance.GetItemByID(GameManager.instance.LoadGame().savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].itemID), GameManager.instance.LoadGame().savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].quantity, GameManager.instance.LoadGame().savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].metaData));
            }
            else
            {
                items.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1, -1));
                items[i].item.itemID = -1;
                
            }
        }
        // Loaded contents are announced to pullers at once, so linked machines can start taking
        // from a non-empty container.
        if (!IsEmpty())
        {
            ItemAddedToSelf();
        }
        UpdateNeighbours();
    }

    //called when the item is destroyed
    protected virtual void onDeactivate()
    {
        // Each non-empty slot becomes one drop carrying the whole stack. For example, a slot with
        // amount 7 and metaData 2 spawns a single drop of 7 with metadata 2 at the container's
        // position and layer.
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].item.itemID != -1)
            {
                WorldManager.instance.SpawnDropObject(items[i].item, items[i].metaData, items[i].amount, this.transform.position, this.gameObject.layer);
            }
        }
        // Removing the entry keeps a later save from restoring a container that no longer exists.
        GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(this.transform.position);
    }

    #region Required
    /// <summary>
    /// Builds a fresh inventory UI each time it opens, parented under the UI holder with its local
    /// layout kept, and always returns false.
    /// </summary>
    public virtual bool Interact(ItemBase item)
    {
        ui = Instantiate(containerBase.uiPrefab);
        ui.transform.SetParent(UIManager.uiHolder.transform, false);
        inventoryScript = ui.GetComponent<InventoryScript>();
        inventoryScript.SetupContainerInv(this, containerBase.slotCount, playerController);
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].item.itemID != -1)
            {
                // The inventory UI is filled one unit at a time, so a slot holding 5 items calls
                // AddItem five times with that slot index.
                for (int a = 0; a < items[i].amount; a++)
                {
                    inventoryScript.AddItem(items[i].item.itemID, i, items[i].metaData);
                }
            }
        }
        // uiOpen is set here and cleared only by UiClosed; until then, item changes are mirrored
        // into this UI.
        playerController.OpenAltInventory(this);
        uiOpen = true;
        return false;
    }
    public InventoryScript GetInventoryScript()
    {
        return inventoryScript;
    }
    public GameObject GetUI()
    {
        return ui;
    }
  


    public void UiClosed()
    {
        uiOpen = false;
    }

    #endregion

   
    /// <summary>
    /// Copies the state reported by the inventory UI back into the slots. Both lists are read by
    /// slot index and must have at least as many entries as items. A null ItemData marks the slot's
    /// amount and metaData as -1, while the ItemBase from InventoryItems is stored as given.
    /// </summary>
    public virtual void ItemsUpdated(List<ItemBase> InventoryItems,List<ItemData> itemDatas)
    {
     
        for (int i = 0; i < items.Count; i++)
        {
            items[i].item = InventoryItems[i] ;
            if (itemDatas[i] == null)
            {
                items[i].amount = -1;
                items[i].metaData = -1;

            }
            else
            {
                items[i].amount = itemDatas[i].Amount;
                items[i].metaData = itemDatas[i].metaData;

            }
        }

        //update the save file
        for (int i = 0; i < items.Count; i++)
        {
            
            GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].itemID= items[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].quantity = items[i].amount;
            GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].metaData = items[i].metaData;
        }
        

        // Pullers are told only when something remains to take, while pushers are always told,
        // because the UI change may have freed space.
        if (!IsEmpty())
        {
            ItemAddedToSelf();
        }
        HasSpace();
    }
    #region IItemPuller

    /// <summary>
    /// Unity also disables components when quitting; the shutdown flag set in OnApplicationQuit
    /// keeps that case from dropping items and removing the save entry. Destroy(this) removes only
    /// this component, not its GameObject.
    /// </summary>
    private void OnDisable()
    {
        if (!shutdown)
        {
            onDeactivate();
            
            Destroy(this);
        }
    }

    private void OnApplicationQuit()
    {
        shutdown = true;
    }

    public bool IsEmpty()
    {
        // Returns true when every slot is a placeholder, and also for a container with no slots.
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].item.itemID != -1)
            {
                return false;
            }
        }
        return true;
    }

    /*
     * Removes one of the given item from the container
     */
    public bool TakeItem (ItemBase item)
    {
        // Matches by ItemBase reference, not by ID, and acts only on the first matching slot; it
        // returns false when no slot holds that instance. A stack of 3 becomes 2, while a stack of
        // 1 is replaced by a new placeholder. Pushers hear of the freed space before the slot is
        // written to the save.
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].item == item)
            {
                if (items[i].amount > 1)
                {
                    if (uiOpen)
                    {
                        inventoryScript.UseItem(items[i].item.itemID);
                    }
                    items[i].amount--;
                    HasSpace();
                    GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].itemID = items[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].quantity = items[i].amount;
                    GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].metaData = items[i].metaData;
                    return true;
                }
                else
                {
                    if (uiOpen)
                    {
                        inventoryScript.UseItem(items[i].item.itemID);
                    }
                    items[i] = new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(),-1,-1);
                    items[i].item.itemID = -1;
                    
                    HasSpace();

                    GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].itemID = items[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].quantity = items[i].amount;
                    GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].metaData = items[i].metaData;
                    return true;
                }
            }
        }
        return false;
    }

   /*
    * This is used to add a way to get items from the container for another structure
    */
    public void AddOutput(IItemPuller itemPuller, FacingDirect facingDirect)
    {
        itemPullers.Add(facingDirect, itemPuller);
    }

    public void RemoveOutput(FacingDirect facingDirect)
    {
        itemPullers.Remove(facingDirect);
    }

    public List<ItemAndAmount> GetItems()
    {
        // Returns the live list, so changes made through it skip the save writes and neighbour
        // notifications that the other methods perform.
        return items;
    }

    public bool IsFullWithItem(int ItemID)
    {
        // Returns false at the first empty slot, or at the first slot of this ID still below its
        // stackLimit. A stack of 10 with a limit of 10 therefore counts as full. With no such
        // slot, the container is full for that item.
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].item.itemID == -1)
            {
                return false;
            }
            if (items[i] == null)
            {
                return false;
            }
            if (items[i].item.itemID == ItemID && items[i].item.stackLimit > items[i].amount)
            {
                return false;
            }
           
        }
        return true;
    }


    #endregion

    #region IItemInput

    /*
    * This is used to add items to this container, this should be overwritten by the items that will use it for conversion
    */
    public virtual bool AddItem(ItemBase item, FacingDirect facingDirect)
    {

        // getStackSlot picks the target. -2 means no stack has room and no slot is empty, so the
        // item is refused. An index means an existing stack of this ID grows by one. -1 means the
        // item takes the first slot with itemID -1, with amount 1. Every slot is then written to
        // the save, the open UI gets the unit, and pullers are notified.
        bool addNew = false;
        int stackSlot = -1;

        stackSlot = getStackSlot(item.itemID);
       

        
        if (stackSlot == -2)
        {
            return false;
        }
        if (stackSlot != -1)
        {
            addNew = true;
        }


        if (addNew)
        {
            if (items[stackSlot].item.itemID == item.itemID)
            {
                items[stackSlot].amount += 1;
            }
        }
        else if(stackSlot != -1){
            if (items[stackSlot].item.itemID == -1)
            {
                items[stackSlot].item = item;
                items[stackSlot].amount = 1;
            }
            else if (items[stackSlot].item.itemID == item.itemID)
            {
                items[stackSlot].amount += 1;
            }
        }
        else
        {
            // Stores the passed ItemBase instance itself in the first slot whose itemID is -1, and
            // records that slot for the UI call below.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].item.itemID == -1)
                {
                    items[i].item = item;
                    items[i].amount = 1;
                    stackSlot = i;
                    break;

                }
               
            }

        }
        for (int i = 0; i < items.Count; i++)
        {
            GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].itemID = items[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].quantity = items[i].amount;
            GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].metaData = items[i].metaData;

        }
        // The open UI gets the unit in the chosen slot, with metadata -1.
        if (uiOpen)
        {
            inventoryScript.AddItem(item.itemID, stackSlot, -1);
        }


        ItemAddedToSelf();

        return true;
    }
    
     /*
      * uses up one item of the type specified
      */
    public void UseItem(int itemNumber)
    {
        // Works by item ID and touches only the first slot with that ID: a stack of 1 becomes a
        // fresh placeholder, and any other stack loses one. An ID of -1 skips the search. The open
        // UI is not updated here, and pushers are told of space even when nothing matched.
        if (itemNumber != -1)
        {
            for (int i = 0; i < items.Count; i++)
            {
                
                if(items[i].item.itemID == itemNumber)
                {
                    if (items[i].amount == 1)
                    {
                        items[i] = new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1, -1);
                        items[i].item.itemID = -1;
                    }
                    else
                    {
                        items[i].amount--;
                    }
                    GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].itemID = items[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].quantity = items[i].amount;
                    GameManager.instance.savedList.savableBlocks.containerDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].items[i].metaData = items[i].metaData;
                    break;
                }
            }
        }
        HasSpace();
    }

    /*
     * Checks to see if any items in the container have the same ID and room left, if so, return the slot where
     * the ItemID is, else, if there is an empty slot return -1, else return -2, to stop the AddItem
     * function.
     */    
    public int getStackSlot(int ItemID)
    {
        // A slot counts as empty when its itemID is -1 or its amount is -1. A slot of this ID
        // below its stackLimit becomes the candidate, and later matches overwrite earlier ones.
        // With slots [ID 4 ×3, empty, ID 4 ×2] and a limit of 5 the result is 2. A stack with room
        // always wins over an empty slot.
        int stack = -1;
        bool empty = false;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].item.itemID == -1)
            {
                empty = true;
            }
            else if(items[i].amount == -1)
            {
                empty = true;
            }
            else if (items[i].item.itemID == ItemID && items[i].item.stackLimit > items[i].amount)
            {
                stack = i;
            }
        }
        if(stack != -1)
        {
            return stack;
        }
        else if(empty)
        {
            return -1;
        }
        else
        {
            return -2;
        }
    }
    #endregion

    /*
     * A function inside the container that calls all the items linked and sends out the output of this container.
     */
    public void ItemAddedToSelf()
    {
        // Each puller is told the direction it was registered under. ItemAdded must not add or
        // remove outputs, since changing the dictionary during this foreach throws.
        foreach (KeyValuePair<FacingDirect, IItemPuller> kvp in itemPullers)
        {
            if (kvp.Value != null)
            {
                kvp.Value.ItemAdded(kvp.Key);
            }

        }
    }

    /*
     * Tells all linked pushers that space has been freed.
     */
    public void HasSpace()
    {
        // SpaceAdded must not add or remove pushers, since changing the list during this foreach
        // throws.
        foreach (IItemPusher pusher in itemPushers)
        {
            pusher.SpaceAdded();
        }
    }
    /*
    * Adds a pusher that is told when space is freed
    */
    public void AddPusher(IItemPusher itemPusher)
    {
        if(!itemPushers.Contains(itemPusher))
        {
            itemPushers.Add(itemPusher);
        }
       
    }
    public void RemovePusher(IItemPusher itemPusher)
    {
        itemPushers.Remove(itemPusher);
    }

   
    #region Tiling

    /// <summary>
    /// Empty hook for subclasses; UpdateNeighbours calls it on this container before touching
    /// neighbours.
    /// </summary>
    public virtual void UpdateSelf()
    {
        
    }
    public void UpdateNeighbours()
    {
        UpdateSelf();
        // Each tileable neighbour gets UpdateSelf once for every matching pair of tile types, so a
        // neighbour sharing two types with this container is updated twice.
        List <GameObject> neighbours = new List<GameObject>();
       neighbours.AddRange( WorldManager.instance.GetNeighbourObjects(transform.position, this.gameObject.layer));
        for (int i = 0; i < neighbours.Count; i++)
        {
            ITile tile = neighbours[i].GetComponent<ITile>();
           if(tile != null)
            {
                if(tile.IsTileable()){
                    
                    
                foreach (TileType type in containerBase.tileTypes)
                    {
                        foreach(TileType neighType in tile.GetTileType())
                        {
                            if(type == neighType)
                            {
                                tile.UpdateSelf();
                            }
                        }
                    }
                }
            }
        }
    }

    public List<TileType> GetTileType()
    {
        return containerBase.tileTypes;
        
    }

    /// <summary>
    /// Always false, so another Container's UpdateNeighbours never calls UpdateSelf on this one.
    /// </summary>
    public bool IsTileable()
    {
        return false;
    }
    #endregion
}
