/*
 * Binds a filter pipe's per-direction item lists to six serialized lists of UI slots and writes
 * slot edits back to the pipe. Init gives each slot its direction, index, item and this component.
 * Slot changes come back through ItemAdded and ItemRemoved, which update the pipe's items and
 * emptyFilters flag and then save. Init must run first, because both callbacks use the stored
 * pipe.
 */
using System.Collections.Generic;
using UnityEngine;

public class FilterPipeUI : MonoBehaviour
{
    FilterPipe filterPipe;

    [SerializeField] List<FilterSlot> upSlots = new List<FilterSlot>();
    [SerializeField] List<FilterSlot> downSlots = new List<FilterSlot>();
    [SerializeField] List<FilterSlot> leftSlots = new List<FilterSlot>();
    [SerializeField] List<FilterSlot> rightSlots = new List<FilterSlot>();
    [SerializeField] List<FilterSlot> frontSlots = new List<FilterSlot>();
    [SerializeField] List<FilterSlot> backSlots = new List<FilterSlot>();

    /// <summary>
    /// Each slot list must hold at least as many slots as the pipe has items for that direction,
    /// because slot i is taken by the item's own index.
    /// </summary>
    public void Init(FilterPipe filterPipe)
    {
        this.filterPipe = filterPipe;

        for(int i = 0; i < filterPipe.items[FacingDirect.UP].Count; ++i)
        {
            upSlots[i].Init(FacingDirect.UP, i, filterPipe.items[FacingDirect.UP][i], this);
        }

        for (int i = 0; i < filterPipe.items[FacingDirect.DOWN].Count; ++i)
        {
            downSlots[i].Init(FacingDirect.DOWN, i, filterPipe.items[FacingDirect.DOWN][i], this);
        }

        for (int i = 0; i < filterPipe.items[FacingDirect.LEFT].Count; ++i)
        {
            leftSlots[i].Init(FacingDirect.LEFT, i, filterPipe.items[FacingDirect.LEFT][i], this);
        }

        for (int i = 0; i < filterPipe.items[FacingDirect.RIGHT].Count; ++i)
        {
            rightSlots[i].Init(FacingDirect.RIGHT, i, filterPipe.items[FacingDirect.RIGHT][i], this);
        }

        for (int i = 0; i < filterPipe.items[FacingDirect.BACK].Count; ++i)
        {
            backSlots[i].Init(FacingDirect.BACK, i, filterPipe.items[FacingDirect.BACK][i], this);
        }

        for (int i = 0; i < filterPipe.items[FacingDirect.FRONT].Count; ++i)
        {
            frontSlots[i].Init(FacingDirect.FRONT, i, filterPipe.items[FacingDirect.FRONT][i], this);
        }
    }

    public void ItemAdded(FacingDirect facingDirect, int slotNum, ItemBase item)
    {
        filterPipe.items[facingDirect][slotNum] = item;
        filterPipe.emptyFilters[facingDirect] = false;
        filterPipe.SaveItems();
    }

    public void ItemRemoved(FacingDirect facingDirect, int slotNum)
    {
        // An empty slot is a fresh ItemBase with itemID -1 rather than null, so the scan below can
        // read itemID on every entry.
        filterPipe.items[facingDirect][slotNum] = ScriptableObject.CreateInstance<ItemBase>();
        filterPipe.items[facingDirect][slotNum].itemID = -1;

        // For example, removing index 0 from [5, -1] leaves [-1, -1] and flags the direction
        // empty, while [5, 7] leaves [-1, 7] and the flag is unchanged.
        bool hasFilter = false;
        for (int i = 0; i < filterPipe.items[facingDirect].Count; ++i)
        {
            if (filterPipe.items[facingDirect][i].itemID != -1)
            {
                hasFilter = true;
                break;
            }
        }

        if (!hasFilter)
        {
            filterPipe.emptyFilters[facingDirect] = true;
        }
        filterPipe.SaveItems();
    }
}
