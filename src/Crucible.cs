/*
 * Turns recipe items into liquid over time while a heat source sits one unit below, and lets a
 * load of 1000 be taken with one of two item IDs. Interact raises predictedLiquidAmount per item
 * and starts a repeating ConvertToLiquid tick. The tick's interval and per-tick gain depend on
 * heatSourceModifier, which stays infinite without usable heat. Heat is found by CheckHeatSource
 * and by events named from the layer and source position, so Init or InitFromFile must run first.
 * Every change is written into a per-layer save entry keyed by position, which InitFromFile reads
 * back to resume. OnDisable removes that entry, the light entries and the listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class Crucible : MonoBehaviour, IInteractable
{
    Animator animator;

    public GameObject originalBlock;

    public MachineRecipeBase recipe;

    public Sprite lavaSprite;
    public Sprite waterSprite;

    public float baseConversionTime;
    /// <summary>
    /// Infinity means no usable heat, so ConvertToLiquid stops at its first tick. An item ID of 53
    /// below sets 1, and a burning source with ID 13 sets 0.5, which halves both the tick interval
    /// and the ticks each item needs.
    /// </summary>
    private float heatSourceModifier = float.PositiveInfinity;

    public float liquidAmount;//1000 is filled
    /// <summary>
    /// Liquid promised by the items added so far. It places the CrucibleFill animation and is the
    /// target that ConvertToLiquid converts up to.
    /// </summary>
    private float predictedLiquidAmount;
    /// <summary>
    /// Items added since the last full load; it divides the conversion animation progress and
    /// resets when liquidAmount reaches maxLiquidAmount.
    /// </summary>
    private int itemsAdded;
    private bool usingFurnace;
    private ItemBase usedItem;
    public float maxLiquidAmount;
    /// <summary>
    /// Ticks converted since the last full load; liquidAmount is recomputed from it on each tick,
    /// not accumulated.
    /// </summary>
    public float liquidCounter;
    /// <summary>
    /// Index of usedItem in recipe.recipeItems; that entry's amount sets the per-tick gain.
    /// </summary>
    private int itemListNumber;
    /// <summary>
    /// Ticks of the current run; reset to 0 whenever a run stops.
    /// </summary>
    private float tempLiquidAmount;
    private bool isConverting;
    /// <summary>
    /// One unit below this block. Its string form is part of every heat-source event name, so
    /// publishers must build the same name from the same layer and position.
    /// </summary>
    private Vector3 sourceLocation;

    private PlayerController playerController;

    /// <summary>
    /// Children 0 and 1; child 0 shows the sprite of the item added last.
    /// </summary>
    SpriteRenderer[] childSpriteRenderers = new SpriteRenderer[2];

    private ParticleSystem ps;
    //use both of these and set the spriterenderer attached to the children to the sprite of the item, the first being the main one
    


    #region Setup
    public void Init(GameObject originalBlock, PlayerController playerController)
    {
        // The save entry is created with Dictionary.Add, which throws if a crucible is already
        // saved here. CheckHeatSource runs before the Added and Removed listeners exist, so a
        // source that is already present is found directly.
        this.playerController = playerController;

        sourceLocation.x = this.transform.position.x;
        sourceLocation.y = this.transform.position.y;
        sourceLocation.y--;
        this.originalBlock = originalBlock;

        ps = VFXManager.instance.AttachParticleSystem("CruciblePS", this.transform, new Vector2(transform.position.x, transform.position.y), this.gameObject.layer);
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableCrucible(liquidAmount, itemsAdded, isConverting, -1, tempLiquidAmount, liquidCounter, predictedLiquidAmount));
        animator = this.gameObject.GetComponent<Animator>();
        childSpriteRenderers[0] = this.transform.GetChild(0).GetComponent<SpriteRenderer>();
        childSpriteRenderers[1] = this.transform.GetChild(1).GetComponent<SpriteRenderer>();
        SetupFillObject();
        CheckHeatSource();
        
        EventManager.StartListening(this.gameObject.layer.ToString() + sourceLocation + "Added", SourceAdded);
        EventManager.StartListening(this.gameObject.layer.ToString() + sourceLocation + "Removed", SourceRemoved);


    }

    private void SetupFillObject()
    {
        // Each child is moved onto the crucible's own position while it is handed to
        // LightController with ids 30 and 31, then put back. OnDisable removes the same ids at
        // this position. The sorting order is -(layer + 1), so layer 10 gives -11.
        for (int a = 0; a < childSpriteRenderers.Length; a++)
        {
            Vector3 savedPos = childSpriteRenderers[a].transform.position;
            childSpriteRenderers[a].transform.position = this.transform.position;
            childSpriteRenderers[a].sortingOrder = (this.gameObject.layer + 1) * -1;
            childSpriteRenderers[a].sortingLayerName = this.gameObject.GetComponent<SpriteRenderer>().sortingLayerName;
            LightController.instance.AddBlock(childSpriteRenderers[a].gameObject, ScriptableObject.CreateInstance<BlockBase>(), false, 30 + a);
            childSpriteRenderers[a].transform.position = savedPos;
        }
    }

    private void CheckHeatSource()
    {
        // Only item IDs 53 and 13 count as heat; any other object, or none, leaves
        // heatSourceModifier unchanged. A source with ID 13 must carry a FueledMachine, and from
        // here on its burning state is followed through the Burning and StoppedBurning events.
        GameObject sourceObject = WorldManager.instance.GetObjectFromPosition(sourceLocation, this.gameObject.layer);
        if (sourceObject != null)
        {

            ItemBase itemBase = DataManager.instance.GetItemByName(sourceObject.name);
            
            if (itemBase.itemID == 53)
            {
                heatSourceModifier = 1;
            }
            else if (itemBase.itemID == 13)
            {
                if (sourceObject.GetComponent<FueledMachine>().isBurning())
                {
                    heatSourceModifier = .5f;
                }
                usingFurnace = true;
                EventManager.StartListening(this.gameObject.layer.ToString() + sourceLocation + "Burning", SourceBurning);
                EventManager.StartListening(this.gameObject.layer.ToString() + sourceLocation + "StoppedBurning", SourceStoppedBurning);
            }
           

        }

    }

    private void SourceBurning()
    {
        // The interval is read when StartConversion runs, so the 0.5 value sets the tick rate of a
        // run started here.
        heatSourceModifier = .5f;
        if (!isConverting)
        {
            StartConversion();
        }
    }
    private void SourceStoppedBurning()
    {
        // Cancelling keeps liquidCounter and tempLiquidAmount, so a later Burning event resumes
        // from them.
        CancelConversion();
        heatSourceModifier = float.PositiveInfinity;
    }

    private void SourceRemoved()
    {
        CancelConversion();
        if (usingFurnace)
        {
            EventManager.StopListening(this.gameObject.layer.ToString() + sourceLocation + "Burning", SourceBurning);
            EventManager.StopListening(this.gameObject.layer.ToString() + sourceLocation + "StoppedBurning", SourceStoppedBurning);
        }
        heatSourceModifier = float.PositiveInfinity;
    }
    private void SourceAdded()
    {
        // The new source is checked first, and ticking restarts only when it gave finite heat.
        CheckHeatSource();

        if (heatSourceModifier < float.PositiveInfinity)
        {
            StartConversion();
        }

    }


    /// <summary>
    /// Rebuilds the crucible from its existing save entry instead of creating one; that entry must
    /// already be in savedList for this layer and position.
    /// </summary>
    public void InitFromFile(GameObject originalBlock,PlayerController playerController)
    {
        this.playerController = playerController;

        sourceLocation.x = this.transform.position.x;
        sourceLocation.y = this.transform.position.y;
        sourceLocation.y--;
        this.originalBlock = originalBlock;
        animator = this.gameObject.GetComponent<Animator>();
        ps = VFXManager.instance.AttachParticleSystem("CruciblePS", this.transform, new Vector2(transform.position.x, transform.position.y), this.gameObject.layer);
        childSpriteRenderers[0] = this.transform.GetChild(0).GetComponent<SpriteRenderer>();
        childSpriteRenderers[1] = this.transform.GetChild(1).GetComponent<SpriteRenderer>();

        SetupFillObject();

        EventManager.StartListening(this.gameObject.layer.ToString() + sourceLocation + "Added", SourceAdded);
        EventManager.StartListening(this.gameObject.layer.ToString() + sourceLocation + "Removed", SourceRemoved);

        SavableCrucible savedCrucible= GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        liquidAmount = savedCrucible.liquidAmount;
        itemsAdded= savedCrucible.itemsAdded;
        isConverting = savedCrucible.isConverting;
        usedItem = DataManager.instance.GetItemByID(savedCrucible.itemID);
        itemListNumber = recipe.recipeItems.FindIndex(r => r.item == usedItem);
        liquidCounter = savedCrucible.liquidCounter;
        tempLiquidAmount = savedCrucible.tempLiquidAmount;
        predictedLiquidAmount = savedCrucible.predictedLiquidAmount;

        // Checked now, so a resumed conversion ticks at the rate of a heat source already below;
        // one loaded later is found through its Added event.
        CheckHeatSource();
        // Animations are placed by normalized time: CrucibleFill at predicted/max and LavaFill at
        // liquid/1000, so 500 of 1000 gives 0.5.
        animator.Play("CrucibleFill", 0, predictedLiquidAmount / maxLiquidAmount);

        if (savedCrucible.itemID != -1)
        {
            childSpriteRenderers[0].sprite = usedItem.itemSprite;
        }
        // A saved run resumes here; if no heat was found, its first tick cancels it again.
        if (isConverting)
        {
            StartConversion();

        }
        if (liquidAmount > 0)
        {
            animator.Play("LavaFill", 2, liquidAmount / 1000f);
        }
    }
    #endregion

    #region Filling


    /// <summary>
    /// Below 1000 liquid, a recipe item adds its recipe amount to predictedLiquidAmount and returns
    /// true while that amount is still below maxLiquidAmount. The first accepted item becomes
    /// usedItem and fixes itemListNumber. At exactly 1000, item ID 37 or 97 takes all 1000, is used
    /// from the player's inventories and is swapped for item 106 or 104. Every other case returns
    /// false.
    /// </summary>
    public bool Interact(ItemBase item)
    {
        //if it has liquid in it, open up the water adding option for lava to water
        if (liquidAmount != 1000)
        {
            for (int i = 0; i < recipe.recipeItems.Count; i++)
            {
                if (recipe.recipeItems[i].item == item)
                {
                    EventManager.TriggerEventWithStringFloat("Tracking", "Start Filling Crucible", 1);
                    if (usedItem == null || usedItem.itemID == -1)
                    {
                        usedItem = item;
                        itemListNumber = i;
                        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].itemID = usedItem.itemID;

                    }

                    // Only the amount before adding is checked, so with a max of 1000, a predicted
                    // 900 still accepts an item of 250 and becomes 1150.
                    if (predictedLiquidAmount < maxLiquidAmount)
                    {
                        childSpriteRenderers[0].sprite = item.itemSprite;
                        predictedLiquidAmount += recipe.recipeItems[i].amount;
                        itemsAdded++;
                        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].itemsAdded = itemsAdded;
                        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].predictedLiquidAmount = predictedLiquidAmount;
                        animator.Play("CrucibleFill", 0, predictedLiquidAmount / maxLiquidAmount);

                        //if it's already working just increase the amount of liquid there is, else, convert below.
                        if (!isConverting)
                        {
                            StartConversion();
                        }

                        return true;
                    }


                }
            }
        }
        else
        {
            if (item != null)
            {
                if (item.itemID == 37 || (item.itemID == 97))
                {
                   

                    TakeLiquid(1000);
                    playerController.InventoryRef.UseItemInMainInventories(item.itemID);
                    if (item.itemID == 37)
                    {
                        playerController.InventoryRef.AddItem(106);
                    }
                    else
                    {
                        playerController.InventoryRef.AddItem(104);
                    }
                }
            }
            return false;
        }
        return false;
    }
    #endregion

    #region Converting
    
    private void StartConversion()
    {
        // Schedules ConvertToLiquid with no delay and then repeats it every heatSourceModifier
        // seconds: every 0.5 s over a burning source and every 1 s over ID 53.
        InvokeRepeating("ConvertToLiquid", 0, 1 * heatSourceModifier);
    }
    private void CancelConversion()
    {
        isConverting = false;
        ps.Stop();
        // CancelInvoke removes every pending ConvertToLiquid invocation, however many were
        // scheduled.
        CancelInvoke("ConvertToLiquid");
    }

    #endregion

    #region Animations


    //not really needed as the thing will use InitFromFile()
    //but make it work anyway just in case
    public void SwitchToLiquid()
    {
        
        // Jumps the conversion animation to its start and stops any run, keeping all amounts.
        animator.Play("CruicibleConvertToLava", 1, 0);
        CancelInvoke("ConvertToLiquid");
        ps.Stop();
        isConverting = false;
    }


    void ConvertToLiquid()
    {
        // Ticks only while liquid is still short of the promised amount and heat is present;
        // otherwise the run stops and tempLiquidAmount resets.
        if (liquidAmount < predictedLiquidAmount && heatSourceModifier < float.PositiveInfinity)
        {
            tempLiquidAmount++;
            liquidCounter++;
            // Progress on layer 1 is ticks per item over the ticks one item needs. With 5 ticks, 1
            // item and 10 × 0.5, it reaches 1.0.
            animator.Play("CruicibleConvertToLava",1,( tempLiquidAmount / itemsAdded)/(baseConversionTime * heatSourceModifier));
            // Take a recipe amount of 250, baseConversionTime 10 and a burning source (0.5). Each
            // tick adds 250 / 5 = 50, ticks come every 0.5 s, and 250 is reached after 5 ticks, or
            // 2.5 s. The clamp keeps the result at or below maxLiquidAmount.
            liquidAmount = Mathf.Clamp(liquidCounter * (recipe.recipeItems[itemListNumber].amount / (baseConversionTime * heatSourceModifier)), 0, maxLiquidAmount);
            animator.Play("LavaFill", 2, liquidAmount / 1000);

            if (!ps.isPlaying)
            {
                ps.Play();
            }
            isConverting = true;
        }
        else
        {
            CancelInvoke("ConvertToLiquid");
            tempLiquidAmount = 0;
            isConverting = false;
            if (ps.isPlaying)
            {
                ps.Stop();
            }

            
        }

        //this is down here so it still plays the anim when finished
        if (liquidAmount == maxLiquidAmount && isConverting)
        {
            // A full load ends the cycle, and the counters reset so the next fill starts from zero
            // ticks. liquidAmount and predictedLiquidAmount stay until TakeLiquid.
            CancelInvoke("ConvertToLiquid");
            isConverting = false;
            liquidCounter = 0;
            ps.Stop();
            itemsAdded = 0;
            tempLiquidAmount = 0;

           

        }


        // State is saved on every tick, so InitFromFile can resume a run from any save point.
        // predictedLiquidAmount is saved by Interact and TakeLiquid instead.
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].isConverting = isConverting;
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].liquidAmount = liquidAmount;
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].liquidCounter = liquidCounter;
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].tempLiquidAmount = tempLiquidAmount;
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].itemsAdded = itemsAdded;

    }


    private void TakeLiquid(float liquidToTake)
    {
        
        // Its only caller is Interact, with 1000, so this empties a full crucible.
        // predictedLiquidAmount goes to 0 so new items are accepted again.
        liquidAmount -= liquidToTake;
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].liquidAmount = liquidAmount;
        predictedLiquidAmount = 0;
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].predictedLiquidAmount = predictedLiquidAmount;
        // The next item added picks the recipe item again.
        usedItem = null;
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].itemID = -1;
        animator.Play("CrucibleEmpty", 0);
    }

    #endregion


    void OnDisable()
    {
        
        //originalBlock will be removed before this object.
        if (originalBlock != null)
        {
            // Light ids 30 and 31 at this position match those registered in SetupFillObject. The
            // save entry and all four listeners are removed unconditionally afterwards, and then
            // originalBlock is destroyed.
            for (int a = 0; a < childSpriteRenderers.Length; a++)
            {
                LightController.instance.RemoveBlock(this.transform.position, 30 + a);
            }
        }
        GameManager.instance.savedList.savableBlocks.crucibleDictionary[this.gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(this.transform.position);
        EventManager.StopListening(this.gameObject.layer.ToString() + sourceLocation + "Added", SourceAdded);
        EventManager.StopListening(this.gameObject.layer.ToString() + sourceLocation + "Removed", SourceRemoved);
        EventManager.StopListening(this.gameObject.layer.ToString() + sourceLocation + "Burning", SourceBurning);
        EventManager.StopListening(this.gameObject.layer.ToString() + sourceLocation + "StoppedBurning", SourceStoppedBurning);
        Destroy(originalBlock);
    }
    
}
