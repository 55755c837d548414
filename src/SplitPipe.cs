/*
 * Pushes items held by this transfer block out to two neighbouring targets, alternating between
 * them. pipeConfig, which Interact with item ID 134 cycles from 0 to 3, picks the targets: left
 * and right, up and down, or the layers in front and behind; config 2 keeps both targets on the
 * pipe's own tile. SetFacingDirection turns the config into check positions and layers, saves it,
 * and calls Setup. Setup subscribes SetupInputs and SetupInputs2 to an "Added" event named after
 * each target tile, so they run again when that event fires; each registers the pipe as a pusher
 * on its target and starts ticking. UpdateOnTick moves up to transferRate items per tick, stops
 * ticking when nothing moves, and copies the stored items into the save data.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplitPipe : BaseItemTransfer, IInteractable
{
    //the position to check and add items to each tick
    private Vector2 checkPos;
    //the position to check and add items to each tick
    private Vector2 checkPos2;
    //the previous position in the case that this has changes
    private Vector2 lastCheckPos;
    //the previous position in the case that this has changes
    private Vector2 lastCheckPos2;
    //sees if the layer of a pipe has changed
    private int lastCheckLayer;
    //sees if the layer of a pipe has changed
    private int lastCheckLayer2;
    //the layer to check, sometimes the pipe is one block infront or behind. So alters
    private int checkLayer = (int)LayerTypes.FRONT_BLOCK;
    //the layer to check, sometimes the pipe is one block infront or behind. So alters
    private int checkLayer2 = (int)LayerTypes.FRONT_BLOCK;
    //the allows the pipe to send each entity to a different space
    private bool LastUsedWas1 = true;
    //stores the pipe configuration
    private int pipeConfig = 0;
    /// <summary>
    /// The item input found at the first target. The pipe registers itself as that input's pusher
    /// and removes the registration when the target changes or the pipe deactivates; input2 does
    /// the same for the second target.
    /// </summary>
    private IItemInput input;
    private IItemInput input2;
    //stores the input direction for checking, if space is available
    private FacingDirect inputDirection1;
    //stores the input direction for checking, if space is available
    private FacingDirect inputDirection2;
    /// <summary>
    /// Running counts of items sent to each side; they are used only in the debug log.
    /// </summary>
    private int usedOne = 0;
    private int usedTwo = 0;
    public override void Init(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        base.Init(itemTransferBase, playerController);
        // A new pipe saves config 0 at its position, and SetFacingDirection then overwrites that
        // value under the same key.
        GameManager.instance.savedList.savableBlocks.intBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, 0);
        SetFacingDirection();
    }
    public override void InitFromFile(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        base.InitFromFile(itemTransferBase, playerController);
        // The config is read from the save data returned by LoadGame and then applied.
        pipeConfig = GameManager.instance.LoadGame().savableBlocks.intBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        SetFacingDirection();
    }
    //Rotates through the different configurations
    public bool Interact(ItemBase item)
    {
        if (item.itemID == 134)
        {
            // The config cycles 0, 1, 2, 3 and then back to 0; any other item leaves it unchanged.
            if (pipeConfig == 3)
            {
                pipeConfig = 0;
            } else
            {
                pipeConfig += 1;
            }
            SetFacingDirection();
            return false;
        } else
        {
            return false;
        }
    }
    //Updates the attached objects
    protected override void UpdateOnTick()
    {
        // An empty pipe has nothing to push, so the repeating tick is cancelled until something
        // starts it again.
        if (IsEmpty())
        {
            CancelInvoke("UpdateOnTick");
            ticking = false;
            return;
        }
        bool didChange = false;
        int transferred = 0;
        bool foundItem = true;
        // Passes repeat until transferRate items have moved or a whole pass moves nothing. Example
        // with transferRate 1 and LastUsedWas1 true: side 2 gets the item, the flag flips to
        // false, and the next tick starts with side 1.
        while (transferred < transferRate && foundItem)
        {
            foundItem = false;
            // Up to two goes per pass, and LastUsedWas1 flips after each, so both sides get a turn
            // even when one side accepts nothing; a pass ends once transferRate items have moved.
            for (int transferedFrom = 0; transferedFrom < 2 && transferred < transferRate; transferedFrom ++)
            {
                // Side 1 is served when the flag is false, and side 2 when it is true.
                if (!LastUsedWas1)
                {
                    // A tile with no block, or a block with no IItemInput, skips this side without
                    // changing foundItem.
                    if (WorldManager.instance.CheckSpaceOccupied(checkPos, checkLayer))
                    {
                        IItemInput itemInput = WorldManager.instance.GetObjectFromPosition(checkPos, checkLayer).GetComponent<IItemInput>();
                        if (itemInput != null)
                        {
                            // Stored slots are tried in order. The first slot whose item ID is not
                            // -1 and that the target is not full of gets offered, and the break
                            // ends this side's go after one successful transfer.
                            for (int i = 0; i < storedItems.Count; i++)
                            {
                                if (storedItems[i].item.itemID != -1 && !itemInput.IsFullWithItem(storedItems[i].item.itemID))
                                {
                                    // The target is told the item comes in from the inverse of
                                    // inputDirection1.
                                    if (itemInput.AddItem(storedItems[i].item, Utilities.InverseFacingDirection(inputDirection1)))
                                    {
                                        foundItem = true;
                                        didChange = true;
                                        transferred++;
                                        usedOne++;
                                        Debug.Log("One Used: " + usedOne);
                                        // When the UI is open, the inventory script's copy is
                                        // reduced too, so the window stays in step with the stored
                                        // items.
                                        if (uiOpen)
                                        {
                                            inventoryScript.UseItem(storedItems[i].item.itemID);
                                        }
                                        UseItem(storedItems[i].item.itemID);
                                        break;
                                    }
                                }
                            }
                            // foundItem is shared by both sides, so this checks whether anything
                            // moved in this pass so far, not just on this side.
                            if (!foundItem)
                            {
                                CancelInvoke("UpdateOnTick");
                                ticking = false;
                            }
                        }
                    }
                } else
                {
                    if (WorldManager.instance.CheckSpaceOccupied(checkPos2, checkLayer2))
                    {
                        IItemInput itemInput2 = WorldManager.instance.GetObjectFromPosition(checkPos2, checkLayer2).GetComponent<IItemInput>();
                        if (itemInput2 != null)
                        {
                            for (int i = 0; i < storedItems.Count; i++)
                            {
                                if (storedItems[i].item.itemID != -1 && !itemInput2.IsFullWithItem(storedItems[i].item.itemID))
                                {
                                    if (itemInput2.AddItem(storedItems[i].item, Utilities.InverseFacingDirection(inputDirection2)))
                                    {
                                        foundItem = true;
                                        didChange = true;
                                        transferred++;
                                        usedTwo++;
                                        Debug.Log("Two Used: " + usedTwo);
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
                        }
                    }
                }
                // The flag flips after every go, including one that moved nothing, so the next go
                // tries the other side.
                LastUsedWas1 = !LastUsedWas1;
            }
        }
        // A side that took nothing cancelled the tick even when the other side then took an item;
        // while the last pass moved something, the tick goes on.
        if (foundItem)
        {
            StartTicking();
        }
        if (didChange)
        {
            // Saved slots are updated only when something moved. Each stored slot's ID, quantity
            // and metadata is copied to the slot with the same index in the save entry at this
            // position.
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
        // shutdown comes from the base class; when it is set, the save entry and the pusher
        // registrations are left in place.
        if (!shutdown)
        {
            onDeactivate();
        }
    }
    protected override void onDeactivate()
    {
        base.onDeactivate();
        GameManager.instance.savedList.savableBlocks.intBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
        if (input != null)
        {
            input.RemovePusher(this);
        }
        if (input2 != null)
        {
            input2.RemovePusher(this);
        }
        // The names are rebuilt from lastCheckPos and lastCheckLayer because those hold the tiles
        // that Setup last subscribed to.
        EventManager.StopListening(lastCheckLayer + ((Vector3)lastCheckPos).ToString() + "Added", SetupInputs);
        EventManager.StopListening(lastCheckLayer2 + ((Vector3)lastCheckPos2).ToString() + "Added", SetupInputs2);
    }
    protected override void Setup()
    {
        // The old subscription is removed before the new one is added, so a pipe whose target
        // changed no longer reacts to events for its old target tile.
        EventManager.StopListening(lastCheckLayer + ((Vector3)lastCheckPos).ToString() + "Added", SetupInputs);
        // The target is checked right away, so a block already there is found without waiting for
        // the event.
        SetupInputs();
        // The event name is the layer number, then the position cast to Vector3 and converted to
        // text, then "Added"; it matches only a name built the same way for the same layer and
        // tile.
        string layerCheckString = checkLayer + ((Vector3)checkPos).ToString() + "Added";
        EventManager.StartListening(layerCheckString, SetupInputs);
        // These record what was subscribed, so the next Setup or onDeactivate can unsubscribe it.
        lastCheckPos = checkPos;
        lastCheckLayer = checkLayer;
        //second
        EventManager.StopListening(lastCheckLayer2 + ((Vector3)lastCheckPos2).ToString() + "Added", SetupInputs2);
        SetupInputs2();
        string layerCheckString2 = checkLayer2 + ((Vector3)checkPos2).ToString() + "Added";
        EventManager.StartListening(layerCheckString2, SetupInputs2);
        lastCheckPos2 = checkPos2;
        lastCheckLayer2 = checkLayer2;
    }
    protected override void SetupInputs()
    {
        // The old target stops treating this pipe as a pusher before a new target is looked up.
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
                // Finding a target starts the tick so that stored items begin to move.
                StartTicking();
            }
        }
    }
    private void SetupInputs2()
    {
        if (input2 != null)
        {
            input2.RemovePusher(this);
        }
        if (WorldManager.instance.CheckSpaceOccupied(checkPos2, checkLayer2))
        {
            GameObject target = WorldManager.instance.GetObjectFromPosition(checkPos2, checkLayer2);
            input2 = target.GetComponent<IItemInput>();
            if (input2 != null)
            {
                input2.AddPusher(this);
                StartTicking();
            }
        }
    }
    protected override void SetFacingDirection()
    {
        // By default both targets are the pipe's own tile and layer with no rotation; config 2
        // falls into the default branch and keeps these values.
        float rotation = 0f;
        Vector3 tempCheckPos = transform.position;
        Vector3 tempCheckPos2 = transform.position;
        int tempLayer = gameObject.layer;
        int tempLayer2 = gameObject.layer;
        float hFlip = 0f;
        switch(pipeConfig)
        {
            case 0:
                spriteRend.sprite = itemTransferBase.altSprites[0];
                inputDirection1 = FacingDirect.LEFT;
                inputDirection2 = FacingDirect.RIGHT;
                // Example: a pipe at (5, 2) in config 0 targets (4, 2) and (6, 2); in config 1 it
                // targets (5, 3) and (5, 1) and rotates 90 degrees.
                tempCheckPos += new Vector3(-1f, 0f);
                tempCheckPos2 += new Vector3(1f, 0f);
                break;
            case 1:
                spriteRend.sprite = itemTransferBase.altSprites[0];
                inputDirection1 = FacingDirect.UP;
                inputDirection2 = FacingDirect.DOWN;
                tempCheckPos += new Vector3(0f, 1f);
                tempCheckPos2 += new Vector3(0f, -1f);
                rotation = 90f;
                break;
            case 3:
                // Config 3 keeps the pipe's tile and changes only the layers. On BACK_GROUND both
                // targets use the layer one number lower, on BACK_BLOCK both use FRONT_BLOCK, and
                // on any other layer one target is one number lower and the other one higher.
                spriteRend.sprite = itemTransferBase.altSprites[1];
                //special check to catch the edges
                if (gameObject.layer == (int)LayerTypes.BACK_GROUND)
                {
                    inputDirection1 = FacingDirect.FRONT;
                    inputDirection2 = FacingDirect.FRONT;
                    tempLayer = gameObject.layer - 1;
                    tempLayer2 = gameObject.layer - 1;
                } else if (gameObject.layer == (int)LayerTypes.BACK_BLOCK) {
                    inputDirection1 = FacingDirect.BACK;
                    inputDirection2 = FacingDirect.BACK;
                    tempLayer = (int)LayerTypes.FRONT_BLOCK;
                    tempLayer2 = (int)LayerTypes.FRONT_BLOCK;
                } else {
                    inputDirection1 = FacingDirect.FRONT;
                    inputDirection2 = FacingDirect.BACK;
                    tempLayer = gameObject.layer - 1;
                    tempLayer2 = gameObject.layer + 1;
                }
                break;
            default:
                spriteRend.sprite = itemTransferBase.itemSprite;
                break;
        }
        transform.rotation = Quaternion.Euler(0f, hFlip, rotation);
        // The first child is reset to no rotation so it stays upright however the pipe is turned.
        transform.GetChild(0).rotation = Quaternion.identity;
        // The config is saved under the pipe's position, and Setup runs last so it subscribes
        // using the new targets.
        GameManager.instance.savedList.savableBlocks.intBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = pipeConfig;
        checkPos = tempCheckPos;
        checkPos2 = tempCheckPos2;
        checkLayer = tempLayer;
        checkLayer2 = tempLayer2;
        Setup();
    }
}
