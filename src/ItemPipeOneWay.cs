/*
 * Implements a one-way pipe block that holds items and on each tick pushes them into the
 * IItemInput in the one cell it faces. That cell is the neighbour to the left, right, above or
 * below, or the same position on the next or previous layer for BACK and FRONT. SetFacingDirection
 * picks the sprite and rotation from tileKey and facingDirect, works out checkPos and checkLayer,
 * and saves the direction. It then calls Setup, which subscribes to that cell's "Added" event so
 * SetupInputs rebinds the receiver whenever something is placed there. SetupInputs registers the
 * pipe as a pusher and starts ticking. UpdateOnTick moves up to transferRate items per tick and
 * copies the stored slots into the save data. The direction is first chosen from the player's
 * position, later loaded from the save or changed by Interact, and onDeactivate undoes the save
 * entry, pusher registration and event subscription.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using BayatGames.SaveGameFree.Types;
using UnityEngine;

public class ItemPipeOneWay : BaseItemTransfer, IInteractable
{
    IIntemOutput outputTest;

    /// <summary>
    /// Serialized so it can be set on the prefab or in the inspector. At runtime it is overwritten
    /// by InitialFacingDirection, by the saved value in InitFromFile, or by Interact.
    /// </summary>
    [SerializeField]
    FacingDirect facingDirect;

    /// <summary>
    /// The layer and position used to build the event key Setup last subscribed to. They are kept
    /// so the next Setup and onDeactivate can unsubscribe from that exact key. Until the first
    /// Setup they keep their default values of 0 and the origin.
    /// </summary>
    private int lastCheckLayer;
    /// <summary>
    /// The cell the pipe pushes into, written by SetFacingDirection as the pipe's own position plus
    /// a one-cell offset for LEFT, RIGHT, UP and DOWN. UpdateOnTick, Setup and SetupInputs all read
    /// it.
    /// </summary>
    private Vector2 checkPos;
    private Vector2 lastCheckPos;
    /// <summary>
    /// Holds FRONT_BLOCK only until the first SetFacingDirection replaces it with the pipe's own
    /// layer, shifted by one for BACK and FRONT.
    /// </summary>
    private int checkLayer = (int)LayerTypes.FRONT_BLOCK;

    /// <summary>
    /// The receiver this pipe is currently registered with through AddPusher. It is kept so the
    /// registration can be undone through RemovePusher before rebinding and on deactivation.
    /// </summary>
    private IItemInput input;
    private Dictionary<FacingDirect, bool> isPullTicking = new Dictionary<FacingDirect, bool>();

    /// <summary>
    /// Placement-time setup for a newly built pipe. The pipe is recorded in the save data before
    /// the base runs, and only afterwards is its facing chosen from the player's position.
    /// </summary>
    public override void Init(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        // The rotatable-block save table is indexed by the layer's offset from BACK_BLOCK, so a
        // pipe on BACK_BLOCK uses slot 0 and one on BACK_BLOCK + 1 uses slot 1. The entry is keyed
        // by world position and stores the current facing. SetFacingDirection later overwrites
        // this entry with the direction it finally picks.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, facingDirect);
        base.Init(itemTransferBase, playerController);
        // Runs after base.Init because it reads playerController, which the base initialization is
        // handed. It ends in SetFacingDirection, which also performs Setup.
        InitialFacingDirection();
    }

    /// <summary>
    /// Restore path used when loading a saved world. Instead of looking at the player, it reads the
    /// facing that was stored for this layer slot and position.
    /// </summary>
    public override void InitFromFile(ItemTransferBase itemTransferBase, PlayerController playerController)
    {
        // Looks up the direction with the same layer offset and position key that Init and
        // SetFacingDirection write, so the pipe must be at the exact position it was saved at. The
        // value is assigned before the base call so the base initialization already sees the
        // loaded direction.
        facingDirect = GameManager.instance.LoadGame().savableBlocks.rotatableBlockDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][this.transform.position];
        base.InitFromFile(itemTransferBase, playerController);
    }

    /// <summary>
    /// Runs once per transfer tick. It looks up whatever occupies the faced cell and moves as many
    /// as transferRate item transfers into it, scanning the stored slots in order. Ticking is
    /// cancelled when the pipe is empty or when a whole scan finds nothing the receiver takes.
    /// </summary>
    protected override void UpdateOnTick()
    {
        // With nothing stored there is nothing to push. Pending invokes of this method are
        // cancelled by name and the ticking flag is cleared together with them.
        if (IsEmpty())
        {
            CancelInvoke("UpdateOnTick");
            ticking = false;
            return;
        }

        bool didChange = false;

      
            // The receiver is fetched again from the world every tick rather than taken from the
            // cached input field. Items therefore go to whatever currently sits at checkPos on
            // checkLayer.
            if (WorldManager.instance.CheckSpaceOccupied(checkPos, checkLayer))
            {

                IItemInput receiver = WorldManager.instance.GetObjectFromPosition(checkPos, checkLayer).GetComponent<IItemInput>();
                // If the object in the cell has no IItemInput component, nothing is moved and
                // didChange stays false, so this tick does not stop ticking.
                if (receiver != null)
                {
                    int count = 0;
                    bool hasPassed = true;
                    // Each pass of this loop makes at most one successful transfer. It runs until
                    // transferRate transfers have happened or a pass finds none. For example, with
                    // transferRate 3 and a receiver that accepts everything, up to three transfers
                    // happen in one tick.
                    while (count < transferRate && hasPassed)
                    {
                        hasPassed = false;
                        // Slots are always scanned from index 0, so the earliest slot holding an
                        // item the receiver accepts is served first.
                        for (int i = 0; i < storedItems.Count; i++)
                        {
                            // An itemID of -1 marks an empty slot, which is skipped.
                            if (storedItems[i].item.itemID != -1)
                            {
                                // IsFullWithItem is checked before AddItem, so a receiver that is
                                // full for one item ID does not stop later slots holding other IDs
                                // from being tried.
                                if (!receiver.IsFullWithItem(storedItems[i].item.itemID))
                                {
                                    // AddItem receives the inverse of facingDirect, as computed by
                                    // Utilities.InverseFacingDirection, so the receiver is told
                                    // the side opposite the one the pipe faces. Only a true result
                                    // counts as a transfer.
                                    if (receiver.AddItem(storedItems[i].item, Utilities.InverseFacingDirection(facingDirect)))
                                    {
                                        hasPassed = true;
                                        didChange = true;
                                        count++;
                                        // While the pipe's UI is open, the same UseItem is also
                                        // applied to inventoryScript so the open inventory view
                                        // follows the stored slot.
                                        if (uiOpen)
                                        {
                                            inventoryScript.UseItem(storedItems[i].item.itemID);
                                        }


                                        // UseItem is given the ID taken from this slot, and the
                                        // slot is not read again after this call before the break.
                                        UseItem(storedItems[i].item.itemID);
                                        // Leaving the for loop after one success makes the next
                                        // while pass rescan from slot 0. For example, with
                                        // transferRate 2, if slot 0 still holds an accepted item
                                        // after the first transfer, the second transfer comes from
                                        // slot 0 again.
                                        break;
                                    }
                                }

                            }
                        }

                        // A full scan with no transfer ends the while loop and also cancels
                        // ticking. The pipe then stays idle until something schedules ticks again,
                        // as SetupInputs does through StartTicking.
                        if (!hasPassed)
                        {
                            CancelInvoke("UpdateOnTick");
                            ticking = false;
                        }
                    }




                }


            }

        

        // The save data is written only when at least one item moved. Each live slot i is copied
        // into slot i of the saved entry for this layer slot and position, covering ID, quantity
        // and metadata.
        if (didChange)
        {
            for (int i = 0; i < storedItems.Count; i++)
            {
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][this.transform.position].storedItems[i].itemID = storedItems[i].item.itemID;
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][this.transform.position].storedItems[i].quantity = storedItems[i].amount;
                GameManager.instance.savedList.savableBlocks.itemTransferDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][this.transform.position].storedItems[i].metaData = storedItems[i].metaData;
            }
        }
    }
    
    
    /// <summary>
    /// Applies the current facingDirect. The tileKey string selects which group of sprites and
    /// rotations is used, and facingDirect selects the case within that group. Every case in every
    /// group gives the same target cell: one step left, right, up or down, or the same position on
    /// an adjacent layer for BACK and FRONT. The method ends by saving the direction and rebinding
    /// to the new target through Setup.
    /// </summary>
    protected override void SetFacingDirection()
    {
        float rotZ = 0f;
        Vector3 pos = transform.position;
        int layer = gameObject.layer;
        // Always 0 here, so the Euler rotation below only turns the pipe about Z.
        float spinY = 0f;
        // A tileKey that matches none of the cases changes nothing. The sprite keeps its current
        // value, rotZ stays 0, and pos and layer stay the pipe's own, so checkPos and checkLayer
        // become the pipe's own cell.
        switch (tileKey)
        {
            // With an empty tileKey, the four planar directions share altSprites[2] and differ
            // only in rotation: LEFT 90, RIGHT -90, UP 0, DOWN 180. BACK and FRONT use
            // altSprites[1] and altSprites[0] without rotation.
            case "":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[2];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[2];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[2];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[2];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    // BACK targets the same position one layer higher, but only while the pipe's
                    // layer is below BACK_GROUND. At that boundary the layer is left unchanged and
                    // the target becomes the pipe's own cell on its own layer.
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[1];
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    // FRONT targets one layer lower, but only while the pipe's layer is above
                    // BACK_BLOCK. A pipe on BACK_BLOCK itself keeps its own layer as the target.
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[0];
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    // Unreachable for the six named directions. Any other facingDirect value falls
                    // back to the base item sprite with no offset and no layer change.
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            // For the single-letter keys, the sprite index for a planar direction depends on both
            // the key and the direction. For example, under "N", LEFT uses altSprites[3] and RIGHT
            // uses altSprites[4], while under "S" the two are swapped. The offsets and layer rules
            // stay the same as in the empty-key group.
            case "N":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[3];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[4];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[2];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[5];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[6];
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[7];
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            // Unlike the "N" group, BACK and FRONT here also set rotZ to 180, so the same
            // altSprites[6] and altSprites[7] are drawn turned over.
            case "S":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[4];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[3];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[5];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[2];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[6];
                        rotZ = 180;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[7];
                        rotZ = 180;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            // In this group, BACK and FRONT rotate by 90 degrees, and in the "E" group that
            // follows they rotate by -90. Each turns the shared altSprites[6] and altSprites[7] to
            // match the key.
            case "W":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[2];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[5];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[4];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[3];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[6];
                        rotZ = 90;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[7];
                        rotZ = 90;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            case "E":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[5];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[2];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[3];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[4];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[6];
                        rotZ = -90;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[7];
                        rotZ = -90;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            // In the two-letter straight groups, opposite directions share a sprite. Under "NS",
            // LEFT and RIGHT use altSprites[8] and UP and DOWN use altSprites[5]; under "WE" the
            // pairing is reversed. BACK and FRONT switch to altSprites[9] and altSprites[10].
            case "NS":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[8];

                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[8];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[5];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[5];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[9];
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[10];
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            case "WE":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[5];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[5];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[8];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[8];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[9];
                        rotZ = -90;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[10];
                        rotZ = -90;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            // In the corner groups, some cases leave rotZ at 0 or use +90 instead of the planar
            // default. Under "NW", for example, RIGHT is drawn unrotated with altSprites[11] and
            // DOWN with altSprites[14] at +90, while the movement offset is still one cell right
            // or one cell down.
            case "NW":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[3];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[11];
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[4];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[14];
                        rotZ = +90;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[12];
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[13];
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            case "NE":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[14];
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[4];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[3];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[11];
                        rotZ = -90;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[12];
                        rotZ = -90;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[13];
                        rotZ = -90;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            case "WS":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[4];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[14];
                        rotZ = 180;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[11];
                        rotZ = 90;
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[3];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[12];
                        rotZ = +90;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[13];
                        rotZ = +90;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            case "ES":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[11];
                        rotZ = 180;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[3];
                        rotZ = -90;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[14];
                        rotZ = -90;
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[4];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[12];
                        rotZ = 180;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[13];
                        rotZ = 180;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            // The three-letter groups draw with altSprites[8], [11], [14] and [17], and use [15]
            // and [16] for BACK and FRONT. The rotation chosen for each case aligns that sprite
            // with the key, while pos and layer follow the usual per-direction rule.
            case "NWE":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[14];
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[11];
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[8];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[17];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[15];
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[16];
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            case "NWS":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[8];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[17];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[11];
                        rotZ = 90;
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[14];
                        rotZ = 90;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[15];
                        rotZ = 90;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[16];
                        rotZ = 90;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            case "NES":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[17];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[8];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[14];
                        rotZ = -90;
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[11];
                        rotZ = -90;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[15];
                        rotZ = -90;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[16];
                        rotZ = -90;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            case "WES":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[11];
                        rotZ = 180f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[14];
                        rotZ = 180;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[17];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[8];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[15];
                        rotZ = 180;
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[16];
                        rotZ = 180;
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
            // With all four letters present, every planar direction uses altSprites[17], rotated
            // only by the planar default. BACK and FRONT use altSprites[18] and altSprites[19]
            // unrotated.
            case "NWES":
                switch (facingDirect)
                {
                    case FacingDirect.LEFT:
                        spriteRend.sprite = itemTransferBase.altSprites[17];
                        rotZ = 90f;
                        pos += new Vector3(-1, 0);
                        break;
                    case FacingDirect.RIGHT:
                        spriteRend.sprite = itemTransferBase.altSprites[17];
                        rotZ = -90f;
                        pos += new Vector3(1, 0);
                        break;
                    case FacingDirect.UP:
                        spriteRend.sprite = itemTransferBase.altSprites[17];
                        pos += new Vector3(0, 1);
                        break;
                    case FacingDirect.DOWN:
                        spriteRend.sprite = itemTransferBase.altSprites[17];
                        rotZ = 180;
                        pos += new Vector3(0, -1);
                        break;
                    case FacingDirect.BACK:
                        spriteRend.sprite = itemTransferBase.altSprites[18];
                        if (this.gameObject.layer < (int)LayerTypes.BACK_GROUND)
                        {
                            layer += 1;
                        }
                        break;
                    case FacingDirect.FRONT:
                        spriteRend.sprite = itemTransferBase.altSprites[19];
                        if (this.gameObject.layer > (int)LayerTypes.BACK_BLOCK)
                        {
                            layer -= 1;
                        }
                        break;
                    default:
                        spriteRend.sprite = itemTransferBase.itemSprite;
                        break;
                }
                break;
        }
        // Rotates the whole pipe by rotZ about Z. The Y angle comes from spinY, which is always 0
        // here.
        transform.rotation = Quaternion.Euler(0, spinY, rotZ);
        // Resets the first child's world rotation to identity, so it stays upright whatever
        // rotation the pipe itself was given.
        transform.GetChild(0).rotation = Quaternion.identity;

        // Stores the applied direction under the same layer slot and position as Init, so a later
        // InitFromFile restores exactly this facing.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = facingDirect;

        // checkPos and checkLayer must be updated before Setup runs, because Setup builds the new
        // event key and calls SetupInputs from these fields.
        checkPos = pos;
        checkLayer = layer;
        Setup();
    }






    /// <summary>
    /// Points the pipe away from the player along the axis where the player is farther away. The
    /// horizontal axis wins ties. For example, with the pipe at (0,0) and the player at (3,1), the
    /// result is RIGHT, because 1 is not greater than 3. With the player at (1,-4), the first
    /// choice is RIGHT with a difference of 1, and then DOWN replaces it because 4 &gt; 1.
    /// </summary>
    private void InitialFacingDirection()
    {
        Vector3 playerPos = playerController.transform.position;
        float dif = 0;
        // When the x values are equal, the else branch picks LEFT with a difference of 0. If y is
        // also equal, 0 > 0 fails and the pipe stays LEFT.
        if (this.transform.position.x < playerPos.x)
        {
            facingDirect = FacingDirect.RIGHT;
            dif = playerPos.x - this.transform.position.x;
        }
        else
        {
            facingDirect = FacingDirect.LEFT;
            dif = this.transform.position.x - playerPos.x;
        }

        if (this.transform.position.y < playerPos.y)
        {
            // The vertical direction replaces the horizontal one only when the vertical gap is
            // strictly larger, so equal gaps keep LEFT or RIGHT.
            if (playerPos.y - this.transform.position.y > dif)
            {
                facingDirect = FacingDirect.UP;
                dif = playerPos.y - this.transform.position.y;
            }
        }
        else
        {
            if (this.transform.position.y - playerPos.y > dif)
            {
                facingDirect = FacingDirect.DOWN;
                dif = this.transform.position.y - playerPos.y;
            }
        }

        // Applies the chosen direction, which also saves it and binds the pipe to its target.
        SetFacingDirection();
    }



    /// <summary>
    /// Runs the deactivation cleanup whenever the component is disabled, except while the shutdown
    /// flag is set.
    /// </summary>
    private void OnDisable()
    {
        if (!shutdown)
            onDeactivate();
    }

    /// <summary>
    /// Undoes what placement and Setup registered. It calls the base cleanup, removes this pipe's
    /// direction entry from the save table, detaches from the bound receiver, and stops listening
    /// for the faced cell's "Added" event.
    /// </summary>
    protected override void onDeactivate()
    {
        base.onDeactivate();

        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);

        if (input != null)
        {
            input.RemovePusher(this);
        }
        // Uses lastCheckLayer and lastCheckPos, the values Setup stored with its last
        // subscription, so the key matches the one actually subscribed.
        EventManager.StopListening(lastCheckLayer + ((Vector3)lastCheckPos).ToString() + "Added", SetupInputs);
    }


    /// <summary>
    /// Moves the event subscription to the current target cell. It drops the previous key, binds
    /// immediately to whatever already occupies the cell, and then listens for that cell's "Added"
    /// event so a receiver placed later is picked up.
    /// </summary>
    protected override void Setup()
    {
        // The previous key is built from the last stored layer and position. Before any earlier
        // Setup those are 0 and the origin, so the first call unsubscribes from a key built from
        // those defaults.
        EventManager.StopListening(lastCheckLayer + ((Vector3)lastCheckPos).ToString() + "Added", SetupInputs);
        SetupInputs();
        // The key joins the layer number, the Vector3 text form of checkPos (with z set to 0 by
        // the cast) and the suffix "Added". For example, a different layer at the same position
        // gives a different key.
        string eventKey = checkLayer + ((Vector3)checkPos).ToString() + "Added";
        EventManager.StartListening(eventKey, SetupInputs);

        // Recorded after subscribing so a later Setup or onDeactivate can build the same key and
        // unsubscribe.
        lastCheckPos = checkPos;
        lastCheckLayer = checkLayer;
    }

    /// <summary>
    /// Rebinds the pipe to the receiver in its target cell. This runs directly from Setup and again
    /// each time the "Added" event for that cell fires.
    /// </summary>
    protected override void SetupInputs()
    {
        // Any earlier registration is removed first, so the pipe is not left registered with a
        // receiver it no longer points at.
        if (input != null)
        {
            input.RemovePusher(this);
        }

        // When CheckSpaceOccupied reports true, the object at checkPos on checkLayer is fetched,
        // and it is bound only if it has an IItemInput.
        if (WorldManager.instance.CheckSpaceOccupied(checkPos, checkLayer))
        {
            GameObject target = WorldManager.instance.GetObjectFromPosition(checkPos, checkLayer);
            // When the occupying object has no IItemInput component, GetComponent leaves input
            // null and ticking is not started.
            input = target.GetComponent<IItemInput>();
            if (input != null)
            {
                input.AddPusher(this);
                // Starts ticking only after a receiver is registered, which restarts transfers
                // that UpdateOnTick stopped when it became empty or blocked.
                StartTicking();
            }
        }
    }
    



    /// <summary>
    /// Rotates the pipe when the interacting item has itemID 134; any other item does nothing. Both
    /// paths return false.
    /// </summary>
    public bool Interact(ItemBase item)
    {
        if (item.itemID == 134)
        {
            // The direction advances to the next FacingDirect value, and BACK wraps around to
            // DOWN. SetFacingDirection then applies the new direction, saves it and rebinds to the
            // new target.
            if (facingDirect == FacingDirect.BACK)
            {
                facingDirect = FacingDirect.DOWN;
            }
            else
            {
                facingDirect = facingDirect + 1;
            }
            SetFacingDirection();
            return false;
        }

        return false;
    }
}
