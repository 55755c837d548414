/*
 * Turns a dropped item into a pickup. Init must run first: it stores the item, count and target
 * inventory, and sets the parent's sprite and sorting order. While the player overlaps the
 * trigger, units move one at a time into the main inventory, then into the toolbar. If both are
 * full, pickup pauses for two seconds before trying again. Once every unit is taken, the parent
 * object is destroyed.
 */
using UnityEngine;

public class DropObject : MonoBehaviour
{
    private int quantity;
    private float metaData;
    private ItemBase item;
    private InventoryScript playerInventory;
    private Collider2D collid;
    /// <summary>
    /// Stops repeated OnTriggerStay2D calls from starting a second pickup while one is running or
    /// paused.
    /// </summary>
    private bool done;
    private int layer;
    private EffectsManager effectsManager;

    public void Init(ItemBase item, float metaData, int quantity, InventoryScript inventory, int layer, EffectsManager effectsManager)
    {
        this.item = item;
        this.metaData = metaData;
        this.quantity = quantity;
        this.layer = layer;
        this.effectsManager = effectsManager;
        transform.parent.GetComponent<SpriteRenderer>().sprite = item.itemSprite;
        // Negating the layer puts higher layers further back; for example, layer 2 gets sorting
        // order -2.
        transform.parent.GetComponent<SpriteRenderer>().sortingOrder = layer * -1;
        playerInventory = inventory;
        done = false;
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if(collision.gameObject.tag == "Player" && item != null && !done)
        {
            done = true;

            // Each pass places one unit, and quantity drops only when a unit is placed.
            while (quantity > 0)
            {
                if (!playerInventory.isFullCheckWithItem(item.itemID))
                {
                    playerInventory.AddItem(item.itemID, -1, metaData);
                    if (!playerInventory.playerControllerRef.isInventoryOpen())
                    {
                        effectsManager.PlayNewSoundEffect(3, 0.3f, Random.Range(0.9f, 1.6f), false, transform.position, (this.layer - (int)LayerTypes.BACK_BLOCK));    //PLAY PICKUP SOUND WHEN PICKED UP
                    }
                    quantity--;
                }
                else if (!playerInventory.toolbarInv.isFullCheckWithItem(item.itemID))
                {
                    playerInventory.toolbarInv.AddItem(item.itemID, -1, metaData);
                    if (!playerInventory.playerControllerRef.isInventoryOpen())
                    {
                        effectsManager.PlayNewSoundEffect(3, 0.3f, Random.Range(0.9f, 1.6f), false, transform.position, (this.layer - (int)LayerTypes.BACK_BLOCK)); //PLAY PICKUP SOUND WHEN PICKED UP
                    }
                    quantity--;
                }
                else
                {
                    // Leaves done true so the overlapping player does not retry on every physics
                    // step; the remaining quantity stays on the drop.
                    Invoke("PickupReset", 2f);
                    return;
                }
            }
            Destroy(transform.parent.gameObject);
        }
    }

    private void PickupReset()
    {
        // Lets the next OnTriggerStay2D try again with whatever quantity is left.
        done = false;
        transform.position = transform.position + new Vector3(0, 0.0001f, 0);
    }
}
