/*
 * Runs a two-tile bed block that the player can sleep in and flip. Init places a new bed: it faces
 * the same way as the placing object, saves a large-block entry at its position, and registers
 * every child renderer with lighting and the world's renderer map. InitFromFile does the same from
 * the saved entry, or removes the bed when there is no entry. The BlocksFilled event adds the
 * second tile to blockPos, which the sleep check reads. Interact flips the bed or, at night with
 * free tiles above, hands it to FadeToBlack for sleeping, and WakeUp sets the morning hour and the
 * spawn point. The Quitting event sets shutdown so that OnDisable leaves the world alone while the
 * game closes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bed : MonoBehaviour, IInteractableInit, IInteractable
{
    /// <summary>
    /// The separate block object passed in at setup; it is destroyed together with the bed.
    /// </summary>
    private GameObject originalBlock;
    /// <summary>
    /// Set by RemoveBed or by the Quitting event; while it is true, OnDisable skips destroying
    /// originalBlock, removing child tiles and resetting the player spawn.
    /// </summary>
    private bool shutdown = false;
    BlockBase blockBase;
    /// <summary>
    /// Tile positions the sleep check looks above: the original block's position first, then the
    /// first child's position once BlocksFilled fires.
    /// </summary>
    private List<Vector2> blockPos = new List<Vector2>();
    //used during setup
    public void Init(GameObject initialiser, GameObject originalBlock, int layer, BlockBase blockBase)
    {
        this.originalBlock = originalBlock;
        this.blockBase = blockBase;
        blockPos.Add(originalBlock.transform.position);
        // BlocksFilled is heard only once, because UpdateFillerBlocks unsubscribes itself;
        // Quitting stays subscribed until OnDisable.
        EventManager.StartListening("BlocksFilled", UpdateFillerBlocks);
        EventManager.StartListening("Quitting", SetShutdown);
        Vector3 tempScale = transform.localScale;
        // Only the sign of the initialiser's x scale is copied: 2 or 0.5 gives 1, while 0 or any
        // negative value gives -1.
        if (initialiser.transform.localScale.x > 0)
        {
            tempScale.x = 1f;
        } else
        {
            tempScale.x = -1f;
        }
        transform.localScale = tempScale;
        // The original block gets the same scale so that both parts face the same way.
        originalBlock.transform.localScale = tempScale;
        gameObject.layer = layer;
        // Subtracting BACK_BLOCK turns the Unity layer into an index into the per-layer save
        // dictionaries, so BACK_BLOCK maps to 0. The entry is keyed by the bed's position, which
        // is why Interact must re-key it when the bed moves.
        GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableLargeBlock(transform.localScale, layer, false));
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < rends.Length; i++)
        {
            LightController.instance.AddBlock(rends[i].gameObject, blockBase, false, gameObject.layer);
            // Each renderer's position gets a fresh RenderFloat with value 1. It is added when the
            // key is new and replaces the old entry otherwise, so registering the same position
            // again never adds a duplicate key.
            if (!WorldManager.instance.RendererArray[gameObject.layer - (int)LayerTypes.BACK_BLOCK].ContainsKey(rends[i].transform.position))
            {
                WorldManager.instance.RendererArray[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(rends[i].transform.position, new RenderFloat(rends[i] as SpriteRenderer, 1f));
            }
            else
            {
                WorldManager.instance.RendererArray[gameObject.layer - (int)LayerTypes.BACK_BLOCK][rends[i].transform.position] = new RenderFloat(rends[i] as SpriteRenderer, 1f);
            }
        }
    }
    //used during load from file
    public void InitFromFile(GameObject originalBlock, BlockBase blockBase)
    {
        this.originalBlock = originalBlock;
        this.blockBase = blockBase;
        blockPos.Add(originalBlock.transform.position);
        EventManager.StartListening("BlocksFilled", UpdateFillerBlocks);
        EventManager.StartListening("Quitting", SetShutdown);
        // The spawn point is the tile directly above the bed; for example, a bed at (4, 2) sets
        // (4, 3).
        EventManager.TriggerEventWithParameter("SetPlayerSpawn", new Vector2(gameObject.transform.position.x, gameObject.transform.position.y + 1), gameObject.layer);
        // A bed with no saved entry at this position is not restored; it is removed shortly after.
        if (GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].ContainsKey(transform.position))
        {
            SavableLargeBlock tempSLB = GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
            gameObject.transform.localScale = tempSLB.scale;
            originalBlock.transform.localScale = tempSLB.scale;
            // The layer is read from the save only after the lookup above, which used the layer
            // the object already had.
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
            }
        } else
        {
            // Invoke delays the removal by 0.1 s, so it runs later rather than inside this load
            // call.
            Invoke("RemoveBed", 0.1f);
        }
    }
    private void RemoveBed()
    {
        // shutdown is set first so that the OnDisable triggered by Destroy skips its own cleanup,
        // including ResetPlayerSpawn.
        shutdown = true;
        if (originalBlock != null)
        {
            Destroy(originalBlock);
        }
        WorldManager.instance.RemoveTile(transform.position, gameObject.layer);
        // The player is given item ID 100 when the bed is removed this way.
        WorldManager.instance.playerInventory.AddItem(100, -1, -1f);
        Destroy(gameObject);
    }
    private void UpdateFillerBlocks()
    {
        // Stores the first child's position as a second tile for the sleep check, then
        // unsubscribes so that the position is stored only once.
        blockPos.Add(transform.GetChild(0).position);
        EventManager.StopListening("BlocksFilled", UpdateFillerBlocks);
    }
    public bool Interact(ItemBase item)
    {
        // With item ID 161 the bed is mirrored instead of slept in. The save entry and both tiles
        // are removed at the old position first, because they are keyed by position and the bed is
        // about to move.
        if (item.itemID == 161)
        {
            Vector3 tempScale = transform.localScale;
            GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
            WorldManager.instance.RemoveTile(transform.GetChild(0).position, transform.GetChild(0).gameObject.layer);
            WorldManager.instance.RemoveTile(transform.position, gameObject.layer);
            //flips horizontally
            if (tempScale.x == 1)
            {
                tempScale.x = -1f;
                transform.localScale = tempScale;
                transform.position += new Vector3(1f, 0f);
            } else
            {
                tempScale.x = 1;
                transform.localScale = tempScale;
                transform.position += new Vector3(-1f, 0f);
            }
            WorldManager.instance.AddTile(transform.position, blockBase, gameObject, gameObject.layer);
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
            }
            // The save entry is added again under the new position with the new scale.
            GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableLargeBlock(transform.localScale, gameObject.layer, false));
            return false;
        } //if is night time and no blockages
        else if (WeatherManager.currentTime > 20 || WeatherManager.currentTime < 8)
        {
            if (!IsThereSomethingBlocking())
            {
                FadeToBlack.instance.SetPlayerSleeping(gameObject);
            } else {
                EventManager.TriggerEventWithString("SendMessage", "Unable to sleep as bed is blocked...");
            }
        } else {
            EventManager.TriggerEventWithString("SendMessage", "It's too early to sleep...");
        }
        return false;
    }
    private bool IsThereSomethingBlocking()
    {
        foreach (Vector2 pos in blockPos)
        {
            // Example: tiles at (3, 4) and (4, 4) are checked at (3, 5) and (4, 5), and the first
            // occupied one ends the loop with true.
            Vector2 checkLocation = new Vector2(pos.x, pos.y + 1f);
            // Per the name, the tile above each half is taken as blocking when CheckSpaceOccupied
            // returns true there.
            if (WorldManager.instance.CheckSpaceOccupied(checkLocation, gameObject.layer))
            {
                return true;
            }
        }
        return false;
    }
    public void WakeUp()
    {
        // Hour 8 is the first hour that Interact's night test rejects, so waking ends the sleep
        // window. The spawn is then set one tile above the bed, as in InitFromFile.
        WeatherManager.instance.SetTime(8);
        EventManager.TriggerEventWithParameter("SetPlayerSpawn", new Vector2(gameObject.transform.position.x, gameObject.transform.position.y + 1), gameObject.layer);
    }
    private void OnDisable()
    {
        // When the game is not shutting down, removing the bed also removes its original block and
        // the tiles under every child.
        if (originalBlock != null && !shutdown)
        {
            Destroy(originalBlock);
            for (int i = 0; i < transform.childCount; i++)
            {
                WorldManager.instance.RemoveTile(transform.GetChild(i).position, transform.GetChild(i).gameObject.layer);
            }
        }
        if (!shutdown)
        {
            EventManager.TriggerEvent("ResetPlayerSpawn");
        }
        EventManager.StopListening("Quitting", SetShutdown);
        // Destroy is deferred to the end of the frame in Unity, so the next line can still read
        // this object's layer and position to remove the save entry.
        Destroy(this);
        GameManager.instance.savedList.savableBlocks.largeBlockDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }
    private void SetShutdown()
    {
        shutdown = true;
    }
}
