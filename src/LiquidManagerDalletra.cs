/*
 * Runs a tile-based water and lava flow simulation across five layers. Each liquid cell's strength
 * and feeding source are kept in per-layer dictionaries keyed by grid position. Cells that need
 * work are queued in per-zone linked lists. Update starts or cancels repeating
 * UpdateWater/UpdateLava calls depending on whether any zone exists. Each tick pops queued cells
 * and runs ProcessWaterUpdate or ProcesslavaUpdate, which recompute strength from neighbours,
 * spread down then sideways, queue new cells and redraw sprites. Removals and lava-to-tile swaps
 * are collected during a layer's pass and applied after it. The scratch fields testPos, pos,
 * currentBlockliquidData and sideCheck are overwritten by each call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake stores this component in the static instance field, so the code assumes one active
/// manager. Every per-layer collection has five slots, so any layer argument must land in 0..4 once
/// BACK_BLOCK is subtracted.
/// </summary>
public class LiquidManagerDalletra : MonoBehaviour
{
    /// <summary>
    /// Strength given to sources and to falling liquid, and also the sprite index for a full cell.
    /// Sideways flow loses one per cell and stops at 0, so a source reaches six cells to each side
    /// (5, 4, 3, 2, 1, 0) on flat ground.
    /// </summary>
    private int sourceBlockValue = 6;
    public float waterFadeTime = 0.25f;
    /// <summary>
    /// Indexed by liquid strength (0 to sourceBlockValue), or by strength plus 7 in the case where
    /// both side neighbours are level, so the assigned array must cover every index those rules
    /// produce.
    /// </summary>
    public Sprite[] waterSprites = new Sprite[7];
    [SerializeField]
    private BlockBase lavaBase;
    /// <summary>
    /// Indexed the same way as waterSprites, by strength or by strength plus 7.
    /// </summary>
    public Sprite[] lavaSprites = new Sprite[7];
    /// <summary>
    /// Interval in seconds between UpdateWater calls. While SettingUp is true, a fifth of this is
    /// used instead.
    /// </summary>
    public float waterSpreadSpeed;
    /// <summary>
    /// Interval in seconds between UpdateLava calls, also divided by five while SettingUp is true.
    /// </summary>
    public float lavaSpreadSpeed;
    /// <summary>
    /// Per layer, maps a zone's key position to the queue of cells still to process. The key is the
    /// seeding cell: a source from AddWater or a neighbour re-queued by BlockRemoved. Cells created
    /// while spreading are appended to the queue of the zone that spawned them.
    /// </summary>
    private Dictionary<Vector2, LiquidZonesQueue>[] waterZones = { new Dictionary<Vector2, LiquidZonesQueue>(), new Dictionary<Vector2, LiquidZonesQueue>(), new Dictionary<Vector2, LiquidZonesQueue>(), new Dictionary<Vector2, LiquidZonesQueue>(), new Dictionary<Vector2, LiquidZonesQueue>() };
    /// <summary>
    /// Lava counterpart of waterZones, driven by UpdateLava.
    /// </summary>
    private Dictionary<Vector2, LiquidZonesQueue>[] lavaZones = { new Dictionary<Vector2, LiquidZonesQueue>(), new Dictionary<Vector2, LiquidZonesQueue>(), new Dictionary<Vector2, LiquidZonesQueue>(), new Dictionary<Vector2, LiquidZonesQueue>(), new Dictionary<Vector2, LiquidZonesQueue>() };
    /// <summary>
    /// Per layer, the strength and recorded source position of every water cell. Most checks in
    /// this class treat a position as water only when it is a key here.
    /// </summary>
    private Dictionary<Vector2, LiquidData>[] waterBlocks = { new Dictionary<Vector2, LiquidData>(), new Dictionary<Vector2, LiquidData>(), new Dictionary<Vector2, LiquidData>(), new Dictionary<Vector2, LiquidData>(), new Dictionary<Vector2, LiquidData>() };
    /// <summary>
    /// Per layer, the strength and source position of every lava cell.
    /// </summary>
    private Dictionary<Vector2, LiquidData>[] lavaBlocks = { new Dictionary<Vector2, LiquidData>(), new Dictionary<Vector2, LiquidData>(), new Dictionary<Vector2, LiquidData>(), new Dictionary<Vector2, LiquidData>(), new Dictionary<Vector2, LiquidData>() };
    /// <summary>
    /// Positions whose strength is never recomputed in ProcessWaterUpdate. This is a List, so
    /// Contains scans linearly and duplicates are possible.
    /// </summary>
    private List<Vector2>[] waterSourceBlocks = { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
    /// <summary>
    /// Lava positions exempt from strength recomputation. Also read to choose the replacement tile
    /// when lava meets water.
    /// </summary>
    private List<Vector2>[] lavaSourceBlocks = { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
    /// <summary>
    /// Spawned water GameObjects per layer, so that RemoveWaterTile can destroy them.
    /// </summary>
    private Dictionary<Vector2, GameObject>[] waterBlockObjects = { new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>() };
    /// <summary>
    /// Spawned lava GameObjects per layer, destroyed in RemoveLavaTile.
    /// </summary>
    private Dictionary<Vector2, GameObject>[] lavaBlockObjects = { new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>(), new Dictionary<Vector2, GameObject>() };
    /// <summary>
    /// Scratch neighbour coordinate shared by BlockRemoved and the process methods, and rewritten
    /// before every check.
    /// </summary>
    private Vector2 testPos = new Vector2();
    /// <summary>
    /// The cell currently being processed, set at the start of each process call.
    /// </summary>
    private Vector2 pos = new Vector2();
    [SerializeField]
    private ItemBase waterItem;
    [SerializeField]
    private ItemBase lavaItem;
    /// <summary>
    /// Holds the strength being spread from the current cell. UpdateWater and UpdateLava also use
    /// it as the out target of TryGetValue before the process methods overwrite it.
    /// </summary>
    private LiquidData currentBlockliquidData;
    /// <summary>
    /// Water cells whose recomputed strength went negative. They are collected during the zone pass
    /// and removed after it, so the zone queues are not torn down while cells are still being
    /// popped.
    /// </summary>
    private List<Vector2>[] waterBlocksToRemove = { new List<Vector2>(), new List<Vector2>(), new List<Vector2>() , new List<Vector2>() , new List<Vector2>() };
    /// <summary>
    /// Lava cells whose strength went negative, removed at the end of each UpdateLava layer pass.
    /// </summary>
    private List<Vector2>[] lavaBlocksToRemove = { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
    /// <summary>
    /// Lava cells to turn into a solid tile because they touched water. The value records whether
    /// the cell was a lava source, which decides the tile spawned in UpdateLava.
    /// </summary>
    private Dictionary<Vector2, bool>[] lavaBlocksToReplace = { new Dictionary<Vector2, bool>(), new Dictionary<Vector2, bool>(), new Dictionary<Vector2, bool>(), new Dictionary<Vector2, bool>(), new Dictionary<Vector2, bool>() };
    /// <summary>
    /// True while UpdateWater is scheduled with InvokeRepeating, so Update does not schedule it a
    /// second time.
    /// </summary>
    private bool processingWater = false;
    /// <summary>
    /// True while UpdateLava is scheduled. The water code reads it to call UpdateLava directly when
    /// lava is idle.
    /// </summary>
    private bool processingLava = false;
    /// <summary>
    /// Holds the entry last popped in UpdateWater or UpdateLava. The process methods receive a
    /// parameter of the same name, which shadows this field.
    /// </summary>
    private LiquidZone liquidZone;
    /// <summary>
    /// Set when the cell below could not take liquid and is not liquid; it allows sideways
    /// spreading in the same call.
    /// </summary>
    private bool sideCheck;
    /// <summary>
    /// Assigned in Awake; other code reaches the manager through it.
    /// </summary>
    public static LiquidManagerDalletra instance;
    private int nextliquidLevel;
    /// <summary>
    /// Subscribes BlockRemoved to the "TileRemoved" event, which passes a position and a layer.
    /// </summary>
    private void Awake()
    {
        instance = this;
        EventManager.StartListeningWithParam("TileRemoved", BlockRemoved);
    }

    /// <summary>
    /// While true, both update intervals are a fifth of normal. It is cleared in Start or Update
    /// once no water or lava zone exists, and nothing in this class sets it back to true.
    /// </summary>
    public bool SettingUp = true;
    /// <summary>
    /// Checks zone counts at start-up. If nothing was queued before this point, the fast set-up
    /// rate is switched off at once.
    /// </summary>
    private void Start()
    {
        bool hasZones = false;
        for (int i = 0; i < waterZones.Length; i++)
        {
            if (waterZones[i].Count > 0)
            {
                hasZones = true;
            }
        }
        for (int i = 0; i < lavaZones.Length; i++)
        {
            if (lavaZones[i].Count > 0)
            {
                hasZones = true;
            }
        }
        if (!hasZones)
        {
            SettingUp = false;
        }
    }

    /// <summary>
    /// Returns 1 for a water source, 2 for a lava source and -1 otherwise, with water checked
    /// first. The layer argument is absolute and is shifted by BACK_BLOCK into the 0..4 array
    /// index.
    /// </summary>
    public int IsSourceBlock(Vector2 pos, int layer)
    {
        layer -= (int)LayerTypes.BACK_BLOCK;
        if (waterSourceBlocks[layer].Contains(pos))
        {
            return 1;
        }
        if (lavaSourceBlocks[layer].Contains(pos))
        {
            return 2;
        }

        return -1;
    }

    /// <summary>
    /// Same return codes as IsSourceBlock, but covering every liquid cell rather than only sources.
    /// </summary>
    public int IsLiquidBlock(Vector2 pos, int layer)
    {
        layer -= (int)LayerTypes.BACK_BLOCK;
        if (waterBlocks[layer].ContainsKey(pos))
        {
            return 1;
        }
        else if (lavaBlocks[layer].ContainsKey(pos))
        {
            return 2;
        }

        return -1;
    }

    /// <summary>
    /// When a tile is freed, each liquid neighbour is re-queued so its next update can flow into
    /// the gap. The neighbours checked are below, left, right, above, above-right and above-left.
    /// Each is queued in a zone keyed by the neighbour's own position. Water is tested before lava,
    /// so a position present in both is treated as water only.
    /// </summary>
    public void BlockRemoved(Vector2 pos, int layer)
    {
        // Layers of 20 or more are treated as absolute and shifted by BACK_BLOCK. Smaller values
        // are used directly as the array index, which is how RemoveFluid's already-shifted layer
        // arrives.
        if(layer >= 20)
        {
            layer -= (int)LayerTypes.BACK_BLOCK;  
        }

        //Y DOWN
   
        testPos = pos;
        testPos.y -= 1;
        // For the cell below, duplicate detection builds a fresh LiquidData from the stored
        // strength and source. The other directions pass the stored value directly. Contains
        // relies on LiquidZone's equality either way.
        if (waterBlocks[layer].ContainsKey(testPos))
        {
            if (waterZones[layer].ContainsKey(testPos))
            {
                if (!waterZones[layer][testPos].liquidZones.Contains(new LiquidZone(new LiquidData(waterBlocks[layer][testPos].liquidStrength, waterBlocks[layer][testPos].sourcePos), testPos)))
                {
                    waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                // No zone exists for this neighbour yet, so one is created keyed by the neighbour
                // itself and seeded with its current data.
                waterZones[layer].Add(testPos, new LiquidZonesQueue());
                waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
            }
        }
        else if(lavaBlocks[layer].ContainsKey(testPos))
        {
            if (lavaZones[layer].ContainsKey(testPos))
            {
                if (!lavaZones[layer][testPos].liquidZones.Contains(new LiquidZone(new LiquidData(lavaBlocks[layer][testPos].liquidStrength, lavaBlocks[layer][testPos].sourcePos), testPos)))
                {
                    lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                lavaZones[layer].Add(testPos, new LiquidZonesQueue());
                lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
            }
        }
    

        //X LEFT
        testPos = pos;
        // Same enqueue rule for the left neighbour. Only one of water or lava is queued per
        // position.
        testPos.x -= 1;
        if (waterBlocks[layer].ContainsKey(testPos))
        {
            if (waterZones[layer].ContainsKey(testPos))
            {
                if (!waterZones[layer][testPos].liquidZones.Contains(new LiquidZone(waterBlocks[layer][testPos], testPos)))
                {
                    waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                waterZones[layer].Add(testPos, new LiquidZonesQueue());
                waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
            }
        }
        else if (lavaBlocks[layer].ContainsKey(testPos))
        {
            if (lavaZones[layer].ContainsKey(testPos))
            {
                if (!lavaZones[layer][testPos].liquidZones.Contains(new LiquidZone(new LiquidData(lavaBlocks[layer][testPos].liquidStrength, lavaBlocks[layer][testPos].sourcePos), testPos)))
                {
                    lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                lavaZones[layer].Add(testPos, new LiquidZonesQueue());
                lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
            }
        }

        //X RIGHT
   
        testPos = pos;
        // Same rule for the right neighbour.
        testPos.x += 1;
        if (waterBlocks[layer].ContainsKey(testPos))
        {
            if (waterZones[layer].ContainsKey(testPos))
            {
                if (!waterZones[layer][testPos].liquidZones.Contains(new LiquidZone(waterBlocks[layer][testPos], testPos)))
                {
                    waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                waterZones[layer].Add(testPos, new LiquidZonesQueue());
                waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
            }
        }
        else if (lavaBlocks[layer].ContainsKey(testPos))
        {
            if (lavaZones[layer].ContainsKey(testPos))
            {
                if (!lavaZones[layer][testPos].liquidZones.Contains(new LiquidZone(new LiquidData(lavaBlocks[layer][testPos].liquidStrength, lavaBlocks[layer][testPos].sourcePos), testPos)))
                {
                    lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                lavaZones[layer].Add(testPos, new LiquidZonesQueue());
                lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
            }
        }

 
        //Y UP
        testPos = pos;
        // Same rule for the cell above. Liquid above is what ProcessWaterUpdate reads first when
        // it recomputes a cell's strength.
        testPos.y += 1;
        if (waterBlocks[layer].ContainsKey(testPos))
        {
            if (waterZones[layer].ContainsKey(testPos))
            {
                if (!waterZones[layer][testPos].liquidZones.Contains(new LiquidZone(waterBlocks[layer][testPos], testPos)))
                {
                    waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                waterZones[layer].Add(testPos, new LiquidZonesQueue());
                waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
            }
        }
        else if (lavaBlocks[layer].ContainsKey(testPos))
        {
            if (lavaZones[layer].ContainsKey(testPos))
            {
                if (!lavaZones[layer][testPos].liquidZones.Contains(new LiquidZone(new LiquidData(lavaBlocks[layer][testPos].liquidStrength, lavaBlocks[layer][testPos].sourcePos), testPos)))
                {
                    lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                lavaZones[layer].Add(testPos, new LiquidZonesQueue());
                lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
            }
        }


        //X RIGHT Y UP
        testPos = pos;
        // The two upper diagonals are queued as well; the lower diagonals are not.
        testPos.x += 1;
        testPos.y += 1;
        if (waterBlocks[layer].ContainsKey(testPos))
        {
            if (waterZones[layer].ContainsKey(testPos))
            {
                if (!waterZones[layer][testPos].liquidZones.Contains(new LiquidZone(waterBlocks[layer][testPos], testPos)))
                {
                    waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                waterZones[layer].Add(testPos, new LiquidZonesQueue());
                waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
            }
        }
        else if (lavaBlocks[layer].ContainsKey(testPos))
        {
            if (lavaZones[layer].ContainsKey(testPos))
            {
                if (!lavaZones[layer][testPos].liquidZones.Contains(new LiquidZone(new LiquidData(lavaBlocks[layer][testPos].liquidStrength, lavaBlocks[layer][testPos].sourcePos), testPos)))
                {
                    lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                lavaZones[layer].Add(testPos, new LiquidZonesQueue());
                lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
            }
        }

        //X LEFT Y UP
        testPos = pos;
        // Upper-left diagonal, handled like the others.
        testPos.x -= 1;
        testPos.y += 1;
        if (waterBlocks[layer].ContainsKey(testPos))
        {
            if (waterZones[layer].ContainsKey(testPos))
            {
                if (!waterZones[layer][testPos].liquidZones.Contains(new LiquidZone(waterBlocks[layer][testPos], testPos)))
                {
                    waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                waterZones[layer].Add(testPos, new LiquidZonesQueue());
                waterZones[layer][testPos].liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
            }
        }
        else if (lavaBlocks[layer].ContainsKey(testPos))
        {
            if (lavaZones[layer].ContainsKey(testPos))
            {
                if (!lavaZones[layer][testPos].liquidZones.Contains(new LiquidZone(new LiquidData(lavaBlocks[layer][testPos].liquidStrength, lavaBlocks[layer][testPos].sourcePos), testPos)))
                {
                    lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                }

            }
            else
            {
                lavaZones[layer].Add(testPos, new LiquidZonesQueue());
                lavaZones[layer][testPos].liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
            }
        }
    }

    /// <summary>
    /// Runs each frame and only decides whether the repeating ticks should run; the simulation
    /// itself happens in UpdateWater and UpdateLava. The interval is fixed when the invoke starts.
    /// For example, a waterSpreadSpeed of 0.5 gives a tick every 0.1 seconds during set-up and
    /// every 0.5 seconds afterwards.
    /// </summary>
    void Update()
    {
        bool hasZones = false;
        // Records whether any water or lava zone exists. SettingUp falls only on a frame with no
        // zones at all, and that same frame cancels both invokes, so the next start uses the
        // normal interval.
        bool liquidFoundFirst = false;
        for (int i = 0; i < waterZones.Length; i++)
        {
            if (waterZones[i].Count > 0)
            {
                hasZones = true;
                liquidFoundFirst = true;
            }
        }

        if (hasZones)
        {
            if (!processingWater)
            {
                if (SettingUp)
                {
                    // InvokeRepeating finds the method by its string name, so renaming UpdateWater
                    // stops it from running without a compile error.
                    InvokeRepeating("UpdateWater", waterSpreadSpeed / 5, waterSpreadSpeed / 5);
                }
                else
                {
                    InvokeRepeating("UpdateWater", waterSpreadSpeed, waterSpreadSpeed);
                }
                processingWater = true;
            }
        }
        else if (processingWater)
        {
            // No water zones remain, so the repeating tick is stopped and processingWater reset. A
            // later AddWater or BlockRemoved lets it restart on a following frame.
            CancelInvoke("UpdateWater");
            processingWater = false;
        }

        hasZones = false;
        for (int i = 0; i < lavaZones.Length; i++)
        {
            if (lavaZones[i].Count > 0)
            {
                hasZones = true;
                liquidFoundFirst = true;
            }
        }

        // Covers both liquids, because liquidFoundFirst was set by either loop.
        if (!liquidFoundFirst)
        {
            SettingUp = false;
        }

        if (hasZones)
        {
            if (!processingLava)
            {
                if (SettingUp)
                {
                    // Same set-up rate rule as water, a fifth of lavaSpreadSpeed.
                    InvokeRepeating("UpdateLava", lavaSpreadSpeed / 5, lavaSpreadSpeed / 5);
                }
                else
                {
                    InvokeRepeating("UpdateLava", lavaSpreadSpeed, lavaSpreadSpeed);
                }
                processingLava = true;
            }
        }
        else if (processingLava)
        {
            CancelInvoke("UpdateLava");
            processingLava = false;
        }
    }

    /// <summary>
    /// Registers a water source at full strength with itself as its source, in its own zone seeded
    /// with itself, so the next tick starts spreading from it. The layer is absolute.
    /// Dictionary.Add throws an ArgumentException if this position already has an entry in
    /// waterBlocks, waterBlockObjects or waterZones on that layer.
    /// </summary>
    public void AddWater(Vector2 pos, GameObject waterSourceObject, int layer)
    {
        layer -= (int)LayerTypes.BACK_BLOCK;
        waterBlocks[layer].Add(pos, new LiquidData(sourceBlockValue, pos));
        waterBlockObjects[layer].Add(pos, waterSourceObject);
        waterZones[layer].Add(pos, new LiquidZonesQueue());
        waterZones[layer][pos].liquidZones.AddLast(new LiquidZone(new LiquidData(sourceBlockValue, pos), pos));
        waterSourceBlocks[layer].Add(pos);
    }

    /// <summary>
    /// Lava counterpart of AddWater with the same shape and the same duplicate-key exception.
    /// </summary>
    public void AddLava(Vector2 pos, GameObject lavaSourceObject, int layer)
    {
        layer -= (int)LayerTypes.BACK_BLOCK;
        lavaBlocks[layer].Add(pos, new LiquidData(sourceBlockValue, pos));
        lavaBlockObjects[layer].Add(pos, lavaSourceObject);
        lavaZones[layer].Add(pos, new LiquidZonesQueue());
        lavaZones[layer][pos].liquidZones.AddLast(new LiquidZone(new LiquidData(sourceBlockValue, pos), pos));
        lavaSourceBlocks[layer].Add(pos);
    }

    /// <summary>
    /// Forgets any water or lava at pos in every tracking collection without destroying the
    /// GameObject or touching WorldManager. It then re-queues the neighbours through BlockRemoved
    /// with the already-shifted layer. Dropping the zone keyed at pos discards any cells still
    /// queued in it.
    /// </summary>
    public void RemoveFluid(Vector2 pos, int layer)
    {
        layer -= (int)LayerTypes.BACK_BLOCK;
        waterBlocks[layer].Remove(pos);
        waterZones[layer].Remove(pos);
        waterBlockObjects[layer].Remove(pos);
        waterSourceBlocks[layer].Remove(pos);
        lavaBlocks[layer].Remove(pos);
        lavaZones[layer].Remove(pos);
        lavaBlockObjects[layer].Remove(pos);
        lavaSourceBlocks[layer].Remove(pos);
        BlockRemoved(pos, layer);
    }

    #region Water
    /// <summary>
    /// Full teardown of one water cell: its state, its world tile, its GameObject, and every queued
    /// entry for that position in both the water and lava zones of the layer. The layer here is
    /// relative. Indexing waterBlockObjects throws a KeyNotFoundException if no object was recorded
    /// for pos, so a position must not be removed twice.
    /// </summary>
    private void RemoveWaterTile(Vector2 pos, int layer)
    {
        //Remove from dictionaries
        waterBlocks[layer].Remove(pos);
        // WorldManager expects the absolute layer, so BACK_BLOCK is added back.
        WorldManager.instance.RemoveTile(pos, layer + (int)LayerTypes.BACK_BLOCK);
        waterSourceBlocks[layer].Remove(pos);
        Destroy(waterBlockObjects[layer][pos]);
        waterBlockObjects[layer].Remove(pos);
        //Remove from Zones
        foreach (KeyValuePair<Vector2, LiquidZonesQueue> entry in waterZones[layer])
        {
            // Matches are collected first and removed afterwards, because removing from a
            // LinkedList inside its own foreach would make the enumerator throw.
            List<LiquidZone> zonesToRemove = new List<LiquidZone>();
            foreach (LiquidZone zone in entry.Value.liquidZones)
            {
                if (zone.pos == pos)
                {
                    zonesToRemove.Add(zone);
                }
            }
            foreach (LiquidZone zone in zonesToRemove)
            {
                entry.Value.liquidZones.Remove(zone);
            }
        }
        // Lava queues are purged too, so a lava update never pops an entry for this freed
        // position.
        foreach (KeyValuePair<Vector2, LiquidZonesQueue> entry in lavaZones[layer])
        {
            List<LiquidZone> zonesToRemove = new List<LiquidZone>();
            foreach(LiquidZone zone in entry.Value.liquidZones)
            {
                if (zone.pos == pos)
                {
                    zonesToRemove.Add(zone);
                }
            }
            foreach(LiquidZone zone in zonesToRemove)
            {
                entry.Value.liquidZones.Remove(zone);
            }
        }
    }
    /// <summary>
    /// Mirror of RemoveWaterTile for lava: it removes the cell's state, world tile and object, then
    /// purges the position from the zone queues of both liquids.
    /// </summary>
    private void RemoveLavaTile(Vector2 pos, int layer)
    {
        //Remove from dictionaries
        lavaBlocks[layer].Remove(pos);
        WorldManager.instance.RemoveTile(pos, layer + (int)LayerTypes.BACK_BLOCK);
        lavaSourceBlocks[layer].Remove(pos);
        Destroy(lavaBlockObjects[layer][pos]);
        lavaBlockObjects[layer].Remove(pos);
        //Remove from Zones
        foreach (KeyValuePair<Vector2, LiquidZonesQueue> entry in lavaZones[layer])
        {
            List<LiquidZone> zonesToRemove = new List<LiquidZone>();
            foreach (LiquidZone zone in entry.Value.liquidZones)
            {
                if (zone.pos == pos)
                {
                    zonesToRemove.Add(zone);
                }
            }
            foreach (LiquidZone zone in zonesToRemove)
            {
                entry.Value.liquidZones.Remove(zone);
            }
        }
        foreach (KeyValuePair<Vector2, LiquidZonesQueue> entry in waterZones[layer])
        {
            List<LiquidZone> zonesToRemove = new List<LiquidZone>();
            foreach (LiquidZone zone in entry.Value.liquidZones)
            {
                if (zone.pos == pos)
                {
                    zonesToRemove.Add(zone);
                }
            }
            foreach (LiquidZone zone in zonesToRemove)
            {
                entry.Value.liquidZones.Remove(zone);
            }
        }
    }

    /// <summary>
    /// One tick for water on every layer. Each zone with queued cells processes one or two of them;
    /// emptied zones are dropped and pending removals are applied.
    /// </summary>
    private void UpdateWater()
    {
        //Process the zone queue
        for (int layer = 0; layer < waterZones.Length; layer++)
        {
            bool removeZoneCheck = false;
            Vector2 removeZonePos = new Vector2();
            int waterZonesCount = waterZones[layer].Count;
            Vector2[] posList = new Vector2[waterZonesCount];
            // Keys are copied into an array so the loop can index the zones while their queues
            // change.
            waterZones[layer].Keys.CopyTo(posList, 0);

            //Go through zone one at a time
            for (int i = 0; i < waterZonesCount; i++)
            {
                // Entries whose cell has since left waterBlocks are popped and skipped by the
                // TryGetValue check, so stale queue entries cost nothing else.
                if (waterZones[layer][posList[i]].liquidZones.Count > 0)
                {
                    liquidZone = waterZones[layer][posList[i]].liquidZones.First.Value;
                    waterZones[layer][posList[i]].liquidZones.RemoveFirst();

                    //If the next zone has the same y position, process that one as well
                    if (waterBlocks[layer].TryGetValue(liquidZone.pos, out currentBlockliquidData))
                    {
                        ProcessWaterUpdate(posList[i], liquidZone, waterZones[layer][posList[i]], layer);
                    }
                    // A second entry is taken only if it is on the same row as the first, so a
                    // zone advances at most two cells per tick. For example, with a queue of
                    // (3,5),(4,5),(3,4), the tick handles (3,5) and (4,5) and leaves (3,4). New
                    // cells go to the back of the queue.
                    if (waterZones[layer][posList[i]].liquidZones.Count > 0)
                    {
                        float beforeYPos = liquidZone.pos.y;
                        LiquidZone nextZone = waterZones[layer][posList[i]].liquidZones.First.Value;
                        if (nextZone.pos.y == beforeYPos)
                        {
                            liquidZone = waterZones[layer][posList[i]].liquidZones.First.Value;
                            waterZones[layer][posList[i]].liquidZones.RemoveFirst();
                            if (waterBlocks[layer].TryGetValue(liquidZone.pos, out currentBlockliquidData))
                            {
                                ProcessWaterUpdate(posList[i], liquidZone, waterZones[layer][posList[i]], layer);
                            }
                        }
                    }
                }
                else
                {
                    // Only the last empty zone found is remembered, so at most one zone per layer
                    // is dropped each tick; the others go on later ticks.
                    removeZoneCheck = true;
                    removeZonePos = posList[i];
                }

            }

            if (removeZoneCheck)
            {
                // Done after the loop so the snapshot indices stay valid while iterating.
                waterZones[layer].Remove(removeZonePos);
            }

            //Remove the blocks whose liquid levels dropped below 0
            foreach (Vector2 pos in waterBlocksToRemove[layer])
            {
                RemoveWaterTile(pos, layer);
            }
            // Cleared so the next tick starts with an empty removal list.
            waterBlocksToRemove[layer].Clear();
        }

    }

    /// <summary>
    /// Lava counterpart of UpdateWater, with an extra phase that turns lava touching water into
    /// tiles. ProcessWaterUpdate also calls this directly when lava is not scheduled, so contact
    /// with water is resolved in the same tick.
    /// </summary>
    private void UpdateLava()
    {
        //Process the zone queue
        for (int layer = 0; layer < lavaZones.Length; layer++)
        {
            bool removeZoneCheck = false;
            Vector2 removeZonePos = new Vector2();
            int lavaZonesCount = lavaZones[layer].Count;
            Vector2[] posList = new Vector2[lavaZonesCount];
            lavaZones[layer].Keys.CopyTo(posList, 0);

            //Go through zone one at a time
            for (int i = 0; i < lavaZonesCount; i++)
            {
                if (lavaZones[layer][posList[i]].liquidZones.Count > 0)
                {
                    liquidZone = lavaZones[layer][posList[i]].liquidZones.First.Value;
                    lavaZones[layer][posList[i]].liquidZones.RemoveFirst();

                    //If the next zone has the same y position, process that one as well
                    if (lavaBlocks[layer].TryGetValue(liquidZone.pos, out currentBlockliquidData))
            {
                // The process method receives the zone's key position and the zone itself, so
                // spreading appends to this same queue.
                ProcesslavaUpdate(posList[i], liquidZone, lavaZones[layer][posList[i]], layer);
                    }
                    if (lavaZones[layer][posList[i]].liquidZones.Count > 0)
                    {
                        float beforeYPos = liquidZone.pos.y;
                        LiquidZone nextZone = lavaZones[layer][posList[i]].liquidZones.First.Value;
                        if (nextZone.pos.y == beforeYPos)
                        {
                            liquidZone = lavaZones[layer][posList[i]].liquidZones.First.Value;
                            lavaZones[layer][posList[i]].liquidZones.RemoveFirst();
                            if (lavaBlocks[layer].TryGetValue(liquidZone.pos, out currentBlockliquidData))
                            {
                                ProcesslavaUpdate(posList[i], liquidZone, lavaZones[layer][posList[i]], layer);
                            }
                        }
                    }
                }
                else
                {
                    // Same single-removal rule as for water.
                    removeZoneCheck = true;
                    removeZonePos = posList[i];
                }

            }

            if (removeZoneCheck)
            {
                lavaZones[layer].Remove(removeZonePos);
            }


            //Replace the lava blocks that touched water, then remove the blocks whose liquid levels dropped below 0
            foreach (KeyValuePair<Vector2, bool> entry in lavaBlocksToReplace[layer])
            {            
                // The lava cell is torn down first so the new tile can take the position. It is
                // also dropped from the removal list, because removing it again would index a
                // missing lavaBlockObjects entry and throw.
                RemoveLavaTile(entry.Key, layer);
                lavaBlocksToRemove[layer].Remove(entry.Key);
                // A lava source becomes item 114; any other lava becomes item 0 and raises the
                // "Cobble Generated" tracking event. Both are spawned on the absolute layer.
                if (entry.Value == true)
                {
                    WorldManager.instance.SpawnTile(entry.Key, DataManager.instance.GetItemByID(114), layer + (int)LayerTypes.BACK_BLOCK); 
                }
                else
                {
                    WorldManager.instance.SpawnTile(entry.Key, DataManager.instance.GetItemByID(0), layer + (int)LayerTypes.BACK_BLOCK);
                    EventManager.TriggerEventWithStringFloat("Tracking", "Cobble Generated", 1);
                }
            }
            // Cleared before negative-strength removals so replaced cells are not handled twice.
            lavaBlocksToReplace[layer].Clear();
            foreach (Vector2 pos in lavaBlocksToRemove[layer])
            {
                RemoveLavaTile(pos, layer);
            }
            lavaBlocksToRemove[layer].Clear();
        }
    }

    /// <summary>
    /// Updates one water cell. It stores the queued data, recomputes the strength of non-source
    /// cells from their neighbours, then tries to move down, then sideways, and finally redraws the
    /// cell. The sourcePos parameter is the zone's key position, not the liquid's source; it stops
    /// a cell from equalising against that key cell. Every new or changed cell is appended to
    /// zonesQueue so later ticks keep the flow going.
    /// </summary>
    private void ProcessWaterUpdate(Vector2 sourcePos, LiquidZone liquidZone, LiquidZonesQueue zonesQueue, int layer)
    {
        //Get block component data
        pos = liquidZone.pos;
        currentBlockliquidData = liquidZone.liquidData;
        // The queued data is written back first, so a value carried by an older queue entry
        // replaces the current one before recomputation.
        waterBlocks[layer][pos] = liquidZone.liquidData;
        sideCheck = false;

        // Sources keep their strength; only other cells can weaken or drain.
        if (!waterSourceBlocks[layer].Contains(pos))
        {
            LiquidData blockLiquidData;
            // Starts at -1, so a cell that no neighbour feeds is removed.
            LiquidData updateLiquidData = new LiquidData(-1, currentBlockliquidData.sourcePos);
            testPos.x = pos.x;
            testPos.y = pos.y + 1;
            if (waterBlocks[layer].TryGetValue(testPos, out blockLiquidData))
            {
                LiquidData secondaryliquidData;
                // A neighbour only feeds this cell if the source it records still exists in
                // waterBlocks. When a source is removed, the cells it fed stop sustaining each
                // other and drain as they are reprocessed.
                if (waterBlocks[layer].TryGetValue(waterBlocks[layer][testPos].sourcePos, out secondaryliquidData))
                {
                    updateLiquidData = new LiquidData(sourceBlockValue, blockLiquidData.sourcePos);
                }
            }
            testPos.x = pos.x - 1;
            testPos.y = pos.y;
            if (waterBlocks[layer].TryGetValue(testPos, out blockLiquidData))
            {
                LiquidData secondaryliquidData;
                if (waterBlocks[layer].TryGetValue(waterBlocks[layer][testPos].sourcePos, out secondaryliquidData))
                {
                    // A side neighbour feeds this cell only if it is at least as strong and rests
                    // on an occupied non-water cell. For example, with current 3 and a left
                    // neighbour at 4 on solid ground, the result is 3; a left neighbour at 2 gives
                    // nothing. The side checks run after the check above, so a passing side
                    // overrides the full strength the cell above gave.
                    if ((blockLiquidData.liquidStrength >= currentBlockliquidData.liquidStrength) && WorldManager.instance.CheckSpaceOccupiedArray(testPos + new Vector2(0, -1), layer) && !waterBlocks[layer].ContainsKey(testPos + new Vector2(0, -1)))
                    {
                        updateLiquidData = new LiquidData(blockLiquidData.liquidStrength - 1, blockLiquidData.sourcePos);
                    }
                }
            }
            testPos.x = pos.x + 1;
            testPos.y = pos.y;
            if (waterBlocks[layer].TryGetValue(testPos, out blockLiquidData))
            {
                LiquidData secondaryliquidData;
                if (waterBlocks[layer].TryGetValue(waterBlocks[layer][testPos].sourcePos, out secondaryliquidData))
                {
                    // The right neighbour is checked last, so when both sides pass, its value
                    // wins.
                    if ((blockLiquidData.liquidStrength >= currentBlockliquidData.liquidStrength) && WorldManager.instance.CheckSpaceOccupiedArray(testPos + new Vector2(0, -1), layer) && !waterBlocks[layer].ContainsKey(testPos + new Vector2(0, -1)))
                    {
                        updateLiquidData = new LiquidData(blockLiquidData.liquidStrength - 1, blockLiquidData.sourcePos);
                    }
                }
            }
            // Removal is deferred to the end of UpdateWater's layer pass. Returning here also
            // skips spreading and the sprite redraw for a cell about to disappear.
            if (updateLiquidData.liquidStrength < 0)
            {
                waterBlocksToRemove[layer].Add(pos);
                return;
            }
            waterBlocks[layer][pos] = updateLiquidData;

            currentBlockliquidData = updateLiquidData;
        }

       

        //if y - 1 has space and isnt a water block, fill and create water object with source set to this block
        testPos.x = pos.x;
        testPos.y = pos.y + -1;
        // Nothing is filled below bottomMaxPub. On the bottom row this whole block is skipped, so
        // sideCheck stays false and the cell does not spread sideways either.
        if (testPos.y >= LightController.instance.bottomMaxPub)
        {
            // CheckSpaceOccupiedArray returning false is treated as an empty cell here. Falling
            // water is given full source strength, so a column keeps strength 6 all the way down
            // and spreads fully again where it lands.
            if (!WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && !waterBlocks[layer].ContainsKey(testPos))
            {
                // With the cell below now filled, level water on either side of the current cell
                // is equalised. This uses the same rule as sideways spreading but without creating
                // new cells.
                sideCheck = false;
                zonesQueue.liquidZones.AddLast(new LiquidZone(new LiquidData(sourceBlockValue, currentBlockliquidData.sourcePos), testPos));
                waterBlocks[layer].Add(testPos, new LiquidData(sourceBlockValue, currentBlockliquidData.sourcePos));
                SpawnWater(testPos, layer);
                testPos.x = pos.x - 1;
                testPos.y = pos.y;
                // Water is detected by the object's name "WaterBlock" and then read from
                // waterBlocks, so an object with that name must have an entry there or the indexer
                // throws.
                if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "WaterBlock" && testPos != sourcePos)
                {
                    // The equalising rule keeps neighbours within one step. If the neighbour is
                    // weaker by more than one, it is raised to current-1 and queued. If it is
                    // stronger by more than one, this cell is raised to neighbour-1 and queued.
                    // Otherwise only the neighbour is redrawn. For example, current 5 and
                    // neighbour 2 gives neighbour 4; current 2 and neighbour 5 gives this cell 4.
                    if (waterBlocks[layer][testPos].liquidStrength + 1 < currentBlockliquidData.liquidStrength)
                    {
                        waterBlocks[layer][testPos] = new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                    }
                    else if (waterBlocks[layer][testPos].liquidStrength > currentBlockliquidData.liquidStrength + 1)
                    {
                        waterBlocks[layer][pos] = new LiquidData(waterBlocks[layer][testPos].liquidStrength - 1, waterBlocks[layer][testPos].sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(waterBlocks[layer][pos], pos));
                    }
                    else
                    {
                       UpdateWaterSprite(testPos, layer);
                    }
                }
                testPos.x = pos.x + 1;
                testPos.y = pos.y;
                if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "WaterBlock" && testPos != sourcePos)
                {
                    if (waterBlocks[layer][testPos].liquidStrength + 1 < currentBlockliquidData.liquidStrength)
                    {
                        waterBlocks[layer][testPos] = new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                    }
                    else if (waterBlocks[layer][testPos].liquidStrength > currentBlockliquidData.liquidStrength + 1)
                    {
                        waterBlocks[layer][pos] = new LiquidData(waterBlocks[layer][testPos].liquidStrength - 1, waterBlocks[layer][testPos].sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(waterBlocks[layer][pos], pos));
                    }
                    else
                    {
                        UpdateWaterSprite(testPos, layer);
                    }
                }
            }
            else if (WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "WaterBlock")
            {
                sideCheck = false;
                if (testPos != sourcePos)
                {
                    if (waterBlocks[layer][testPos].liquidStrength < sourceBlockValue)
                    {
                        waterBlocks[layer][testPos] = new LiquidData(sourceBlockValue, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                    }
                    else
                    {
                        UpdateWaterSprite(testPos, layer);
                    }
                }
            }
            else if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "LavaBlock")
            {
                sideCheck = false;
                lavaBlocksToReplace[layer][testPos] = lavaSourceBlocks[layer].Contains(testPos);
                if (!processingLava)
                {
                    UpdateLava();
                }
            }
            else
            {
                // Only an occupied, non-liquid cell below lets water spread sideways.
                sideCheck = true;
            }
        }
        if (sideCheck)
        {      
            // Strength 0 cells are the edge of a flow and spread no further.
            if (currentBlockliquidData.liquidStrength > 0)
            {
                //If X-1 has space and isnt a water block, fill and create water object 
                testPos.x = pos.x - 1;
                testPos.y = pos.y;
                // A free left cell becomes water one step weaker, added to waterBlocks and this
                // zone before SpawnWater runs, because SpawnWater reads its strength from
                // waterBlocks.
                if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) == false)
                {
                    zonesQueue.liquidZones.AddLast(new LiquidZone(new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos), testPos));
                    waterBlocks[layer].Add(testPos, new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos));
                    SpawnWater(testPos, layer);
                }
                else if (WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "WaterBlock" && testPos != sourcePos)
                {
                    if (waterBlocks[layer][testPos].liquidStrength + 1 < currentBlockliquidData.liquidStrength)
                    {
                        waterBlocks[layer][testPos] = new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                    }
                    else if (waterBlocks[layer][testPos].liquidStrength > currentBlockliquidData.liquidStrength + 1)
                    {
                        waterBlocks[layer][pos] = new LiquidData(waterBlocks[layer][testPos].liquidStrength - 1, waterBlocks[layer][testPos].sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(waterBlocks[layer][pos], pos));
                    }
                    else
                    {
                        UpdateWaterSprite(testPos, layer);
                    }
                }
                else if(WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "LavaBlock")
                {                 
                    lavaBlocksToReplace[layer][testPos] = lavaSourceBlocks[layer].Contains(testPos);
                    if (!processingLava)
                    {
                        UpdateLava();
                    }
                }

                //If X+1 has space and isnt a water block, fill and create water object 
                testPos.x = pos.x + 1;
                testPos.y = pos.y;
                // Same spreading as for the left side, applied to the right neighbour.
                if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) == false)
                {
                    zonesQueue.liquidZones.AddLast(new LiquidZone(new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos), testPos));
                    waterBlocks[layer].Add(testPos, new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos));
                    SpawnWater(testPos, layer);

                }
                else if (WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "WaterBlock" && testPos != sourcePos)
                {
                    if (waterBlocks[layer][testPos].liquidStrength + 1 < currentBlockliquidData.liquidStrength)
                    {
                        waterBlocks[layer][testPos] = new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(waterBlocks[layer][testPos], testPos));
                    }
                    else if (waterBlocks[layer][testPos].liquidStrength > currentBlockliquidData.liquidStrength + 1)
                    {
                        waterBlocks[layer][pos] = new LiquidData(waterBlocks[layer][testPos].liquidStrength - 1, waterBlocks[layer][testPos].sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(waterBlocks[layer][pos], pos));
                    }
                }
                else if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "LavaBlock")
                {
                    lavaBlocksToReplace[layer][testPos] = lavaSourceBlocks[layer].Contains(testPos);
                    if (!processingLava)
                    {
                        UpdateLava();
                    }
                }
            }
        }

        // Redrawn last, so the sprite reflects any strength raised by the equalising steps above.
        UpdateWaterSprite(pos, layer);
    }
    /// <summary>
    /// Lava counterpart of ProcessWaterUpdate with the same strength, falling and spreading rules.
    /// When lava meets water, this lava cell itself is marked for replacement and the method
    /// returns without redrawing. Water found on the left side returns before the right side is
    /// checked.
    /// </summary>
    private void ProcesslavaUpdate(Vector2 sourcePos, LiquidZone liquidZone, LiquidZonesQueue zonesQueue, int layer)
    {
        //Get block component data
        pos = liquidZone.pos;
        currentBlockliquidData = liquidZone.liquidData;
        lavaBlocks[layer][pos] = liquidZone.liquidData;
        sideCheck = false;

        // Source lava keeps full strength; other cells are recomputed from the cell above and from
        // side neighbours on solid ground.
        if (!lavaSourceBlocks[layer].Contains(pos))
        {
        LiquidData blockLiquidData;
            LiquidData updateLiquidData = new LiquidData(-1, currentBlockliquidData.sourcePos);
            testPos.x = pos.x;
            testPos.y = pos.y + 1;
            if (lavaBlocks[layer].TryGetValue(testPos, out blockLiquidData))
            {
                LiquidData secondaryliquidData;
                // The neighbour's recorded source must still be lava for it to feed this cell.
                if (lavaBlocks[layer].TryGetValue(lavaBlocks[layer][testPos].sourcePos, out secondaryliquidData))
                {
                    updateLiquidData = new LiquidData(sourceBlockValue, blockLiquidData.sourcePos);
                }
            }
            testPos.x = pos.x - 1;
            testPos.y = pos.y;
            if (lavaBlocks[layer].TryGetValue(testPos, out blockLiquidData))
            {
                LiquidData secondaryliquidData;
                if (lavaBlocks[layer].TryGetValue(lavaBlocks[layer][testPos].sourcePos, out secondaryliquidData))
                {
                    // Same side rule as water: the neighbour must be at least as strong and rest
                    // on an occupied non-lava cell, and it passes on its strength minus one.
                    if ((blockLiquidData.liquidStrength >= currentBlockliquidData.liquidStrength) && WorldManager.instance.CheckSpaceOccupiedArray(testPos + new Vector2(0, -1), layer) && !lavaBlocks[layer].ContainsKey(testPos + new Vector2(0, -1)))
                    {
                        updateLiquidData = new LiquidData(blockLiquidData.liquidStrength - 1, blockLiquidData.sourcePos);
                    }
                }
            }
            testPos.x = pos.x + 1;
            testPos.y = pos.y;
            if (lavaBlocks[layer].TryGetValue(testPos, out blockLiquidData))
            {
                LiquidData secondaryliquidData;

                if (lavaBlocks[layer].TryGetValue(lavaBlocks[layer][testPos].sourcePos, out secondaryliquidData))
                {
                    if ((blockLiquidData.liquidStrength >= currentBlockliquidData.liquidStrength) && WorldManager.instance.CheckSpaceOccupiedArray(testPos + new Vector2(0, -1), layer) && !lavaBlocks[layer].ContainsKey(testPos + new Vector2(0, -1)))
                    {
                        updateLiquidData = new LiquidData(blockLiquidData.liquidStrength - 1, blockLiquidData.sourcePos);
                    }
                }
            }

            //Update values
        
            if (updateLiquidData.liquidStrength < 0)
            {
                lavaBlocksToRemove[layer].Add(pos);
                return;
            }
            lavaBlocks[layer][pos] = updateLiquidData;
   
            currentBlockliquidData = updateLiquidData;
        }

        

        //if y - 1 has space and isnt a lava block, fill and create lava object with source set to this block
        testPos.x = pos.x;
        testPos.y = pos.y + -1;
        // The bottomMaxPub limit also applies to lava, including the lack of sideways spread on
        // the bottom row.
        if (testPos.y >= LightController.instance.bottomMaxPub)
        {
            // Falling lava takes full strength and its own source position, just as falling water
            // does.
            if (!WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && !lavaBlocks[layer].ContainsKey(testPos))
            {
                sideCheck = false;
                zonesQueue.liquidZones.AddLast(new LiquidZone(new LiquidData(sourceBlockValue, currentBlockliquidData.sourcePos), testPos));
                lavaBlocks[layer].Add(testPos, new LiquidData(sourceBlockValue, currentBlockliquidData.sourcePos));
                Spawnlava(testPos, layer);
                testPos.x = pos.x - 1;
                testPos.y = pos.y;
                // Equalises level lava beside the current cell after the cell below is filled,
                // using the same one-step rule as water.
                if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "LavaBlock" && testPos != sourcePos)
                {
                    if (lavaBlocks[layer][testPos].liquidStrength + 1 < currentBlockliquidData.liquidStrength)
                    {
                        lavaBlocks[layer][testPos] = new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                    }
                    else if (lavaBlocks[layer][testPos].liquidStrength > currentBlockliquidData.liquidStrength + 1)
                    {
                        lavaBlocks[layer][pos] = new LiquidData(lavaBlocks[layer][testPos].liquidStrength - 1, lavaBlocks[layer][testPos].sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][pos], pos));
                    }
                    else
                    {
                        UpdatelavaSprite(testPos, layer);
                    }
                }
                testPos.x = pos.x + 1;
                testPos.y = pos.y;
                if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "LavaBlock" && testPos != sourcePos)
                {
                    if (lavaBlocks[layer][testPos].liquidStrength + 1 < currentBlockliquidData.liquidStrength)
                    {
                        lavaBlocks[layer][testPos] = new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                    }
                    else if (lavaBlocks[layer][testPos].liquidStrength > currentBlockliquidData.liquidStrength + 1)
                    {
                        lavaBlocks[layer][pos] = new LiquidData(lavaBlocks[layer][testPos].liquidStrength - 1, lavaBlocks[layer][testPos].sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][pos], pos));
                    }
                    else
                    {
                        UpdatelavaSprite(testPos, layer);
                    }
                }
            }
            else if (WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "LavaBlock")
            {
                sideCheck = false;
                if (testPos != sourcePos)
                {
                    if (lavaBlocks[layer][testPos].liquidStrength < sourceBlockValue)
                    {
                        lavaBlocks[layer][testPos] = new LiquidData(sourceBlockValue, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                    }
                    else
                    {
                        UpdatelavaSprite(testPos, layer);
                    }
                }
            }
            else if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "WaterBlock")
            {
                // Lava resting on water is replaced rather than the water. The indexer overwrites
                // any earlier entry for this cell, and return skips the redraw.
                lavaBlocksToReplace[layer][pos] = lavaSourceBlocks[layer].Contains(pos);
                return;
            }
            else
            {
                sideCheck = true;
            }
        }
        if(sideCheck)
        {
            // Strength 0 lava does not spread sideways.
            if (currentBlockliquidData.liquidStrength > 0)
            {
                //If X-1 has space and isnt a lava block, fill and create lava object 
                testPos.x = pos.x - 1;
                testPos.y = pos.y;
                // A free left cell gets lava one step weaker, registered before Spawnlava reads
                // it.
                if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) == false)
                {
                    zonesQueue.liquidZones.AddLast(new LiquidZone(new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos), testPos));
                    lavaBlocks[layer].Add(testPos, new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos));
                    Spawnlava(testPos, layer);

                }
                else if (WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "LavaBlock" && testPos != sourcePos)
                {
                    if (lavaBlocks[layer][testPos].liquidStrength + 1 < currentBlockliquidData.liquidStrength)
                    {

                        lavaBlocks[layer][testPos] = new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));

                    }
                    else if (lavaBlocks[layer][testPos].liquidStrength > currentBlockliquidData.liquidStrength + 1)
                    {
                        lavaBlocks[layer][pos] = new LiquidData(lavaBlocks[layer][testPos].liquidStrength - 1, lavaBlocks[layer][testPos].sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][pos], pos));
                    }
                    else
                    {
                        UpdatelavaSprite(testPos, layer);
                    }
                }
                else if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "WaterBlock")
                {
                    // Checked first because Dictionary.Add would throw if this cell was already
                    // marked in the same pass.
                    if(!lavaBlocksToReplace[layer].ContainsKey(pos))
                    {
                        lavaBlocksToReplace[layer].Add(pos, lavaSourceBlocks[layer].Contains(pos));
                    }
                    // Return skips the right side and the redraw, since this cell is being
                    // replaced.
                    return;
                }
                //If X+1 has space and isnt a lava block, fill and create lava object 
                testPos.x = pos.x + 1;
                testPos.y = pos.y;
                // The right side repeats the same spreading, equalising and water-contact rules.
                if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) == false)
                {
                    zonesQueue.liquidZones.AddLast(new LiquidZone(new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos), testPos));
                    lavaBlocks[layer].Add(testPos, new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos));
                    Spawnlava(testPos, layer);

                }
                else if (WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "LavaBlock" && testPos != sourcePos)
                {
                    if (lavaBlocks[layer][testPos].liquidStrength + 1 < currentBlockliquidData.liquidStrength)
                    {
                        lavaBlocks[layer][testPos] = new LiquidData(currentBlockliquidData.liquidStrength - 1, currentBlockliquidData.sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][testPos], testPos));
                    }
                    else if (lavaBlocks[layer][testPos].liquidStrength > currentBlockliquidData.liquidStrength + 1)
                    {
                        lavaBlocks[layer][pos] = new LiquidData(lavaBlocks[layer][testPos].liquidStrength - 1, lavaBlocks[layer][testPos].sourcePos);
                        zonesQueue.liquidZones.AddLast(new LiquidZone(lavaBlocks[layer][pos], pos));
                    }
                    else
                    {
                        UpdatelavaSprite(testPos, layer);
                    }
                }
                else if (WorldManager.instance.CheckSpaceOccupiedArray(testPos, layer) && WorldManager.instance.GetObjectFromPosition(testPos, layer + (int)LayerTypes.BACK_BLOCK).name == "WaterBlock")
                {
                    if (!lavaBlocksToReplace[layer].ContainsKey(pos))
                    {
                        lavaBlocksToReplace[layer].Add(pos, lavaSourceBlocks[layer].Contains(pos));
                    }
                    return;
                }
            }
        }
     
      
        // Redraws the cell only when it survived every water-contact check.
        UpdatelavaSprite(pos, layer);
    }

    /// <summary>
    /// Chooses the sprite and horizontal flip for an existing water cell, then rebuilds its trigger
    /// collider. With water above, the cell shows the full sprite and its scale is left as it was.
    /// Otherwise a right neighbour exactly one stronger flips the cell (x scale -1), unless the
    /// left neighbour is exactly one stronger than the right. The sprite index defaults to the
    /// cell's strength.
    /// </summary>
    private void UpdateWaterSprite(Vector2 pos, int layer)
    {
        int spriteIndex = waterBlocks[layer][pos].liquidStrength;
        bool isRight = true;
        GameObject waterObject = WorldManager.instance.GetObjectFromPosition(pos, layer + (int)LayerTypes.BACK_BLOCK);
        // The transform position is converted to Vector2 for the lookups, so an object's position
        // must match its grid key exactly or these checks miss.
        if (waterBlocks[layer].ContainsKey(waterObject.transform.position + new Vector3(0, 1, 0)))
        {
            spriteIndex = sourceBlockValue;          
        }
        else
        {
            if(waterBlocks[layer].ContainsKey(waterObject.transform.position + new Vector3(1, 0, 0)))
            {
                if(waterBlocks[layer][waterObject.transform.position].liquidStrength < waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength)
                {
                    if(waterBlocks[layer][waterObject.transform.position].liquidStrength - waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength >= -1)
                    {
                        isRight = false;
                        if (waterBlocks[layer].ContainsKey(waterObject.transform.position + new Vector3(-1, 0, 0)))
                        {
                            if (waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength < waterBlocks[layer][waterObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength)
                            {
                                if (waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength - waterBlocks[layer][waterObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength >= -1)
                                {
                                    isRight = true;
                                }
                            }
                            // This case is only reached when the right neighbour is one stronger
                            // than this cell. If both sides are level, full side neighbours give
                            // the full sprite; otherwise the index is strength plus 7. For
                            // example, left 4, this 3, right 4 gives index 10, flipped.
                            if (waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength == waterBlocks[layer][waterObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength)
                            {
                                if (waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength == sourceBlockValue)
                                {
                                    spriteIndex = sourceBlockValue;
                                    // A cell between two full sources becomes a source itself,
                                    // recording its own position as the source. For example, with
                                    // sources at strength 6 on both sides and this cell at 5, it
                                    // is promoted and never drains.
                                    if(waterSourceBlocks[layer].Contains(waterObject.transform.position + new Vector3(1, 0, 0)) && waterSourceBlocks[layer].Contains(waterObject.transform.position + new Vector3(-1, 0, 0)))
                                    {
                                        waterSourceBlocks[layer].Add(pos);
                                        waterBlocks[layer][waterObject.transform.position] = new LiquidData(sourceBlockValue, waterObject.transform.position);
                                    }
                                }
                                else
                                {
                                    spriteIndex = waterBlocks[layer][pos].liquidStrength + 7;
                                }
                            }


                        }
                    }
                }
            }
            if (isRight == false)
            {
                waterObject.transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                waterObject.transform.localScale = new Vector3(1, 1, 1);
            }
        }
        // Old polygon colliders are destroyed and a new trigger is added, so Unity generates the
        // collider shape from the new sprite.
        PolygonCollider2D[] cols = waterObject.GetComponents<PolygonCollider2D>();
        foreach (PolygonCollider2D col in cols)
        {
            Destroy(col);
        }
        waterObject.GetComponent<SpriteRenderer>().sprite = waterSprites[spriteIndex];
        waterObject.AddComponent<PolygonCollider2D>().isTrigger = true;
    }

    /// <summary>
    /// Creates the GameObject for a water cell already present in waterBlocks and applies the same
    /// sprite rules as UpdateWaterSprite. It then records the object and adds a trigger collider.
    /// Scale is only set when flipped, since a new object starts unflipped. waterBlockObjects.Add
    /// throws if the position already has an object.
    /// </summary>
    private GameObject SpawnWater(Vector2 pos, int layer)
    {
        int spriteIndex = waterBlocks[layer][pos].liquidStrength;
        bool isRight = true;
        // The tile is spawned on the absolute layer, and its transform position is then used for
        // the neighbour lookups below.
        GameObject waterObject = WorldManager.instance.SpawnTileNonSaving(pos, waterItem, layer + (int)LayerTypes.BACK_BLOCK, true);
        if (waterBlocks[layer].ContainsKey(waterObject.transform.position + new Vector3(0, 1, 0)))
        {
            spriteIndex = sourceBlockValue;
        }
        else
        {
            if (waterBlocks[layer].ContainsKey(waterObject.transform.position + new Vector3(1, 0, 0)))
            {
                if (waterBlocks[layer][waterObject.transform.position].liquidStrength < waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength)
                {
                    if (waterBlocks[layer][waterObject.transform.position].liquidStrength - waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength >= -1)
                    {
                        isRight = false;
                        if (waterBlocks[layer].ContainsKey(waterObject.transform.position + new Vector3(-1, 0, 0)))
                        {
                            if (waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength < waterBlocks[layer][waterObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength)
                            {
                                if (waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength - waterBlocks[layer][waterObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength >= -1)
                                {
                                    isRight = true;
                                }
                            }
                            if (waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength == waterBlocks[layer][waterObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength)
                            {
                                if (waterBlocks[layer][waterObject.transform.position + new Vector3(1, 0, 0)].liquidStrength == sourceBlockValue)
                                {
                                    spriteIndex = sourceBlockValue;
                                    // Source promotion between two full sources happens at spawn
                                    // time too.
                                    if (waterSourceBlocks[layer].Contains(waterObject.transform.position + new Vector3(1, 0, 0)) && waterSourceBlocks[layer].Contains(waterObject.transform.position + new Vector3(-1, 0, 0)))
                                    {
                                        waterSourceBlocks[layer].Add(pos);
                                        waterBlocks[layer][waterObject.transform.position] = new LiquidData(sourceBlockValue, waterObject.transform.position);
                                    }
                                }
                                else
                                {
                                    spriteIndex = waterBlocks[layer][pos].liquidStrength + 7;
                                }
                            }


                        }
                    }
                }
            }
        }
        if (isRight == false)
        {
            waterObject.transform.localScale = new Vector3(-1, 1, 1);
        }
        waterBlockObjects[layer].Add(pos, waterObject);
        SpriteRenderer renderer = waterObject.GetComponent<SpriteRenderer>();
        // Relative layer 1 draws on the "Character" sorting layer at order 15; other layers keep
        // the spawned renderer's settings.
        if (layer == 1)
        {
            renderer.sortingLayerName = "Character";
            renderer.sortingOrder = 15;
        }
        renderer.sprite = waterSprites[spriteIndex];
        waterObject.AddComponent<PolygonCollider2D>().isTrigger = true;
        return waterObject;
    }

    /// <summary>
    /// Lava counterpart of UpdateWaterSprite. It uses the same index and flip rules, but lava is
    /// never promoted to a source here.
    /// </summary>
    private void UpdatelavaSprite(Vector2 pos, int layer)
    {
        int spriteIndex = lavaBlocks[layer][pos].liquidStrength;
        bool isRight = true;
        GameObject lavaObject = WorldManager.instance.GetObjectFromPosition(pos, layer + (int)LayerTypes.BACK_BLOCK);
        if (lavaBlocks[layer].ContainsKey(lavaObject.transform.position + new Vector3(0, 1, 0)))
        {
            spriteIndex = sourceBlockValue;
        }
        else
        {
            if (lavaBlocks[layer].ContainsKey(lavaObject.transform.position + new Vector3(1, 0, 0)))
            {
                if (lavaBlocks[layer][lavaObject.transform.position].liquidStrength < lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength)
                {
                    if (lavaBlocks[layer][lavaObject.transform.position].liquidStrength - lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength >= -1)
                    {
                        isRight = false;
                        if (lavaBlocks[layer].ContainsKey(lavaObject.transform.position + new Vector3(-1, 0, 0)))
                        {
                            if (lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength < lavaBlocks[layer][lavaObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength)
                            {
                                if (lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength - lavaBlocks[layer][lavaObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength >= -1)
                                {
                                    isRight = true;
                                }
                            }
                            if (lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength == lavaBlocks[layer][lavaObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength)
                            {
                                // As for water, level full neighbours give the full sprite, and
                                // other level neighbours give strength plus 7.
                                if (lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength == sourceBlockValue)
                                {
                                    spriteIndex = sourceBlockValue;
                                }
                                else
                                {
                                    spriteIndex = lavaBlocks[layer][pos].liquidStrength + 7;
                                }
                            }


                        }
                    }
                }
            }
            if (isRight == false)
            {
                lavaObject.transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                lavaObject.transform.localScale = new Vector3(1, 1, 1);
            }
        }
        // The collider is rebuilt so its shape follows the new lava sprite.
        PolygonCollider2D[] cols = lavaObject.GetComponents<PolygonCollider2D>();
        foreach (PolygonCollider2D col in cols)
        {
            Destroy(col);
        }
        lavaObject.GetComponent<SpriteRenderer>().sprite = lavaSprites[spriteIndex];
        lavaObject.AddComponent<PolygonCollider2D>().isTrigger = true;
    }

    /// <summary>
    /// Creates a lava cell's GameObject with the same sprite and flip rules as Spawnlava's water
    /// counterpart, and also registers it with LightController as a light source using lavaBase.
    /// lavaBlockObjects.Add throws if an object is already recorded at pos.
    /// </summary>
    private GameObject Spawnlava(Vector2 pos, int layer)
    {
        int spriteIndex = lavaBlocks[layer][pos].liquidStrength;
        bool isRight = true;
        GameObject lavaObject = WorldManager.instance.SpawnTileNonSaving(pos, lavaItem, layer + (int)LayerTypes.BACK_BLOCK, true);
        if (lavaBlocks[layer].ContainsKey(lavaObject.transform.position + new Vector3(0, 1, 0)))
        {
            spriteIndex = sourceBlockValue;
        }
        else
        {
            if (lavaBlocks[layer].ContainsKey(lavaObject.transform.position + new Vector3(1, 0, 0)))
            {
                if (lavaBlocks[layer][lavaObject.transform.position].liquidStrength < lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength)
                {
                    if (lavaBlocks[layer][lavaObject.transform.position].liquidStrength - lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength >= -1)
                    {
                        isRight = false;
                        if (lavaBlocks[layer].ContainsKey(lavaObject.transform.position + new Vector3(-1, 0, 0)))
                        {
                            if (lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength < lavaBlocks[layer][lavaObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength)
                            {
                                if (lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength - lavaBlocks[layer][lavaObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength >= -1)
                                {
                                    isRight = true;
                                }
                            }
                            if (lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength == lavaBlocks[layer][lavaObject.transform.position + new Vector3(-1, 0, 0)].liquidStrength)
                            {
                                if (lavaBlocks[layer][lavaObject.transform.position + new Vector3(1, 0, 0)].liquidStrength == sourceBlockValue)
                                {
                                    spriteIndex = sourceBlockValue;
                                }
                                else
                                {
                                    spriteIndex = lavaBlocks[layer][pos].liquidStrength + 7;
                                }
                            }


                        }
                    }
                }
            }
        }
        if (isRight == false)
        {
            lavaObject.transform.localScale = new Vector3(-1, 1, 1);
        }
        lavaBlockObjects[layer].Add(pos, lavaObject);
        SpriteRenderer renderer = lavaObject.GetComponent<SpriteRenderer>();
        renderer.sprite = lavaSprites[spriteIndex];
        // Registered after the object is recorded, passing the spawned object's own Unity layer.
        LightController.instance.AddLightSource(lavaObject.transform.position, 1, lavaObject, lavaBase, lavaObject.layer, true);
        // Same sorting override as water for relative layer 1.
        if (layer == 1)
        {
            renderer.sortingLayerName = "Character";
            renderer.sortingOrder = 15;
        }
        lavaObject.AddComponent<PolygonCollider2D>().isTrigger = true;
        return lavaObject;
    }
    #endregion
}
