using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Inventory slot that takes dropped item icons and merges, swaps or replaces stacks in one or two
/// inventories.
/// </summary>
public class Slot : MonoBehaviour, IDropHandler
{
    public int slotNum;

    public InventoryScript inv;

    [SerializeField]
    private Outline outline;
    
    public PlayerController playerContRef;

    private void Awake()
    {
        outline = gameObject.GetComponent<Outline>();
    }

    public virtual void OnDrop(PointerEventData eventData)
    {
        if(playerContRef.isInventoryOpen())
        {
            ItemData droppedItem = eventData.pointerDrag.GetComponent<ItemData>();
            ItemData itemInSlot = null;
            // The slot's stack icon is kept as child 0.
            if (transform.childCount > 0)
                itemInSlot = transform.GetChild(0).GetComponent<ItemData>();
            if (droppedItem)
            {
                //Item slot empty?
                if (inv.items[slotNum].itemID == -1)
                {
                    //empty slot from within same inventory?
                    if (droppedItem.invScript == inv)
                    {
                        inv.items[slotNum] = droppedItem.item;
                        inv.itemDatas[slotNum] = droppedItem;
                        droppedItem.slot = slotNum;
                    }
                    else
                    {
                        inv.items[slotNum] = droppedItem.item;
                        inv.itemDatas[slotNum] = droppedItem;
                        droppedItem.slot = slotNum;
                        droppedItem.invScript = inv;
                    }
                }
                else if (inv.items[slotNum].itemID == droppedItem.item.itemID && inv.items[slotNum].stackLimit > inv.itemDatas[slotNum].Amount + droppedItem.Amount)
                {
                    //same stackable item, item in slot plus item transferring < stacklimit

                    //combine amounts no matter what inv is in/out
                    itemInSlot.Amount += droppedItem.Amount;
                    // Child 0 of the icon is its amount label.
                    itemInSlot.transform.GetChild(0).GetComponent<Text>().text = itemInSlot.Amount.ToString();
                    Destroy(eventData.pointerDrag.gameObject);
                    // No end of drag for the merged icon: it would put itself back in its old slot.
                    eventData.pointerDrag = null;
                    droppedItem.invScript.InventoryUpdated();
                    inv.InventoryUpdated();
                }
                else if (inv.items[slotNum].itemID == droppedItem.item.itemID)
                {
                    //same stackable item, item in slot plus item transferring >= stacklimit
                    // Example: limit 64, slot 50, dropped 20 gives sum 70, so 6 is left over and
                    // the slot fills to 64.
                    int newStackSum = itemInSlot.Amount + droppedItem.Amount;
                    int leftover = newStackSum - inv.items[slotNum].stackLimit;
                    itemInSlot.Amount += droppedItem.Amount - leftover;
                    itemInSlot.transform.GetChild(0).GetComponent<Text>().text = itemInSlot.Amount.ToString();
                    inv.itemDatas[slotNum] = itemInSlot;

                    //put the left over amount back where it was grabbed
                    droppedItem.invScript.items[droppedItem.slot] = droppedItem.item;
                    eventData.pointerDrag.transform.SetParent(droppedItem.invScript.slots[droppedItem.slot].transform);
                    eventData.pointerDrag.transform.SetAsFirstSibling();   //forces the item to be shown on top of the other icons
                    // The whole dropped stack comes out of its source inventory, and the leftover
                    // is then added back to this inventory.
                    droppedItem.invScript.RemoveItemStack(droppedItem.item.itemID, droppedItem.Amount);
                    inv.AddMultipleItems(droppedItem.item.itemID, -1, leftover);
                    eventData.pointerDrag = null;
                    inv.InventoryUpdated(); 
                }
                else if (droppedItem.invScript == inv && droppedItem.invScript.items[droppedItem.slot].itemID == droppedItem.item.itemID)
                {
                    //swapping two slots within one inv

                    //we know the thing we dropped onto has an itemdata so store it for transfering later
                    ItemData origSlotItemData = transform.GetChild(0).GetComponent<ItemData>();
                    origSlotItemData.slot = droppedItem.slot;

                    // The old icon goes to the dropped stack's former slot before the arrays are
                    // swapped.
                    origSlotItemData.transform.SetParent(droppedItem.invScript.slots[droppedItem.slot].transform);
                    origSlotItemData.transform.SetAsFirstSibling();
                    origSlotItemData.transform.position = droppedItem.invScript.slots[droppedItem.slot].transform.position;
                    origSlotItemData.resizeRect();

                    //swapping them with the script refs
                    inv.items[droppedItem.slot] = inv.items[slotNum];
                    inv.itemDatas[droppedItem.slot] = inv.itemDatas[slotNum];
                    inv.items[slotNum] = droppedItem.item;
                    inv.itemDatas[slotNum] = droppedItem;

                    //updating the dropped item slot to its new slot (this one)
                    droppedItem.slot = slotNum;
                    inv.RefreshSlot();
                    inv.InventoryUpdated();
                }
                else if (droppedItem.invScript.items[droppedItem.slot].itemID == droppedItem.item.itemID)
                {
                    //swapping two slots from two inv's

                    //we know the thing we dropped onto has an itemdata so store it for transfering later
                    ItemData origSlotItemData = transform.GetChild(0).GetComponent<ItemData>();
                    origSlotItemData.slot = droppedItem.slot;
                    origSlotItemData.invScript = droppedItem.invScript;

                    origSlotItemData.transform.SetParent(origSlotItemData.invScript.slots[origSlotItemData.slot].transform, true);
                    origSlotItemData.transform.SetAsFirstSibling();
                    origSlotItemData.transform.position = origSlotItemData.invScript.slots[origSlotItemData.slot].transform.position;
                    origSlotItemData.resizeRect();
                    origSlotItemData.rectTransform.position = origSlotItemData.invScript.slots[origSlotItemData.slot].transform.position;

                    //swapping them with the script refs
                    InventoryScript sourceInv = droppedItem.invScript;

                    droppedItem.invScript.items[droppedItem.slot] = inv.items[slotNum];
                    droppedItem.invScript.itemDatas[droppedItem.slot] = inv.itemDatas[slotNum];
                    inv.itemDatas[slotNum] = droppedItem;
                    inv.items[slotNum] = droppedItem.item;

                    //updating the dropped item slot to its new slot (this one)
                    droppedItem.invScript = inv;
                    droppedItem.slot = slotNum;
                    inv.RefreshSlot();
                    sourceInv.RefreshSlot();
                    inv.InventoryUpdated();
                }
                else
                {
                    //slot item doesnt match, not empty and not swappable, replacing entirely
                    //spawn one of the existing items (do before the swap)
                    WorldManager.instance.SpawnDropObject(inv.items[slotNum], inv.itemDatas[slotNum].metaData, inv.itemDatas[slotNum].Amount, playerContRef.transform.position);

                    //destroy the other item in the slot (do before the swap)
                    Destroy(transform.GetChild(0).gameObject);

                    //swapping them with the script refs
                    inv.items[slotNum] = droppedItem.item;
                    inv.itemDatas[slotNum] = droppedItem;
                    droppedItem.invScript = inv;
                    droppedItem.slot = slotNum;

                    inv.InventoryUpdated();
                }
            }

        }
    }

    public void OutlineOff()
    {
        outline.enabled = false;
    }

    public void OutlineOn()
    {
        outline.enabled = true;
    }
}
