/*
 * Stores energy in a block, pushes it to neighbouring electrical blocks on a timer and accepts
 * energy pushed in by them. Init or InitFromFile copies rates and capacity from the ElectricBase
 * data, starts ticking and ties the block to its save entry, which gets the stored power after
 * every tick and every intake. Each tick moves up to outputRate into a buffer, ranks non-full
 * neighbours by priority and fill, feeds them in turn and keeps the rest. Tileable blocks also
 * choose sprite and rotation from touching same-type tiles, with a separate sprite set while
 * powered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BayatGames.SaveGameFree;
using BayatGames.SaveGameFree.Types;

public class ElectricalBase : MonoBehaviour,IElectrical,ITile
{
    /// <summary>
    /// inputRate caps what AddEnergy accepts between two of this block's own ticks; outputRate
    /// times minTickTime is the most sent out per tick.
    /// </summary>
    protected float inputRate;
    protected float outputRate;
    protected float maxPowerStorage;
    [SerializeField]
    protected float powerStored;
    /// <summary>
    /// Each start of ticking rolls an interval between these bounds, so nearby blocks tend to tick
    /// at different moments; the send amount uses the lower bound, so a longer interval does not
    /// send more.
    /// </summary>
    float minTickTime = 1;
    float maxTickTime = 1.5f;

    /// <summary>
    /// Set when the application quits, so disabling on exit does not remove the save entry.
    /// </summary>
    private bool shutdown=false;

    List<GameObject> neighbourObjects = new List<GameObject>();
    LinkedList<IElectrical> electricals = new LinkedList<IElectrical>();
    private IElectrical electricalTest;
    /// <summary>
    /// bufferAmount is the per-tick send amount; currentBuffer is what is still left to hand out
    /// during the current tick.
    /// </summary>
    private float bufferAmount;
    private float currentBuffer;

    private bool ticking;

    protected ElectricBase electricBase;
    private SpriteRenderer spriteRend;
    protected PlayerController playerController;
    private string tileKey = string.Empty;
    /// <summary>
    /// Energy accepted through AddEnergy since this block's last tick began.
    /// </summary>
    private float energyTaken;

    /// <summary>
    /// The receiver served first on the previous tick; it gets a 200-point handicap in the next
    /// ranking so equally filled neighbours take turns.
    /// </summary>
    private IElectrical lastFirstElectrical;


    /// <summary>
    /// For a newly placed block: adds a fresh save entry at this position in the layer's
    /// dictionary, indexed by layer minus BACK_BLOCK, then draws itself and refreshes matching
    /// neighbours. UpdateOnTick and AddEnergy later write into that entry by position without
    /// adding it.
    /// </summary>
    public virtual void Init(ElectricBase electricBase,PlayerController playerController)                                                                                                  
    {
        this.playerController = playerController;
        this.electricBase = electricBase;
        inputRate = electricBase.inputRate;
        outputRate = electricBase.outputRate;
        maxPowerStorage = electricBase.maxPowerStorage;
        StartTicking();
        GameManager.instance.savedList.savableBlocks.baseElectricalDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableBaseElectrical());
        spriteRend = gameObject.GetComponent<SpriteRenderer>();
        UpdateNeighbours();
    }
    /// <summary>
    /// For a loaded block: reads stored power from the save entry at this position instead of
    /// adding one, so that entry must already exist.
    /// </summary>
    public virtual void InitFromFile(ElectricBase electricBase,PlayerController playerController)
    {
        this.playerController = playerController;
        this.electricBase = electricBase;
        inputRate = electricBase.inputRate;
        outputRate = electricBase.outputRate;
        maxPowerStorage = electricBase.maxPowerStorage;
        powerStored = GameManager.instance.savedList.savableBlocks.baseElectricalDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].totalPower;
        StartTicking();
        spriteRend = gameObject.GetComponent<SpriteRenderer>();
        UpdateNeighbours();
    }

    /// <summary>
    /// Does nothing if already ticking. Example: a roll of 1.3 runs UpdateOnTick every 1.3 s, first
    /// after 1.3 s, each time sending up to outputRate.
    /// </summary>
    protected virtual void StartTicking()
    {
        if(!ticking)
        {
            ticking = true;
            float randomTime = Random.Range(minTickTime, maxTickTime);
            bufferAmount = outputRate * minTickTime;
            InvokeRepeating("UpdateOnTick", randomTime, randomTime);
        }
        
    }
    private bool HasPower()
    {
        if(powerStored>0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    protected virtual void UpdateOnTick()
    {
        // A new intake window for AddEnergy starts with every tick.
        energyTaken = 0;
        // An empty block stops its own timer and shows its unpowered sprite; AddEnergy restarts
        // the timer when energy arrives.
        if(!HasPower())
        {
            CancelInvoke("UpdateOnTick");
            ticking = false;
            //Turn off Light Here - change sprite
            UpdateSprite();
            return;
        }
        

        // At most bufferAmount leaves storage; e.g. 30 stored with a 50 buffer hands out all 30
        // and leaves 0.
        if (powerStored>bufferAmount)
        {
            powerStored -= bufferAmount;
            currentBuffer = bufferAmount;
        }
        else
        {
            currentBuffer = powerStored;
            powerStored = 0;
        }
        neighbourObjects.Clear();
        electricals.Clear();
        neighbourObjects.AddRange(WorldManager.instance.GetNeighbourObjects3D(transform.position,gameObject.layer));
       
        // Score is stored energy minus priority times 100000, plus 200 for last tick's first
        // receiver; lower is better, so priority dominates and fill breaks ties. A non-full
        // neighbour at or below the best score so far goes to the front, any other to the back, so
        // only the front is sure to be lowest. Example: A (priority 0, 50 stored) scores 50; B
        // (priority 1, 500 stored) scores -99500 and takes the front, giving B, A.
        float lowestScore = 1000000000f;

        for (int i=0;i<neighbourObjects.Count;i++)
        {
            electricalTest = neighbourObjects[i].GetComponent<IElectrical>();
            if (electricalTest!= null)
            {

                // Full neighbours are left out in both branches; this one only adds the 200
                // handicap.
                if (electricalTest == lastFirstElectrical)
                {
                    if (((electricalTest.CurrentEnergy() + 200 + electricalTest.GetPriority() * 100000 * -1) <= lowestScore) && !electricalTest.IsFull())
                    {
                        electricals.AddFirst(electricalTest);
                        lowestScore = electricalTest.CurrentEnergy() + 200 + electricalTest.GetPriority() * 100000 * -1;
                    }
                    else if (!electricalTest.IsFull())
                    {
                        electricals.AddLast(electricalTest);

                    }

                }
                else
                {
                    if (((electricalTest.CurrentEnergy() + electricalTest.GetPriority() * 100000 * -1) <= lowestScore) && !electricalTest.IsFull())
                    {
                        electricals.AddFirst(electricalTest);
                        lowestScore = electricalTest.CurrentEnergy() + electricalTest.GetPriority() * 100000 * -1;
                    }
                    else if (!electricalTest.IsFull())
                    {
                        electricals.AddLast(electricalTest);

                    }
                }
            }
        }
        // Count is read once because the loop removes each entry as it delivers.
        int count = electricals.Count;
        for (int i=0;i<count;i++)
        {
            if(i==0)
            {
                lastFirstElectrical = electricals.First.Value;
            }
            // Each receiver returns how much it accepted and the remainder moves on; delivery
            // stops once the buffer is used up.
            currentBuffer -= electricals.First.Value.AddEnergy(currentBuffer);
            electricals.RemoveFirst();

            if (currentBuffer <= 0)
            {
                break;
            }
        }
        // Whatever no neighbour took goes back into storage, so nothing is lost when all
        // neighbours are full or absent.
        powerStored += currentBuffer;
        GameManager.instance.savedList.savableBlocks.baseElectricalDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].totalPower = powerStored;
    }

    /// <summary>
    /// Accepts the smallest of free space, inputRate minus this tick's intake, and availableEnergy,
    /// and returns it. Example: capacity 100, stored 90, inputRate 20, 15 already taken, 30
    /// offered: space 10, rate left 5, so 5 is taken. Returns 0 when full or the tick's intake is
    /// used up; also restarts a stopped tick and redraws when the block was empty.
    /// </summary>
    public virtual float AddEnergy(float availableEnergy)
    {
        // Local total for this call; the field of the same name is the running tick total.
        float energyTaken = 0;
        bool hadNoPower=false;
        if(!ticking)
        {
            StartTicking();
        }
        if(!HasPower())
        {
            hadNoPower = true;
        }
        if (powerStored >= maxPowerStorage || this.energyTaken >= inputRate)
        {
            return 0;
        }
        energyTaken = maxPowerStorage - powerStored;
        if (energyTaken > (inputRate-this.energyTaken))
        {
            energyTaken = (inputRate-this.energyTaken);
        }
        if(energyTaken>availableEnergy)
        {
            energyTaken = availableEnergy;
        }
        powerStored += energyTaken;
        this.energyTaken += energyTaken;
        GameManager.instance.savedList.savableBlocks.baseElectricalDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].totalPower = powerStored;
        if(hadNoPower)
        {
            UpdateSprite();
        }
        return energyTaken;
    }


    private void OnApplicationQuit()
    {
        shutdown = true;
    }
    protected virtual void onDeactivate()
    {
        GameManager.instance.savedList.savableBlocks.baseElectricalDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }

    /// <summary>
    /// Outside of quitting, disabling counts as removal: the save entry is dropped and this
    /// component destroyed.
    /// </summary>
    private void OnDisable()
    {
        if(shutdown==false)
        {
            onDeactivate();
            Destroy(this);
        }
    }


    bool IElectrical.IsFull()
    {
        if(powerStored>=maxPowerStorage)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    public float CurrentEnergy()
    {
        return powerStored;
    }




    /// <summary>
    /// Builds tileKey from same-layer neighbours sharing a tile type, checking up, left, right,
    /// down in that fixed order, so tiles above and to the right give "NE", the spelling
    /// UpdateSprite's switch expects.
    /// </summary>
    public void UpdateSelf()
    {
        if(electricBase.tileable)
        {
            tileKey = string.Empty;
            List<GameObject> neighbours = new List<GameObject>();
            neighbours.AddRange(WorldManager.instance.GetNeighbourObjects(transform.position, gameObject.layer));

            List<GameObject> tiles = new List<GameObject>();
            for (int i = 0; i < neighbours.Count; i++)
            {
                ITile tile = neighbours[i].GetComponent<ITile>();
                if (tile != null)
                {
                    foreach (TileType tileType in electricBase.tileTypes)
                    {
                        foreach (TileType tileType2 in tile.GetTileType())
                        {
                            // The Contains check keeps a neighbour sharing several tile types from
                            // being added twice.
                            if (tileType == tileType2 && !tiles.Contains(neighbours[i].gameObject))
                            {
                                tiles.Add(neighbours[i].gameObject);
                            }
                        }
                    }


                }
            }
            foreach (GameObject tile in tiles)
            {
                if (tile.transform.position == transform.position + new Vector3(0, 1))
                {
                    tileKey += "N";
                }
            }
            foreach (GameObject tile in tiles)
            {
                if (tile.transform.position == transform.position + new Vector3(-1, 0))
                {
                    tileKey += "W";
                }
            }
            foreach (GameObject tile in tiles)
            {
                if (tile.transform.position == transform.position + new Vector3(1, 0))
                {
                    tileKey += "E";
                }
            }
            foreach (GameObject tile in tiles)
            {
                if (tile.transform.position == transform.position + new Vector3(0, -1))
                {
                    tileKey += "S";
                }
            }

            UpdateSprite();
        }
        
    }
    /// <summary>
    /// altSprites 0 to 5 hold shapes by joins (none, one, straight, corner, three-way, four-way)
    /// and 6 to 11 the powered versions; rotation turns the shape toward its joins. Example: "WS"
    /// while powered uses altSprites[9] turned 90 degrees.
    /// </summary>
    private void UpdateSprite()
    {
        if (electricBase.tileable)
        {
            Sprite sprite = null;
            int rotation = 0;
            int powerOffset = 0;
            if (HasPower())
            {
                powerOffset = 6;
            }
            switch (tileKey)
            {
                case "":
                    sprite = electricBase.altSprites[0+powerOffset];
                    break;

                case "N":
                    sprite = electricBase.altSprites[1 + powerOffset];
                    break;

                case "S":
                    sprite = electricBase.altSprites[1 + powerOffset];
                    rotation = 180;
                    break;

                case "W":
                    sprite = electricBase.altSprites[1 + powerOffset];
                    rotation = 90;
                    break;

                case "E":
                    sprite = electricBase.altSprites[1 + powerOffset];
                    rotation = -90;
                    break;

                case "NS":
                    sprite = electricBase.altSprites[2 + powerOffset];
                    break;

                case "WE":
                    sprite = electricBase.altSprites[2 + powerOffset];
                    rotation = 90;
                    break;

                case "NW":
                    sprite = electricBase.altSprites[3 + powerOffset];
                    break;

                case "NE":
                    sprite = electricBase.altSprites[3 + powerOffset];
                    rotation = -90;
                    break;

                case "WS":
                    sprite = electricBase.altSprites[3 + powerOffset];
                    rotation = 90;
                    break;

                case "ES":
                    sprite = electricBase.altSprites[3 + powerOffset];
                    rotation = 180;
                    break;

                case "NWE":
                    sprite = electricBase.altSprites[4 + powerOffset];
                    break;

                case "NWS":
                    sprite = electricBase.altSprites[4 + powerOffset];
                    rotation = 90;
                    break;

                case "NES":
                    sprite = electricBase.altSprites[4 + powerOffset];
                    rotation = -90;
                    break;

                case "WES":
                    sprite = electricBase.altSprites[4 + powerOffset];
                    rotation = 180;
                    break;

                case "NWES":
                    sprite = electricBase.altSprites[5 + powerOffset];
                    break;
            }
            spriteRend.sprite = sprite;
            // The collider is replaced so the new PolygonCollider2D is built around the new
            // sprite's outline.
            Destroy(GetComponent<PolygonCollider2D>());
            gameObject.AddComponent<PolygonCollider2D>();
            transform.rotation = Quaternion.Euler(0, 0, rotation);
            // The first child is set back to no rotation so it does not turn with the block.
            transform.GetChild(0).rotation = Quaternion.identity;
        }
        else
        {
            if(HasPower())
            {
                spriteRend.sprite = electricBase.itemSprite;
            }
            else
            {
                spriteRend.sprite = electricBase.altSprites[0];
            }
                

        }
             
    }

    /// <summary>
    /// Redraws this block, then asks each tileable same-layer neighbour with a shared tile type to
    /// redraw, so joins match on both sides; a neighbour sharing several types is asked once per
    /// matching pair.
    /// </summary>
    public void UpdateNeighbours()
    {
        UpdateSelf();
        List<GameObject> neighbourObjects = new List<GameObject>();
        neighbourObjects.AddRange(WorldManager.instance.GetNeighbourObjects(transform.position, gameObject.layer));
        for (int j = 0; j < neighbourObjects.Count; j++)
        {
            ITile tile = neighbourObjects[j].GetComponent<ITile>();
            if (tile != null && tile.IsTileable())
            {
                foreach (TileType TileType1 in electricBase.tileTypes)
                {
                    foreach (TileType TileType2 in tile.GetTileType())
                    {
                        if (TileType1 == TileType2)
                        {
                            tile.UpdateSelf();
                        }
                    }
                }
            }
        }
        
    }

    public List<TileType> GetTileType()
    {
        return electricBase.tileTypes;
    }

    public bool IsTileable()
    {
        return electricBase.tileable;
    }

    /// <summary>
    /// Feeds the ranking in UpdateOnTick, where one priority step outweighs 100000 units of stored
    /// energy.
    /// </summary>
    public int GetPriority()
    {
        return electricBase.priority;
    }
}
