/*
 * Runs a two-tile door that opens, closes and mirrors, keeping its state in a large-block save
 * entry. Both setup paths register each child renderer with lighting and the world's renderer map
 * and then shift it 0.45 to the left. Each path sets loaded only at the end, so setup's own open
 * or close plays no sound. OpenDoor and CloseDoor swap sprites, switch whether the collider is a
 * trigger, set light transparency on every tile in blockPos and save the new state. A call is
 * ignored while the player overlaps a front-layer door, and also for 0.3 s after the previous
 * change.
 */
using System.Collections.Generic;
using UnityEngine;

public class Door : MonoBehaviour, IInteractableInit, IInteractable
{
    //Stores if the door is open or not
    private bool isOpen = false;
    /// <summary>
    /// The separate block passed in at setup; OnDisable destroys it.
    /// </summary>
    private GameObject originalBlock;
    private LightController lightController;
    //the sprite renderer for the top half of the door
    [SerializeField]
    private SpriteRenderer doorTop;
    //the sprite renderer for the bottom half of the door
    [SerializeField]
    private SpriteRenderer doorBottom;
    /// <summary>
    /// In both arrays, index 0 holds the top sprite and index 1 the bottom sprite.
    /// </summary>
    public Sprite[] doorOpenSprites;
    public Sprite[] doorClosedSprites;
    [SerializeField]
    private Collider2D doorCollider;
    /// <summary>
    /// False during setup, so the CloseDoor or OpenDoor that setup calls plays no sound.
    /// </summary>
    private bool loaded = false;
    /// <summary>
    /// Set while the player's collider overlaps this trigger; only front-layer doors track it.
    /// </summary>
    private bool playerInWay = false;
    /// <summary>
    /// Tiles whose light transparency follows the door: the original block's position, then its
    /// first child's position after BlocksFilled.
    /// </summary>
    private List<Vector2> blockPos = new List<Vector2>();
    /// <summary>
    /// Cleared by each open or close and restored 0.3 s later by ResetCanOpen, so toggles that come
    /// closer together than that are dropped.
    /// </summary>
    private bool canOpen = true;

    public void Init(GameObject initialiser, GameObject originalBlock, int layer, BlockBase blockBase)
    {
        this.originalBlock = originalBlock;
        blockPos.Add(originalBlock.transform.position);
        EventManager.StartListening("BlocksFilled", UpdateFillerBlocks);
        lightController = LightController.instance;
        Vector3 tempScale = transform.localScale;
        Vector3 originalPos = transform.position;
        gameObject.layer = layer;
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        // The entry is keyed by the root position. Shifting the renderers below does not move the
        // root, so originalPos still finds the entry when the scale is saved.
        GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableLargeBlock(transform.localScale, layer, false));
        for (int i = 0; i < rends.Length; i++)
        {
            LightController.instance.AddBlock(rends[i].gameObject, blockBase, false, gameObject.layer);
            // Positions go into RendererArray before the 0.45 shift, so the keys keep the
            // unshifted position: a renderer at (3, 4) is keyed at (3, 4) but drawn at (2.55, 4).
            if (!WorldManager.instance.RendererArray[gameObject.layer - (int)LayerTypes.BACK_BLOCK].ContainsKey(rends[i].transform.position))
            {
                WorldManager.instance.RendererArray[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(rends[i].transform.position, new RenderFloat(rends[i] as SpriteRenderer, 1f));
            }
            else
            {
                WorldManager.instance.RendererArray[gameObject.layer - (int)LayerTypes.BACK_BLOCK][rends[i].transform.position] = new RenderFloat(rends[i] as SpriteRenderer, 1f);
            }
            Vector3 tempPos = rends[i].transform.position;
            tempPos.x -= 0.45f;
            rends[i].transform.position = tempPos;
        }
        // Only the sign of the initialiser's x scale is copied: a positive value gives 1, and zero
        // or a negative value gives -1.
        if (initialiser.transform.localScale.x > 0)
        {
            tempScale.x = 1f;
        }
        else
        {
            tempScale.x = -1f;
        }
        transform.localScale = tempScale;
        GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][originalPos].scale = tempScale;
        // New doors start closed, and no closing sound plays because loaded is still false.
        CloseDoor();
        loaded = true;
    }

    public void InitFromFile(GameObject originalBlock, BlockBase blockBase)
    {
        this.originalBlock = originalBlock;
        blockPos.Add(originalBlock.transform.position);
        EventManager.StartListening("BlocksFilled", UpdateFillerBlocks);
        lightController = LightController.instance;
        // The saved entry is looked up with the layer the object already has; its layer, scale and
        // open state are then applied.
        SavableLargeBlock tempSLB = GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        gameObject.layer = tempSLB.layer;
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < rends.Length; i++)
        {
            LightController.instance.AddBlock(rends[i].gameObject, blockBase, false, gameObject.layer);
            if (!WorldManager.instance.RendererArray[gameObject.layer - (int)LayerTypes.BACK_BLOCK].ContainsKey(rends[i].transform.position))
            {
                WorldManager.instance.RendererArray[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(rends[i].transform.position, new RenderFloat(rends[i] as SpriteRenderer, 1f));
            }
            else
            {
                WorldManager.instance.RendererArray[gameObject.layer - (int)LayerTypes.BACK_BLOCK][rends[i].transform.position] = new RenderFloat(rends[i] as SpriteRenderer, 1f);
            }
            Vector3 tempPos = rends[i].transform.position;
            tempPos.x -= 0.45f;
            rends[i].transform.position = tempPos;
        }
        gameObject.transform.localScale = tempSLB.scale;
        // activeState holds whether the door was open when it was saved.
        if (tempSLB.activeState)
        {
            OpenDoor();
        }
        else
        {
            CloseDoor();
        }
        loaded = true;
    }

    private void UpdateFillerBlocks()
    {
        // The extra tile is taken from the original block's first child, not from this object's
        // first child.
        blockPos.Add(originalBlock.transform.GetChild(0).position);
        EventManager.StopListening("BlocksFilled", UpdateFillerBlocks);
    }

    public bool Interact(ItemBase item)
    {
        if (item.itemID == 161)
        {
            Vector3 tempScale = transform.localScale;
            // Mirroring only negates the x scale (1 becomes -1) and writes it to the save entry;
            // the open state is left as it is.
            tempScale.x *= -1;
            transform.localScale = tempScale;
            GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].scale = tempScale;
            return false;
        }
        // A toggle does nothing while canOpen is false or the player is in the way, because both
        // methods check these first.
        if (!isOpen)
        {
            OpenDoor();
        }
        else
        {
            CloseDoor();
        }
        return false;
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only doors on the front block layer track the player, so doors on other layers are never
        // held back by playerInWay.
        if (collision.gameObject.tag == "Player" && gameObject.layer == (int)LayerTypes.FRONT_BLOCK)
        {
            playerInWay = true;
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player" && gameObject.layer == (int)LayerTypes.FRONT_BLOCK)
        {
            playerInWay = false;
        }
    }
    public void OpenDoor()
    {
        if (canOpen && !playerInWay)
        {
            doorTop.sprite = doorOpenSprites[0];
            doorBottom.sprite = doorOpenSprites[1];
            // An open door's collider becomes a trigger, so it stops blocking but still reports
            // the player through OnTriggerEnter2D.
            doorCollider.isTrigger = true;
            if (loaded)
            {
                EffectsManager.instance.PlayNewSoundEffect(1, 0.7f, 1f, false, gameObject.transform.position, gameObject.layer - (int)LayerTypes.BACK_BLOCK);
            }
            foreach(Vector2 pos in blockPos)
            {
                // Each tile's lighting entry is read, given transparency 1 and stored back under
                // the same key; CallUpdate then recomputes the lighting once for all the tiles.
                LightController.LightingData tempLD = LightController.instance.lvs[gameObject.layer - (int)LayerTypes.BACK_BLOCK][pos];
                tempLD.transparency = 1f;
                lightController.lvs[gameObject.layer - (int)LayerTypes.BACK_BLOCK][pos] = tempLD;
            }
            lightController.CallUpdate();
            isOpen = true;
            canOpen = false;
            // The saved open state is keyed by the root position, like the door's other save
            // writes.
            GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].activeState = isOpen;
            Invoke("ResetCanOpen", 0.3f);
        }
    }
    public void CloseDoor()
    {
        if (canOpen && !playerInWay)
        {
            doorTop.sprite = doorClosedSprites[0];
            doorBottom.sprite = doorClosedSprites[1];
            doorCollider.isTrigger = false;
            if (loaded)
            {
                EffectsManager.instance.PlayNewSoundEffect(2, 0.7f, 1f, false, gameObject.transform.position, gameObject.layer - (int)LayerTypes.BACK_BLOCK);
            }
            foreach (Vector2 pos in blockPos)
            {
                LightController.LightingData tempLD = LightController.instance.lvs[gameObject.layer - (int)LayerTypes.BACK_BLOCK][pos];
                // A closed door sets transparency 0 on its tiles, the reverse of OpenDoor.
                tempLD.transparency = 0f;
                lightController.lvs[gameObject.layer - (int)LayerTypes.BACK_BLOCK][pos] = tempLD;
            }
            lightController.CallUpdate();
            isOpen = false;
            canOpen = false;
            GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].activeState = isOpen;
            Invoke("ResetCanOpen", 0.3f);
        }
    }
    private void ResetCanOpen()
    {
        canOpen = true;
    }
    private void OnDisable()
    {
        if (originalBlock != null)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                // A child is handled only when its y differs from the root's y, and its tile is
                // removed at the root's x because the renderers were shifted 0.45 to the left.
                // Example: a root at (2, 3) with a child at (1.55, 4) removes tile (2, 4), while a
                // child at y 3 is skipped.
                if (new Vector3(transform.position.x, transform.GetChild(i).position.y, transform.position.z) != transform.position)
                {
                    Vector2 removePosition = new Vector2(transform.position.x, transform.GetChild(i).position.y);
                    WorldManager.instance.RemoveTile(removePosition, transform.GetChild(i).gameObject.layer);
                }
            }
        }
        // The save entry is removed whether or not originalBlock is set.
        GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
        Destroy(originalBlock);
    }
}
