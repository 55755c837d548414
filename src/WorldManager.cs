using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The block grid of layers 25 to 29 (index layer - 25). Spawns each block from the prefab named
/// after its item (Prefabs/Blocks/ + itemName without spaces, else the basic block), registers it,
/// sets it up and tells its neighbours through "layer + position + Added/Removed" and
/// "TileAdded"/"TileRemoved". basicBlockArray, the item name at each saved position, is kept in
/// the save, and the saved world is rebuilt from it at Start.
/// </summary>
public class WorldManager : MonoBehaviour
{
    public static WorldManager instance;

    [SerializeField]
    private GameObject basicBlock;
    [SerializeField]
    private GameObject dropObject;
    public Sprite[] dirtSprites;
    public ItemBase[] dirtItems;
    public ParticleSystem saplingPS;
    public InventoryScript playerInventory;

    public Dictionary<Vector3, string>[] basicBlockArray;
    public Dictionary<Vector2, RenderFloat>[] RendererArray = { new Dictionary<Vector2, RenderFloat>(), new Dictionary<Vector2, RenderFloat>(), new Dictionary<Vector2, RenderFloat>(), new Dictionary<Vector2, RenderFloat>(), new Dictionary<Vector2, RenderFloat>() };
    private Dictionary<Vector2, GameObject>[] tiles = { new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>() };
    private PlayerController playerController;
    private List<int> treesToBeRemoved = new List<int>();
    private List<GameObject> largeBlocksToFill = new List<GameObject>();
    private bool levelLoaded;

    private void Awake()
    {
        instance = this;
        basicBlockArray = GameManager.instance.savedList.savableBlocks.basicBlockArray;
    }

    /// <summary>
    /// Loads the saved world: every tile first, then the trees, which look their tiles up at once.
    /// </summary>
    private void Start()
    {
        playerController = Player.instance.GetComponent<PlayerController>();
        playerInventory = playerController.InventoryRef;
        for (int i = 0; i < basicBlockArray.Length; i++)
        {
            foreach (KeyValuePair<Vector3, string> tile in new List<KeyValuePair<Vector3, string>>(basicBlockArray[i]))
            {
                SpawnTile(tile.Key, DataManager.instance.GetItemByName(tile.Value), i + (int)LayerTypes.BACK_BLOCK, true);
            }
        }
        Dictionary<int, SavableTree> trees = GameManager.instance.savedList.savableBlocks.treeDictionary;
        foreach (KeyValuePair<int, SavableTree> tree in new List<KeyValuePair<int, SavableTree>>(trees))
        {
            new GameObject().AddComponent<TreeManager>().InitFromFile(tree.Value, tree.Key);
        }
        foreach (int treeID in treesToBeRemoved)
        {
            trees.Remove(treeID);
        }
        LightController.instance.CallUpdate();
    }

    /// <summary>
    /// "LevelLoaded" is raised on the first frame, once every object of the scene has started:
    /// the character window listens for it from the player's Start.
    /// </summary>
    private void Update()
    {
        if (!levelLoaded)
        {
            levelLoaded = true;
            EventManager.TriggerEvent("LevelLoaded");
        }
    }

    public GameObject GetObjectFromPosition(Vector2 pos, int layer)
    {
        GameObject tile;
        tiles[layer - (int)LayerTypes.BACK_BLOCK].TryGetValue(pos, out tile);
        return tile;
    }

    /// <summary>
    /// True when the cell is occupied.
    /// </summary>
    public bool CheckSpaceOccupied(Vector2 pos, int layer)
    {
        return GetObjectFromPosition(pos, layer) != null;
    }

    public bool CheckSpaceOccupiedArray(Vector2 pos, int layerIndex)
    {
        return CheckSpaceOccupied(pos, layerIndex + (int)LayerTypes.BACK_BLOCK);
    }

    public List<GameObject> GetNeighbourObjects(Vector3 pos, int layer)
    {
        List<GameObject> neighbours = new List<GameObject>();
        foreach (ObjectAndDirection neighbour in GetNeighbourObjects3DWithDirection(pos, layer))
        {
            if (neighbour.direct != FacingDirect.BACK && neighbour.direct != FacingDirect.FRONT)
            {
                neighbours.Add(neighbour.obj);
            }
        }
        return neighbours;
    }

    public List<GameObject> GetNeighbourObjects3D(Vector3 pos, int layer)
    {
        List<GameObject> neighbours = new List<GameObject>();
        foreach (ObjectAndDirection neighbour in GetNeighbourObjects3DWithDirection(pos, layer))
        {
            neighbours.Add(neighbour.obj);
        }
        return neighbours;
    }

    /// <summary>
    /// The four sides, then BACK (layer + 1) and FRONT (layer - 1), each as seen from pos.
    /// </summary>
    public List<ObjectAndDirection> GetNeighbourObjects3DWithDirection(Vector3 pos, int layer)
    {
        List<ObjectAndDirection> neighbours = new List<ObjectAndDirection>();
        AddNeighbour(neighbours, pos + new Vector3(0, 1), layer, FacingDirect.UP);
        AddNeighbour(neighbours, pos + new Vector3(0, -1), layer, FacingDirect.DOWN);
        AddNeighbour(neighbours, pos + new Vector3(-1, 0), layer, FacingDirect.LEFT);
        AddNeighbour(neighbours, pos + new Vector3(1, 0), layer, FacingDirect.RIGHT);
        if (layer < (int)LayerTypes.BACK_GROUND)
        {
            AddNeighbour(neighbours, pos, layer + 1, FacingDirect.BACK);
        }
        if (layer > (int)LayerTypes.BACK_BLOCK)
        {
            AddNeighbour(neighbours, pos, layer - 1, FacingDirect.FRONT);
        }
        return neighbours;
    }

    private void AddNeighbour(List<ObjectAndDirection> neighbours, Vector2 pos, int layer, FacingDirect direct)
    {
        GameObject neighbour = GetObjectFromPosition(pos, layer);
        if (neighbour != null)
        {
            neighbours.Add(new ObjectAndDirection(neighbour, direct));
        }
    }

    /// <summary>
    /// Places a complete block: set up by its behaviour's Init (InitFromFile when fromFile), kept in
    /// the save, and only then announced.
    /// </summary>
    public GameObject SpawnTile(Vector2 pos, ItemBase item, int layer, bool fromFile = false)
    {
        GameObject tile = CreateTile(pos, item, layer, fromFile);
        InitTile(tile, item, layer, fromFile);
        AddTile(pos, (BlockBase)item, tile, layer);
        return tile;
    }

    private void FillLargeBlocks()
    {
        foreach (GameObject largeBlock in largeBlocksToFill)
        {
            Vector2 fillerPos = largeBlock.transform.GetChild(0).position;
            tiles[largeBlock.layer - (int)LayerTypes.BACK_BLOCK][fillerPos] = largeBlock;
            TileAdded(fillerPos, largeBlock.layer);
        }
        largeBlocksToFill.Clear();
        EventManager.TriggerEvent("BlocksFilled");
    }

    /// <summary>
    /// A tile left out of the save and not set up by its behaviour: flowing liquid, which the
    /// liquid manager rebuilds itself.
    /// </summary>
    public GameObject SpawnTileNonSaving(Vector2 pos, ItemBase item, int layer, bool fromFile)
    {
        GameObject tile = CreateTile(pos, item, layer, fromFile);
        TileAdded(pos, layer);
        return tile;
    }

    /// <summary>
    /// Registers a block that already stands at pos, keeps it in the save and announces it. A
    /// large block (Bed, Door) is set up by its placer, which decides its facing, or from its save,
    /// so the cell of its filler, child 0, is filled on the next frame, then "BlocksFilled" is raised.
    /// </summary>
    public void AddTile(Vector2 pos, BlockBase blockBase, GameObject go, int layer)
    {
        tiles[layer - (int)LayerTypes.BACK_BLOCK][pos] = go;
        basicBlockArray[layer - (int)LayerTypes.BACK_BLOCK][pos] = blockBase.itemName;
        TileAdded(pos, layer);
        if (go.GetComponent<IInteractableInit>() != null)
        {
            largeBlocksToFill.Add(go);
            if (largeBlocksToFill.Count == 1)
            {
                Invoke("FillLargeBlocks", 0);
            }
        }
    }

    /// <summary>
    /// Unregisters the block at pos from the grid, the save, the light and the fade maps; the
    /// caller destroys it.
    /// </summary>
    public void RemoveTile(Vector2 pos, int layer)
    {
        if (!tiles[layer - (int)LayerTypes.BACK_BLOCK].Remove(pos))
        {
            return;
        }
        basicBlockArray[layer - (int)LayerTypes.BACK_BLOCK].Remove(pos);
        RendererArray[layer - (int)LayerTypes.BACK_BLOCK].Remove(pos);
        if (VFXManager.instance.LayerDispRendererArray[layer - (int)LayerTypes.BACK_BLOCK].TryGetValue(pos, out SpriteRenderer marker))
        {
            Destroy(marker.gameObject);
        }
        VFXManager.instance.RemoveRendFromDict(layer - (int)LayerTypes.BACK_BLOCK, pos);
        LightController.instance.RemoveBlock(pos, layer);
        EventManager.TriggerEvent(layer.ToString() + new Vector3(pos.x, pos.y, 0) + "Removed");
        EventManager.TriggerEventWithParameter("TileRemoved", pos, layer);
    }

    public void SpawnDropObject(ItemBase item, float metaData, int amount, Vector2 pos, int layer = (int)LayerTypes.FRONT_BLOCK)
    {
        GameObject drop = Instantiate(dropObject, new Vector3(pos.x, pos.y, 0), Quaternion.identity);
        SetLayer(drop, layer);
        drop.transform.GetChild(0).GetComponent<DropObject>().Init(item, metaData, amount, playerInventory, layer, EffectsManager.instance);
    }

    public void AddTreeToBeRemoved(int treeID)
    {
        treesToBeRemoved.Add(treeID);
    }

    private GameObject CreateTile(Vector2 pos, ItemBase item, int layer, bool fromFile)
    {
        BlockBase blockBase = (BlockBase)item;
        GameObject prefab = Resources.Load<GameObject>("Prefabs/Blocks/" + item.itemName.Replace(" ", ""));
        if (prefab == null)
        {
            prefab = basicBlock;
        }
        GameObject tile = Instantiate(prefab, new Vector3(pos.x, pos.y, 0), Quaternion.identity);
        tile.name = item.itemName;
        SetLayer(tile, layer);
        // A Door has no sprite of its own: its halves are children that it registers itself.
        SpriteRenderer rend = tile.GetComponent<SpriteRenderer>();
        if (rend != null)
        {
            rend.sprite = item.itemSprite;
            rend.sortingOrder = layer * -1;
            RendererArray[layer - (int)LayerTypes.BACK_BLOCK][pos] = new RenderFloat(rend, blockBase.transparency);
        }
        // The cell's marker for the layer display, hidden until the display shows its layer.
        SpriteRenderer layerMarker = new GameObject("LayerDisplay").AddComponent<SpriteRenderer>();
        layerMarker.transform.position = tile.transform.position;
        layerMarker.enabled = false;
        VFXManager.instance.SetupLayerDisplay(layerMarker, layer - (int)LayerTypes.BACK_BLOCK, pos);
        if (blockBase.colliderType != ColliderType.None && tile.GetComponent<Collider2D>() == null)
        {
            tile.AddComponent<PolygonCollider2D>().isTrigger = blockBase.isTrigger;
        }
        tiles[layer - (int)LayerTypes.BACK_BLOCK][pos] = tile;
        LightController.instance.AddBlock(tile, blockBase, fromFile, layer);
        return tile;
    }

    private void InitTile(GameObject tile, ItemBase item, int layer, bool fromFile)
    {
        if (tile.GetComponent<Container>() != null)
        {
            if (fromFile) tile.GetComponent<Container>().InitFromFile((ContainerBase)item, playerController);
            else tile.GetComponent<Container>().Init((ContainerBase)item, playerController);
        }
        else if (tile.GetComponent<BaseMachine>() != null)
        {
            if (fromFile) tile.GetComponent<BaseMachine>().InitFromFile((MachineBase)item, playerController);
            else tile.GetComponent<BaseMachine>().Init((MachineBase)item, playerController);
        }
        else if (tile.GetComponent<BaseGenerator>() != null)
        {
            if (fromFile) tile.GetComponent<BaseGenerator>().InitFromFile((GeneratorBase)item, playerController);
            else tile.GetComponent<BaseGenerator>().Init((GeneratorBase)item, playerController);
        }
        else if (tile.GetComponent<ElectricalBase>() != null)
        {
            if (fromFile) tile.GetComponent<ElectricalBase>().InitFromFile((ElectricBase)item, playerController);
            else tile.GetComponent<ElectricalBase>().Init((ElectricBase)item, playerController);
        }
        else if (tile.GetComponent<BaseItemTransfer>() != null)
        {
            if (fromFile) tile.GetComponent<BaseItemTransfer>().InitFromFile((ItemTransferBase)item, playerController);
            else tile.GetComponent<BaseItemTransfer>().Init((ItemTransferBase)item, playerController);
        }
        else if (tile.GetComponent<Barrel>() != null)
        {
            if (fromFile) tile.GetComponent<Barrel>().InitFromFile(tile, playerController);
            else tile.GetComponent<Barrel>().Init(tile, playerController);
        }
        else if (tile.GetComponent<Crucible>() != null)
        {
            if (fromFile) tile.GetComponent<Crucible>().InitFromFile(tile, playerController);
            else tile.GetComponent<Crucible>().Init(tile, playerController);
        }
        else if (tile.GetComponent<Sieve>() != null)
        {
            if (fromFile) tile.GetComponent<Sieve>().InitFromFile(tile);
            else tile.GetComponent<Sieve>().Init(tile);
        }
        else if (tile.GetComponent<IInteractableInit>() != null)
        {
            if (fromFile) tile.GetComponent<IInteractableInit>().InitFromFile(tile, (BlockBase)item);
        }
        else if (tile.GetComponent<Hatch>() != null)
        {
            if (fromFile) tile.GetComponent<Hatch>().InitFromFile((DecorativeBase)item);
            else tile.GetComponent<Hatch>().Init((DecorativeBase)item, playerController);
        }
        else if (tile.GetComponent<Torch>() != null)
        {
            if (fromFile) tile.GetComponent<Torch>().InitFromFile((DecorativeBase)item);
            else tile.GetComponent<Torch>().Init((DecorativeBase)item);
        }
        else if (tile.GetComponent<Stairs>() != null)
        {
            if (fromFile) tile.GetComponent<Stairs>().InitFromFile((BlockBase)item);
            else tile.GetComponent<Stairs>().Init((BlockBase)item, playerController);
        }
        else if (tile.GetComponent<PlantScript>() != null)
        {
            if (fromFile) tile.GetComponent<PlantScript>().InitFromFile((BasePlant)item);
            else tile.GetComponent<PlantScript>().Init((BasePlant)item, GetObjectFromPosition(tile.transform.position + new Vector3(0, -1), layer));
        }
        else if (tile.GetComponent<Bin>() != null)
        {
            tile.GetComponent<Bin>().Init((BinBase)item, playerController);
        }
        else if (tile.GetComponent<Lava>() != null)
        {
            tile.GetComponent<Lava>().Init((BlockBase)item);
        }
        else if (tile.GetComponent<Water>() != null)
        {
            tile.GetComponent<Water>().Init();
        }
        else if (tile.GetComponent<Chimney>() != null)
        {
            tile.GetComponent<Chimney>().Init();
        }
        else if (tile.GetComponent<WorkBench>() != null)
        {
            tile.GetComponent<WorkBench>().Init(playerController);
        }
        else if (item is SaplingBase && !fromFile)
        {
            // The sapling grows through its own tree manager; a saved one is restored with the trees.
            new GameObject().AddComponent<TreeManager>().Init(((SaplingBase)item).tree, layer, tile.transform.position, GetObjectFromPosition(tile.transform.position + new Vector3(0, -1), layer), tile);
        }
    }

    private void TileAdded(Vector2 pos, int layer)
    {
        EventManager.TriggerEvent(layer.ToString() + new Vector3(pos.x, pos.y, 0) + "Added");
        EventManager.TriggerEventWithParameter("TileAdded", pos, layer);
    }

    private void SetLayer(GameObject go, int layer)
    {
        foreach (Transform part in go.GetComponentsInChildren<Transform>())
        {
            part.gameObject.layer = layer;
        }
    }
}
