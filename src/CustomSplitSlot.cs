/*
 * Slot that holds a StackManager reference and leaves dropping to the base Slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomSplitSlot : Slot {

    public StackManager stackManager;

    public override void OnDrop(PointerEventData eventData) {
        base.OnDrop(eventData);
    }
}
