/*
 * Runs a grid block that holds items in a fixed set of slots, accepts items pushed in by other
 * blocks, and pushes its own items into neighbouring blocks that take items. Init or InitFromFile
 * must run first: they read the rates from the ItemTransferBase, create or restore the slots,
 * subscribe to neighbour-placement events and retile the block. A repeating tick, started by
 * StartTicking, hands items to neighbours through their AddItem. It is cancelled when the block is
 * empty or when nothing could be moved. When a receiver of this class gives an item away, its
 * UseItem and HasSpace call SpaceAdded here, which restarts a stopped tick. Each change to the
 * slots is copied into the saved-game entry for this block's layer and position, which Init
 * creates and onDeactivate removes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BaseItemTransfer : MonoBehaviour, IItemInput, ITile, IAltUI, IItemPusher
{
    /// <summary>
    /// Upper bound on the number of items moved in one tick; each successful hand-over counts as
    /// one.
    /// </summary>
    protected int transferRate;
    /// <summary>
    /// These defaults are overwritten by Init and InitFromFile before tickRate is drawn from them.
    /// </summary>
    private float minTickTime = 1f;
    private float maxTickTime = 1.5f;

    /// <summary>
    /// Set by OnApplicationQuit so that OnDisable during quitting neither drops the items nor
    /// deletes the saved entry.
    /// </summary>
    protected bool shutdown = false;

    [SerializeField]
    protected List<ItemAmountDirection> storedItems = new List<ItemAmountDirection>();
    /// <summary>
    /// Refilled at the start of every tick; SetupInputs and UpdateSelf declare locals with the same
    /// name and do not touch this field.
    /// </summary>
    protected List<ObjectAndDirection> neighbourObjects = new List<ObjectAndDirection>();

    protected string tileKey = string.Empty;

    /// <summary>
    /// Neighbours this block has registered with as a pusher, so onDeactivate can deregister from
    /// them.
    /// </summary>
    protected List<IItemInput> itemInputs = new List<IItemInput>();
    /// <summary>
    /// Blocks that push into this one; HasSpace notifies them when a slot frees up.
    /// </summary>
    private List<IItemPusher> itemPushers = new List<IItemPusher>();

    protected SpriteRenderer spriteRend;

    protected PlayerController playerController;

    protected IItemInput inputTest;

    protected ItemTransferBase itemTransferBase;

    /// <summary>
    /// Guards StartTicking so only one InvokeRepeating of UpdateOnTick is ever active.
    /// </summary>
    protected bool ticking;
    protected InventoryScript inventoryScript;
    protected GameObject ui;
    /// <summary>
    /// While true, transfers are mirrored into inventoryScript so an open window stays in step with
    /// the slots.
    /// </summary>
    protected bool uiOpen = false;
    protected float tickRate;
    /// <summary>
    /// Sets up a newly placed block. The tick interval is drawn once per block from [TickTime,
    /// TickTime + 0.5), so neighbouring blocks do not all tick on the same frame; for example,
    /// TickTime 1 gives a value between 1 and 1.5 seconds.
    /// </summary>
    public virtual void Init(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        this.playerController = playerController;
        this.itemTransferBase = itemTransferBase;
        transferRate = itemTransferBase.transferRate;

        minTickTime = itemTransferBase.TickTime;
        maxTickTime = itemTransferBase.TickTime + 0.5F;

        tickRate = UnityEngine.Random.Range(minTickTime, maxTickTime);
        // Creates this block's save entry; all later writes to the saved slots look it up by the
        // same layer offset and position key.
        GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableItemTransfer(itemTransferBase.storageSlots));

        spriteRend = gameObject.GetComponent<SpriteRenderer>();

        Setup();

        UpdateNeighbours();
        // Every slot starts as a fresh ItemBase instance with itemID -1, the marker that IsEmpty,
        // IsFull and getStackSlot test for.
        for (int i = 0; i < itemTransferBase.storageSlots; i++)
        {
            storedItems.Add(new ItemAmountDirection(ScriptableObject.CreateInstance<ItemBase>(), -1, -1, FacingDirect.NULL));
            storedItems[i].item.itemID = -1;
        }
    }

    /// <summary>
    /// Rebuilds a block from a loaded save. Unlike Init it adds no save entry, and the slot count
    /// comes from the saved entry rather than from storageSlots.
    /// </summary>
    public virtual void InitFromFile(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        this.playerController = playerController;
        this.itemTransferBase = itemTransferBase;
        transferRate = itemTransferBase.transferRate;

        minTickTime = itemTransferBase.TickTime;
        maxTickTime = itemTransferBase.TickTime + 0.5F;

        tickRate = UnityEngine.Random.Range(minTickTime, maxTickTime);

        Setup();

        spriteRend = gameObject.GetComponent<SpriteRenderer>();

        UpdateNeighbours();
        for (int i = 0; i < GameManager.instance.LoadGame().savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems.Count; i++)
        {
            // A saved itemID of -1 becomes a placeholder slot; any other ID is resolved back to
            // its ItemBase through DataManager, with quantity, metadata and the recorded source
            // direction restored.
            if (GameManager.instance.LoadGame().savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID != -1)
            {
                storedItems.Add(new ItemAmountDirection(DataManager.instance.GetItemByID(GameManager.instance.LoadGame().savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID), GameManager.instance.LoadGame().savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity, GameManager.instance.LoadGame().savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData, GameManager.instance.LoadGame().savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].facingDirect));
            }
            else
            {
                storedItems.Add(new ItemAmountDirection(ScriptableObject.CreateInstance<ItemBase>(), -1, -1, FacingDirect.NULL));
                storedItems[i].item.itemID = -1;
            }
        }
    }

    /// <summary>
    /// Scans the neighbours once now, then rescans whenever a block is added on one of the four
    /// sides in the same layer or in the same cell on an adjacent layer.
    /// </summary>
    protected virtual void Setup()
    {
        SetupInputs();

        EventManager.StartListening(gameObject.layer.ToString() + (transform.position + new Vector3(0, 1)) + "Added", SetupInputs);
        EventManager.StartListening(gameObject.layer.ToString() + (transform.position + new Vector3(0, -1)) + "Added", SetupInputs);
        EventManager.StartListening(gameObject.layer.ToString() + (transform.position + new Vector3(-1, 0)) + "Added", SetupInputs);
        EventManager.StartListening(gameObject.layer.ToString() + (transform.position + new Vector3(1, 0)) + "Added", SetupInputs);

        // The layers in front and behind are watched too, where they exist (layers 25 to 29).
        if (gameObject.layer > (int)LayerTypes.BACK_BLOCK)
        {
            EventManager.StartListening((gameObject.layer - 1).ToString() + (transform.position + new Vector3(0, 0)) + "Added", SetupInputs);
        }
        if (gameObject.layer < (int)LayerTypes.BACK_GROUND)
        {
            EventManager.StartListening((gameObject.layer + 1).ToString() + (transform.position + new Vector3(0, 0)) + "Added", SetupInputs);
        }
    }

    /// <summary>
    /// Each new neighbour that accepts items is told this block is one of its pushers and is
    /// remembered. The Contains check keeps a rescan from registering the same neighbour twice.
    /// </summary>
    protected virtual void SetupInputs()
    {
        List<GameObject> neighbourObjects = WorldManager.instance.GetNeighbourObjects3D(transform.position, gameObject.layer);

        for (int i = 0; i < neighbourObjects.Count; i++)
        {
            IItemInput itemInput = neighbourObjects[i].gameObject.GetComponent<IItemInput>();
            if (!itemInputs.Contains(itemInput) && itemInput != null)
            {
                itemInput.AddPusher(this);
                itemInputs.Add(itemInput);
            }
        }
        // Ticking starts only when there is somewhere to push to.
        if (itemInputs.Count > 0)
        {
            StartTicking();
        }
    }

    /// <summary>
    /// InvokeRepeating waits tickRate seconds before the first call and then repeats every tickRate
    /// seconds.
    /// </summary>
    protected virtual void StartTicking()
    {
        if (!ticking)
        {
            ticking = true;
            InvokeRepeating("UpdateOnTick", tickRate, tickRate);
        }
    }

    /// <summary>
    /// Moves up to transferRate items per tick. Each pass walks the neighbours in order and hands
    /// over at most one item, then starts again from the first neighbour, so earlier neighbours in
    /// the list are served first.
    /// </summary>
    protected virtual void UpdateOnTick()
    {
        // An empty block stops ticking; AddItem, ItemsUpdated or SpaceAdded start it again.
        if (IsEmpty())
        {
            CancelInvoke("UpdateOnTick");
            ticking = false;
            return;
        }

        bool didChange = false;
        neighbourObjects.Clear();
        neighbourObjects.AddRange(WorldManager.instance.GetNeighbourObjects3DWithDirection(transform.position, gameObject.layer));

        int counter = 0;

        bool transfred = true;
        // Example with transferRate 3 and one neighbour: if that neighbour takes two items and
        // refuses the third, passes 1 and 2 move one item each and pass 3 leaves transfred false,
        // which ends the loop and stops the tick.
        while (counter < transferRate && transfred)
        {
            transfred = false;
            for (int i = 0; i < neighbourObjects.Count; i++)
            {
                bool addedItem = false;

                inputTest = neighbourObjects[i].obj.GetComponent<IItemInput>();

                if (inputTest != null)
                {
                    for (int j = 0; j < storedItems.Count; j++)
                    {
                        // An item is not sent back toward the side it last arrived from, so two
                        // blocks do not pass the same item back and forth.
                        if (storedItems[j].item.itemID != -1 && !inputTest.IsFullWithItem(storedItems[j].item.itemID) && neighbourObjects[i].direct != storedItems[j].sourceDirection)
                        {
                            // The receiver is given the opposite direction, because from its side
                            // the item arrives from the face that points back at this block.
                            if (inputTest.AddItem(storedItems[j].item, Utilities.InverseFacingDirection(neighbourObjects[i].direct)))
                            {
                                if (uiOpen)
                                {
                                    inventoryScript.UseItem(storedItems[j].item.itemID);
                                }
                                addedItem = true;
                                transfred = true;
                                counter++;
                                // The local slot is decremented only after the receiver accepted
                                // the item, so a refused item stays here.
                                UseItem(storedItems[j].item.itemID);
                                didChange = true;
                                break;
                            }

                        }
                    }
                    // Leaves the neighbour loop after a single hand-over so the next pass starts
                    // from the first neighbour again.
                    if (addedItem)
                    {
                        break;
                    }
                }

            }
        }

        // A pass that moved nothing means every neighbour is full or unsuitable; the tick stops
        // until something calls StartTicking.
        if (!transfred)
        {
            CancelInvoke("UpdateOnTick");
            ticking = false;
        }

        if (didChange)
        {
            // Copies ID, quantity and metadata per slot into the save entry, which must have at
            // least as many slots as storedItems. The source direction is not copied here.
            for (int i = 0; i < storedItems.Count; i++)
            {
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
            }
        }
    }

    /// <summary>
    /// For tileable blocks, builds a key from the same-layer neighbours that share a tile type.
    /// Letters are appended in the fixed order N, W, E, S by the four separate loops, whatever
    /// order the neighbours are listed in. That order yields exactly the sixteen keys the switch
    /// handles.
    /// </summary>
    public virtual void UpdateSelf()
    {
        if (itemTransferBase.tileable)
        {
            string tileKey = string.Empty;

            List<GameObject> neighbourObjects = new List<GameObject>();
            neighbourObjects.AddRange(WorldManager.instance.GetNeighbourObjects(transform.position, gameObject.layer));

            List<GameObject> foundNeighbours = new List<GameObject>();

            for (int i = 0; i < neighbourObjects.Count; i++)
            {
                ITile tile = neighbourObjects[i].GetComponent<ITile>();
                if (tile != null)
                {
                    foreach (TileType type in itemTransferBase.tileTypes)
                    {
                        foreach (TileType tileType in tile.GetTileType())
                        {
                            // A neighbour sharing several tile types with this block is added
                            // once, so the direction loops below append its letter once.
                            if (type == tileType && !foundNeighbours.Contains(neighbourObjects[i].gameObject))
                            {
                                foundNeighbours.Add(neighbourObjects[i].gameObject);
                            }
                        }
                    }
                }
            }

            foreach (GameObject obj in foundNeighbours)
            {
                if (obj.transform.position == transform.position + new Vector3(0, 1))
                {
                    tileKey += "N";
                }
            }
            foreach (GameObject obj in foundNeighbours)
            {
                if (obj.transform.position == transform.position + new Vector3(-1, 0))
                {
                    tileKey += "W";
                }
            }
            foreach (GameObject obj in foundNeighbours)
            {
                if (obj.transform.position == transform.position + new Vector3(1, 0))
                {
                    tileKey += "E";
                }
            }
            foreach (GameObject obj in foundNeighbours)
            {
                if (obj.transform.position == transform.position + new Vector3(0, -1))
                {
                    tileKey += "S";
                }
            }

            Sprite sprite = null;
            int rotation = 0;

            if (tileKey != null)
            {
                // altSprites index 0 to 5 is the number of connected sides, with 2 split into
                // straight (2) and corner (3). Example: neighbours to the west and south give
                // "WS", which selects the corner sprite rotated 90 degrees.
                switch (tileKey)
                {
                    case (""):
                        sprite = itemTransferBase.altSprites[0];
                        break;
                    case ("N"):
                        sprite = itemTransferBase.altSprites[1];
                        break;
                    case ("S"):
                        sprite = itemTransferBase.altSprites[1];
                        rotation = 180;
                        break;
                    case ("W"):
                        sprite = itemTransferBase.altSprites[1];
                        rotation = 90;
                        break;
                    case ("E"):
                        sprite = itemTransferBase.altSprites[1];
                        rotation = -90;
                        break;
                    case ("NS"):
                        sprite = itemTransferBase.altSprites[2];
                        break;
                    case ("WE"):
                        sprite = itemTransferBase.altSprites[2];
                        rotation = 90;
                        break;
                    case ("NW"):
                        sprite = itemTransferBase.altSprites[3];
                        break;
                    case ("NE"):
                        sprite = itemTransferBase.altSprites[3];
                        rotation = -90;
                        break;
                    case ("WS"):
                        sprite = itemTransferBase.altSprites[3];
                        rotation = 90;
                        break;
                    case ("ES"):
                        sprite = itemTransferBase.altSprites[3];
                        rotation = 180;
                        break;
                    case ("NWE"):
                        sprite = itemTransferBase.altSprites[4];
                        break;
                    case ("NWS"):
                        sprite = itemTransferBase.altSprites[4];
                        rotation = 90;
                        break;
                    case ("NES"):
                        sprite = itemTransferBase.altSprites[4];
                        rotation = -90;
                        break;
                    case ("WES"):
                        sprite = itemTransferBase.altSprites[4];
                        rotation = 180;
                        break;
                    case ("NWES"):
                        sprite = itemTransferBase.altSprites[5];
                        break;
                }
            }

            this.tileKey = tileKey;

            spriteRend.sprite = sprite;
            // The collider is replaced so that it follows the newly chosen sprite and rotation.
            Destroy(GetComponent<PolygonCollider2D>());
            gameObject.AddComponent<PolygonCollider2D>();

            transform.rotation = Quaternion.Euler(0, 0, rotation);
            // Keeps the first child upright while the block itself rotates.
            transform.GetChild(0).rotation = Quaternion.identity;
            // Subclass hook that runs after the final rotation is applied.
            SetFacingDirection();
        }
    }

    /// <summary>
    /// Empty by default; subclasses override it to react to the orientation chosen by UpdateSelf.
    /// </summary>
    protected virtual void SetFacingDirection()
    {
    }

    /// <summary>
    /// Retiles this block, then asks each tileable neighbour that shares a tile type to retile, so
    /// that both sides of a new connection update. A neighbour matching on several type pairs is
    /// told once per matching pair.
    /// </summary>
    public void UpdateNeighbours()
    {
        UpdateSelf();

        List<GameObject> neighbourObjects = new List<GameObject>();
        neighbourObjects.AddRange(WorldManager.instance.GetNeighbourObjects(transform.position, gameObject.layer));

        for (int i = 0; i < neighbourObjects.Count; i++)
        {
            ITile tile = neighbourObjects[i].GetComponent<ITile>();
            if (tile != null)
            {
                if (tile.IsTileable())
                {
                    foreach (TileType type in itemTransferBase.tileTypes)
                    {
                        foreach (TileType tileType in tile.GetTileType())
                        {
                            if (type == tileType)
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
        return itemTransferBase.tileTypes;
    }

    public bool IsTileable()
    {
        return itemTransferBase.tileable;
    }

    /// <summary>
    /// True when no slot holds the empty marker; with no slots at all it is also true.
    /// </summary>
    public bool IsFull()
    {
        for (int i = 0; i < storedItems.Count; i++)
        {
            if (storedItems[i].item.itemID == -1)
            {
                return false;
            }

        }
        return true;
    }
    /// <summary>
    /// False as soon as a slot is empty or holds this ID below its stackLimit; true only when every
    /// slot is occupied and none can take another of this ID.
    /// </summary>
    public bool IsFullWithItem(int ItemID)
    {
        for (int i = 0; i < storedItems.Count; i++)
        {
            if (storedItems[i].item.itemID == -1)
            {
                return false;
            }
            if (storedItems[i] == null)
            {
                return false;
            }
            if (storedItems[i].item.itemID == ItemID && storedItems[i].item.stackLimit > storedItems[i].amount)
            {
                return false;
            }

        }
        return true;
    }

    /// <summary>
    /// True when every slot holds the empty marker, and also when there are no slots.
    /// </summary>
    public bool IsEmpty()
    {
        for (int i = 0; i < storedItems.Count; i++)
        {
            if (storedItems[i].item.itemID != -1)
            {
                return false;
            }

        }
        return true;
    }

    /// <summary>
    /// Disabling the component outside of quitting counts as removal: items are dropped, links are
    /// undone, and the component is destroyed.
    /// </summary>
    void OnDisable()
    {
        if (!shutdown)
        {
            onDeactivate();

            Destroy(this);
        }
    }

    /// <summary>
    /// Takes one item from the first slot holding that ID; the last one resets the slot to the
    /// empty marker. The pushers are told there is space, as a container tells them.
    /// </summary>
    public virtual void UseItem(int itemNumber)
    {
        if (itemNumber != -1)
        {
            for (int i = 0; i < storedItems.Count; i++)
            {
                if (storedItems[i].item.itemID == itemNumber)
                {
                    // The last item replaces the slot with a new placeholder instead of leaving an
                    // amount of 0, because the rest of the class treats only itemID -1 as empty.
                    if (storedItems[i].amount == 1)
                    {
                        storedItems[i] = new ItemAmountDirection(ScriptableObject.CreateInstance<ItemBase>(), -1, -1, FacingDirect.NULL);
                        storedItems[i].item.itemID = -1;
                    }
                    else
                    {
                        storedItems[i].amount--;
                    }
                    break;
                }
            }
        }
        // Runs even when no slot matched, so pushers are notified on every call.
        HasSpace();
    }

    /// <summary>
    /// Tears down a removed block: each occupied slot becomes a world drop of its full amount, the
    /// save entry is deleted, and pusher registrations with the neighbours are withdrawn.
    /// </summary>
    protected virtual void onDeactivate()
    {
        for (int i = 0; i < storedItems.Count; i++)
        {
            if (storedItems[i].item.itemID != -1)
            {
                WorldManager.instance.SpawnDropObject(storedItems[i].item, storedItems[i].metaData, storedItems[i].amount, transform.position, gameObject.layer);
            }


        }

        GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);

        foreach (IItemInput itemInput in itemInputs)
        {
            itemInput.RemovePusher(this);
        }

        // Stops the listeners Setup started, so a block placed next to this cell later does not
        // call this one.
        EventManager.StopListening(gameObject.layer.ToString() + (transform.position + new Vector3(0, 1)) + "Added", SetupInputs);
        EventManager.StopListening(gameObject.layer.ToString() + (transform.position + new Vector3(0, -1)) + "Added", SetupInputs);
        EventManager.StopListening(gameObject.layer.ToString() + (transform.position + new Vector3(-1, 0)) + "Added", SetupInputs);
        EventManager.StopListening(gameObject.layer.ToString() + (transform.position + new Vector3(1, 0)) + "Added", SetupInputs);
        EventManager.StopListening((gameObject.layer - 1).ToString() + (transform.position + new Vector3(0, 0)) + "Added", SetupInputs);
        EventManager.StopListening((gameObject.layer + 1).ToString() + (transform.position + new Vector3(0, 0)) + "Added", SetupInputs);
    }

    void OnApplicationQuit()
    {
        shutdown = true;
    }

    /// <summary>
    /// Returns a slot index that can stack another of ItemID, -1 if there is no such slot but one
    /// is free, or -2 if every slot is taken. The loop does not break, so the last stackable slot
    /// wins. Example: with [A 5/10, A 3/10], asking for A returns 1; with [B full, empty], asking
    /// for A returns -1.
    /// </summary>
    public int getStackSlot(int ItemID)
    {
        int itemStackSlot = -1;
        bool emptySlot = false;
        for (int i = 0; i < storedItems.Count; i++)
        {
            if (storedItems[i].item.itemID == -1)
            {
                // A slot counts as free when either its ID or its amount holds the -1 marker.
                emptySlot = true;
            }
            else if (storedItems[i].amount == -1)
            {
                emptySlot = true;
            }
            else if (storedItems[i].item.itemID == ItemID && storedItems[i].item.stackLimit > storedItems[i].amount)
            {
                itemStackSlot = i;
            }
        }

        if (itemStackSlot != -1)
        {
            return itemStackSlot;
        }
        else if (emptySlot)
        {
            return -1;
        }
        else
        {
            return -2;
        }
    }

    /// <summary>
    /// Accepts exactly one item per call. It rejects the item only when getStackSlot reports -2,
    /// and otherwise returns true.
    /// </summary>
    public virtual bool AddItem(ItemBase item, FacingDirect sourceDirect)
    {
        bool sameItem = false;
        int slot = -1;

        slot = getStackSlot(item.itemID);
        if (slot == -2)
            return false;
        else if (slot != -1)
        {
            sameItem = true;
        }

        if (sameItem)
        {
            if (storedItems[slot].item.itemID == item.itemID)
            {
                storedItems[slot].amount += 1;
                // The stack records the side its latest item came from; UpdateOnTick uses this to
                // avoid pushing the stack back that way.
                storedItems[slot].sourceDirection = sourceDirect;
            }
        }
        else if (slot != -1)
        {
            if (storedItems[slot].item.itemID == -1)
            {
                storedItems[slot].item = item;
                storedItems[slot].amount = 1;
                storedItems[slot].sourceDirection = sourceDirect;
            }
            else if (storedItems[slot].item.itemID == item.itemID)
            {
                storedItems[slot].amount += 1;
                storedItems[slot].sourceDirection = sourceDirect;
            }
        }
        else
        {
            // Without a stackable slot, the item goes into the first slot whose ID is -1, and that
            // same ItemBase reference is stored.
            for (int i = 0; i < storedItems.Count; i++)
            {
                if (storedItems[i].item.itemID == -1)
                {
                    storedItems[i].item = item;
                    storedItems[i].amount = 1;
                    storedItems[i].sourceDirection = sourceDirect;
                    slot = i;
                    break;
                }
            }
        }

        // Unlike the copy in UpdateOnTick, this one also saves the source direction.
        for (int i = 0; i < storedItems.Count; i++)
        {
            GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
            GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
            GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].facingDirect = storedItems[i].sourceDirection;
        }
        if (uiOpen)
        {
            // The slot index is passed so that the open window shows the item in the same
            // position.
            inventoryScript.AddItem(item.itemID, slot, -1f);
        }
        // A newly received item may be forwardable, so the tick restarts if it had stopped.
        StartTicking();
        return true;
    }

    /// <summary>
    /// The default returns no inventory and no UI; subclasses with a window override these members.
    /// </summary>
    public virtual InventoryScript GetInventoryScript()
    {
        return null;
    }

    public virtual void UiClosed()
    {
    }

    public virtual GameObject GetUI()
    {
        return null;
    }

    /// <summary>
    /// Copies the window's contents back into the slots by index, so both lists must be at least as
    /// long as storedItems. A null ItemData sets amount and metadata to -1. The source direction is
    /// cleared in every slot, so after an edit any item may leave in any direction.
    /// </summary>
    public virtual void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        for (int i = 0; i < storedItems.Count; i++)
        {
            storedItems[i].item = InventoryItems[i];
            if (itemDatas[i] == null)
            {
                storedItems[i].amount = -1;
                storedItems[i].metaData = -1;
                storedItems[i].sourceDirection = FacingDirect.NULL;
            }
            else
            {
                storedItems[i].amount = itemDatas[i].Amount;
                storedItems[i].metaData = itemDatas[i].metaData;
                storedItems[i].sourceDirection = FacingDirect.NULL;
            }
        }

        for (int i = 0; i < storedItems.Count; i++)
        {
            GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
            GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
            GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].facingDirect = storedItems[i].sourceDirection;
        }
        StartTicking();
    }

    /// <summary>
    /// Called by a downstream block when it frees a slot, which restarts a tick that stopped
    /// because its targets were full.
    /// </summary>
    public void SpaceAdded()
    {
        StartTicking();
    }

    /// <summary>
    /// Tells each upstream pusher that this block may accept items again.
    /// </summary>
    public void HasSpace()
    {
        foreach (IItemPusher itemPusher in itemPushers)
        {
            itemPusher.SpaceAdded();
        }
    }

    /// <summary>
    /// Duplicates are ignored, so a repeated SetupInputs on the pusher's side cannot make it
    /// receive SpaceAdded twice.
    /// </summary>
    public void AddPusher(IItemPusher itemPusher)
    {
        if (!itemPushers.Contains(itemPusher))
        {
            itemPushers.Add(itemPusher);
        }
    }

    public void RemovePusher(IItemPusher itemPusher)
    {
        itemPushers.Remove(itemPusher);
    }
}
