using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The player's hand on the world: a tap uses the block under the finger or places the held
/// block in an empty cell, and holding the finger on a block breaks it.
/// </summary>
public class BlockInteraction : MonoBehaviour
{
    public bool inputHeld;
    public bool processBreaking;

    [SerializeField] private ZoomCamera zoomCamera;

    private PlayerController playerController;
    private bool touchDown;
    private GameObject breakingBlock;
    private float breakTimer;

    private void Awake()
    {
        playerController = GetComponent<PlayerController>();
    }

    private void Update()
    {
        // InteractWithBlocks is only called while a finger is down, so a release is seen here.
        if (Input.touchCount == 0 && touchDown)
        {
            touchDown = false;
            StopHolding();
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
            if (block != null)
            {
                IInteractable interactable = block.GetComponent<IInteractable>();
                if (interactable != null && interactable.Interact(item))
                {
                    return item.itemID;
                }
            }
            else if (item is BlockBase)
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
