/*
 * Routes the items a pipe holds to neighbouring blocks. It sends each item first to sides whose
 * filter list contains it, and otherwise to sides with no filter at all. Each of the six
 * directions has a list of filter slots, and an itemID of -1 marks an empty slot. Init builds
 * these slots blank and registers a matching list of IDs in the save data, while InitFromFile
 * rebuilds them from saved IDs. SaveItems copies the current filter IDs back into that saved
 * entry, so it needs that entry to exist with matching slot counts. UpdateOnTick runs while the
 * pipe holds items and stops itself when nothing more can move.
 */
using System.Collections.Generic;
using UnityEngine;

public class FilterPipe : BaseItemTransfer, IInteractable
{
    /// <summary>
    /// Filter slots per direction, indexed by slot; an entry whose itemID is -1 is a blank
    /// placeholder rather than a real filter item.
    /// </summary>
    public Dictionary<FacingDirect, List<ItemBase>> items = new Dictionary<FacingDirect, List<ItemBase>>();
    /// <summary>
    /// True for a side whose filter holds no real items; the fallback pass in UpdateOnTick sends
    /// only to such sides. In this class only InitFromFile sets an entry to false.
    /// </summary>
    public Dictionary<FacingDirect, bool> emptyFilters = new Dictionary<FacingDirect, bool>();

    public override void Init(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        FilterPipeBase filterPipeBase = itemTransferBase as FilterPipeBase;

        Dictionary<FacingDirect, List<int>> saveItems = new Dictionary<FacingDirect, List<int>>();

        // The six FacingDirect values are taken as 0 to 5. Every direction starts with an empty
        // filter list and an empty save list, and is marked as unfiltered.
        for (int i = 0; i < 6; i++)
        {
            saveItems.Add((FacingDirect)i, new List<int>());
            items.Add((FacingDirect)i, new List<ItemBase>());
            emptyFilters.Add((FacingDirect)i, true);
        }

        // The outer loop runs over slots and the inner one over directions, so each direction gets
        // slotsPerFilter blank placeholders; e.g. slotsPerFilter 3 gives 18 placeholders and six
        // save lists of three -1 values each.
        for (int i = 0; i < filterPipeBase.slotsPerFilter; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                items[(FacingDirect)j].Add(ScriptableObject.CreateInstance<ItemBase>());
                items[(FacingDirect)j][i].itemID = -1;
                saveItems[(FacingDirect)j].Add(-1);
            }
        }

        // Save data is grouped per layer, offset from BACK_BLOCK, then keyed by world position;
        // Dictionary.Add throws if this layer already has an entry at this position.
        GameManager.instance.savedList.savableBlocks.filterPipeDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, saveItems);

        base.Init(itemTransferBase, playerController);
    }

    public void SaveItems()
    {
        // Writes by slot index, so each saved list must have at least as many slots as the
        // matching filter list, which Init and InitFromFile both give it.
        for (int i = 0; i < items.Count; i++)
        {
            for (int j = 0; j < items[(FacingDirect)i].Count; j++)
            {
                GameManager.instance.savedList.savableBlocks.filterPipeDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position][(FacingDirect)i][j] = items[(FacingDirect)i][j].itemID;
            }
        }
    }

    public override void InitFromFile(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        // Unlike Init, the number of slots comes from the saved lists rather than from
        // slotsPerFilter.
        for (int i = 0; i < 6; i++)
        {
            items.Add((FacingDirect)i, new List<ItemBase>());
            emptyFilters.Add((FacingDirect)i, true);
        }

        // The outer count is the number of saved directions, each read as FacingDirect i, so it
        // must not exceed the six lists created above.
        for (int i = 0; i < GameManager.instance.LoadGame().savableBlocks.filterPipeDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].Count; i++)
        {
            for (int j = 0; j < GameManager.instance.LoadGame().savableBlocks.filterPipeDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position][(FacingDirect)i].Count; j++)
            {
                // A saved -1 becomes a fresh blank placeholder; any other ID is resolved to its
                // item through DataManager.
                if (GameManager.instance.LoadGame().savableBlocks.filterPipeDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position][(FacingDirect)i][j] == -1)
                {
                    items[(FacingDirect)i].Add(ScriptableObject.CreateInstance<ItemBase>());
                    items[(FacingDirect)i][j].itemID = -1;
                }
                else
                {
                    items[(FacingDirect)i].Add(DataManager.instance.GetItemByID(GameManager.instance.LoadGame().savableBlocks.filterPipeDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position][(FacingDirect)i][j]));
                }
            }
        }

        // A side counts as filtered once any of its slots holds a real item; a side with only -1
        // slots keeps its true flag.
        for (int i = 0; i < items.Count; i++)
        {
            bool isClear = true;

            for (int j = 0; j < items[(FacingDirect)i].Count; j++)
            {
                if (items[(FacingDirect)i][j].itemID != -1)
                {
                    isClear = false;
                    break;
                }
            }

            if (!isClear)
            {
                emptyFilters[(FacingDirect)i] = false;
            }
        }
        base.InitFromFile(itemTransferBase, playerController);
    }
    public override InventoryScript GetInventoryScript()
    {
        // The pipe exposes no InventoryScript; its UI is the FilterPipeUI built in Interact.
        return null;
    }
    public override GameObject GetUI()
    {
        return ui;
    }
    public bool Interact(ItemBase item)
    {
        // Each call instantiates a new UI under the shared holder, with worldPositionStays false
        // so it keeps its prefab layout, and the method returns false on every call.
        ui = Instantiate(itemTransferBase.uiPrefab);
        ui.transform.SetParent(UIManager.uiHolder.transform, false);
        ui.GetComponent<FilterPipeUI>().Init(this);

        playerController.OpenAltInventory(this);

        return false;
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
        // Neighbours are fetched fresh on each tick, each one paired with the direction used to
        // pick its filter list.
        neighbourObjects.Clear();
        neighbourObjects.AddRange(WorldManager.instance.GetNeighbourObjects3DWithDirection(transform.position, gameObject.layer));

        int numSent = 0;
        bool foundItem = true;

        // Each round of this loop sends at most one item, so up to transferRate items move per
        // tick; e.g. with transferRate 2 and two stored stone items, two rounds each send one and
        // the loop ends at numSent 2.
        while (numSent < transferRate && foundItem)
        {
            foundItem = false;

            // First pass: a neighbour only receives an item that is in its side's filter list, and
            // never one sent back toward the side it came from.
            for (int i = 0; i < neighbourObjects.Count; i++)
            {
                bool isComplete = false;
                inputTest = neighbourObjects[i].obj.GetComponent<IItemInput>();

                if (inputTest != null)
                {
                    for (int j = 0; j < storedItems.Count; j++)
                    {
                        if (storedItems[j].item.itemID != -1 && !inputTest.IsFullWithItem(storedItems[j].item.itemID))
                        {
                            if (neighbourObjects[i].direct != storedItems[j].sourceDirection)
                            {
                                if (items[neighbourObjects[i].direct].Contains(storedItems[j].item))
                                {
                                    // The inverse of the neighbour's direction is passed as the
                                    // side the item enters the receiver from.
                                    if (inputTest.AddItem(storedItems[j].item, Utilities.InverseFacingDirection(neighbourObjects[i].direct)))
                                    {
                                        // While the UI is open, its displayed copy is decremented
                                        // too, so it stays in step with the stored amount that
                                        // UseItem reduces.
                                        if (uiOpen)
                                        {
                                            inventoryScript.UseItem(storedItems[j].item.itemID);
                                        }
                                        isComplete = true;
                                        foundItem = true;
                                        numSent++;
                                        UseItem(storedItems[j].item.itemID);
                                        didChange = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (isComplete)
                    {
                        break;
                    }
                }
            }

            // The fallback pass runs only when no filtered side took anything this round, and then
            // sends only to sides without filter entries, so within a round a filter match is
            // preferred over an unfiltered side.
            if (!foundItem)
            {
                for (int i = 0; i < neighbourObjects.Count; i++)
                {
                    bool isComplete = false;
                    inputTest = neighbourObjects[i].obj.GetComponent<IItemInput>();

                    if (inputTest != null)
                    {
                        for (int j = 0; j < storedItems.Count; j++)
                        {
                            if (storedItems[j].item.itemID != -1 && !inputTest.IsFullWithItem(storedItems[j].item.itemID))
                            {
                                if (neighbourObjects[i].direct != storedItems[j].sourceDirection)
                                {
                                    if (emptyFilters[neighbourObjects[i].direct] && inputTest.AddItem(storedItems[j].item, Utilities.InverseFacingDirection(neighbourObjects[i].direct)))
                                    {
                                        if (uiOpen)
                                        {
                                            inventoryScript.UseItem(storedItems[j].item.itemID);
                                        }
                                        isComplete = true;
                                        foundItem = true;
                                        numSent++;
                                        UseItem(storedItems[j].item.itemID);
                                        didChange = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (isComplete)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // If the last round moved nothing, the repeating invoke is cancelled until ticking is
        // started again.
        if (!foundItem)
        {
            CancelInvoke("UpdateOnTick");
            ticking = false;
        }

        // The saved slots are updated by index from storedItems, and only when something moved.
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
        // When shutdown is set, onDeactivate is skipped and this pipe's saved entries stay in
        // place.
        if (!shutdown)
        {
            onDeactivate();
        }
    }
    protected override void onDeactivate()
    {
        base.onDeactivate();

        // Drops this pipe's filter IDs from the save data for its layer and position.
        GameManager.instance.savedList.savableBlocks.filterPipeDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }
}
