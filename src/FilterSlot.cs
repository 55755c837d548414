/*
 * One filter slot in a pipe filter window. Dropping an inventory item shows its sprite and reports
 * it to FilterPipeUI, and releasing the pointer over a filled slot empties it and reports the
 * removal. Both reports carry the facing direction and slot number given to Init.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FilterSlot : Slot, IDropHandler, IPointerUpHandler {

    public Image displayImage;
    FacingDirect facingDirect;
    FilterPipeUI pipeUI;
    bool itemStored;

    public void Init(FacingDirect facingDirect, int slotNum, ItemBase item, FilterPipeUI filterPipeUI) {
        pipeUI = filterPipeUI;
        this.facingDirect = facingDirect;
        this.slotNum = slotNum;

        // An item with ID -1 leaves the slot looking empty.
        if (item.itemID != -1) {
            itemStored = true;
            displayImage.sprite = item.itemSprite;
            displayImage.color = Color.white;
        }
    }

    public override void OnDrop(PointerEventData eventData) {
        ItemData item = eventData.pointerDrag.GetComponent<ItemData>();
        // Dragged objects without ItemData are ignored.
        if (item) {
            displayImage.sprite = item.item.itemSprite;
            displayImage.color = Color.white;
            itemStored = true;
            pipeUI.ItemAdded(facingDirect, slotNum, item.item);
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (itemStored) {
            itemStored = false;
            displayImage.sprite = null;
            displayImage.color = Color.clear;
            pipeUI.ItemRemoved(facingDirect, slotNum);
        }
    }
}
