/*
 * Runs a barrel block that either collects water or composts recipe items. Water rises by one unit
 * per repeating tick while it rains and only drop objects sit above, or jumps to full when certain
 * items are used on it; full water can be turned into clay or scooped out. Compost accumulates
 * from recipe items until it reaches a threshold, then an animation runs and its finishedAnimation
 * event marks the product ready to eject. Each state change is written into the saved barrel entry
 * for this layer and position, which Init creates and InitFromFile reads back, so one of them must
 * run before Interact or any tick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Barrel : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Compost level at which filling stops and the composting animation starts; amounts can
    /// overshoot it, since a recipe item is added whenever the level is still below it.
    /// </summary>
    private int compostAtAmount = 100;
    public MachineRecipeBase recipes;
    public GameObject originalBlock;
    private float compostAmount;
    private Animator animator;
    /// <summary>
    /// Seconds between water ticks, also used as a factor when mapping water to animation time.
    /// </summary>
    public float waterTickUpRate = 1f;
    private bool finishedComposting;
    private bool isRaining;
    private float waterAmount;
    public bool containsClay;
    /// <summary>
    /// Water capacity in units: filling stops once waterAmount reaches it, and a bucket sets
    /// waterAmount to it directly. With one unit per tick and the defaults, a rain fill takes 60
    /// ticks of 1 second.
    /// </summary>
    public float waterFillSpeed = 60f;
    /// <summary>
    /// Normalized time of the composting animation, captured by GameSaved and used by InitFromFile
    /// to resume partway through.
    /// </summary>
    private float compostingTime;

    [SerializeField] private SpriteRenderer fillObjectRend;
    private PlayerController playerController;
    private ParticleSystem ps;
    
    private void Start()
    {
        animator = gameObject.GetComponent<Animator>();
        EventManager.StartListening("RainChanged", new UnityAction(RainChanged));
        checkIfRaining();
    }

    public void Init(GameObject originalBlock,PlayerController playerController)
    {
        this.playerController = playerController;
        
        this.originalBlock = originalBlock;
        var ySize = gameObject.GetComponent<Collider2D>().bounds.extents.y;
        // The particle emitter sits at the top edge of the collider, half its height above the
        // centre.
        ps = VFXManager.instance.AttachParticleSystem("BarrelConverted",transform,new Vector2(transform.position.x,transform.position.y+(ySize)),gameObject.layer);
        animator = gameObject.GetComponent<Animator>();
        // Creates the saved entry for a newly placed barrel, in the dictionary for this layer's
        // offset from the back-block layer, keyed by position.
        GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK].Add(transform.position,new SavableBarrel(finishedComposting,compostAmount,waterAmount,compostingTime));
        checkIfRaining();
        SetupFillObject();
        EventManager.StartListening("SaveObjects", new UnityAction(GameSaved));
    }
    private void checkIfRaining()
    {
        // Reads the weather directly, which resynchronises isRaining with the actual state.
        isRaining = WeatherManager.instance.raining;
        if (isRaining)
        {
            StartWaterFill();
        }
    }

    private void SetupFillObject()
    {
        Vector3 savedPos = fillObjectRend.transform.position;
        // The fill sprite is moved onto the barrel's position while it is registered with the
        // light controller, then put back; OnDisable removes the light entry by that same position
        // and layer 30.
        fillObjectRend.transform.position = transform.position;
        // Sorts by layer, e.g. layer 5 gives sorting order -6.
        fillObjectRend.sortingOrder = (gameObject.layer+1)*-1;
        fillObjectRend.sortingLayerName = gameObject.GetComponent<SpriteRenderer>().sortingLayerName;
        
        LightController.instance.AddBlock(fillObjectRend.gameObject, ScriptableObject.CreateInstance<BlockBase>(),fromFile:false, layer: 30);
        fillObjectRend.transform.position = savedPos;
    }
    
    public void InitFromFile(GameObject originalBlock, PlayerController playerController)
    {
        var ySize = gameObject.GetComponent<Collider2D>().bounds.extents.y;
        ps = VFXManager.instance.AttachParticleSystem("BarrelConverted",transform,new Vector2(transform.position.x,transform.position.y+(ySize)),gameObject.layer);
        this.playerController = playerController;
        this.originalBlock = originalBlock;
        animator = gameObject.GetComponent<Animator>();
        // Requires a saved entry to already exist at this layer and position.
        var savedBarrel = GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position];
        SetupFillObject();
        compostAmount = savedBarrel.compostAmount;
        finishedComposting = savedBarrel.finishedComposting;
        waterAmount = savedBarrel.waterAmount;
        compostingTime = savedBarrel.compostingTime;
        containsClay = savedBarrel.containsClay;
        if (compostAmount > 0)
        {
            // Compost at or over the threshold means composting was in progress, so the animation
            // restarts at the saved normalized time with particles on.
            if (compostAmount >= compostAtAmount)
            {
                animator.Play("BarrelComposting",0,compostingTime);
                ps.Play();
            }
            else if(finishedComposting)
            {
                // A normalized time of 100 starts the animation far past its end, showing the
                // finished state.
                animator.Play("BarrelComposting",0,100);
                if (ps.isPlaying)
                {
                    ps.Stop();
                }
            }
            else
            {
                // Below the threshold, CompostAdded restores the partial-fill frame and rewrites
                // the same amount to the save.
                CompostAdded();
            }
            
        }else if (waterAmount > 0)
        {
            // Maps water to animation time as waterAmount / (100 * waterFillSpeed) * 100 *
            // waterTickUpRate; with 60 and 1, 30 units give 0.5 and a full 60 give 1.
            var anim = (int) (100 * waterFillSpeed);
            animator.Play("BarrelWaterFilling",0,waterAmount/anim*100*waterTickUpRate);
        }
        EventManager.StartListening("SaveObjects", new UnityAction(GameSaved));
    }

    public void RainChanged()
    {
        // Flips the remembered state rather than reading the weather, so each event is treated as
        // a change; filling restarts only with no compost and less than full water.
        if (isRaining)
        {
            CancelInvoke("IncreaseWaterFill");
        }else if (compostAmount == 0 && waterAmount < waterFillSpeed)
        {
            StartWaterFill();
        }
        isRaining = !isRaining;
    }

    private void StartWaterFill()
    {
        // The first tick fires waterTickUpRate seconds after the call, then one every
        // waterTickUpRate seconds.
        InvokeRepeating("IncreaseWaterFill",waterTickUpRate,waterTickUpRate);
    }

    private void IncreaseWaterFill()
    {
        if (compostAmount == 0)
        {
            // The ray starts one unit above the barrel and looks upward on the barrel's own layer
            // only.
            var hit = Physics2D.Raycast(transform.position + new Vector3(0, 1), Vector2.up, Mathf.Infinity, 1 << gameObject.layer);
            if (hit.collider != null && hit.collider.tag != "BaseDropObject")
            {
                return;
            }
            waterAmount++;
            var anim = (int) (100 * waterFillSpeed);
            animator.Play("BarrelWaterFilling",0,waterAmount/anim*100*waterTickUpRate);
            // Saved after every unit so partial progress survives a reload.
            GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].waterAmount = waterAmount;
            if (waterAmount >= waterFillSpeed)
            {
                CancelInvoke("IncreaseWaterFill");
            }
        }
        else
        {
            // Compost in the barrel stops filling and discards any water.
            CancelInvoke("IncreaseWaterFill");
            waterAmount = 0;
        }
    }

    public bool Interact(ItemBase item)
    {
        // A null item does nothing; the result is true only when compost is added or water is
        // turned to clay.
        if (item != null)
        {
            // With no water the checks run in order: collected clay is ejected first, then bucket
            // filling, then compost handling.
            if (waterAmount == 0)
            {
                if (containsClay)
                {
                    GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].containsClay = false;
                    // Ejects one of item 39 and re-checks the weather so rain filling can resume.
                    EjectItem(DataManager.instance.GetItemByID(39),1);
                    containsClay = false;
                    checkIfRaining();
                    return false;
                }
                if ((item.itemID == 105 || item.itemID == 107) && compostAmount == 0)
                {
                    // A bucket fills an empty barrel straight to capacity in one step.
                    waterAmount = waterFillSpeed;
                    GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].waterAmount = waterAmount;
                    var anim = (int) (100 * waterFillSpeed);
                    animator.Play("BarrelWaterFilling",0,waterAmount/anim*100*waterTickUpRate);
                    // The used item is removed and its counterpart granted; using 37 or 97 on a
                    // full barrel further down reverses this swap.
                    playerController.InventoryRef.UseItemInMainInventories(item.itemID);
                    if (item.itemID == 105)
                    {
                        playerController.InventoryRef.AddItem(97, -1, -1);
                    }
                    else
                    {
                        playerController.InventoryRef.AddItem(37, -1, -1);
                    }
                    return false;
                }
                if (!finishedComposting)
                {
                    // Items are matched by reference against the recipe list; the first match
                    // decides, and an item not in the list returns false.
                    for (int i = 0; i < recipes.recipeItems.Count; i++)
                    {
                        if (recipes.recipeItems[i].item == item)
                        {
                            // Adding is allowed while below the threshold, so 90 plus an amount of
                            // 30 gives 120, which then starts composting.
                            if (compostAmount < compostAtAmount)
                            {
                                compostAmount += recipes.recipeItems[i].amount;
                                CompostAdded();
                                return true;
                            }
                            return false;
                        }
                    }
                    return false;
                }
                else
                {
                    // Once finished, any non-null item collects the product and resets compost,
                    // with both changes saved.
                    EjectItem(recipes.finalItem.item,recipes.finalItem.amount);
                    compostAmount = 0;
                    GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].compostAmount = compostAmount;
                    finishedComposting = false;
                    GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].finishedComposting = finishedComposting;
                    return false;
                }
            }
            else
            {
                // Only a full barrel reacts; partly filled water ignores every item.
                if (item != null && item.itemID == 35 && waterAmount >= waterFillSpeed)
                {
                    animator.Play("WaterToDust");
                    waterAmount = 0;
                    // Only the saved flag is set here; the live containsClay field is set by
                    // ClayMade.
                    GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].containsClay = true;
                    GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].waterAmount = waterAmount;
                    return true;
                }else if (item != null && (item.itemID == 37 || item.itemID == 97) && waterAmount >= waterFillSpeed)
                {
                    waterAmount = 0;
                    GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].waterAmount = waterAmount;
                    animator.Play("EmptyBarrelAnim");
                    // Restarts rain filling if it is raining, since the barrel is empty again.
                    checkIfRaining();
                    playerController.InventoryRef.UseItemInMainInventories(item.itemID);
                    if (item.itemID == 37)
                    {
                        playerController.InventoryRef.AddItem(107, -1, -1);
                    }
                    else
                    {
                        playerController.InventoryRef.AddItem(105, -1, -1);
                    }
                    return false;
                }
            }
        }

        return false;
    }

    private void EjectItem(ItemBase item,int amount)
    {
        // The drop spawns half a unit above the barrel centre on its layer, and EmptyBarrelAnim
        // plays after every eject.
        Vector2 dropLoc = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y + 0.5f); 
        WorldManager.instance.SpawnDropObject(item, -1, amount, dropLoc, gameObject.layer);
        if (item.itemName == "Dirt")
        {
            EventManager.TriggerEventWithStringFloat("Tracking","Barrel Dirt",1);
        }
        animator.Play("EmptyBarrelAnim");
    }

    private void OnDisable()
    {
        // Tears down what Init set up: the linked original block, the light entry at layer 30, the
        // saved entry and both event subscriptions, then removes this component.
        if (originalBlock != null)
        {
            Destroy(originalBlock);
        }
        LightController.instance.RemoveBlock(transform.position, layer: 30);
        GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK].Remove(transform.position);
        EventManager.StopListening("RainChanged", RainChanged);
        EventManager.StopListening("SaveObjects", GameSaved);
        Destroy(this);
    }

    public void ClayMade()
    {
        // Sets the live flag that the next Interact with no water uses to eject clay.
        containsClay = true;
    }

    private void CompostAdded()
    {
        // Below the threshold the normalized time is compostAmount/100, so 40 shows BarrelFilling
        // at 0.4.
        if(compostAmount >= compostAtAmount)
        {
            animator.Play("BarrelComposting");
            ps.Play();
        }
        else
        {
            animator.Play("BarrelFilling",0,compostAmount/100f);
        }
        GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].compostAmount = compostAmount;
    }

    public void finishedAnimation()
    {
        // Reached when the composting animation ends; marks the product ready and stops the
        // particles.
        finishedComposting = true;
        if(ps.isPlaying){
           ps.Stop();
        }
        GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].finishedComposting = finishedComposting;
    }

    private void GameSaved()
    {
        // Only a composting, unfinished barrel records its progress, matching the one state
        // InitFromFile resumes from compostingTime.
        if (compostAmount >= compostAtAmount  && !finishedComposting)
        {
            var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            var normTime = stateInfo.normalizedTime;
            GameManager.instance.savedList.savableBlocks.barrelDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].compostingTime = normTime;
        }
    }
}
