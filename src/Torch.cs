/*
 * Attaches a torch to a neighbouring solid block and destroys it, with a drop, when that support
 * goes away. The torch searches six directions: the four side neighbours on its own layer, plus
 * the same tile on the layers in front and behind. It looks for an object not named "Torch" that
 * has a non-trigger collider, then adds an Anchor component to that object and registers itself
 * with it. The chosen direction sets the sprite and rotation and is stored in the per-layer
 * rotatable-block save dictionary. Particles and lighting are set up at once, but the anchor work
 * is deferred through a zero-delay Invoke.
 */
using System.Collections.Generic;
using UnityEngine;

public class Torch : MonoBehaviour, IAnchored, IInteractable
{
    private DecorativeBase decoBase;
    private bool shutdown;
    private SpriteRenderer rend;
    private Anchor anchor;
    private bool destroyed;

    [SerializeField]
    private FacingDirect facingDirect = FacingDirect.NULL;
    /// <summary>
    /// The layer the anchor object is looked up on. ChangeSprite resets it to the torch's layer and
    /// shifts it by one for BACK and FRONT.
    /// </summary>
    private int checkingLayer = (int)LayerTypes.FRONT_BLOCK;

    /// <summary>
    /// The enum value where the next anchor search begins, so repeated searches move through the
    /// directions instead of always taking the first supported one.
    /// </summary>
    private int searchStart;

    private ParticleSystem ps;

    public void Init(DecorativeBase baseDeco)
    {
        decoBase = baseDeco;
        rend = GetComponent<SpriteRenderer>();

        //Add particle system
        if (ps == null)
        {
            ps = VFXManager.instance.AttachParticleSystem("TorchPS", transform, new Vector2(transform.position.x, transform.position.y + 0.2f), gameObject.layer);
        }

        // Registered with the NULL facing; ChangeSprite later overwrites it with the direction
        // actually used.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, facingDirect);
        LightController.instance.AddLightSource(transform.position, baseDeco.lightLevel, this.gameObject, baseDeco, gameObject.layer, false);
        // The anchor search runs in InvokeInit through a zero-second Invoke rather than inside
        // Init itself.
        Invoke("InvokeInit", 0f);
    }

    public void InitFromFile(DecorativeBase baseDeco)
    {
        decoBase = baseDeco;
        rend = GetComponent<SpriteRenderer>();

        //Add particle system
        if (ps == null)
        {
            ps = VFXManager.instance.AttachParticleSystem("TorchPS", transform, new Vector2(transform.position.x, transform.position.y + 0.2f), gameObject.layer);
        }

        // A saved facing is reused directly without testing support again; only a torch with no
        // saved entry runs the full search.
        if (GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].ContainsKey(transform.position))
        {
            facingDirect = GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
            Invoke("InvokeInitFromFile", 0f);
        }
        else
        {
            Invoke("InvokeInit", 0f);
        }
        LightController.instance.AddLightSource(transform.position, baseDeco.lightLevel, this.gameObject, baseDeco, gameObject.layer, false);
       
    }

    //Sets up the sprite and the anchor position
    private void SetupSpriteAndAnchor()
    {
        //Starts the iteration at the next direction and then iterates through all possible directions
        for (int i = searchStart; i <= 5; i++)
        {
            // If the current facing is the only supported direction, both loops skip it, and the
            // torch keeps its facing and anchor unchanged.
            if (i == (int)facingDirect)
            {
                continue;
            }
            FacingDirect supported = ChangeDirection((FacingDirect)i);
            if (supported != FacingDirect.NULL)
            {
                facingDirect = supported;
                // The old Anchor is disabled and removed before a new one is added, so the
                // previous support no longer holds an anchor for this torch.
                if (anchor != null)
                {
                    anchor.DisableAnchor();
                    Destroy(anchor);
                }
                // ChangeSprite must run first. It updates the sprite, rotation and checkingLayer,
                // then returns the support's position, which is used with that layer to find the
                // object that receives the Anchor.
                anchor = WorldManager.instance.GetObjectFromPosition(ChangeSprite(), checkingLayer).AddComponent<Anchor>();
                anchor.Init(this);


                // Storing the new facing as the start value means the next search skips it and
                // effectively begins one past it. The value 5 wraps to 0. For example, facing 2
                // gives a next search over 3, 4 and 5, then 0 to 5 if needed.
                searchStart = (int)facingDirect;
                if (searchStart == 5)
                {
                    searchStart = 0;
                }

                return;
            }
        }

        //Starts the iteration from the beginning if the iteration from the last facing direction doesn't result in valid directions
        for (int i = 0; i <= 5; i++)
        {
            // This second pass starts from 0 and covers directions below searchStart that the
            // first pass never reached.
            if (i == (int)facingDirect)
            {
                continue;
            }
            FacingDirect supported = ChangeDirection((FacingDirect)i);
            if (supported != FacingDirect.NULL)
            {
                facingDirect = supported;
                if (anchor != null)
                {
                    anchor.DisableAnchor();
                    Destroy(anchor);
                }
                anchor = WorldManager.instance.GetObjectFromPosition(ChangeSprite(), checkingLayer).AddComponent<Anchor>();
                anchor.Init(this);

                searchStart = (int)facingDirect;
                if (searchStart == 5)
                {
                    searchStart = 0;
                }
                break;
            }
        }
    }
    //End of setup of the sprite and anchor
    private Vector3 ChangeSprite()
    {
        float zOffset = 0.0f;
        
        Vector3 newPosition = transform.position;
        // Resetting here stops a BACK or FRONT shift from an earlier call from building up. BACK
        // looks one layer higher and FRONT one layer lower, matching ChangeDirection.
        checkingLayer = gameObject.layer;
        //Checks if the anchored position exists and the orientation of the torch and changes the sprite accordingly
        float yRotation = 0.0f;
        switch (facingDirect)
        {
            //1 unit away from the torch
            case FacingDirect.LEFT:
                rend.sprite = decoBase.sprites[0];
                newPosition += new Vector3(-1f, 0f);
                break;
            case FacingDirect.RIGHT:
                // Side-mounted torches use sprites[0], flipped 180 degrees about y for RIGHT. The
                // other directions use the item sprite, with UP turned 180 degrees about z.
                yRotation = 180.0f;
                rend.sprite = decoBase.sprites[0];
                newPosition += new Vector3(1f, 0f);
                break;
            case FacingDirect.UP:
                rend.sprite = decoBase.itemSprite;
                newPosition += new Vector3(0f, 1f);
                zOffset = 180.0f;
                break;
            case FacingDirect.DOWN:
                rend.sprite = decoBase.itemSprite;
                newPosition += new Vector3(0f, -1f);
                break;
            //Same tile
            case FacingDirect.BACK:
                rend.sprite = decoBase.itemSprite;
                newPosition += new Vector3(0f, 0f);
                checkingLayer++;
                break;
            case FacingDirect.FRONT:
                rend.sprite = decoBase.itemSprite;
                newPosition += new Vector3(0f, 0f);
                checkingLayer--;
                break;
            default: rend.sprite = decoBase.itemSprite;
                break;
        }
        transform.rotation = Quaternion.Euler(0, yRotation, zOffset);
        // The first child is reset to the world identity rotation so the y and z flips are not
        // passed on to it.
        transform.GetChild(0).rotation = Quaternion.identity;

        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position] = facingDirect;
        return newPosition;
    }

    //Changes the anchored direction
    private FacingDirect ChangeDirection(FacingDirect direction)
    {
        //Checks if there's a block under the torch
        if (direction == FacingDirect.DOWN)
        {
            // Each direction accepts a neighbour only if it is not named "Torch" and has at least
            // one non-trigger collider; an object with only trigger colliders, or none, gives no
            // support.
            GameObject check = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0f, -1f), gameObject.layer);
            if (check != null)
            {
                //if the object isn't another torch, check if it's not a trigger
                if (check.name != "Torch")
                {
                    Collider2D[] colliders = check.GetComponents<Collider2D>();
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        if (colliders[i].isTrigger == false)
                        {
                            return FacingDirect.DOWN;
                        }
                    }
                }
            }
        }

        if (direction == FacingDirect.RIGHT)
        {
            GameObject check = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(1f, 0f), gameObject.layer);
            if (check != null)
            {
                if (check.name != "Torch")
                {
                    Collider2D[] colliders = check.GetComponents<Collider2D>();
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        if (colliders[i].isTrigger == false)
                        {
                            return FacingDirect.RIGHT;
                        }
                    }
                }
            }
        }
        if (direction == FacingDirect.LEFT)
        {
            GameObject check = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(-1f, 0f), gameObject.layer);
            if (check != null)
            {
                if (check.name != "Torch")
                {
                    Collider2D[] colliders = check.GetComponents<Collider2D>();
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        if (colliders[i].isTrigger == false)
                        {
                            return FacingDirect.LEFT;
                        }
                    }
                }
            }
        }
        if (direction == FacingDirect.UP)
        {
            GameObject check = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0f, 1f), gameObject.layer);
            if (check != null)
            {
                if (check.name != "Torch")
                {
                    Collider2D[] colliders = check.GetComponents<Collider2D>();
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        if (colliders[i].isTrigger == false)
                        {
                            return FacingDirect.UP;
                        }
                    }
                }
            }
        }
        // These bounds keep the front layer (layer - 1) at or above BACK_BLOCK and the back layer
        // (layer + 1) at or below BACK_GROUND.
        if (direction == FacingDirect.FRONT && gameObject.layer > (int)LayerTypes.BACK_BLOCK)
        {
            GameObject check = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0f, 0f), gameObject.layer - 1);
            if (check != null)
            {
                if (check.name != "Torch")
                {
                    Collider2D[] colliders = check.GetComponents<Collider2D>();
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        if (colliders[i].isTrigger == false)
                        {
                            return FacingDirect.FRONT;
                        }
                    }
                }
            }
        }
        if (direction == FacingDirect.BACK && gameObject.layer < (int)LayerTypes.BACK_GROUND)
        {
            GameObject check = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0f, 0f), gameObject.layer + 1);
            if (check != null)
            {
                if (check.name != "Torch")
                {
                    Collider2D[] colliders = check.GetComponents<Collider2D>();
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        if (colliders[i].isTrigger == false)
                        {
                            return FacingDirect.BACK;
                        }
                    }
                }
            }
        }
        // NULL tells SetupSpriteAndAnchor that the requested direction cannot hold the torch.
        return FacingDirect.NULL;
    }

    private void InvokeInit()
    {
        //Plays the flame particle effect
        ps.Play();

        SetupSpriteAndAnchor();

    }

    private void InvokeInitFromFile()
    {
        //Plays the flame particle effect
        ps.Play();

        // Anchors to the support in the saved direction without checking it through
        // ChangeDirection.
        anchor = WorldManager.instance.GetObjectFromPosition(ChangeSprite(), checkingLayer).AddComponent<Anchor>();
        anchor.Init(this);

    }

    public bool Interact(ItemBase item)
    {
        if (item.itemID == 161)
        {
            // Item 161 moves the torch to the next supported direction after its current one.
            SetupSpriteAndAnchor();
            return false;
        }

        return false;
    }
    
    private void OnApplicationQuit()
    {
        shutdown = true;
    }

    //Various functions that's called under various conditions to destroy the torch
    public void AnchorDestroyed(GameObject anchor)
    {
        // shutdown skips this during application quit. destroyed stops a repeated call, or a call
        // after OnDisable, from removing the tile and spawning another drop.
        if (!shutdown && !destroyed)
        {
            WorldManager.instance.RemoveTile(transform.position, gameObject.layer);
            // Drops the torch's own decorative item at its position.
            WorldManager.instance.SpawnDropObject(decoBase, -1f, 1, transform.position, gameObject.layer);
            Destroy(this.gameObject);
            destroyed = true;
        }
    }

    private void OnDisable()
    {
        // Removes the save entry on every disable, including quit, and marks the torch destroyed
        // so a later AnchorDestroyed call does nothing.
        GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
        destroyed = true;
    }
    //End of torch destroy methods
}
