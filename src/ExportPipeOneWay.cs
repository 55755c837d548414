/*
 * Moves items one way: it pulls from adjacent item outputs on every side except the one it faces,
 * holds them in its own slots, and pushes them into the item input on the faced cell. Each side's
 * pull runs as a repeating invoke named PullOnTick plus the side name, and isPullTicking keeps a
 * side from being scheduled twice. Pulls call StartTicking so UpdateOnTick pushes, and a
 * successful push restarts every pull because room was freed; both loops cancel themselves when a
 * round moves nothing. Links are rebuilt when EventManager raises an Added event keyed by layer
 * and cell. Other blocks can pull from this pipe through itemPullers, and every store change is
 * copied into GameManager's saved block data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ExportPipeOneWay : BaseItemTransfer,IItemPuller,IIntemOutput, IInteractable
{
    /// <summary>
    /// Scratch slot reused by the six SetupBlockAtPullLocation methods; only the value read within
    /// the current call matters.
    /// </summary>
    IIntemOutput outputTest;
    /// <summary>
    /// True while a PullOnTick invoke is scheduled for that side. StartPulling checks it so
    /// InvokeRepeating is not stacked for one side, and every path that cancels a pull sets it back
    /// to false.
    /// </summary>
    Dictionary<FacingDirect, bool> isPullTicking = new Dictionary<FacingDirect, bool>();
    /// <summary>
    /// Layer of the cell pushed into; starts at FRONT_BLOCK and SetFacingDirection overwrites it
    /// together with checkPos.
    /// </summary>
    int checkLayer = (int)LayerTypes.FRONT_BLOCK;

    [SerializeField]
    FacingDirect facingDirect;
    /// <summary>
    /// Neighbor this pipe pulls from on each side, null where none is linked. SetupPulls creates
    /// all six keys, so outputs[side] lookups by side name find a key.
    /// </summary>
    Dictionary<FacingDirect, IIntemOutput> outputs = new Dictionary<FacingDirect, IIntemOutput>();
    /// <summary>
    /// Blocks pulling from this pipe, keyed by the side as the puller names it: a pipe below
    /// registers with UP, one to the right with LEFT. Each neighbor cell maps to a different key,
    /// and Dictionary.Add throws if a key is added again without RemoveOutput first.
    /// </summary>
    Dictionary<FacingDirect, IItemPuller> itemPullers = new Dictionary<FacingDirect, IItemPuller>();

    /// <summary>
    /// Key parts Setup last subscribed with, so the next Setup can unsubscribe that exact event
    /// before listening on the new target cell.
    /// </summary>
    int lastCheckLayer;
    Vector2 checkPos;
    Vector2 lastCheckPos;
    /// <summary>
    /// Current push target; it holds this pipe as a pusher until SetupInputs or onDeactivate
    /// removes it.
    /// </summary>
    IItemInput input;

    /// <summary>
    /// Placement path: links the neighbors first, adds a save entry for the facing, then faces
    /// toward the player, which also links the push target.
    /// </summary>
    public override void Init(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        base.Init(itemTransferBase, playerController);
        SetupPulls();
        // The save dictionaries are indexed by the layer's offset from BACK_BLOCK, so this
        // expression picks this layer's table everywhere in the file. Add throws if the position
        // already has an entry.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, facingDirect);
        InitialFacingDirection();
    }

    /// <summary>
    /// Must run once per object, since the Add calls throw on existing keys. It fills both
    /// dictionaries for (FacingDirect)0 to 5, which the side methods index by name, links each
    /// neighbor, and listens for blocks placed later in those cells.
    /// </summary>
    void SetupPulls()
    {
        for (int i = 0; i <= 5; i++)
        {
            isPullTicking.Add((FacingDirect)i, false);
            outputs.Add((FacingDirect)i, null);
        }

        SetupBlockAtPullLocationUp();
        SetupBlockAtPullLocationDown();
        SetupBlockAtPullLocationLeft();
        SetupBlockAtPullLocationRight();
        // A back neighbor is looked up only when a layer exists behind, and a front one only when
        // a layer exists in front; SetFacingDirection uses the same bounds.
        if (gameObject.layer < (int)LayerTypes.BACK_GROUND)
        {
            SetupBlockAtPullLocationBack();
            // Event keys are the layer number, then the cell's Vector3 text, then Added. They must
            // match the key raised on placement character for character, or the link never
            // refreshes. Adding new Vector3(0, 0) leaves the position unchanged.
            EventManager.StartListening((gameObject.layer + 1) + (transform.position + new Vector3(0, 0)).ToString() + "Added", SetupBlockAtPullLocationBack);
        }
        if (gameObject.layer > (int)LayerTypes.BACK_BLOCK)
        {
            SetupBlockAtPullLocationFront();
            EventManager.StartListening((gameObject.layer - 1) + (transform.position + new Vector3(0, 0)).ToString() + "Added", SetupBlockAtPullLocationFront);
        }

        EventManager.StartListening(gameObject.layer + (transform.position + new Vector3(0, 1)).ToString() + "Added", SetupBlockAtPullLocationUp);
        EventManager.StartListening(gameObject.layer + (transform.position + new Vector3(0, -1)).ToString() + "Added", SetupBlockAtPullLocationDown);
        EventManager.StartListening(gameObject.layer + (transform.position + new Vector3(-1, 0)).ToString() + "Added", SetupBlockAtPullLocationLeft);
        EventManager.StartListening(gameObject.layer + (transform.position + new Vector3(1, 0)).ToString() + "Added", SetupBlockAtPullLocationRight);
    }


    public override void InitFromFile(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        base.InitFromFile(itemTransferBase, playerController);
        SetupPulls();
        // SetupPulls runs before the saved facing is read. SetFacingDirection then sets the push
        // target and stops the pull on the side faced.
        facingDirect = GameManager.instance.LoadGame().savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        SetFacingDirection();
    }

    /// <summary>
    /// Push step on the tick. Each round scans the slots from the first, hands the target the first
    /// non-empty item it accepts, removes that item from this store and restarts the scan, so one
    /// tick moves at most transferRate items. Example: with transferRate 2 and one accepted stack,
    /// two rounds both move from slot 0 and ticking stays on for the next tick.
    /// </summary>
    protected override void UpdateOnTick()
    {
        // Nothing left to push: stop the repeating tick so the pipe idles until a pull calls
        // StartTicking again.
        if (IsEmpty())
        {
            CancelInvoke("UpdateOnTick");
            ticking = false;
            return;
        }
        bool isOutDirty = false;
        // If the target cell is empty or holds no item input, nothing is cancelled, so the tick
        // keeps repeating while items are stored.
        if (WorldManager.instance.CheckSpaceOccupied(checkPos, checkLayer))
        {
            IItemInput inputTest = WorldManager.instance.GetObjectFromPosition(checkPos, checkLayer).GetComponent<IItemInput>();
            if (inputTest != null)
            {
                int index = 0;
                bool loop = true;
                while (index < transferRate && loop)
                {
                    loop = false;
                    for (int i = 0; i < storedItems.Count; i++)
                    {
                        // Order matters: the itemID -1 check skips emptied slots, IsFullWithItem
                        // runs before AddItem, and the item is given the inverse of facingDirect,
                        // the target's side that touches this pipe.
                        if (storedItems[i].item.itemID != -1 && !inputTest.IsFullWithItem(storedItems[i].item.itemID) && inputTest.AddItem(storedItems[i].item, Utilities.InverseFacingDirection(facingDirect)))
                        {

                            loop = true;
                            isOutDirty = true;
                            index++;
                            // The open inventory view is decremented alongside the store so both
                            // show the same counts.
                            if (uiOpen)
                                inventoryScript.UseItem(storedItems[i].item.itemID);
                            UseItem(storedItems[i].item.itemID);
                            // Pushing freed room, so each side's pull is restarted; StartPulling
                            // skips the faced side and sides already ticking.
                            foreach (FacingDirect side in outputs.Keys)
                                StartPulling(side);
                            break;
                        }
                    }
                    // A round that moved nothing means the target takes none of the stored items,
                    // so the tick stops instead of retrying.
                    if (loop == false)
                    {
                        CancelInvoke("UpdateOnTick");
                        ticking = false;
                    }
                }
            }
        }
        // Copies every slot into the saved entry for this layer and position; that saved list must
        // hold at least as many slots as storedItems.
        if (isOutDirty)
        {
            for (int i = 0; i < storedItems.Count; i++)
            {
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
            }

        }


    }

    /// <summary>
    /// Faces the pipe toward the player along the axis with the larger gap. Horizontal is taken
    /// first, and vertical wins only when strictly larger. Example: pipe at (0,0) and player at
    /// (3,-5) give RIGHT with gap 3, then 5 &gt; 3 turns it DOWN. A player at (3,3) leaves RIGHT,
    /// and a player in the same cell leaves LEFT.
    /// </summary>
    void InitialFacingDirection()
    {
        Vector3 playerPos = playerController.transform.position;
        float distanceToPlayer = 0;
        if (transform.position.x < playerPos.x)
        {
            facingDirect = FacingDirect.RIGHT;
            distanceToPlayer = playerPos.x - transform.position.x;
        }
        else
        {
            facingDirect = FacingDirect.LEFT;
            distanceToPlayer = transform.position.x - playerPos.x;
        }

        if (transform.position.y < playerPos.y)
        {
            if (playerPos.y - transform.position.y > distanceToPlayer)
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
    /// This turns the sprite to match the facing, saves the facing, and points checkPos and
    /// checkLayer at the target cell. It then re-links the push target through Setup.
    /// It also stops the pull on the side faced and restarts the other sides' pulls.
    /// </summary>
    void SetFacingDirection()
    {
        float rotation = 0;
        Vector3 position = transform.position;
        int layer = gameObject.layer;
        float yRotation = 0;
        // Each case picks the sprite, the z rotation and the cell pushed into. The four flat sides
        // move the position one cell. BACK and FRONT keep the cell and step the layer by one, but
        // only inside the same bounds SetupPulls uses.
        switch (facingDirect)
        {
            case FacingDirect.LEFT:
                spriteRend.sprite = itemTransferBase.altSprites[0];
                rotation = -90;
                position += new Vector3(-1, 0);
                break;
            case FacingDirect.RIGHT:
                spriteRend.sprite = itemTransferBase.altSprites[0];
                rotation = 90;
                position += new Vector3(1, 0);
                break;
            case FacingDirect.UP:
                spriteRend.sprite = itemTransferBase.altSprites[0];
                rotation = 180;
                position += new Vector3(0, 1);
                break;
            case FacingDirect.DOWN:
                spriteRend.sprite = itemTransferBase.altSprites[0];
                position += new Vector3(0, -1);
                break;
            case FacingDirect.BACK:
                spriteRend.sprite = itemTransferBase.itemSprite;
                if (gameObject.layer < (int)LayerTypes.BACK_GROUND)
                {
                    layer += 1;
                }
                break;
            case FacingDirect.FRONT:
                spriteRend.sprite = itemTransferBase.altSprites[1];
                if (gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                {
                    layer -= 1;
                }

                break;
            default:
                spriteRend.sprite = itemTransferBase.itemSprite;
                break;
        }

        // Only the z angle varies, with DOWN at 0; yRotation stays 0 in every case.
        transform.rotation = Quaternion.Euler(0, yRotation, rotation);

        // The first child is set back to no rotation after the parent turns, so it does not turn
        // with the pipe.
        transform.GetChild(0).rotation = Quaternion.identity;
        // Indexer assignment adds or replaces the saved facing, so this line works both on
        // placement and on each later rotation.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = facingDirect;

        checkPos = position;
        checkLayer = layer;
        // Method names are built from the enum name, so each PullOnTick method must be named
        // PullOnTick plus a FacingDirect member exactly; renaming either side makes Invoke and
        // CancelInvoke miss. The faced side is cancelled first, and the loop below restarts the
        // side faced before this turn.
        CancelInvoke("PullOnTick" + facingDirect.ToString());
        isPullTicking[facingDirect] = false;
        foreach (FacingDirect side in outputs.Keys)
            StartPulling(side);
        // Runs last, once checkPos and checkLayer hold the new target.
        Setup();
    }




    /// <summary>
    /// Relinks the pull source above. The old source first drops this pipe from its pullers, so
    /// AddOutput on the same block does not meet a key it already holds. A found source registers
    /// this pipe under UP, and pulling starts at once. The Down, Left, Right, Back and Front
    /// methods do the same for their cells.
    /// </summary>
    void SetupBlockAtPullLocationUp()
    {
        if (outputs[FacingDirect.UP] != null)
        {
            outputs[FacingDirect.UP].RemoveOutput(FacingDirect.UP);

        }
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(0, 1), gameObject.layer))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0, 1), gameObject.layer);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.UP] = outputTest;
                outputTest.AddOutput(this, FacingDirect.UP);
                StartPulling(FacingDirect.UP);
            }
        }
    }
    void SetupBlockAtPullLocationDown()
    {
        if (outputs[FacingDirect.DOWN] != null)
        {
            outputs[FacingDirect.DOWN].RemoveOutput(FacingDirect.DOWN);

        }
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(0, -1), gameObject.layer))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0, -1), gameObject.layer);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.DOWN] = outputTest;
                outputTest.AddOutput(this, FacingDirect.DOWN);
                StartPulling(FacingDirect.DOWN);
            }
        }
    }
    void SetupBlockAtPullLocationLeft()
    {
        if (outputs[FacingDirect.LEFT] != null)
        {
            outputs[FacingDirect.LEFT].RemoveOutput(FacingDirect.LEFT);

        }
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(-1, 0), gameObject.layer))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(-1, 0), gameObject.layer);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.LEFT] = outputTest;
                outputTest.AddOutput(this, FacingDirect.LEFT);
                StartPulling(FacingDirect.LEFT);
            }
        }
    }

    void SetupBlockAtPullLocationRight()
    {
        if (outputs[FacingDirect.RIGHT] != null)
        {
            outputs[FacingDirect.RIGHT].RemoveOutput(FacingDirect.RIGHT);

        }
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(1, 0), gameObject.layer))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(1, 0), gameObject.layer);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.RIGHT] = outputTest;
                outputTest.AddOutput(this, FacingDirect.RIGHT);
                StartPulling(FacingDirect.RIGHT);
            }
        }
    }
    /// <summary>
    /// Back is this same cell on layer + 1.
    /// </summary>
    void SetupBlockAtPullLocationBack()
    {
        if (outputs[FacingDirect.BACK] != null)
        {
            outputs[FacingDirect.BACK].RemoveOutput(FacingDirect.BACK);

        }
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(0, 0), gameObject.layer + 1))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0, 0), gameObject.layer + 1);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.BACK] = outputTest;
                outputTest.AddOutput(this, FacingDirect.BACK);
                StartPulling(FacingDirect.BACK);
            }
        }
    }
    /// <summary>
    /// Front is this same cell on layer - 1.
    /// </summary>
    void SetupBlockAtPullLocationFront()
    {
        if (outputs[FacingDirect.FRONT] != null)
        {
            outputs[FacingDirect.FRONT].RemoveOutput(FacingDirect.FRONT);

        }
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(0, 0), gameObject.layer - 1))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0, 0), gameObject.layer - 1);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.FRONT] = outputTest;
                outputTest.AddOutput(this, FacingDirect.FRONT);
                StartPulling(FacingDirect.FRONT);
            }
        }
    }

    /// <summary>
    /// Pulling starts immediately with no delay, then repeats every tickRate.
    /// The side faced, which the pipe pushes to, is never pulled from.
    /// </summary>
    void StartPulling(FacingDirect facingDirect)
    {

        if (!isPullTicking[facingDirect] && facingDirect != this.facingDirect)
        {
            isPullTicking[facingDirect] = true;
            // The invoked name must be one of the PullOnTick methods, which relies on
            // FacingDirect.ToString giving the member name.
            InvokeRepeating("PullOnTick" + facingDirect.ToString(), 0, tickRate);
        }
    }

    /// <summary>
    /// Moves the subscription to the current target cell: unsubscribes the key saved last time,
    /// relinks now, subscribes the new key, then stores its parts. The Vector2 cast back to Vector3
    /// has z 0.
    /// </summary>
    protected override void Setup()
    {
        EventManager.StopListening(lastCheckLayer + ((Vector3)lastCheckPos).ToString() + "Added", SetupInputs);
        SetupInputs();
        string eventKey = checkLayer + ((Vector3)checkPos).ToString() + "Added";
        EventManager.StartListening(eventKey, SetupInputs);
        lastCheckPos = checkPos;
        lastCheckLayer = checkLayer;
    }

    /// <summary>
    /// One pull tick from the block above. It works on a copy of the source's list. Each of up to
    /// transferRate rounds takes one unit of the first item that this pipe has room for and that
    /// the source gives up through TakeItem, then adds it tagged UP. Unlike UpdateOnTick, index
    /// rises every round, whether or not an item moved. The other five PullOnTick methods repeat
    /// these steps for their sides.
    /// </summary>
    protected virtual void PullOnTickUP()
    {
        if (outputs[FacingDirect.UP] == null)
        {
            CancelInvoke("PullOnTickUP");
            isPullTicking[FacingDirect.UP] = false;
            return;
        }

        // An empty source stops this side's pull; the source's ItemAddedToSelf calls ItemAdded to
        // start it again.
        if (outputs[FacingDirect.UP].IsEmpty())
        {
            CancelInvoke("PullOnTickUP");
            isPullTicking[FacingDirect.UP] = false;
            return;
        }
        List<ItemAndAmount> items = new List<ItemAndAmount>();
        items.AddRange(outputs[FacingDirect.UP].GetItems());

        int index = 0;
        bool loop = true;
        while (index < transferRate && loop)
        {
            loop = false;
            index++;
            for (int i = 0; i < items.Count; i++)
            {
                // TakeItem runs only after the full check and before AddItem, so an item leaves
                // the source only when this pipe has room. The copied amounts are not refreshed,
                // so TakeItem decides whether stock remains.
                if (items[i].item.itemID != -1 && !IsFullWithItem(items[i].item.itemID) && outputs[FacingDirect.UP].TakeItem(items[i].item))
                {
                    loop = true;
                    AddItem(items[i].item, FacingDirect.UP);
                    break;
                }
            }
            // A round with no item moved ends the repeating pull for this side.
            if (loop == false)
            {
                CancelInvoke("PullOnTickUP");
                isPullTicking[FacingDirect.UP] = false;
            }
        }
        // Starts the push tick even when nothing moved; UpdateOnTick stops itself if the store is
        // empty.
        StartTicking();
    }
    /// <summary>
    /// Same steps as PullOnTickUP for the block below, with items tagged DOWN.
    /// </summary>
    protected virtual void PullOnTickDOWN()
    {
        if (outputs[FacingDirect.DOWN] == null)
        {
            CancelInvoke("PullOnTickDOWN");
            isPullTicking[FacingDirect.DOWN] = false;
            return;
        }

        if (outputs[FacingDirect.DOWN].IsEmpty())
        {
            CancelInvoke("PullOnTickDOWN");
            isPullTicking[FacingDirect.DOWN] = false;
            return;
        }
        List<ItemAndAmount> items = new List<ItemAndAmount>();
        items.AddRange(outputs[FacingDirect.DOWN].GetItems());
        int index = 0;
        bool loop = true;
        while (index < transferRate && loop)
        {
            loop = false;
            index++;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].item.itemID != -1 && !IsFullWithItem(items[i].item.itemID) && outputs[FacingDirect.DOWN].TakeItem(items[i].item))
                {
                    loop = true;
                    AddItem(items[i].item, FacingDirect.DOWN);
                    break;
                }
            }
            if (loop == false)
            {
                CancelInvoke("PullOnTickDOWN");
                isPullTicking[FacingDirect.DOWN] = false;
            }
        }
        StartTicking();
    }
    /// <summary>
    /// Same steps for the block to the left, tagged LEFT.
    /// </summary>
    protected virtual void PullOnTickLEFT()
    {
        if (outputs[FacingDirect.LEFT] == null)
        {
            CancelInvoke("PullOnTickLEFT");
            isPullTicking[FacingDirect.LEFT] = false;
            return;
        }

        if (outputs[FacingDirect.LEFT].IsEmpty())
        {
            CancelInvoke("PullOnTickLEFT");
            isPullTicking[FacingDirect.LEFT] = false;
            return;
        }
        List<ItemAndAmount> items = new List<ItemAndAmount>();
        items.AddRange(outputs[FacingDirect.LEFT].GetItems());

        int index = 0;
        bool loop = true;
        while (index < transferRate && loop)
        {
            loop = false;
            index++;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].item.itemID != -1 && !IsFullWithItem(items[i].item.itemID) && outputs[FacingDirect.LEFT].TakeItem(items[i].item))
                {
                    loop = true;
                    AddItem(items[i].item, FacingDirect.LEFT);
                    break;
                }
            }
            if (loop == false)
            {
                CancelInvoke("PullOnTickLEFT");
                isPullTicking[FacingDirect.LEFT] = false;
            }
        }
        StartTicking();
    }
    /// <summary>
    /// Same steps for the block to the right, tagged RIGHT.
    /// </summary>
    protected virtual void PullOnTickRIGHT()
    {
        if (outputs[FacingDirect.RIGHT] == null)
        {
            CancelInvoke("PullOnTickRIGHT");
            isPullTicking[FacingDirect.RIGHT] = false;
            return;
        }

        if (outputs[FacingDirect.RIGHT].IsEmpty())
        {
            CancelInvoke("PullOnTickRIGHT");
            isPullTicking[FacingDirect.RIGHT] = false;
            return;
        }
        List<ItemAndAmount> items = new List<ItemAndAmount>();
        items.AddRange(outputs[FacingDirect.RIGHT].GetItems());

        int index = 0;
        bool loop = true;
        while (index < transferRate && loop)
        {
            loop = false;
            index++;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].item.itemID != -1 && !IsFullWithItem(items[i].item.itemID) && outputs[FacingDirect.RIGHT].TakeItem(items[i].item))
                {
                    loop = true;
                    AddItem(items[i].item, FacingDirect.RIGHT);
                    break;
                }
            }
            if (loop == false)
            {
                CancelInvoke("PullOnTickRIGHT");
                isPullTicking[FacingDirect.RIGHT] = false;
            }
        }
        StartTicking();
    }

    /// <summary>
    /// Same steps for the block on the layer behind, tagged BACK.
    /// </summary>
    protected virtual void PullOnTickBACK()
    {
        if (outputs[FacingDirect.BACK] == null)
        {
            CancelInvoke("PullOnTickBACK");
            isPullTicking[FacingDirect.BACK] = false;
            return;
        }

        if (outputs[FacingDirect.BACK].IsEmpty())
        {
            CancelInvoke("PullOnTickBACK");
            isPullTicking[FacingDirect.BACK] = false;
            return;
        }
        List<ItemAndAmount> items = new List<ItemAndAmount>();
        items.AddRange(outputs[FacingDirect.BACK].GetItems());

        int index = 0;
        bool loop = true;
        while (index < transferRate && loop)
        {
            loop = false;
            index++;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].item.itemID != -1 && !IsFullWithItem(items[i].item.itemID) && outputs[FacingDirect.BACK].TakeItem(items[i].item))
                {
                    loop = true;
                    AddItem(items[i].item, FacingDirect.BACK);
                    break;
                }
            }
            if (loop == false)
            {
                CancelInvoke("PullOnTickBACK");
                isPullTicking[FacingDirect.BACK] = false;
            }
        }
        StartTicking();
    }
    /// <summary>
    /// Same steps for the block on the layer in front, tagged FRONT.
    /// </summary>
    protected virtual void PullOnTickFRONT()
    {
        if (outputs[FacingDirect.FRONT] == null)
        {
            CancelInvoke("PullOnTickFRONT");
            isPullTicking[FacingDirect.FRONT] = false;
            return;
        }

        if (outputs[FacingDirect.FRONT].IsEmpty())
        {
            CancelInvoke("PullOnTickFRONT");
            isPullTicking[FacingDirect.FRONT] = false;
            return;
        }
        List<ItemAndAmount> items = new List<ItemAndAmount>();
        items.AddRange(outputs[FacingDirect.FRONT].GetItems());

        int index = 0;
        bool loop = true;
        while (index < transferRate && loop)
        {
            loop = false;
            index++;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].item.itemID != -1 && !IsFullWithItem(items[i].item.itemID) && outputs[FacingDirect.FRONT].TakeItem(items[i].item))
                {
                    loop = true;
                    AddItem(items[i].item, FacingDirect.FRONT);
                    break;
                }
            }
            if (loop == false)
            {
                CancelInvoke("PullOnTickFRONT");
                isPullTicking[FacingDirect.FRONT] = false;
            }
        }
        StartTicking();
    }
    /// <summary>
    /// Callback from a source's ItemAddedToSelf. The side is the key this pipe passed to that
    /// source's AddOutput, so it names the side the source lies on.
    /// </summary>
    public void ItemAdded(FacingDirect facingDirect)
    {
        StartPulling(facingDirect);
    }

    /// <summary>
    /// When shutdown is set the teardown is skipped, and the saved facing and neighbor links are
    /// left in place.
    /// </summary>
    void OnDisable()
    {
        if (!shutdown)
            onDeactivate();
    }

    /// <summary>
    /// Undoes what placement set up: drops the saved facing, detaches from the push target, and
    /// takes this pipe out of each linked source's pullers under the side key it was added with.
    /// </summary>
    protected override void onDeactivate()
    {
        base.onDeactivate();
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
        if (input != null)
        {
            input.RemovePusher(this);
        }
        foreach (var output in outputs)
        {
            if (output.Value != null)
                output.Value.RemoveOutput(output.Key);
        }
        // Stops the listeners SetupPulls and Setup started, so a block placed next to this cell
        // later does not link to this pipe.
        EventManager.StopListening((gameObject.layer + 1) + (transform.position + new Vector3(0, 0)).ToString() + "Added", SetupBlockAtPullLocationBack);
        EventManager.StopListening((gameObject.layer - 1) + (transform.position + new Vector3(0, 0)).ToString() + "Added", SetupBlockAtPullLocationFront);
        EventManager.StopListening(gameObject.layer + (transform.position + new Vector3(0, 1)).ToString() + "Added", SetupBlockAtPullLocationUp);
        EventManager.StopListening(gameObject.layer + (transform.position + new Vector3(0, -1)).ToString() + "Added", SetupBlockAtPullLocationDown);
        EventManager.StopListening(gameObject.layer + (transform.position + new Vector3(-1, 0)).ToString() + "Added", SetupBlockAtPullLocationLeft);
        EventManager.StopListening(gameObject.layer + (transform.position + new Vector3(1, 0)).ToString() + "Added", SetupBlockAtPullLocationRight);
        EventManager.StopListening(lastCheckLayer + ((Vector3)lastCheckPos).ToString() + "Added", SetupInputs);
    }

    /// <summary>
    /// Removes one unit of the given item from the first slot whose ItemBase compares equal with
    /// ==, so matching is on the object, not the itemID. A slot above 1 is decremented, for example
    /// 3 to 2. A slot at 1 or below becomes an empty slot with a new ItemBase, itemID -1, amount -1
    /// and direction NULL, the marker every loop here skips. Either way the slot is written to the
    /// save data; false means no slot matched.
    /// </summary>
    public bool TakeItem(ItemBase item)
    {
        for (int i = 0; i < storedItems.Count; i++)
        {
            if (storedItems[i].item == item)
            {
                if (storedItems[i].amount > 1)
                {
                    if (uiOpen)
                        inventoryScript.UseItem(storedItems[i].item.itemID);
                    storedItems[i].amount--;

                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
                    return true;
                }
                else
                {
                    if (uiOpen)
                        inventoryScript.UseItem(storedItems[i].item.itemID);
                    storedItems[i] = new ItemAmountDirection(ScriptableObject.CreateInstance<ItemBase>(), -1, -1, FacingDirect.NULL);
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

    /// <summary>
    /// Registers a puller that ItemAddedToSelf notifies when items arrive.
    /// </summary>
    public void AddOutput(IItemPuller itemPuller, FacingDirect facingDirect)
    {
        itemPullers.Add(facingDirect, itemPuller);
    }

    public void RemoveOutput(FacingDirect facingDirect)
    {
        itemPullers.Remove(facingDirect);
    }

    /// <summary>
    /// Tells each registered puller that items arrived and passes back the puller's own key, so it
    /// restarts pulling on that side.
    /// </summary>
    public void ItemAddedToSelf()
    {
        foreach (var itemPuller in itemPullers)
        {
            if (itemPuller.Value != null)
                itemPuller.Value.ItemAdded(itemPuller.Key);
        }
    }

    /// <summary>
    /// Returns a new list with one entry per slot, built from its item, amount and metaData;
    /// emptied slots are included with itemID -1, which callers skip.
    /// </summary>
    public List<ItemAndAmount> GetItems()
    {
        List<ItemAndAmount> items = new List<ItemAndAmount>();
        foreach (ItemAmountDirection item in storedItems)
        {
            items.Add(new ItemAndAmount(item.item, item.amount, item.metaData));
        }
        return items;
    }

    public override void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        base.ItemsUpdated(InventoryItems, itemDatas);
    }

    /// <summary>
    /// Detaches from the previous push target before looking again, then registers as a pusher on
    /// the item input at checkPos and checkLayer and starts the push tick.
    /// </summary>
    protected override void SetupInputs()
    {
        if (input != null)
            input.RemovePusher(this);
        if (WorldManager.instance.CheckSpaceOccupied(checkPos, checkLayer))
        {
            GameObject target = WorldManager.instance.GetObjectFromPosition(checkPos, checkLayer);
            input = target.GetComponent<IItemInput>();
            if (input != null)
            {
                input.AddPusher(this);
                StartTicking();
            }
        }
    }

    /// <summary>
    /// The pipe has no inventory script or UI of its own, so callers get null.
    /// </summary>
    public override InventoryScript GetInventoryScript()
    {
        return null;
    }

    public override GameObject GetUI()
    {
        return null;
    }

    /// <summary>
    /// Only an item with itemID 134 turns the pipe. The facing steps to the next FacingDirect value
    /// and wraps from BACK to DOWN, so the cycle follows the enum's numeric order.
    /// SetFacingDirection then relinks the target and the pulls, and false is returned in both
    /// cases.
    /// </summary>
    public bool Interact(ItemBase item)
    {
        if (item.itemID == 134)
        {
            if (facingDirect == FacingDirect.BACK)
            {
                facingDirect = FacingDirect.DOWN;
            }
            else
                facingDirect += 1;
            SetFacingDirection();

            return false;
        }

        return false;
    }
}
