using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The player's hand on the world: a short tap uses the block under the finger, a touch places the
/// held block in an empty cell or pours or fills a bucket, and holding the finger on a block
/// breaks it.
/// </summary>
public class BlockInteraction : MonoBehaviour
{
    public bool inputHeld;
    public bool processBreaking;

    [SerializeField] private ZoomCamera zoomCamera;
    /// <summary>A touch lifted within this many seconds is a tap.</summary>
    [SerializeField] private float tapTime = 0.25f;

    private PlayerController playerController;
    private bool touchDown;
    private GameObject breakingBlock;
    private float breakTimer;
    private GameObject tappedBlock;
    private ItemBase tappedItem;
    private float touchStart;

    private void Awake()
    {
        playerController = GetComponent<PlayerController>();
    }

    private void Update()
    {
        // InteractWithBlocks is only called while a finger is down, so a release is seen here. A
        // tap uses the block it began on; when that uses the held item, one is taken from the toolbar.
        if (Input.touchCount == 0 && touchDown)
        {
            touchDown = false;
            StopHolding();
            if (tappedBlock != null && Time.time - touchStart <= tapTime && tappedBlock.GetComponent<IInteractable>().Interact(tappedItem) && tappedItem.itemID != -1)
            {
                playerController.ToolBarInv.UseItem(tappedItem.itemID);
            }
            tappedBlock = null;
        }
    }

    /// <summary>
    /// Returns the held item's ID when that item was used on a block or placed, otherwise -1.
    /// </summary>
    public int InteractWithBlocks(int layer, ItemBase item)
    {
        bool began = !touchDown;
        touchDown = true;
        Vector2 screenPos = Input.touches[0].position;

        if (IsPointerOverUIObject() || PinchZoom.zooming)
        {
            StopHolding();
            return -1;
        }

        Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPos);
        Vector2 cell = new Vector2(Mathf.Round(worldPos.x), Mathf.Round(worldPos.y));
        GameObject block = WorldManager.instance.GetObjectFromPosition(cell, layer);

        inputHeld = true;
        zoomCamera.ActivateZoomCam(screenPos, cell, layer);

        if (began)
        {
            touchStart = Time.time;
            if (block != null && block.GetComponent<IInteractable>() != null)
            {
                tappedBlock = block;
                tappedItem = item;
            }
            else if (item is ToolBase && ((ToolBase)item).toolType == ToolType.BUCKET)
            {
                UseBucket(cell, layer, block, item);
            }
            else if (block == null && item is BlockBase && CanPlace(cell, layer, item))
            {
                GameObject placed = WorldManager.instance.SpawnTile(cell, item, layer);
                IInteractableInit init = placed.GetComponent<IInteractableInit>();
                if (init != null)
                {
                    init.Init(gameObject, placed, layer, (BlockBase)item);
                }
                ProgressManager.instance.ItemPlaced(item);
                return item.itemID;
            }
            return -1;
        }

        // Liquids are not broken by hand.
        if (block == null || block.tag == "LIQUID")
        {
            processBreaking = false;
            breakingBlock = null;
            return -1;
        }

        if (block != breakingBlock)
        {
            breakingBlock = block;
            breakTimer = 0;
        }
        processBreaking = true;

        BlockBase blockBase = DataManager.instance.GetItemByName(block.name) as BlockBase;
        ToolBase tool = item as ToolBase;
        // A tool made for this block's material breaks it speedMultiplier times faster.
        if (tool != null && tool.efficientBlocks == blockBase.materialType)
        {
            breakTimer += Time.deltaTime * tool.speedMultiplier;
        }
        else
        {
            breakTimer += Time.deltaTime;
        }

        if (breakTimer >= blockBase.breakTime)
        {
            BreakBlock(block, blockBase);
            playerController.DamageCurrentTool();
            breakingBlock = null;
            processBreaking = false;
        }
        return -1;
    }

    /// <summary>
    /// A seed goes only on dirt, a sapling only on a block, and a large block only where every
    /// cell it covers, on the side the player faces, is free.
    /// </summary>
    private bool CanPlace(Vector2 cell, int layer, ItemBase item)
    {
        GameObject below = WorldManager.instance.GetObjectFromPosition(cell + new Vector2(0, -1), layer);
        if (item is BasePlant)
        {
            return below != null && System.Array.Exists(WorldManager.instance.dirtItems, dirt => dirt.itemName == below.name);
        }
        if (item is SaplingBase)
        {
            return below != null;
        }
        if (item is LargeBlockBase)
        {
            Vector2 size = ((LargeBlockBase)item).size;
            float facing = transform.localScale.x > 0 ? 1 : -1;
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    if (WorldManager.instance.CheckSpaceOccupied(cell + new Vector2(x * facing, y), layer)) return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// A full bucket pours its liquid into an empty cell and an empty one takes a liquid source
    /// back, each then swapped for the other bucket of its kind, as the barrel and crucible do.
    /// </summary>
    private void UseBucket(Vector2 cell, int layer, GameObject block, ItemBase bucket)
    {
        bool clay = bucket.itemID == 97 || bucket.itemID == 104 || bucket.itemID == 105;
        int newBucket;
        if (block == null && bucket.itemID != 37 && bucket.itemID != 97)
        {
            bool water = bucket.itemID == 105 || bucket.itemID == 107;
            WorldManager.instance.SpawnTile(cell, DataManager.instance.GetItemByID(water ? 55 : 56), layer);
            newBucket = clay ? 97 : 37;
        }
        else if (block != null && (bucket.itemID == 37 || bucket.itemID == 97) && LiquidManagerDalletra.instance.IsSourceBlock(cell, layer) != -1)
        {
            bool water = LiquidManagerDalletra.instance.IsSourceBlock(cell, layer) == 1;
            LiquidManagerDalletra.instance.RemoveFluid(cell, layer);
            Destroy(block);
            WorldManager.instance.RemoveTile(cell, layer);
            newBucket = water ? (clay ? 105 : 107) : (clay ? 104 : 106);
        }
        else
        {
            return;
        }
        playerController.InventoryRef.UseItemInMainInventories(bucket.itemID);
        playerController.InventoryRef.AddItem(newBucket, -1, -1);
    }

    private void BreakBlock(GameObject block, BlockBase blockBase)
    {
        Vector3 pos = block.transform.position;
        if (blockBase.blockDropMode == BlockDropMode.NormalMode || blockBase.blockDropMode == BlockDropMode.Both)
        {
            WorldManager.instance.SpawnDropObject(blockBase, -1, 1, pos, block.layer);
        }
        if (blockBase.blockDropMode == BlockDropMode.AltMode || blockBase.blockDropMode == BlockDropMode.Both)
        {
            ItemBase altItem = RandomObjectSelector.instance.GetRandomItemFromDropChances(blockBase.altDropItems, 0);
            if (altItem != null && altItem.itemID != -1)
            {
                WorldManager.instance.SpawnDropObject(altItem, -1, 1, pos, block.layer);
            }
        }
        Destroy(block);
        WorldManager.instance.RemoveTile(pos, block.layer);
    }

    private void StopHolding()
    {
        inputHeld = false;
        processBreaking = false;
        breakingBlock = null;
        zoomCamera.DeactivateZoomCam();
    }

    public bool IsPointerOverUIObject()
    {
        if (Input.touchCount == 0)
        {
            return false;
        }
        PointerEventData pointerEventData = new PointerEventData(playerController.eventSystem);
        pointerEventData.position = Input.touches[0].position;
        List<RaycastResult> results = new List<RaycastResult>();
        playerController.raycaster.Raycast(pointerEventData, results);
        return results.Count > 0;
    }
}
