/*
 * Runs a powered machine that breaks the block in one neighbouring cell, either beside it in the
 * plane or one layer behind or in front. The facing is chosen on placement from the player's
 * position, or restored from the save. SetFacingDirection turns it into a target cell and layer, a
 * sprite, and an event listener for that cell. When a block is present and enough power is stored,
 * CheckIfShouldProcess deducts the cost and schedules ProcessMachine, which usually removes the
 * target, adds its item to the output, and then checks again. Facing and run state are mirrored
 * into GameManager's saved dictionaries, keyed by layer offset and position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BlockBreaker : PoweredMachine
{
    //vector and layer representing the location of the block this machine will break
    protected Vector2 breakPos;
    /// <summary>
    /// breakPos and breakLayer are recomputed together by SetFacingDirection, and HasBlockToBreak
    /// and OutputItems read them as a pair.
    /// </summary>
    protected int breakLayer;
    //corrisponds to direction block faces
    protected FacingDirect facingDirect = FacingDirect.LEFT;
    /// <summary>
    /// The StartString sentinel tells SetFacingDirection that its first call has no earlier
    /// listener to remove.
    /// </summary>
    protected string lastListenString = "StartString";
    //used to temporarily hold vectors
    private Vector2 neighbourPos = new Vector2();

    /// <summary>
    /// Setup base machine
    /// </summary>
    /// <param name="machineBase">Data asset that holds information about the block, its locations, etc.</param>
    /// <param name="contRef">Reference to the player controller responsible for this machine, needed for when UI is opened</param>
    public override void Init(MachineBase machineBase, PlayerController contRef)
    {
        base.Init(machineBase, contRef);
        // Registers this position with the default LEFT facing. InitialFacingDirection then
        // overwrites the entry, through SetFacingDirection, with the direction it computes.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, facingDirect);
        InitialFacingDirection();
    }

    public override void InitFromFile(MachineBase machineBase, PlayerController contRef)
    {
        // machineBase and spriteRenderer are set here, ahead of base.InitFromFile, because
        // SetFacingDirection below reads both.
        this.machineBase = machineBase;
        spriteRenderer = GetComponent<SpriteRenderer>();
        // The facing is read from the loaded save rather than from savedList, so a reloaded
        // breaker keeps its orientation.
        facingDirect = GameManager.instance.LoadGame().savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];

        SetFacingDirection();
        base.InitFromFile(machineBase, contRef);
    }

    /// <summary>
    /// Sets block facing direction based on player's location
    /// </summary>
    private void InitialFacingDirection()
    {
        // Faces the axis on which the player is farther away. Horizontal is tested first, and
        // vertical wins only when strictly greater, so ties go LEFT or RIGHT. Example: block at
        // (0,0) and player at (3,-5) gives RIGHT with distance 3, then 5 > 3 gives DOWN. BACK and
        // FRONT are never chosen here.
        Vector3 playerPos = playerController.transform.position;
        float distanceToPlayer = 0f;
        //test directions minimum distance to player
        if (transform.position.x < playerPos.x)
        {
            facingDirect = FacingDirect.RIGHT;
            distanceToPlayer = playerPos.x - transform.position.x;
        }
        else
        {
            // A player with equal x lands here with distance 0, so any vertical offset then wins.
            // A player at exactly the same spot leaves LEFT.
            facingDirect = FacingDirect.LEFT;
            distanceToPlayer = transform.position.x - playerPos.x;
        }
        if(transform.position.y < playerPos.y)
        {
            if(playerPos.y - transform.position.y > distanceToPlayer)
            {
                facingDirect = FacingDirect.UP;
                distanceToPlayer = playerPos.y - transform.position.y;
            }
        }
        else
        {
            if (transform.position.y - playerPos.y > distanceToPlayer)
            {
                facingDirect = FacingDirect.DOWN;
                distanceToPlayer = transform.position.y - playerPos.y;
            }
        }
        SetFacingDirection();
    }

    /// <summary>
    /// Rotates the block, updates the sprite, and asigns a listener to the block location
    /// </summary>
    private void SetFacingDirection()
    {
        // Rotation stays 0 for UP, BACK and FRONT. The four planar cases also move the target one
        // unit along their axis.
        float rotate = 0;
        Vector3 targetPos = transform.position;
        int targetLayer = gameObject.layer;
        switch (facingDirect)
        {
            case FacingDirect.LEFT:
                spriteRenderer.sprite = machineBase.altSprites[0];
                rotate = 90;
                targetPos += new Vector3(-1, 0);
                break;
            case FacingDirect.RIGHT:
                spriteRenderer.sprite = machineBase.altSprites[0];
                targetPos += new Vector3(1, 0);
                rotate = -90;
                break;
            case FacingDirect.UP:
                spriteRenderer.sprite = machineBase.altSprites[0];
                targetPos += new Vector3(0, 1);
                break;
            case FacingDirect.DOWN:
                spriteRenderer.sprite = machineBase.altSprites[0];
                targetPos += new Vector3(0, -1);
                rotate = 180;
                break;
            case FacingDirect.BACK:
                spriteRenderer.sprite = machineBase.altSprites[1];
                // BACK targets the next layer but not past BACK_GROUND, and FRONT targets the
                // previous layer but not below BACK_BLOCK. Both keep the same position.
                if(gameObject.layer < (int)LayerTypes.BACK_GROUND) targetLayer++;
                break;
            case FacingDirect.FRONT:
                spriteRenderer.sprite = machineBase.itemSprite;
                if (gameObject.layer > (int)LayerTypes.BACK_BLOCK) targetLayer--;
                break;
            default:
                spriteRenderer.sprite = machineBase.itemSprite;
                break;
        }

        transform.rotation = Quaternion.Euler(0, 0, rotate);
        //ensures particle effects are still facing up
        transform.GetChild(0).rotation = Quaternion.identity;

        // The old cell's listener is removed before the new one is added, so after a rotation the
        // breaker reacts only to its current target.
        if(lastListenString != "StartString")
            EventManager.StopListening(lastListenString, BlockAddedAtBreakLocation);

        // The name joins the target layer number, the Vector3's string form and Added, so the
        // listener fires only for events raised under exactly that text.
        lastListenString = targetLayer.ToString() + targetPos + "Added";

        EventManager.StartListening(lastListenString, BlockAddedAtBreakLocation);
        // The indexer records the final direction, and both Init and InitFromFile rely on this
        // write.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = facingDirect;

        // breakPos keeps only x and y of targetPos, while breakLayer carries the depth.
        breakPos = targetPos;
        breakLayer = targetLayer;
    }

    /// <summary>
    /// Medhod for the block breaker to listen to events to the block they are breaking
    /// If someone tries to break the block this checks if a block should be broken and broken it
    /// </summary>
    private void BlockAddedAtBreakLocation()
    {
        // A block added at the target starts a run if the breaker is idle, or rechecks power if it
        // is paused.
        CheckIfShouldProcess();
    }

    /// <summary>
    /// Called when a player interacts with the machine, handles rotation of block
    /// and sees if the player wants to add power to the block
    /// </summary>
    /// <param name="item">Item that is being used with the machine</param>
    public override bool Interact(ItemBase item)
    {
        //check if the block is being rotated
        if(item.itemID == 134)
        {
            //change block direction and update sprite
            if(facingDirect == FacingDirect.BACK)
            {
                facingDirect = FacingDirect.DOWN;
            }
            else
            {
                // Advances to the next FacingDirect value in the enum's declared order, with BACK
                // wrapping to DOWN.
                facingDirect = facingDirect + 1;
            }
            SetFacingDirection();
            //if machine is currently processing we need to check a few things
            if (processing)
            {
                //if process is complete and machine cant output because machine was rotated
                if(processComplete)
                {
                    // A finished run whose output was refused is retried at the new target. On
                    // success the flags are cleared and saved, and the next run is considered.
                    if (OutputItems())
                    {
                        processing = false;
                        processComplete = false;
                        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
                        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = processComplete;
                        CheckIfShouldProcess();
                    }
                }
                else
                {
                    if(!HasBlockToBreak())
                    {
                        // Rotating onto an empty target cancels the run in progress; its energy
                        // is not refunded. A block placed there later starts a new run.
                        CancelInvoke("ProcessMachine");
                        processing = false;
                        processPaused = false;
                        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
                        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = processComplete;
                    }
                    // CheckPower runs whether or not the run was cancelled.
                    CheckPower();
                }
            }
            else
            {
                // An idle breaker may start at once if the new target holds a block.
                CheckIfShouldProcess();
            }
            return false;
        }
        //forward to base class power add logic
        return base.Interact(item);
    }

    /// <summary>
    /// Checks if the machine should be processing and starts the process
    /// </summary>
    override protected void CheckIfShouldProcess()
    {
        // There is no recipe here: each block costs a flat powerUsedPerOperation. Example: with 30
        // stored and 20 per operation, a run starts and leaves 10. The next check then fails until
        // AddEnergy raises the store to 20 or more, and AddEnergy itself calls this method.
        if (!processing)
        {
            if (HasBlockToBreak())
            {
                if (!ProcessPower(powerUsedPerOperation))
                {
                    return;
                }

                // powerAtStartOfprocess holds the value before the deduction, and UpdateUI drains
                // the bar from it over processLength.
                powerAtStartOfprocess = powerStored;
                powerStored -= powerUsedPerOperation;

                GameManager.instance.savedList.savableBlocks.poweredMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].powerAtStartOfprocess = powerAtStartOfprocess;
                GameManager.instance.savedList.savableBlocks.poweredMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].powerStored = powerStored;

                processing = true;

                StartProcessing();

                processStartTime = Time.time;
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processStartTime = processStartTime;
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processing = true;

                if (machineBase.processTime == 0)
                {
                    // A processTime of 0 falls back to baseProcessTime. ProcessMachine is
                    // scheduled by name, so renaming it would stop runs from finishing.
                    Invoke("ProcessMachine", baseProcessTime);
                    processLength = baseProcessTime;
                }
                else
                {
                    Invoke("ProcessMachine", machineBase.processTime);
                    processLength = machineBase.processTime;
                }

                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processLength = processLength;
            }
        }
        else if (processPaused)
        {
            CheckPower();
        }
    }

    /// <summary>
    /// Checks if their is a block the machine could break
    /// </summary>
    /// <returns>Is their a block to break</returns>
    private bool HasBlockToBreak()
    {
        // The && short-circuits, so GetObjectFromPosition is only asked about an occupied cell,
        // and a LIQUID-tagged object there does not count.
        if (WorldManager.instance.CheckSpaceOccupied(breakPos, breakLayer) && WorldManager.instance.GetObjectFromPosition(breakPos, breakLayer).tag != "LIQUID")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// These empty overrides keep PoweredMachine's versions, which set altSprites[0] or itemSprite
    /// and play or stop the smoke, from replacing the facing sprite set by SetFacingDirection.
    /// </summary>
    override protected void StartProcessing()
    {
        return;
    }

    override protected void StopProcessing()
    {
        return;
    }

    override protected bool OutputItems()
    {
        // If the target vanished during the run, the run ends with its energy already spent, and
        // ProcessMachine receives false and does not restart.
        if (!HasBlockToBreak())
        {
            processing = false;
            processComplete = false;
            GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
            GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = processComplete;
            return false;
        }

        GameObject blockObject = WorldManager.instance.GetObjectFromPosition(breakPos, breakLayer);
        // The item is found from the block GameObject's name through GetItemByName.
        ItemBase blockItem = DataManager.instance.GetItemByName(blockObject.name);

        // With a full output nothing is broken and processComplete stays true. Rotating the
        // breaker through Interact retries the output.
        if (isOutputFull(blockItem.itemID))
        {
            return false;
        }

        bool dontDestroy = false;

        // A Stone target has its four neighbours checked, above, left, right and below, on its own
        // layer. An IsLiquidBlock result of 1 sets foundLiquid and 2 sets foundLiquidRenderer.
        // Only when both occur is the Stone left in place, and its item is still added to the
        // output. Example: 1 above and 2 to the left keeps it, while 1 on all four sides destroys
        // it.
        if(blockObject.name == "Stone")
        {
            bool foundLiquid = false;
            bool foundLiquidRenderer = false;
            int liquidCheck = -1;

            // neighbourPos is reset from the block's position before each offset, so each check is
            // exactly one step from the block.
            neighbourPos = blockObject.transform.position;
            neighbourPos.y++;
            liquidCheck = LiquidManagerDalletra.instance.IsLiquidBlock(neighbourPos, blockObject.layer);
            if(liquidCheck == 1)
            {
                foundLiquid = true;
            }
            else if(liquidCheck == 2)
            {
                foundLiquidRenderer = true;
            }
            neighbourPos = blockObject.transform.position;
            neighbourPos.x--;
            liquidCheck = LiquidManagerDalletra.instance.IsLiquidBlock(neighbourPos, blockObject.layer);
            if (liquidCheck == 1)
            {
                foundLiquid = true;
            }
            else if (liquidCheck == 2)
            {
                foundLiquidRenderer = true;
            }
            neighbourPos = blockObject.transform.position;
            neighbourPos.x++;
            liquidCheck = LiquidManagerDalletra.instance.IsLiquidBlock(neighbourPos, blockObject.layer);
            if (liquidCheck == 1)
            {
                foundLiquid = true;
            }
            else if (liquidCheck == 2)
            {
                foundLiquidRenderer = true;
            }
            neighbourPos = blockObject.transform.position;
            neighbourPos.y--;
            liquidCheck = LiquidManagerDalletra.instance.IsLiquidBlock(neighbourPos, blockObject.layer);
            if (liquidCheck == 1)
            {
                foundLiquid = true;
            }
            else if (liquidCheck == 2)
            {
                foundLiquidRenderer = true;
            }

            if (foundLiquid && foundLiquidRenderer)
                dontDestroy = true;
        }

        if(!dontDestroy)
        {
            // Unity's Destroy takes effect at the end of the frame, so blockObject.transform is
            // still readable in the RemoveTile call that follows.
            Destroy(blockObject);
            WorldManager.instance.RemoveTile(blockObject.transform.position, blockObject.layer);
        }

        AddItemToOutPut(blockItem, -1);

        return true;
    }

    override public void ProcessMachine()
    {
        // Completion is saved before output is tried, so a blocked output leaves a saved finished
        // run rather than a running one.
        processComplete = true;
        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = true;

        if (OutputItems())
        {
            processing = false;
            processComplete = false;

            GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
            GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = processComplete;

            // On success the breaker chains straight into the next run while blocks and power
            // last.
            CheckIfShouldProcess();
        }
    }

    private void OnDisable()
    {
        // shutdown is set by PoweredMachine.OnApplicationQuit, so quitting skips onDeactivate and
        // leaves the saved entries in place.
        if (!shutdown)
            onDeactivate();
    }

    protected override void onDeactivate()
    {
        base.onDeactivate();
        // After base.onDeactivate, removes the target listener and this position's facing entry,
        // so a disabled breaker stops reacting to events and no longer keeps a saved facing.
        EventManager.StopListening(lastListenString, BlockAddedAtBreakLocation);
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }
}
