/*
 * Gates a recipe machine on burning fuel. When a recipe is ready and nothing is burning,
 * ProcessPower takes one item from the fuel slot, records its burn time and uses Invoke to
 * schedule FuelBurnedUp for that many seconds later. The burning flag, start time and length are
 * copied into a save record keyed by layer offset and position. On load, the remaining burn is
 * worked out from the save time so the timer resumes. StartBurning and StopBurning switch the
 * sprite, light and particle effect to match the flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class FueledMachine : InputAndOutputMachine {    

	/// <summary>
	/// Set by ProcessPower and InitFromFile, and cleared only by FuelBurnedUp. While it is true, no
	/// new fuel is taken.
	/// </summary>
	private bool fuelBurning;
    /// <summary>
    /// Measured in Time.time of the current session; after a load it is rebased and can be
    /// negative.
    /// </summary>
    private float burnStartTime;
    private float burnLength;
    private Animator burnAnimator;
    private SavableFueledMachine savedFueledMachine;
    private ParticleSystem ps;

    public override void Init(MachineBase machineBase, PlayerController contRef){
        float height = gameObject.GetComponent<Collider2D>().bounds.extents.y;
        // The name picks the effect: a fire placed a fifth of the half-height below the centre, or
        // else smoke at the top edge of the collider.
        if(gameObject.name == "Stone Furnace"){
            ps = VFXManager.instance.AttachParticleSystem("FirePlace", transform, new Vector2(transform.position.x, transform.position.y - (height/5)), gameObject.layer);    
        } else {
            ps = VFXManager.instance.AttachParticleSystem("MachineSmoke", transform, new Vector2(transform.position.x, transform.position.y + height), gameObject.layer);

        }        

        base.Init(machineBase, contRef);
        
        //Save data setup        
        GameManager.instance.savedList.savableBlocks.fueledMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableFueledMachine());        
    }    

    public bool isBurning(){
        return fuelBurning;
    }

    public override void InitFromFile(MachineBase machineBase, PlayerController contRef){
        float height = gameObject.GetComponent<Collider2D>().bounds.extents.y;
        if(gameObject.name == "Stone Furnace"){
            ps = VFXManager.instance.AttachParticleSystem("FirePlace", transform, new Vector2(transform.position.x, transform.position.y - (height/5)), gameObject.layer);    
        } else {
            ps = VFXManager.instance.AttachParticleSystem("MachineSmoke", transform, new Vector2(transform.position.x, transform.position.y + height), gameObject.layer);
        }

        base.InitFromFile(machineBase, contRef);
        // Reads from the loaded save. Later writes go to savedList, whose entry for this position
        // must already exist, since it is indexed here rather than added.
        savedFueledMachine = GameManager.instance.LoadGame().savableBlocks.fueledMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position];
        fuelBurning = savedFueledMachine.fuelBurning;
        burnLength = savedFueledMachine.burnLength;
        burnStartTime = savedFueledMachine.burnStartTime;

        if(fuelBurning){        
            // This reduces to burnStartTime + burnLength - saveTime, the seconds left when the
            // game was saved. For example, start 10, length 30 and a save at 25 give 15.
            float remainingBurn = (burnStartTime + burnLength) - (burnStartTime + (GameManager.instance.savedList.saveTime - burnStartTime));                    
            EventManager.TriggerEvent(gameObject.layer.ToString() + transform.position + "Burning");
            Invoke("FuelBurnedUp", remainingBurn);
            // Rebases the start so that Time.time - burnStartTime equals the time already burned.
            // With Time.time 2 and 15 of 30 seconds left, the start becomes -13, which UpdateUI
            // handles in its own branch.
            burnStartTime = Time.time - (burnLength - remainingBurn);                                    
            GameManager.instance.savedList.savableBlocks.fueledMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].burnStartTime = burnStartTime;
            
            // Goes straight to the visuals rather than through ProcessPower, so resuming a saved
            // burn consumes no fuel item.
            StartBurning();
        }        
    }

    private void StartBurning(){        
        spriteRenderer.sprite = machineBase.altSprites[0];
        machineBase.transparency = 1f;        
        LightController.instance.AddLightSource(transform.position, 0.8f, gameObject, machineBase, gameObject.layer, false);
        ps.Play();
    }

    private void StopBurning(){        
        spriteRenderer.sprite = machineBase.itemSprite;        
        LightController.instance.AddBlock(gameObject, machineBase, false, gameObject.layer);
        ps.Stop();
    }

    public override bool Interact(ItemBase item){
        base.Interact(item);        
        // Cached on every open. UpdateUI plays this animator, so it relies on Interact having run
        // first.
        burnAnimator = ui.transform.GetChild(1).GetComponent<Animator>();
        return false;
    }

    private void FuelBurnedUp(){       
        // Cleared before CheckPower runs, so anything it reads sees the burn as over.
        fuelBurning = false;
        GameManager.instance.savedList.savableBlocks.fueledMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].fuelBurning = fuelBurning;
        StopBurning();
        CheckPower();
    }    

    private void OnDisable(){        
        // On quit, OnApplicationQuit sets shutdown before objects are disabled, so quitting keeps
        // the save record instead of removing it.
        if(!shutdown)
            onDeactivate();
    }

    protected override void onDeactivate(){
        base.onDeactivate();
        GameManager.instance.savedList.savableBlocks.fueledMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }

    private void OnApplicationQuit(){
        shutdown = true;
    }

    protected override void UpdateUI(){
        base.UpdateUI();        
        if(fuelBurning){
            float timeNow = Time.time;
            float timeStart = burnStartTime;
            // Burn length in hundredths of a second, truncated. For example, 30 s gives 3000, so
            // 15 s elapsed maps to 15/3000*100 = 0.5 before the uiTickTime scale.
            int burnLengthPercent = (int)(100*burnLength);
            // A negative start comes from the rebase in InitFromFile. Both values are shifted by
            // the same 1000, so the elapsed time equals that of the other branch.
            if(timeStart < 0){
                timeStart += 1000f;
                timeNow += 1000f;
                burnAnimator.Play("FireBurn", 0, (((timeNow - timeStart)/(float)burnLengthPercent)*100)*uiTickTime);
            } else {
                burnAnimator.Play("FireBurn", 0, ((timeNow - burnStartTime)/(float)burnLengthPercent)*100*uiTickTime);
            }            
         } else {
            // A normalized time of 1 holds the clip on its last frame while no fuel burns.
            burnAnimator.Play("FireBurn", 0, 1);
         }

    }

    protected override bool ProcessPower(float requiredPower){
        if(fuelBurning){
            return true;
        } else {
            //Check if there is a fuel source
            if(inputItems[machineBase.fuelSlot].item.burnTime > 0){                
                // Only an item with a positive burnTime counts as fuel.
                Invoke("FuelBurnedUp", inputItems[machineBase.fuelSlot].item.burnTime);
                EventManager.TriggerEvent(gameObject.layer.ToString() + transform.position + "Burning");
                // Read before UseItemInSlot consumes the fuel item from the slot.
                burnLength = inputItems[machineBase.fuelSlot].item.burnTime;
                UseItemInSlot(machineBase.fuelSlot);
                burnStartTime = Time.time;
                GameManager.instance.savedList.savableBlocks.fueledMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].burnStartTime = burnStartTime;
                GameManager.instance.savedList.savableBlocks.fueledMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].burnLength = burnLength;
                fuelBurning = true;
                StartBurning();

                GameManager.instance.savedList.savableBlocks.fueledMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].fuelBurning = fuelBurning;
                return true;                
            } else {              
                // Each call that finds no fuel raises the "StoppedBurning" event and resets the
                // visuals.
                EventManager.TriggerEvent(gameObject.layer.ToString() + transform.position + "StoppedBurning");
                StopBurning();                
                return false;
            }                        
        }        
    }

    protected override void CheckIfShouldProcess(){
        if(!processing){
            //Check if engough items
            recipe = DoesMachineHaveItems();       
            if(recipe != null){
                //Check if enough power
                if(fuelBurning || ProcessPower(0)){
                    // Unlike the parent's version, this makes no StartProcessing or StopProcessing
                    // call.
                    processing = true;      
                    processStartTime = Time.time;      
                    GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processStartTime = processStartTime;
                    GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processing = true;

                    // A processTime of 0 falls back to baseProcessTime, and the chosen time is
                    // scaled by the recipe. For example, processTime 2 and timeMultiplier 1.5 give
                    // 3 seconds.
                    if(machineBase.processTime == 0){                
                        Invoke("ProcessMachine", baseProcessTime * recipe.timeMultiplier);
                        processLength = baseProcessTime * recipe.timeMultiplier;
                    } else {
                        Invoke("ProcessMachine", machineBase.processTime * recipe.timeMultiplier);                                 
                        processLength =  machineBase.processTime * recipe.timeMultiplier;
                    }
                    GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processLength = processLength;
                    
                }
            }
        } else {
            // While a batch is underway, only a paused one is rechecked, through CheckPower.
            if(processPaused){
                CheckPower();
            }
        }
    }  
     
}
