/*
 * Pulls items out of neighbouring blocks that expose IIntemOutput, on the four in-plane sides and
 * on the layers directly behind and in front, and offers its own stored items to other pullers.
 * Init and InitFromFile both run SetupPulls, which fills the per-side tables, links to any
 * neighbour already present, and subscribes to "Added" events for each neighbour cell so later
 * placements link too. Linking registers this pipe with the neighbour through AddOutput, so the
 * neighbour's ItemAddedToSelf calls ItemAdded here and restarts that side's repeating pull. Each
 * pull tick moves up to transferRate single items through AddItem, and a side stops repeating once
 * nothing can move. onDeactivate undoes the links and the subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExportPipe : BaseItemTransfer, IItemPuller, IIntemOutput
{
    /// <summary>
    /// Per-side guard read by StartPulling, so a side never has two InvokeRepeating schedules
    /// running at once; every PullOnTick method clears it when it cancels itself.
    /// </summary>
    private Dictionary<FacingDirect, bool> isPullTicking = new Dictionary<FacingDirect, bool>();

    /// <summary>
    /// Neighbour each side pulls from. A null entry means no link, and that side's tick cancels
    /// itself on its first run.
    /// </summary>
    private Dictionary<FacingDirect, IIntemOutput> outputs = new Dictionary<FacingDirect, IIntemOutput>();
    private Dictionary<FacingDirect, IItemInput> inputs = new Dictionary<FacingDirect, IItemInput>();
    /// <summary>
    /// Scratch slot shared by all six SetupBlockAtPullLocation methods; it holds whatever the
    /// latest lookup found, so read outputs for a side's actual link.
    /// </summary>
    private IIntemOutput outputTest = null;
    /// <summary>
    /// Pullers that registered on this pipe through AddOutput, keyed by the side they pull from.
    /// ItemAddedToSelf hands each one back its own key.
    /// </summary>
    private Dictionary<FacingDirect, IItemPuller> itemPullers = new Dictionary<FacingDirect, IItemPuller>();

    /// <summary>
    /// The base init runs first, so whatever it prepares is in place before SetupPulls can start
    /// pull ticks that call AddItem and read tickRate.
    /// </summary>
    public override void Init(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        base.Init(itemTransferBase, playerController);
        SetupPulls();
    }

    /// <summary>
    /// Must run only once per instance, because Dictionary.Add throws ArgumentException when the
    /// six keys already exist.
    /// </summary>
    private void SetupPulls()
    {
        // Fills the six FacingDirect sides with empty entries so later indexing by
        // direction does not throw.
        for (int i = 0; i < 6; i++)
        {
            isPullTicking.Add((FacingDirect)i, false);

            outputs.Add((FacingDirect)i, null);

            inputs.Add((FacingDirect)i, null);
        }

        SetupBlockAtPullLocationUp();
        SetupBlockAtPullLocationDown();
        SetupBlockAtPullLocationLeft();
        SetupBlockAtPullLocationRight();


        // The back link is made only when a layer at +1 can exist, and the front link only above
        // BACK_BLOCK. On layer BACK_BLOCK itself, no front link or listener is set up.
        if (gameObject.layer < (int)LayerTypes.BACK_GROUND)
        {
            SetupBlockAtPullLocationBack();
            // The key is built from the adjacent layer's number, this cell's position text and
            // "Added". It must match, character for character, the key onDeactivate stops. Adding
            // Vector3(0, 0) keeps the same cell.
            EventManager.StartListening((gameObject.layer + 1).ToString() + (transform.position + new Vector3(0, 0)) + "Added", SetupBlockAtPullLocationBack);
        }
        if (gameObject.layer > (int)LayerTypes.BACK_BLOCK)
        {
            SetupBlockAtPullLocationFront();
            EventManager.StartListening((gameObject.layer - 1).ToString() + (transform.position + new Vector3(0, 0)) + "Added", SetupBlockAtPullLocationFront);
        }
        // In-plane neighbours use this pipe's own layer and the four neighbour cells, in the same
        // key format as the back and front keys.
        EventManager.StartListening((gameObject.layer).ToString() + (transform.position +  new Vector3(0, 1)) + "Added", SetupBlockAtPullLocationUp);
        EventManager.StartListening((gameObject.layer).ToString() + (transform.position + new Vector3(0, -1)) + "Added", SetupBlockAtPullLocationDown);
        EventManager.StartListening((gameObject.layer).ToString() + (transform.position + new Vector3(-1, 0)) + "Added", SetupBlockAtPullLocationLeft);
        EventManager.StartListening((gameObject.layer).ToString() + (transform.position + new Vector3(1, 0)) + "Added", SetupBlockAtPullLocationRight);
    }

    public override void InitFromFile(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        base.InitFromFile(itemTransferBase, playerController);
        SetupPulls();
    }

    private void SetupBlockAtPullLocationUp()
    {
        // If the cell is empty or its object has no IIntemOutput, outputs[UP] is left as it was.
        // Otherwise the link is stored, this pipe registers itself on the neighbour under UP, and
        // pulling starts right away.
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(0, 1), gameObject.layer))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0, 1), gameObject.layer);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.UP] = outputTest;
                outputTest.AddOutput(this, FacingDirect.UP); // so it can tell this guy an item was added
                StartPulling(FacingDirect.UP);
            }
        }
    }
    /// <summary>
    /// Same steps as the UP setup, one cell below.
    /// </summary>
    private void SetupBlockAtPullLocationDown()
    {
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(0, -1), gameObject.layer))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0, -1), gameObject.layer);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.DOWN] = outputTest;
                outputTest.AddOutput(this, FacingDirect.DOWN); // so it can tell this guy an item was added
                StartPulling(FacingDirect.DOWN);
            }
        }
    }
    /// <summary>
    /// Same steps as the UP setup, one cell to the left.
    /// </summary>
    private void SetupBlockAtPullLocationLeft()
    {
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(-1, 0), gameObject.layer))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(-1, 0), gameObject.layer);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.LEFT] = outputTest;
                outputTest.AddOutput(this, FacingDirect.LEFT); // so it can tell this guy an item was added
                StartPulling(FacingDirect.LEFT);
            }
        }
    }
    /// <summary>
    /// Same steps as the UP setup, one cell to the right.
    /// </summary>
    private void SetupBlockAtPullLocationRight()
    {
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(1, 0), gameObject.layer))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(1, 0), gameObject.layer);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.RIGHT] = outputTest;
                outputTest.AddOutput(this, FacingDirect.RIGHT); // so it can tell this guy an item was added
                StartPulling(FacingDirect.RIGHT);
            }
        }
    }
    /// <summary>
    /// Same cell one layer up (layer + 1) counts as BACK; SetupPulls only calls this where that
    /// layer is below BACK_GROUND.
    /// </summary>
    private void SetupBlockAtPullLocationBack()
    {
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(0, 0), gameObject.layer + 1))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0, 0), gameObject.layer + 1);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.BACK] = outputTest;
                outputTest.AddOutput(this, FacingDirect.BACK); // so it can tell this guy an item was added
                StartPulling(FacingDirect.BACK);
            }
        }

    }

    /// <summary>
    /// Same cell one layer down (layer - 1) counts as FRONT.
    /// </summary>
    private void SetupBlockAtPullLocationFront()
    {
        if (WorldManager.instance.CheckSpaceOccupied(transform.position + new Vector3(0, 0), gameObject.layer - 1))
        {
            GameObject blockAtPullLocation = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0, 0), gameObject.layer - 1);
            outputTest = blockAtPullLocation.GetComponent<IIntemOutput>();
            if (outputTest != null)
            {
                outputs[FacingDirect.FRONT] = outputTest;
                outputTest.AddOutput(this, FacingDirect.FRONT); // so it can tell this guy an item was added
                StartPulling(FacingDirect.FRONT);
            }
        }

    }

    /// <summary>
    /// The method name comes from the enum name, so FacingDirect.LEFT schedules "PullOnTickLEFT".
    /// Renaming an enum value or a PullOnTick method breaks the call. The first run happens at
    /// once, then one every tickRate seconds.
    /// </summary>
    private void StartPulling(FacingDirect facingDirect)
    {
        if (!isPullTicking[facingDirect])
        {
            isPullTicking[facingDirect] = true;
            InvokeRepeating("PullOnTick" + facingDirect.ToString(), 0, tickRate);
        }
    }

    /// <summary>
    /// Worked example with transferRate 3, a neighbour slot of stone x5 and an empty slot. Each
    /// pass rescans from index 0, takes one stone and stops the scan. Three passes move 3 stones.
    /// If this pipe fills after the first stone, the second pass finds nothing and the repeat is
    /// cancelled.
    /// </summary>
    protected virtual void PullOnTickUP()
    {
        if (outputs[FacingDirect.UP] == null)
        {
            CancelInvoke("PullOnTickUP");
            isPullTicking[FacingDirect.UP] = false;
            return;
        }
        // An empty neighbour stops the repeat. The neighbour's next ItemAddedToSelf starts it
        // again through ItemAdded.
        if (outputs[FacingDirect.UP].IsEmpty())
        {
            CancelInvoke("PullOnTickUP");
            isPullTicking[FacingDirect.UP] = false;
            return;
        }
        // The item list is read once per tick. Its amounts go stale as items move, so TakeItem's
        // result, not the snapshot, decides whether stock is left.
        List<ItemAndAmount> itemAndAmountPull = new List<ItemAndAmount>();
        itemAndAmountPull.AddRange(outputs[FacingDirect.UP].GetItems());
        int iteration = 0;
        bool didFindItem = true;
        while (iteration < transferRate && didFindItem)
        {
            didFindItem = false;
            iteration++;
            for (int i = 0; i < itemAndAmountPull.Count; i++)
            {
                // The && order matters. Empty slots (id -1) are skipped, and the fullness check
                // runs before TakeItem, so nothing is removed from the neighbour unless this pipe
                // can hold it.
                if (itemAndAmountPull[i].item.itemID != -1 && !IsFullWithItem(itemAndAmountPull[i].item.itemID) && (outputs[FacingDirect.UP].TakeItem(itemAndAmountPull[i].item)))
                {
                    didFindItem = true;
                    AddItem(itemAndAmountPull[i].item, FacingDirect.UP);
                    break;
                }

            }
            // Stops the repeat once nothing could move, whether from space or stock. The next
            // ItemAdded from that neighbour, or an item pushed on, starts it again.
            if (didFindItem == false)
            {
                CancelInvoke("PullOnTickUP");
                isPullTicking[FacingDirect.UP] = false;
            }
        }
        // Runs after every tick, including one that moved nothing or cancelled itself.
        StartTicking();
    }

    /// <summary>
    /// Same as PullOnTickUP for the DOWN side. Each CancelInvoke string must equal this method's
    /// name.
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
        List<ItemAndAmount> itemAndAmountPull = new List<ItemAndAmount>();
        itemAndAmountPull.AddRange(outputs[FacingDirect.DOWN].GetItems());
        int iteration = 0;
        bool didFindItem = true;
        while (iteration < transferRate && didFindItem)
        {
            didFindItem = false;
            iteration++;
            for (int i = 0; i < itemAndAmountPull.Count; i++)
            {
                if (itemAndAmountPull[i].item.itemID != -1 && !IsFullWithItem(itemAndAmountPull[i].item.itemID) && (outputs[FacingDirect.DOWN].TakeItem(itemAndAmountPull[i].item)))
                {
                    didFindItem = true;
                    AddItem(itemAndAmountPull[i].item, FacingDirect.DOWN);
                    break;
                }

            }
            if (didFindItem == false)
            {
                CancelInvoke("PullOnTickDOWN");
                isPullTicking[FacingDirect.DOWN] = false;
            }
        }
        StartTicking();
    }

    /// <summary>
    /// Same as PullOnTickUP for the LEFT side.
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
        List<ItemAndAmount> itemAndAmountPull = new List<ItemAndAmount>();
        itemAndAmountPull.AddRange(outputs[FacingDirect.LEFT].GetItems());
        int iteration = 0;
        bool didFindItem = true;
        while (iteration < transferRate && didFindItem)
        {
            didFindItem = false;
            iteration++;
            for (int i = 0; i < itemAndAmountPull.Count; i++)
            {
                if (itemAndAmountPull[i].item.itemID != -1 && !IsFullWithItem(itemAndAmountPull[i].item.itemID) && (outputs[FacingDirect.LEFT].TakeItem(itemAndAmountPull[i].item)))
                {
                    didFindItem = true;
                    AddItem(itemAndAmountPull[i].item, FacingDirect.LEFT);
                    break;
                }

            }
            if (didFindItem == false)
            {
                CancelInvoke("PullOnTickLEFT");
                isPullTicking[FacingDirect.LEFT] = false;
            }
        }
        StartTicking();
    }

    /// <summary>
    /// Same as PullOnTickUP for the RIGHT side.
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
        List<ItemAndAmount> itemAndAmountPull = new List<ItemAndAmount>();
        itemAndAmountPull.AddRange(outputs[FacingDirect.RIGHT].GetItems());
        int iteration = 0;
        bool didFindItem = true;
        while (iteration < transferRate && didFindItem)
        {
            didFindItem = false;
            iteration++;
            for (int i = 0; i < itemAndAmountPull.Count; i++)
            {
                if (itemAndAmountPull[i].item.itemID != -1 && !IsFullWithItem(itemAndAmountPull[i].item.itemID) && (outputs[FacingDirect.RIGHT].TakeItem(itemAndAmountPull[i].item)))
                {
                    didFindItem = true;
                    AddItem(itemAndAmountPull[i].item, FacingDirect.RIGHT);
                    break;
                }

            }
            if (didFindItem == false)
            {
                CancelInvoke("PullOnTickRIGHT");
                isPullTicking[FacingDirect.RIGHT] = false;
            }
        }
        StartTicking();
    }

    /// <summary>
    /// Same as PullOnTickUP for the BACK side.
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
        List<ItemAndAmount> itemAndAmountPull = new List<ItemAndAmount>();
        itemAndAmountPull.AddRange(outputs[FacingDirect.BACK].GetItems());
        int iteration = 0;
        bool didFindItem = true;
        while (iteration < transferRate && didFindItem)
        {
            didFindItem = false;
            iteration++;
            for (int i = 0; i < itemAndAmountPull.Count; i++)
            {
                if (itemAndAmountPull[i].item.itemID != -1 && !IsFullWithItem(itemAndAmountPull[i].item.itemID) && (outputs[FacingDirect.BACK].TakeItem(itemAndAmountPull[i].item)))
                {
                    didFindItem = true;
                    AddItem(itemAndAmountPull[i].item, FacingDirect.BACK);
                    break;
                }

            }
            if (didFindItem == false)
            {
                CancelInvoke("PullOnTickBACK");
                isPullTicking[FacingDirect.BACK] = false;
            }
        }
        StartTicking();
    }

    /// <summary>
    /// Same as PullOnTickUP for the FRONT side.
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
        List<ItemAndAmount> itemAndAmountPull = new List<ItemAndAmount>();
        itemAndAmountPull.AddRange(outputs[FacingDirect.FRONT].GetItems());
        int iteration = 0;
        bool didFindItem = true;
        while (iteration < transferRate && didFindItem)
        {
            didFindItem = false;
            iteration++;
            for (int i = 0; i < itemAndAmountPull.Count; i++)
            {
                if (itemAndAmountPull[i].item.itemID != -1 && !IsFullWithItem(itemAndAmountPull[i].item.itemID) && (outputs[FacingDirect.FRONT].TakeItem(itemAndAmountPull[i].item)))
                {
                    didFindItem = true;
                    AddItem(itemAndAmountPull[i].item, FacingDirect.FRONT);
                    break;
                }

            }
            if (didFindItem == false)
            {
                CancelInvoke("PullOnTickFRONT");
                isPullTicking[FacingDirect.FRONT] = false;
            }
        }
        StartTicking();
    }
    /// <summary>
    /// Called by a neighbour this pipe registered with, passing back the side key given to its
    /// AddOutput. The guard in StartPulling makes repeated calls harmless.
    /// </summary>
    public void ItemAdded(FacingDirect facingDirect)
    {
        StartPulling(facingDirect);
    }

    // An item pushed on frees space, so every side pulls again, as the Hopper's pull does.
    public override void UseItem(int itemNumber)
    {
        // The loop covers all six keys, including sides with no neighbour. Those ticks find a null
        // output and cancel themselves on their first run.
        base.UseItem(itemNumber);
        foreach (FacingDirect side in outputs.Keys)
        {
            StartPulling(side);
        }
    }

    /// <summary>
    /// Unlinking is skipped while the base's shutdown flag is set.
    /// </summary>
    private void OnDisable()
    {
        if (!shutdown)
        {
            onDeactivate();
        }

    }


    protected override void onDeactivate()
    {
        // The base teardown runs before the neighbour links are removed.
        base.onDeactivate();

        foreach (KeyValuePair<FacingDirect, IItemInput> facingItemInput in inputs)
        {
            if (facingItemInput.Value != null)
            {
                facingItemInput.Value.RemovePusher(this); // removes this block from everything pushing to it
            }
        }
        // This pipe registered on each neighbour under the side it pulls from, so removing by that
        // same key drops exactly that entry. For example, the pipe above a block removes DOWN from
        // it.
        foreach (KeyValuePair<FacingDirect, IIntemOutput> intemOutput in outputs)
        {
            if (intemOutput.Value != null)
            {
                intemOutput.Value.RemoveOutput(intemOutput.Key);
            }
        }
        // Stops the listeners SetupPulls started, so a block placed next to this cell later does
        // not link to this pipe.
        EventManager.StopListening((gameObject.layer + 1).ToString() + (transform.position + new Vector3(0, 0)) + "Added", SetupBlockAtPullLocationBack);
        EventManager.StopListening((gameObject.layer - 1).ToString() + (transform.position + new Vector3(0, 0)) + "Added", SetupBlockAtPullLocationFront);
        EventManager.StopListening((gameObject.layer).ToString() + (transform.position + new Vector3(0, 1)) + "Added", SetupBlockAtPullLocationUp);
        EventManager.StopListening((gameObject.layer).ToString() + (transform.position + new Vector3(0, -1)) + "Added", SetupBlockAtPullLocationDown);
        EventManager.StopListening((gameObject.layer).ToString() + (transform.position + new Vector3(-1, 0)) + "Added", SetupBlockAtPullLocationLeft);
        EventManager.StopListening((gameObject.layer).ToString() + (transform.position + new Vector3(1, 0)) + "Added", SetupBlockAtPullLocationRight);
    }

    /// <summary>
    /// Removes one unit of the given item from the first slot holding that exact ItemBase
    /// reference, mirrors the slot into the save data, and returns true. It returns false when no
    /// slot holds it. A slot at 2 drops to 1. A slot at 1 or less becomes the empty marker.
    /// </summary>
    public bool TakeItem(ItemBase item)
    {
        for (int i = 0; i < storedItems.Count; i++)
        {
            // This is a reference comparison. Two different ItemBase instances with the same
            // itemID do not match, which is why GetItems hands out the stored references.
            if (storedItems[i].item == item)
            {
                if (storedItems[i].amount > 1)
                {
                    // When this block's UI is open, the inventory view is told about the removal
                    // as well.
                    if (uiOpen)
                    {
                        inventoryScript.UseItem(storedItems[i].item.itemID);
                    }
                    storedItems[i].amount--;
                    // The save table is indexed by the layer offset from BACK_BLOCK and then by
                    // position. Slot i in save data must line up with slot i in storedItems.
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
                }
                else
                {
                    if (uiOpen)
                    {
                        inventoryScript.UseItem(storedItems[i].item.itemID);
                    }
                    // An empty slot is a fresh ItemBase with itemID -1 and amount -1. The pull
                    // loops skip that id.
                    storedItems[i] = new ItemAmountDirection(ScriptableObject.CreateInstance<ItemBase>(), -1, -1, FacingDirect.NULL);
                    storedItems[i].item.itemID = -1;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].quantity = storedItems[i].amount;
                    GameManager.instance.savedList.savableBlocks.itemTransferDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].storedItems[i].metaData = storedItems[i].metaData;
                }
                return (true);
            }
        }
        return (false);
    }

    public void AddOutput(IItemPuller itemPuller, FacingDirect facingDirect)
    {
        // Dictionary.Add throws ArgumentException if a puller is already registered for this side,
        // so RemoveOutput must run before the side is registered again.
        itemPullers.Add(facingDirect, itemPuller);
    }

    public void RemoveOutput(FacingDirect facingDirect)
    {
        // Removing a side that is not registered does nothing.
        itemPullers.Remove(facingDirect);
    }

    /// <summary>
    /// Trace: a pipe above this block linked through its DOWN setup with AddOutput(pipe, DOWN).
    /// Here it receives ItemAdded(DOWN) and restarts its PullOnTickDOWN.
    /// </summary>
    public void ItemAddedToSelf()
    {
        foreach (KeyValuePair<FacingDirect, IItemPuller> inputPuller in itemPullers)
        {
            if (inputPuller.Value != null)
            {
                inputPuller.Value.ItemAdded(inputPuller.Key);
            }
        }
    }

    /// <summary>
    /// Returns a new list with one entry per slot, empty slots included. Each entry carries the
    /// stored ItemBase reference, so TakeItem can find the slot again.
    /// </summary>
    public List<ItemAndAmount> GetItems()
    {
        List<ItemAndAmount> itemAndAmounts = new List<ItemAndAmount>();
        foreach (ItemAmountDirection itemAmount in storedItems)
        {
            itemAndAmounts.Add(new ItemAndAmount(itemAmount.item, itemAmount.amount, itemAmount.metaData));
        }
        return (itemAndAmounts);
    }

    public override void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        // Adds nothing beyond the base behaviour.
        base.ItemsUpdated(InventoryItems, itemDatas);
    }


}
