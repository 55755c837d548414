/*
 * Base for power generators that, on a repeating tick, draw a buffer from stored power, offer it
 * to neighbouring IElectrical components in rough priority order, and store whatever is left. Init
 * or InitFromFile copies rates from the GeneratorBase asset, starts the tick and refreshes
 * tileable neighbours; Init creates the saved electrical entry while InitFromFile reads stored
 * power from one. Subclasses supply UI, inventory and processing through the abstract members. The
 * saved totalPower is rewritten each tick and the entry is removed on disable unless the
 * application is quitting.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseGenerator : MonoBehaviour, ITile, IAltUI, IInteractable
{
    protected SpriteRenderer spriteRenderer;
    protected GeneratorBase generatorBase;
    protected bool uiOpen;
    public GameObject ui;
    protected PlayerController playerController;
    protected bool shutdown;
    protected float transferRate;
    protected float maxPowerStorage;
    [SerializeField] protected float powerStored;
    [SerializeField] protected float uiTickTime = 1;
    /// <summary>
    /// Power drawn for the current tick; whatever is not spent goes back to storage at the end.
    /// </summary>
    private float currentBuffer;
    
    /// <summary>
    /// Reused each tick and cleared before refilling.
    /// </summary>
    private List<GameObject> neighbourObjects = new List<GameObject>();
    private LinkedList<IElectrical> electricals = new LinkedList<IElectrical>();
    protected IElectrical electricalTest;

    /// <summary>
    /// Power drawn per tick, set by StartTicking from the transfer rate and tick interval.
    /// </summary>
    protected float bufferAmount;

    /// <summary>
    /// Guards StartTicking against stacking a second repeating invoke.
    /// </summary>
    protected bool ticking = false;
    
    public virtual void Init(GeneratorBase generatorBase, PlayerController contRef)
    {
        playerController = contRef;
        this.generatorBase = generatorBase;
        transferRate = generatorBase.transferRate;
        maxPowerStorage = generatorBase.maxPowerStorage;
        StartTicking();
        GameManager.instance.savedList.savableBlocks.baseElectricalDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK]
            .Add(transform.position, new SavableBaseElectrical());
        spriteRenderer = GetComponent<SpriteRenderer>();
        UpdateNeighbours();
    }

    public virtual void InitFromFile(GeneratorBase generatorBase, PlayerController contRef)
    {
        playerController = contRef;
        this.generatorBase = generatorBase;
        transferRate = generatorBase.transferRate;
        maxPowerStorage = generatorBase.maxPowerStorage;
        // Reads from GameManager.instance.LoadGame() rather than savedList, and expects an entry
        // at this layer and position.
        powerStored = GameManager.instance.LoadGame().savableBlocks.baseElectricalDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].totalPower;
        StartTicking();
        spriteRenderer = GetComponent<SpriteRenderer>();
        UpdateNeighbours();
    }
    
    
    public virtual bool Interact(ItemBase item)
    {
        return false;
    }

    protected virtual bool HasPower()
    {
        if (powerStored > 0)
        {
            return true;
        }

        return false;
    }

    protected virtual void UpdateOnTick()
    {
        // With no power the tick cancels itself; ticking resumes only when StartTicking is called
        // again.
        if(!HasPower())
        {
            CancelInvoke("UpdateOnTick");
            ticking = false;
            return;
        }
        // Draws a full buffer if more is stored, otherwise empties storage: stored 30 with a
        // buffer of 20 leaves 10; stored 15 leaves 0 and a buffer of 15.
        if (powerStored > bufferAmount)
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
 
        float lowestScore = 999999999;
 
        // Example: A with priority 1 and energy 50 scores -99950, B with priority 0 and energy 10
        // scores 10. Seen as B then A, both go to the front, giving A, B; seen as A then B, B does
        // not beat -99950 and is appended, again A, B.
        for (int i = 0; i < neighbourObjects.Count; i++)
        {
            electricalTest = neighbourObjects[i].GetComponent<IElectrical>();
            if(electricalTest != null)
            {
                // Each priority point subtracts 100000 from the score, so it outranks stored
                // energy. A candidate goes to the front only if its score beats the last one put
                // there and is not full. Everything else is appended, so the order is only roughly
                // highest priority, then least-charged, first.
                if ((electricalTest.CurrentEnergy()+((electricalTest.GetPriority()*100000)*-1)) < lowestScore && !electricalTest.IsFull())
                {
                    electricals.AddFirst(electricalTest);
                    lowestScore = electricalTest.CurrentEnergy()+((electricalTest.GetPriority()*100000)*-1);
                    continue;
                }

                // Full components are appended too and are still offered power.
                electricals.AddLast(electricalTest);
            }
        }

        while (electricals.Count > 0)
        {
            // Each recipient is offered the whole remaining buffer and the amount AddEnergy
            // returns is subtracted; with a buffer of 20 and a first recipient returning 15, 5
            // passes on.
            currentBuffer -= electricals.First.Value.AddEnergy(currentBuffer);
            electricals.RemoveFirst();
            if (currentBuffer <= 0)
            {
                break;
            }
        }

        // Leftover returns to storage, e.g. 10 stored plus 5 unspent gives 15, and the total is
        // saved.
        powerStored += currentBuffer;
        GameManager.instance.savedList.savableBlocks.baseElectricalDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].totalPower = powerStored;
    }

    protected virtual void StartTicking()
    {
        if (!ticking)
        {
            ticking = true;
            // The interval is random between tickSpeed and tickSpeed + 0.5 seconds, and the buffer
            // scales with it so power per second stays at transferRate: rate 10 and interval 1.2
            // give 12 per tick.
            var speed = (Random.Range(generatorBase.tickSpeed,generatorBase.tickSpeed+0.5f));
            bufferAmount = transferRate * speed;
            InvokeRepeating("UpdateOnTick",speed,speed);
        }
    }

    protected abstract void UpdateUI();
    
    public abstract void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas);

    protected abstract void CheckIfShouldProcess();
    
    /// <summary>
    /// Also stops any repeating UpdateUI invoke.
    /// </summary>
    public virtual void UiClosed()
    {
        uiOpen = false;
        CancelInvoke("UpdateUI");
    }

    public virtual void UpdateSelf()
    {
        
    }
    
    /// <summary>
    /// Refreshes this tile, then each neighbour that reports itself tileable, using a local list
    /// separate from the one the tick reuses.
    /// </summary>
    public void UpdateNeighbours()
    {
        UpdateSelf();
        List<GameObject> neighbourObjects = new List<GameObject>();
        neighbourObjects.AddRange(WorldManager.instance.GetNeighbourObjects(transform.position,gameObject.layer));
        for (int i = 0; i < neighbourObjects.Count; i++)
        {
            var tile = neighbourObjects[i].GetComponent<ITile>();
            if(tile != null && tile.IsTileable())
            {
                tile.UpdateSelf();
            }
        }
    }

    public List<TileType> GetTileType()
    {
        return generatorBase.tileTypes;
    }
    
    public bool IsTileable()
    {
        // Generators are not tileable, so a neighbour's UpdateNeighbours does not call UpdateSelf
        // on them.
        return false;
    }
    
    public virtual InventoryScript GetInventoryScript()
    {
        return null;
    }

    public virtual GameObject GetUI()
    {
        return null;
    }

    protected virtual void onDeactivate()
    {
        GameManager.instance.savedList.savableBlocks.baseElectricalDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }

    private void OnDisable()
    {
        // OnApplicationQuit sets shutdown first, so on quit the saved entry and component are
        // kept; any other disable removes the saved entry and this component.
        if (!shutdown)
        {
            onDeactivate();
            Destroy(this);
        }
    }
    
    private void OnApplicationQuit()
    {
        shutdown = true;
    }
}
