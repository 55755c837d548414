/*
 * Adds output slots to a recipe machine and moves finished recipe results into them.
 * CheckIfShouldProcess picks a recipe and schedules ProcessMachine with Invoke, and ProcessMachine
 * then calls OutputItems. If the outputs lack room, the result waits until TakeItem, ItemsUpdated
 * or InitFromFile retries it. Inventory lists and UI slots number the input slots first and the
 * output slots after them, so output k is global slot k + inputItems.Count. Each change to the
 * outputs is copied into a save record keyed by layer offset and position. Item pullers registered
 * per facing direction are told through ItemAdded when output may be available.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputAndOutputMachine : BaseMachine, IIntemOutput {
    

    /// <summary>
    /// An empty slot holds a fresh ItemBase with itemID -1 and amount -1. Emptiness is mostly
    /// tested through itemID == -1.
    /// </summary>
    protected List<ItemAndAmount> outputItems = new List<ItemAndAmount>();
    /// <summary>
    /// Holds one puller per direction; AddOutput replaces any existing one.
    /// </summary>
    private Dictionary<FacingDirect, IItemPuller> itemPullers = new Dictionary<FacingDirect, IItemPuller>();


    public override void Init(MachineBase machineBase, PlayerController contRef){
        base.Init(machineBase, contRef);        

        // Save setup
        GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableInputAndOuputMachine(machineBase.outputAmount));
                
        // Creates one empty slot per machineBase.outputAmount.
        for(int i = 0; i < machineBase.outputAmount; i++){
            outputItems.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1));     
            outputItems[i].item.itemID = -1; 
        }
    }    

    public override void InitFromFile(MachineBase machineBase, PlayerController contRef){
        base.InitFromFile(machineBase, contRef);

        // Rebuilds the slots in saved order. Indexing outputItems[i] below assumes the list starts
        // empty.
        for(int i = 0; i < GameManager.instance.LoadGame().savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems.Count; i++){
            if(GameManager.instance.LoadGame().savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].itemID != -1){

                // The item is looked up in DataManager by ID and given the saved quantity and
                // metadata.
                outputItems.Add(new ItemAndAmount(DataManager.instance.GetItemByID(GameManager.instance.LoadGame().savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].itemID), GameManager.instance.LoadGame().savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].quantity, GameManager.instance.LoadGame().savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].metaData));

            } else {          
                outputItems.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1));                
                outputItems[i].item.itemID = -1;
            }
        }
                
        // Pullers are told at once so they can take restored output.
        ItemAdded();
        
        // A result that finished but was waiting for room when the game was saved is retried here.
        if(processComplete){
            if(OutputItems()){
                processing = false;
                processComplete = false;                
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = processComplete;                

                CheckIfShouldProcess();            
            }
        }

    }

    public override bool Interact(ItemBase item){
        base.Interact(item);  
        
        // i is the global slot index. For example, with 2 input slots, output 0 is slot 2. Each
        // unit of a stack is added to the UI separately.
        for(int i = inputItems.Count; i < (outputItems.Count + inputItems.Count); i++){
            if(outputItems[i-inputItems.Count].item.itemID != -1){                                              
                for(int k = 0; k < outputItems[i - inputItems.Count].amount; k++)
                    inventoryScript.AddItem(outputItems[i-inputItems.Count].item.itemID, i, outputItems[i-inputItems.Count].metaData);
            }
        }       

        // Writes every output slot back to the save record after the UI is filled.
        for(int i = 0; i < outputItems.Count; i++){
            GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].itemID = outputItems[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].quantity = outputItems[i].amount;
            GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].metaData = outputItems[i].metaData;
        }

        ItemAdded();
        return false;
    }

    protected override void CheckIfShouldProcess(){
        if(!processing){
            // StopProcessing runs even when a recipe is found; StartProcessing follows once the
            // batch is recorded.
            recipe = DoesMachineHaveItems();                                      
            StopProcessing();
            if(recipe != null){
                processing = true;
                processStartTime = Time.time;      
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processStartTime = processStartTime;
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
                StartProcessing();

                // A processTime of 0 means baseProcessTime is used. The chosen time is multiplied
                // by recipe.timeMultiplier, and processLength is saved alongside the start time.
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
    }

    public override void ProcessMachine(){
        base.ProcessMachine();        
        // On success, the flags are cleared and saved and the next batch is looked for. On failure
        // they stay set, for a later retry through AttemptOutput, ItemsUpdated or InitFromFile.
        if(OutputItems()){
            processing = false;
            processComplete = false;
            GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
            GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = processComplete;  
            CheckIfShouldProcess();            
        }
    }

    /// <summary>
    /// InventoryItems and itemDatas list the input slots first and the output slots after, so both
    /// must hold at least inputItems.Count + outputItems.Count entries.
    /// </summary>
    public override void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas){
        //If the item doesnt exist for whatever reason reset it to empty
        for(int i = 0; i < inputItems.Count; i++){   
            inputItems[i].item = InventoryItems[i];            
            // A null ItemData marks an empty slot, so amount and metaData become -1, while the
            // item reference is still taken from InventoryItems.
            if(itemDatas[i] == null){
                inputItems[i].amount = -1;
                inputItems[i].metaData = -1;
            } else {
                inputItems[i].amount = itemDatas[i].Amount;
                inputItems[i].metaData = itemDatas[i].metaData;
            }
        }
        for(int i = 0; i < outputItems.Count; i++){   
            outputItems[i].item = InventoryItems[i+inputItems.Count];          
            if(itemDatas[i+inputItems.Count] == null){
                outputItems[i].amount = -1;
                outputItems[i].metaData = -1;
            } else {
                outputItems[i].amount = itemDatas[i+inputItems.Count].Amount;
                outputItems[i].metaData = itemDatas[i+inputItems.Count].metaData;
            }
        }        

        if(processing){   
            if(processComplete){
                // A finished batch waiting for room is retried, since a UI change may have freed
                // some.
                if(OutputItems()){
                    processing = false;
                    processComplete = false;
                    GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
                    GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = processComplete; 

                    CheckIfShouldProcess();
                }
            } else {
                // Compares the units the recipe needs with the units getItemsForRecipe finds. For
                // example, a recipe of 2 of one item and 1 of another needs 3; if the player
                // removed one so only 2 are found, the batch is cancelled.
                int itemTotal = 0;   
                int itemsFound = 0;
                if(recipe != null){  
                    foreach(ItemAndAmount recipeIng in recipe.recipeItems){
                        itemTotal += recipeIng.amount;
                    }
                    Dictionary<ItemBase, int> itemsInMachine = getItemsForRecipe(recipe);
                    foreach (KeyValuePair<ItemBase, int> kvp in itemsInMachine){                           
                        itemsFound += kvp.Value;                        
                    } 
                } else {
                    // With no recipe the total cannot be met, so the running batch is cancelled.
                    itemTotal = 9999999;
                }   
    
                if(itemsFound < itemTotal){
                    // Cancels the pending ProcessMachine so it cannot complete without its
                    // ingredients, and resets the progress animation to the start.
                    CancelInvoke("ProcessMachine");
                    processing = false;
                    processPaused = false;
                    GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
                    GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processPaused = processPaused;
                    progressAnimator.Play("Progress", 0, 0);
                    StopProcessing();
                }
                // Runs whether or not the batch was cancelled.
                CheckPower();
            }
        } else {
            CheckIfShouldProcess();
        }

        //Save data
        for(int i = 0; i < inputItems.Count; i++){
            // Input slots are saved into the base machine record; output slots go into this
            // class's record below.
            GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].itemID = inputItems[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].quantity = inputItems[i].amount;
            GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].metaData = inputItems[i].metaData;
        }

        for(int i = 0; i < outputItems.Count; i++){
            GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].itemID = outputItems[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].quantity = outputItems[i].amount;
            GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].metaData = outputItems[i].metaData;
        }

        // Pullers are notified only after both records are saved.
        ItemAdded();
        HasSpace();
    }        

    /// <summary>
    /// Requires recipe to be set. Returns false without changing any slot if any unit of the final
    /// or alternative items fails the room check.
    /// </summary>
    protected virtual bool OutputItems(){    
        //Check if there is room        
        for(int i = 0; i < recipe.finalItem.amount; i++){
            // Unit i + 1 is checked against the room the slots have for this item, so the
            // check passes only if every unit up to it fits.
            if(isOutputFull(recipe.finalItem.item.itemID, i + 1)){
                return false;
            }        
        }        
        // Alternative items are checked the same way, each type on its own.
        for(int i = 0; i < recipe.altItems.Count; i++){
            for(int k = 0; k < recipe.altItems[i].amount; k++){
                if(isOutputFull(recipe.altItems[i].item.itemID, k + 1)){
                    return false;
                }        
            }
        }
        

        //if there is room then add items!
        for(int i = 0; i < recipe.finalItem.amount; i++){
            // Passing -1 lets AddItemToOutPut choose a stack or an empty slot. ProgressManager is
            // told once per unit.
            AddItemToOutPut(recipe.finalItem.item, -1);
            ProgressManager.instance.ItemOutput(recipe.finalItem.item);
        }         
        for(int i = 0; i < recipe.altItems.Count; i++){
            for(int k = 0; k < recipe.altItems[i].amount; k++){
                // Each alternative unit is checked again as it is added and is skipped if
                // isOutputFull reports no room at that point.
                if(!isOutputFull(recipe.altItems[i].item.itemID)){
                    AddItemToOutPut(recipe.altItems[i].item, -1);
                    ProgressManager.instance.ItemOutput(recipe.altItems[i].item);
                }        
            }
        }        
        // Returns true even if some alternative units were skipped.
        return true;
    }

    private void SendMachineOutputEvent(string eventName){

    }

    /// <summary>
    /// True only if no slot is empty and the slots of this item have stack room for fewer than
    /// amount more.
    /// </summary>
    public bool isOutputFull(int ItemID, int amount = 1){
        // Slots are scanned in order. Reaching an empty slot ends the scan with false, and any
        // slots before it have already reduced amount.
        for(int i = 0; i < outputItems.Count; i++){ 
            if(outputItems[i].item.itemID == -1){
                return false;
            }
            if(outputItems[i] == null){
                return false;
            } 
            // Each slot already holding this item subtracts its free space. For example,
            // stackLimit 64 with 60 held leaves 4, so an amount of 5 drops to 1 and the scan goes
            // on.
            if(outputItems[i].item.itemID == ItemID && (outputItems[i].item.stackLimit - outputItems[i].amount) > 0){                   
                amount -= outputItems[i].item.stackLimit - outputItems[i].amount;
                if(amount <= 0) return false;
            }
        }
        return true;
    }    

    /// <summary>
    /// Adds exactly one unit. A slotNum of -1 lets getStackSlot choose; otherwise slotNum is a
    /// local output index.
    /// </summary>
    public void AddItemToOutPut(ItemBase item, int slotNum){
        bool hasStackSlot = false;
        int globalSlot = -1;

        if(slotNum == -1){
            slotNum = getStackSlot(item.itemID);
            // -2 means there is no stack with room and no empty slot. One unit is dropped in the
            // world at the machine, and nothing is saved or shown.
            if(slotNum == -2){                
                WorldManager.instance.SpawnDropObject(item, -1, 1, transform.position, gameObject.layer);                
                return;
            }

            if(slotNum != -1)
                hasStackSlot = true;
        }

        if(hasStackSlot){
            if(outputItems[slotNum].item.itemID == item.itemID){
                outputItems[slotNum].amount++;
                // Stays -1 when stacking onto an existing slot, and that is the value the UI call
                // receives.
                globalSlot = -1;
            }                      
        } else if(slotNum != -1){        
            // An explicit slot is filled if it is empty or stacked if it holds the same item. A
            // slot holding another item is left unchanged.
            if(outputItems[slotNum].item.itemID == -1){
                outputItems[slotNum].item = item;
                outputItems[slotNum].amount = 1;
                globalSlot = slotNum + inputItems.Count;
            } else if(outputItems[slotNum].item.itemID == item.itemID){
                outputItems[slotNum].amount++;
                globalSlot = slotNum + inputItems.Count;
            }
        } else {
            // getStackSlot returned -1 here, so it found an empty slot; the first slot with itemID
            // -1 is used.
            for(int k = 0; k < outputItems.Count; k++){
                if(outputItems[k].item.itemID == -1){
                    outputItems[k].item = item;
                    outputItems[k].amount = 1;
                    globalSlot = k + inputItems.Count;
                    break;
                }
            }            
        }
        for(int i = 0; i < outputItems.Count; i++){
            GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].itemID = outputItems[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].quantity = outputItems[i].amount;
            GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].metaData = outputItems[i].metaData;
        }
         
        // The UI and pullers are updated only after the save record.
        if(uiOpen && inventoryScript != null) inventoryScript.AddItem(item.itemID, globalSlot);  
        ItemAdded();      
    }    

    private void OnDisable(){        
        // shutdown, set in OnApplicationQuit, stops quitting from dropping the outputs into the
        // world and removing the save record.
        if(!shutdown)
            onDeactivate();
    }

    protected override void onDeactivate(){
        base.onDeactivate();
        // Every non-empty output stack is spawned as a drop with its amount and metaData before
        // the record is removed.
        for(int i = 0; i < outputItems.Count; i++){
            if(outputItems[i].item.itemID != -1){
                WorldManager.instance.SpawnDropObject(outputItems[i].item, outputItems[i].metaData, outputItems[i].amount,transform.position, gameObject.layer);
            }
        }
        GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }    

    private void OnApplicationQuit(){
        shutdown = true;
    }

    /// <summary>
    /// Returns the index of a slot that holds this item and has stack room. Otherwise it returns -1
    /// if any slot is empty, or -2 if none is.
    /// </summary>
    public int getStackSlot(int ItemID){
        int stackSlot = -1;
        bool foundEmptySlot = false;     
        for(int i = 0; i < outputItems.Count; i++){
            // A slot counts as empty if either its itemID or its amount is -1.
            if(outputItems[i].item.itemID == -1){
                foundEmptySlot = true;
            } else if(outputItems[i].amount == -1){
                foundEmptySlot = true;
            } else if(outputItems[i].item.itemID == ItemID && (outputItems[i].item.stackLimit - outputItems[i].amount) > 0){
                stackSlot = i;                
            }
        }              
        if(stackSlot != -1){
            return stackSlot;
        } else {
            if(foundEmptySlot){
                return -1;
            } else {
                return -2;
            }
        }        
    }

    protected override bool ProcessPower(float requiredPower){
        // This class has no power requirement; FueledMachine overrides this.
        return true;
    }    

    /// <summary>
    /// Looks only at itemID; amounts are not checked.
    /// </summary>
    public bool IsEmpty(){
        for(int i = 0; i < outputItems.Count; i++){
            if(outputItems[i].item.itemID != -1){
                return false;
            }
        }
        return true;
    }

    public bool TakeItem(ItemBase item){
        for(int i = 0; i < outputItems.Count; i++){
            // Matches on the ItemBase instance, not on itemID, and acts only on the first matching
            // slot.
            if(outputItems[i].item == item){
                if(outputItems[i].amount > 1){            
                    if(uiOpen) inventoryScript.UseItem(outputItems[i].item.itemID);                       
                    outputItems[i].amount--;
                    GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].itemID = outputItems[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].quantity = outputItems[i].amount;
                    GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].metaData = outputItems[i].metaData;
                    // After the decrement, so a waiting recipe sees the freed unit.
                    AttemptOutput();    
                    return true;
                } else {
                    if(uiOpen) inventoryScript.UseItem(outputItems[i].item.itemID);
                    // The last unit empties the slot by replacing it with a fresh empty item.
                    outputItems[i] = new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1);
                    outputItems[i].item.itemID = -1;
                    
                    GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].itemID = outputItems[i].item.itemID;
                    GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].quantity = outputItems[i].amount;
                    GameManager.instance.savedList.savableBlocks.inputAndOutputMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].outputItems[i].metaData = outputItems[i].metaData;

                    AttemptOutput();
                    return true;
                }            
            }       
        }
        // Returns false when no slot holds this instance.
        return false;
    }

    private void AttemptOutput(){
        // Only a finished batch waiting for room is retried, with the same steps as the success
        // path in ProcessMachine.
        if(processComplete){
            if(OutputItems()){
                processing = false;
                processComplete = false;
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processing = processing;
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer-(int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = processComplete; 

                CheckIfShouldProcess();
            }
        }
    }

    public void AddOutput(IItemPuller itemPuller, FacingDirect facingDirect){
        if(itemPullers.ContainsKey(facingDirect)){
            itemPullers[facingDirect] = itemPuller;
        } else {
            itemPullers.Add(facingDirect, itemPuller);

        }
    }

    public void RemoveOutput(FacingDirect facingDirect){
        // Does nothing if the direction is not registered.
        itemPullers.Remove(facingDirect);
    }

    public void ItemAdded(){
        foreach (KeyValuePair<FacingDirect, IItemPuller> kvp in itemPullers){
            // Null pullers are skipped, and each puller is given the direction it is registered
            // under.
            if(kvp.Value != null){
                kvp.Value.ItemAdded(kvp.Key);
            }
        }  
    }

    public List<ItemAndAmount> GetItems(){
        // Returns the live list, so callers see the slots and can change them directly.
        return outputItems;
    }
	
}
