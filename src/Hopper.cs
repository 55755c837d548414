/*
 * Moves items between blocks: it pulls from the block directly above into its own storage and
 * pushes stored items into a target cell chosen by its facing direction. Pulling runs on a
 * repeating PullOnTick and pushing on UpdateOnTick, and each restarts the other: a pull tick calls
 * StartTicking, and a successful push calls StartPulling to refill. The facing direction is saved
 * per layer and position, and Setup and SetupInputs move the push target and its "Added" event
 * listener whenever the direction changes. Other pullers can register through AddOutput and are
 * woken whenever items arrive here.
 */
using System.Collections.Generic;
using UnityEngine;


public class Hopper : BaseItemTransfer, IInteractable, IItemPuller, IIntemOutput
{
    /// <summary>
    /// Cell and layer the hopper pushes into, both set by SetFacingDirection.
    /// </summary>
    private Vector2 checkPos;
    /// <summary>
    /// The previous push target is kept so that Setup and onDeactivate can stop listening on the
    /// event key built from it.
    /// </summary>
    private Vector2 lastCheckPos;
    private int checkLayer = (int)LayerTypes.FRONT_BLOCK;
    private int lastCheckLayer;
    private FacingDirect facingDirect;

    /// <summary>
    /// Pullers registered to take items from this hopper, keyed by the direction each gave to
    /// AddOutput.
    /// </summary>
    private Dictionary<FacingDirect, IItemPuller> itemPullers = new Dictionary<FacingDirect, IItemPuller>();



    /// <summary>
    /// Guards StartPulling so that only one repeating PullOnTick invoke exists at a time.
    /// </summary>
    private bool isPullTicking;
    /// <summary>
    /// The block above that this hopper pulls from and is registered with as a puller.
    /// </summary>
    private IIntemOutput output;
    /// <summary>
    /// The block in the push target cell that this hopper is registered with as a pusher.
    /// </summary>
    private IItemInput input;

    public override void Init(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        base.Init(itemTransferBase, playerController);
        // The entry is created with the current facingDirect, then overwritten by
        // SetFacingDirection once the direction toward the player is chosen.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, facingDirect);

        InitialFacingDirection();

        SetupBlockAtPullLocation();

        // The key is the layer number, the position above as a Vector3 string, and "Added", so
        // placing a block above later runs SetupBlockAtPullLocation; onDeactivate stops listening
        // with the same key.
        EventManager.StartListening(gameObject.layer.ToString() + (transform.position + new Vector3(0f, 1f)).ToString() + "Added", SetupBlockAtPullLocation);
    }
    public override void InitFromFile(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        base.InitFromFile(itemTransferBase, playerController);
        // The saved direction is read after base.InitFromFile; InitialFacingDirection is not used
        // on load.
        facingDirect = GameManager.instance.LoadGame().savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        SetFacingDirection();

        SetupBlockAtPullLocation();

        EventManager.StartListening(gameObject.layer.ToString() + (transform.position + new Vector3(0f, 1f)).ToString() + "Added", SetupBlockAtPullLocation);
    }

    private void SetupBlockAtPullLocation()
    {
        // Only the cell directly above, on the same layer, is ever pulled from.
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(0f, 1f), gameObject.layer))
        {
            // Unregisters from the previous output before replacing it; the hopper always
            // registers under FacingDirect.NULL, so that is the key it removes.
            if (output != null)
            {
                output.RemoveOutput(FacingDirect.NULL);
            }

            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0f, 1f), this.gameObject.layer);
            output = blockAtPullLocation.GetComponent<IIntemOutput>();

            // If the new block has no IIntemOutput, output becomes null and PullOnTick stops
            // itself on its next run.
            if (output != null)
            {
                output.AddOutput(this, FacingDirect.NULL);
                StartPulling();
            }
        }
    }

    private void StartPulling()
    {
        // InvokeRepeating runs PullOnTick at once and then every tickRate seconds; the flag stops
        // repeated calls from stacking extra invokes.
        if (!isPullTicking)
        {
            isPullTicking = true;
            InvokeRepeating("PullOnTick", 0f, tickRate);
        }
    }

    private void InitialFacingDirection()
    {
        // Faces toward the player along whichever axis is farther; e.g. hopper at (0,0), player at
        // (3,5): x gives RIGHT with distance 3, then 5 > 3 gives UP. A tie keeps the horizontal
        // direction because the vertical test is strict.
        Vector3 playerPos = playerController.transform.position;
        float distance = 0f;

        if (transform.position.x < playerPos.x)
        {
            facingDirect = FacingDirect.RIGHT;
            distance = playerPos.x - transform.position.x;
        }
        else
        {
            facingDirect = FacingDirect.LEFT;
            distance = transform.position.x - playerPos.x;
        }

        if (transform.position.y < playerPos.y)
        {
            if (playerPos.y - transform.position.y > distance)
            {
                facingDirect = FacingDirect.UP;
                distance = playerPos.y - transform.position.y;
            }
        }
        else
        {
            if (transform.position.y - playerPos.y > distance)
            {
                facingDirect = FacingDirect.DOWN;
                distance = transform.position.y - playerPos.y;
            }
        }

        SetFacingDirection();
    }
    public override InventoryScript GetInventoryScript()
    {
        return inventoryScript;
    }
    public override GameObject GetUI()
    {
        return ui;
    }
    public bool Interact(ItemBase item)
    {
        // Item 134 rotates the hopper instead of opening its UI.
        if (item.itemID == 134)
        {
            // Rotation steps through the enum and wraps from BACK to DOWN; a step that lands on UP
            // takes one more step, so rotating never leaves the hopper facing UP.
            if (facingDirect == FacingDirect.BACK)
            {
                facingDirect = FacingDirect.DOWN;
            }
            else
            {
                facingDirect++;
            }

            if (facingDirect == FacingDirect.UP)
            {
                facingDirect++;
            }

            SetFacingDirection();
            return false;
        }
        else
        {
            ui = Instantiate(itemTransferBase.uiPrefab);
            ui.transform.SetParent(UIManager.uiHolder.transform, false);
            inventoryScript = ui.GetComponent<InventoryScript>();
            inventoryScript.SetupContainerInv(this, itemTransferBase.storageSlots, playerController);

            // The new UI starts empty, so each stored stack is replayed one unit at a time into
            // its matching slot index, carrying its metadata.
            for (int j = 0; j < storedItems.Count; j++)
            {
                if (storedItems[j].item.itemID != -1)
                {
                    for (int i = 0; i < storedItems[j].amount; i++)
                    {
                        inventoryScript.AddItem(storedItems[j].item.itemID, j, storedItems[j].metaData);
                    }
                }
            }

            playerController.OpenAltInventory(this);
            // While uiOpen is set, pushes and takes also decrement the UI copy; UiClosed clears
            // it.
            uiOpen = true;
            return false;
        }
    }

    private void SetFacingDirection()
    {
        float angle = 0f;
        Vector3 checkLoc = transform.position;
        int layer = gameObject.layer;
        float yRotation = 0f;

        // LEFT reuses the RIGHT sprite mirrored by a 180 degree y rotation. UP and DOWN both
        // target the cell below. BACK and FRONT target this same cell one layer up or down,
        // bounded by BACK_GROUND and BACK_BLOCK, and at the bound they keep the hopper's own
        // layer.
        switch (facingDirect)
        {
            case FacingDirect.LEFT:
                spriteRend.sprite = itemTransferBase.altSprites[3];
                yRotation = 180f;
                checkLoc += new Vector3(-1f, 0f);
                break;
            case FacingDirect.RIGHT:
                spriteRend.sprite = itemTransferBase.altSprites[3];
                checkLoc += new Vector3(1f, 0f);
                break;
            case FacingDirect.UP:
                spriteRend.sprite = itemTransferBase.altSprites[1];
                checkLoc += new Vector3(0f, -1f);
                break;
            case FacingDirect.DOWN:
                spriteRend.sprite = itemTransferBase.altSprites[1];
                checkLoc += new Vector3(0f, -1f);
                break;
            case FacingDirect.BACK:
                spriteRend.sprite = itemTransferBase.altSprites[0];
                if (gameObject.layer < (int)LayerTypes.BACK_GROUND)
                {
                    layer++;
                }
                break;
            case FacingDirect.FRONT:
                spriteRend.sprite = itemTransferBase.altSprites[2];
                if (gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                {
                    layer--;
                }
                break;

            default:
                spriteRend.sprite = itemTransferBase.itemSprite;
                break;
        }

        transform.rotation = Quaternion.Euler(0f, yRotation, angle);
        // Child 0 is reset to identity so that it is not mirrored or rotated along with the
        // hopper.
        transform.GetChild(0).rotation = Quaternion.identity;

        // Every direction change is written to the saved entry, whether it comes from placing,
        // loading or rotating.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = facingDirect;

        checkPos = checkLoc;
        checkLayer = layer;
        // Setup moves the pusher registration and the "Added" listener to the new target.
        Setup();
    }

    public override void UiClosed()
    {
        uiOpen = false;
    }
    public override void UpdateSelf()
    {
    }

    protected virtual void PullOnTick()
    {
        if (output == null)
        {
            CancelInvoke("PullOnTick");
            isPullTicking = false;
            return;
        }
        if (output.IsEmpty())
        {
            CancelInvoke("PullOnTick");
            isPullTicking = false;
            return;
        }

        // The output's items are read once per tick as a snapshot; each round takes the first real
        // item this hopper still has room for.
        List<ItemAndAmount> pullItems = new List<ItemAndAmount>();
        pullItems.AddRange(output.GetItems());

        int numSent = 0;
        bool foundItem = true;

        while (numSent < transferRate && foundItem)
        {
            foundItem = false;
            // numSent is incremented before each attempt, so it counts rounds; with transferRate
            // 3, at most three items are taken per tick.
            numSent++;
            for (int i = 0; i < pullItems.Count; i++)
            {
                if (pullItems[i].item.itemID != -1 && !IsFullWithItem(pullItems[i].item.itemID))
                {
                    if (output.TakeItem(pullItems[i].item))
                    {
                        foundItem = true;
                        // The item is recorded as entering from UP, the side the output lies on.
                        AddItem(pullItems[i].item, FacingDirect.UP);
                        break;
                    }
                }
            }

            if (!foundItem)
            {
                CancelInvoke("PullOnTick");
                isPullTicking = false;
            }
        }

        // Pushing is started after every pull tick so that pulled items move on.
        StartTicking();
    }
    public void ItemAdded(FacingDirect facingDirect)
    {
        // Called by the output above when it gains an item, which restarts pulling.
        StartPulling();
    }
    protected override void UpdateOnTick()
    {
        if (IsEmpty())
        {
            CancelInvoke("UpdateOnTick");
            ticking = false;
            return;
        }

        bool didChange = false;
        // If the target cell is empty or holds no IItemInput, nothing is sent and ticking is not
        // cancelled here.
        if (WorldManager.instance.CheckSpaceOccupied(checkPos, checkLayer))
        {
            GameObject target = WorldManager.instance.GetObjectFromPosition(checkPos, checkLayer);
            // This local input is looked up fresh on each tick and shadows the field set by
            // SetupInputs.
            IItemInput input = target.GetComponent<IItemInput>();

            if (input != null)
            {
                int numSent = 0;
                bool foundItem = true;

                while (numSent < transferRate && foundItem)
                {
                    foundItem = false;

                    for (int i = 0; i < storedItems.Count; i++)
                    {
                        if (storedItems[i].item.itemID != -1 && !input.IsFullWithItem(storedItems[i].item.itemID))
                        {
                            // The receiver is told the item enters from the side opposite this
                            // hopper's facing.
                            if (input.AddItem(storedItems[i].item, Utilities.InverseFacingDirection(facingDirect)))
                            {
                                foundItem = true;
                                didChange = true;
                                numSent++;
                                if (uiOpen)
                                {
                                    inventoryScript.UseItem(storedItems[i].item.itemID);
                                }
                                UseItem(storedItems[i].item.itemID);
                                break;
                            }
                        }
                    }

                    if (!foundItem)
                    {
                        CancelInvoke("UpdateOnTick");
                        ticking = false;
                    }
                    else
                    {
                        // Each successful push frees room, so pulling is restarted to refill it.
                        StartPulling();
                    }
                }
            }
        }

        // The saved slots are updated by index from storedItems, and only when something was sent.
        if (didChange)
        {
            for (int i = 0; i < storedItems.Count; i++)
            {
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
            }
        }
    }

    private void OnDisable()
    {
        // When shutdown is set, onDeactivate is skipped and the saved rotation and registrations
        // are left as they are.
        if (!shutdown)
        {
            onDeactivate();
        }
    }
    protected override void onDeactivate()
    {
        base.onDeactivate();

        // Undoes what Init, SetupBlockAtPullLocation and Setup registered: the saved rotation, the
        // puller entry above, the pusher entry at the target, and both listeners. The second
        // listener is found through the lastCheck values, which Setup keeps equal to the current
        // target.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);

        if (output != null)
        {
            output.RemoveOutput(FacingDirect.NULL);
        }

        if (input != null)
        {
            input.RemovePusher(this);
        }
        EventManager.StopListening(gameObject.layer.ToString() + (transform.position + new Vector3(0f, 1f)).ToString() + "Added", SetupBlockAtPullLocation);
        EventManager.StopListening(lastCheckLayer + ((Vector3)lastCheckPos).ToString() + "Added", SetupInputs);
    }

    /// <summary>
    /// returns false if item wasn't found and didn't remove
    /// </summary>
    public bool TakeItem(ItemBase item)
    {
        for (int i = 0; i < storedItems.Count; i++)
        {
            // Matches the same ItemBase object, not an equal itemID, so callers pass the item
            // object they got from GetItems.
            if (storedItems[i].item == item)
            {
                // A stack above 1 just loses one unit; e.g. amount 3 becomes 2 and the slot is
                // re-saved.
                if (storedItems[i].amount > 1)
                {
                    if (uiOpen)
                    {
                        inventoryScript.UseItem(storedItems[i].item.itemID);
                    }
                    storedItems[i].amount--;

                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
                    return true;
                }
                else
                {
                    if (uiOpen)
                    {
                        inventoryScript.UseItem(storedItems[i].item.itemID);
                    }
                    // At amount 1 the slot is reset to a blank placeholder with itemID -1, amount
                    // -1, metadata -1 and source NULL.
                    storedItems[i] = new ItemAmountDirection(ScriptableObject.CreateInstance<ItemBase>(), -1, -1f, FacingDirect.NULL);
                    storedItems[i].item.itemID = -1;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
                    return true;
                }
            }
        }
        return false;
    }

    public void AddOutput(IItemPuller itemPuller, FacingDirect facingDirect)
    {
        // Dictionary.Add throws if a puller is already registered for that direction.
        itemPullers.Add(facingDirect, itemPuller);
    }
    public void RemoveOutput(FacingDirect facingDirect)
    {
        // Removing a direction with no registered puller does nothing.
        itemPullers.Remove(facingDirect);
    }
    public override bool AddItem(ItemBase item, FacingDirect sourceDirect)
    {
        // A pulled or pushed item wakes the pullers.
        if (!base.AddItem(item, sourceDirect))
        {
            return false;
        }
        ItemAddedToSelf();
        return true;
    }
    public void ItemAddedToSelf()
    {
        // Each registered puller is told the side it registered under, so it restarts pulling.
        foreach (KeyValuePair<FacingDirect, IItemPuller> kvp in itemPullers)
        {
            if (kvp.Value != null)
            {
                kvp.Value.ItemAdded(kvp.Key);
            }
        }
    }

    public List<ItemAndAmount> GetItems()
    {
        // Every slot is copied, including blank ones with itemID -1, which callers such as
        // PullOnTick skip.
        List<ItemAndAmount> items = new List<ItemAndAmount>();

        foreach (ItemAmountDirection pair in storedItems)
        {
            items.Add(new ItemAndAmount(pair.item, pair.amount, pair.metaData));
        }

        return items;
    }
    public override void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        base.ItemsUpdated(InventoryItems, itemDatas);
        // What the player puts in wakes the pullers, as an added item does.
        ItemAddedToSelf();
    }

    protected override void Setup()
    {
        // The old target's listener is removed before the new one is added, so after a rotation
        // only the current target's "Added" event re-runs SetupInputs.
        EventManager.StopListening(lastCheckLayer + ((Vector3)lastCheckPos).ToString() + "Added", SetupInputs);

        SetupInputs();

        // Same key format as the pull listener: layer number, Vector3 string, then "Added".
        string eventKey = checkLayer + ((Vector3)checkPos).ToString() + "Added";
        EventManager.StartListening(eventKey, SetupInputs);

        lastCheckPos = checkPos;
        lastCheckLayer = checkLayer;
    }
    protected override void SetupInputs()
    {
        // Deregisters from the previous input first, so a retargeted hopper does not stay a pusher
        // of the old block.
        if (input != null)
        {
            input.RemovePusher(this);
        }

        if (WorldManager.instance.CheckSpaceOccupied(checkPos, checkLayer))
        {
            GameObject target = WorldManager.instance.GetObjectFromPosition(checkPos, checkLayer);
            input = target.GetComponent<IItemInput>();

            if (input != null)
            {
                input.AddPusher(this);
                // Ticking starts as soon as a receiver is found, so stored items begin moving.
                StartTicking();
            }
        }
    }
}
