/*
 * Handles an inventory icon that holds an item, its amount, its slot index and its metadata, and
 * lets it be lifted, dragged and put back by pointer. When the inventory is open, a press on a
 * non-empty icon moves it onto the drag canvas, marks its slot empty in the owning inventory's
 * arrays and shows the tooltip. Otherwise the press selects the slot on the player. A release
 * without dragging, or the end of a drag, returns the icon to its recorded slot if that slot is
 * empty or holds the same item ID. If not, the stack is spawned as a world drop.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ItemData : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public ItemBase item;
    public int Amount;
    /// <summary>
    /// Index into invScript.items, itemDatas and slots. Slot.OnDrop rewrites it, and invScript,
    /// when the icon lands elsewhere, so the return logic uses the new place.
    /// </summary>
    public int slot;
    /// <summary>
    /// -1 means no metadata. Tooltip shows durability only for other values, and the value travels
    /// with the stack when it is dropped into the world.
    /// </summary>
    public float metaData = -1;

    public InventoryScript invScript;
    public Tooltip tooltip;
    GameObject inv;
    /// <summary>
    /// Holds the icon while it is lifted. Having this as the parent is how OnEndDrag and
    /// OnPointerUp tell that the icon is still being held.
    /// </summary>
    GameObject DragObject;

    public RectTransform rectTransform;
    private bool owned = false;
    /// <summary>
    /// Set by OnDrag and cleared at the end of OnPointerUp, so the release of a real drag skips the
    /// click-return path.
    /// </summary>
    private bool hasDragged = false;

    PlayerController playerContRef;

    void Start()
    {
        DragObject = GameObject.Find("DragCanvas");
        rectTransform = gameObject.GetComponent<RectTransform>();
        playerContRef = invScript.playerControllerRef;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (item.itemID != -1 && playerContRef.isInventoryOpen())
        {
            transform.position = eventData.position;
            hasDragged = true;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // A stack still held on the drag canvas goes back even if the inventory closed meanwhile.
        if (playerContRef.isInventoryOpen() || transform.parent == DragObject.transform)
        {
            // Another item may have taken the recorded slot meanwhile. In that case the stack
            // cannot go back and is dropped at the player's position instead.
            if (invScript.items[slot].itemID == item.itemID || invScript.items[slot].itemID == -1)
            {
                transform.SetParent(invScript.slots[slot].transform, true);

                transform.SetAsFirstSibling();

                transform.position = invScript.slots[slot].transform.position;
                resizeRect();
                // The position is set again after the anchors change, so the icon sits centred on
                // the slot.
                rectTransform.position = invScript.slots[slot].transform.position;

                //back in inventory
                invScript.items[slot] = item;
                invScript.itemDatas[slot] = this;

                invScript.RefreshSlot();
                invScript.InventoryUpdated();
            }
            else
            {
                WorldManager.instance.SpawnDropObject(item, metaData, Amount, playerContRef.transform.position);
                Destroy(gameObject);

                invScript.RefreshSlot();
                invScript.InventoryUpdated();
            }
        }
        // Restores raycast hits that OnPointerDown turned off, so the icon can be pressed again.
        GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (item.itemID != -1 && playerContRef.isInventoryOpen())
        {
            transform.SetParent(DragObject.transform, true);

            transform.SetAsFirstSibling();

            transform.position = eventData.position;

            // A fresh ItemBase with ID -1 marks the slot free, while the icon keeps its own item
            // reference so it can be put back.
            invScript.items[slot] = ScriptableObject.CreateInstance<ItemBase>();
            invScript.items[slot].itemID = -1;
            invScript.itemDatas[slot] = null;
            invScript.RefreshSlot();
            invScript.InventoryUpdated();

            // Letting raycasts pass through the held icon lets the Slot under the pointer receive
            // OnDrop.
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            tooltip.Activate(gameObject);
        }
        else
        {
            // A press on an empty icon, or any press while the inventory is closed, only selects
            // this slot.
            playerContRef.ChangeSelectedSlot(slot);
        }

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (hasDragged == false) 
        {
            if(playerContRef.isInventoryOpen() || transform.parent == DragObject.transform)
            {
                if(invScript.items[slot].itemID == item.itemID || invScript.items[slot].itemID == -1)
                {
                    transform.SetParent(invScript.slots[slot].transform, true);

                    transform.SetAsFirstSibling();

                    transform.position = invScript.slots[slot].transform.position;
                    resizeRect();

                    invScript.items[slot] = item;
                    invScript.itemDatas[slot] = this;

                    invScript.InventoryUpdated();
                }
                else
                {
                    WorldManager.instance.SpawnDropObject(item, metaData, Amount, playerContRef.transform.position);
                    invScript.InventoryUpdated();
                    Destroy(gameObject);

                }
            }
        }
        invScript.RefreshSlot();
        tooltip.Deactivate();
        hasDragged = false;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    public void resizeRect()
    {
        rectTransform.anchorMin = new Vector2(0, 0);
        rectTransform.anchorMax = new Vector2(1, 1);
        // With the anchors spanning the slot, a sizeDelta of -10 leaves 5 units on each side, so a
        // 60-wide slot gives a 50-wide icon.
        rectTransform.sizeDelta = new Vector2(-10, -10);
    }
}
