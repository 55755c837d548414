/*
 * Base component for placed machines that keep their items in input slots, choose a recipe from
 * what the slots hold, and run a timed process whose state is copied into a savable entry found by
 * layer offset and world position. Init creates that entry and empty slots, while InitFromFile
 * rebuilds both from the loaded save and schedules any unfinished run again. Items enter through
 * the AddItem overloads or ItemsUpdated and leave through UseItem or UseItemInSlot. Each of these
 * rewrites the saved slot data and calls HasSpace to wake registered pushers; adds and UI updates
 * also call the CheckIfShouldProcess hook. Power checks pause and resume a run by shifting
 * timestamps, and an open UI gets slot changes mirrored into it and its progress animation
 * refreshed on a repeating timer.
 */
using System.Collections.Generic;
using BayatGames.SaveGameFree.Types;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseMachine : MonoBehaviour, IInteractable, IAltUI, IItemInput, ITile
{
    /// <summary>
    /// Definition asset read for process time, slot counts, fuel slot index, recipes, UI prefab,
    /// name and tile types.
    /// </summary>
    protected MachineBase machineBase;
    protected float processTime;

    /// <summary>
    /// processing stays true after a run completes and while it is paused, so CheckPower and
    /// UpdateUI tell the phases apart with processComplete and processPaused.
    /// </summary>
    protected bool processComplete;
    protected bool processing;
    protected bool processPaused;

    /// <summary>
    /// Game time (Time.time) at which the current run was paused; UnPauseProcess uses it to work
    /// out the time left.
    /// </summary>
    protected float pausedTime;
    /// <summary>
    /// Scratch buffers reused by every getItemsForRecipe call, and cleared at its start.
    /// </summary>
    private readonly List<ItemBase> allItemsInInventory = new List<ItemBase>();
    private readonly List<int> itemAmountsInInventory = new List<int>();
    private readonly Dictionary<ItemBase, int> itemsToReturn = new Dictionary<ItemBase, int>();

    /// <summary>
    /// Serialized recipes come first, then machineBase recipes are appended; the resulting order is
    /// what recipeNum indexes.
    /// </summary>
    [SerializeField] protected List<MachineRecipeBase> localMachineRecipies = new List<MachineRecipeBase>();

    /// <summary>
    /// While true, every slot change is also applied to inventoryScript so the open UI matches
    /// inputItems.
    /// </summary>
    protected bool uiOpen;

    [SerializeField] protected float baseProcessTime = 30;
    protected MachineRecipeBase recipe;

    public InventoryScript inventoryScript;
    /// <summary>
    /// One entry per input slot; index i is the same slot in the UI and in the saved entry, and
    /// itemID -1 marks an empty slot.
    /// </summary>
    protected List<ItemAndAmount> inputItems = new List<ItemAndAmount>();

    /// <summary>
    /// Pushers notified through HasSpace whenever slots change or items are used.
    /// </summary>
    private readonly List<IItemPusher> itemPushers = new List<IItemPusher>();

    /// <summary>
    /// Start time and length of the current run in game seconds; InitFromFile and UnPauseProcess
    /// move the start so that Time.time minus start is still the time already run.
    /// </summary>
    protected float processStartTime;
    protected float processLength;
    protected Animator progressAnimator;
    public GameObject ui;
    [SerializeField] protected float uiTickTime = 1;

    protected PlayerController playerController;
    protected SavableBaseMachine savedMachine;
    protected SpriteRenderer spriteRenderer;

    /// <summary>
    /// Index into localMachineRecipies of the recipe last matched by DoesMachineHaveItems, also
    /// written to the saved entry.
    /// </summary>
    protected int recipeNum;
    /// <summary>
    /// Set on application quit so OnDisable does not drop items or delete the saved entry while the
    /// game closes.
    /// </summary>
    protected bool shutdown;

    /// <summary>
    /// Sets up a newly placed machine: it registers a fresh saved entry at this position and fills
    /// every input slot with an empty placeholder.
    /// </summary>
    public virtual void Init(MachineBase machineBase, PlayerController contRef)
    {
        playerController = contRef;
        this.machineBase = machineBase;
        processTime = machineBase.processTime;

        spriteRenderer = GetComponent<SpriteRenderer>();

        // Skips recipes already in the list, as InitFromFile does, so both build the same list
        // and a saved recipeNum selects the same recipe after loading.
        foreach (var recip in machineBase.recipes)
        {
            if (!localMachineRecipies.Contains(recip))
            {
                localMachineRecipies.Add(recip);
            }
        }

        // The layer minus BACK_BLOCK selects the per-layer collection, and the position is the key
        // every later save write uses, so this entry must exist before any other method runs.
        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, 
            new SavableBaseMachine(machineBase.inputsAmount));

        // An empty slot is a new ItemBase with itemID -1 and amount -1, so slot checks never meet
        // a null item.
        for (var i = 0; i < machineBase.inputsAmount; i++)
        {
            inputItems.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1, -1));
            inputItems[i].item.itemID = -1;
        }

        UpdateNeighbours();
    }

    /// <summary>
    /// Restores a machine from the loaded save. Timestamps, flags and slots are copied first, and
    /// then an unfinished run is either kept paused or scheduled again.
    /// </summary>
    public virtual void InitFromFile(MachineBase machineBase, PlayerController contRef)
    {
        savedMachine = GameManager.instance.LoadGame().savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        playerController = contRef;
        this.machineBase = machineBase;
        processTime = machineBase.processTime;

        processStartTime = savedMachine.processStartTime;
        processLength = savedMachine.processLength;
        processComplete = savedMachine.processCompleted;
        processing = savedMachine.processing;

        foreach (var recip in machineBase.recipes)
        {
            if (!localMachineRecipies.Contains(recip))
            {
                localMachineRecipies.Add(recip);
            }
        }

        recipe = localMachineRecipies[savedMachine.recipeNum];

        processPaused = savedMachine.processPaused;
        pausedTime = savedMachine.pausedTime;

        spriteRenderer = GetComponent<SpriteRenderer>();

        // Slots are rebuilt in saved order, turning item IDs back into assets; saved empty slots
        // become placeholders again.
        for (var i = 0; i < savedMachine.inputItems.Count; i++)
        {
            if (savedMachine.inputItems[i].itemID != -1)
            {
                inputItems.Add(new ItemAndAmount(
                DataManager.instance.GetItemByID(savedMachine.inputItems[i].itemID), 
                savedMachine.inputItems[i].quantity, savedMachine.inputItems[i].metaData));
            }
            else
            {
                inputItems.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1, -1));
                inputItems[i].item.itemID = -1;
            }
        }

        // A completed run or an idle machine needs no rescheduling; a paused run waits for
        // CheckPower to call UnPauseProcess.
        if (processing && !processComplete)
        {
            if (processPaused)
            {
                // Game time restarts on load, so paused timestamps are shifted into the new clock.
                // For example, pausedTime 40, saveTime 100 and Time.time 5 give pausedTime -55,
                // keeping the same 60 s gap before "now" as before the save; the start moves by as
                // much, so the time already run is kept.
                processStartTime = processStartTime - GameManager.instance.savedList.saveTime + Time.time;
                pausedTime = pausedTime - GameManager.instance.savedList.saveTime + Time.time;

                // The shifted times are also written to the live save so a later save stores them
                // in the new clock.
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position]
                    .pausedTime = pausedTime;
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position]
                    .processStartTime = processStartTime;
            }
            else
            {
                // Reduces to processStartTime + processLength - saveTime, the time that was left
                // at the save; e.g. start 10, length 30, saved at 25 leaves 15 s.
                var newProcessLength =
                    processStartTime + processLength -
                    (processStartTime + (GameManager.instance.savedList.saveTime - processStartTime));

                Invoke(nameof(ProcessMachine), newProcessLength);

                // Continuing that example with Time.time 2, the start becomes 2 - 15 = -13, so 15
                // s count as already done.
                processStartTime = Time.time - (processLength - newProcessLength);

                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position]
                    .processStartTime = processStartTime;

                StartProcessing();
            }
        }

        UpdateNeighbours();
    }

    /// <summary>
    /// Stops the UpdateUI repeat begun in Interact, so the progress animator is no longer touched
    /// after the UI closes.
    /// </summary>
    public virtual void UiClosed()
    {
        uiOpen = false;

        CancelInvoke(nameof(UpdateUI));
    }

    /// <summary>
    /// Hook called after items are added or the UI changes the slots; does nothing here.
    /// </summary>
    protected virtual void CheckIfShouldProcess()
    {
    }

    /// <summary>
    /// Freezes a running process: the pause time is stored and saved, and the scheduled
    /// ProcessMachine call is cancelled so the run cannot finish while unpowered.
    /// </summary>
    protected virtual void PauseProcess()
    {
        pausedTime = Time.time;
        processPaused = true;

        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].
            processPaused = processPaused;
        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].
            pausedTime = pausedTime;

        CancelInvoke(nameof(ProcessMachine));
        StopProcessing();
    }

    /// <summary>
    /// Resumes a paused run by scheduling ProcessMachine for the remaining time and saving the new
    /// state.
    /// </summary>
    protected virtual void UnPauseProcess()
    {
        // The time remaining. For example, length 30, start 10 and pause at 22 mean 12 s done, so
        // ProcessMachine fires 18 s from now.
        var timeLeft = processLength - (pausedTime - processStartTime);
        Invoke(nameof(ProcessMachine), timeLeft);

        // The start is moved so that, measured from now, the time already run stays the same; in
        // that example 30 - 18 = 12 s before now.
        processStartTime = Time.time - (processLength - timeLeft);

        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].
            processStartTime = processStartTime;

        processPaused = false;

        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].
            processPaused = processPaused;

        StartProcessing();
    }

    /// <summary>
    /// Hook that subclasses use when a run starts or resumes; does nothing here.
    /// </summary>
    protected virtual void StartProcessing()
    {
    }

    /// <summary>
    /// Hook that subclasses use when a run stops, pauses or completes; does nothing here.
    /// </summary>
    protected virtual void StopProcessing()
    {
    }

    /// <summary>
    /// Polls ProcessPower(0): a paused run resumes when it returns true, and a running, unfinished
    /// run pauses when it returns false.
    /// </summary>
    protected virtual void CheckPower()
    {
        if (processPaused)
        {
            if (ProcessPower(0))
            {
                UnPauseProcess();
            }

            // Returning here keeps a run that was just resumed from being checked again in the
            // same call.
            return;
        }

        if (processing && !processComplete)
        {
            if (!ProcessPower(0))
            {
                PauseProcess();
            }
        }
    }

    /// <summary>
    /// Subclasses decide whether power is available for the amount given; CheckPower only passes 0.
    /// </summary>
    protected abstract bool ProcessPower(float powerRequired);

    /// <summary>
    /// Opens the machine UI: a new copy of the UI prefab is created, each slot's stack is loaded
    /// into it, the player's alternate inventory is opened, and progress updates begin.
    /// </summary>
    public virtual bool Interact(ItemBase item)
    {
        ui = Instantiate(machineBase.uiPrefab);

        progressAnimator = ui.transform.GetChild(0).GetComponent<Animator>();

        ui.transform.SetParent(UIManager.uiHolder.transform, false);

        inventoryScript = ui.GetComponent<InventoryScript>();

        inventoryScript.SetupMachineInv(this, playerController);

        for (var i = 0; i < inputItems.Count; i++)
        {
            if (inputItems[i].item.itemID != -1)
            {
                // The UI takes items one unit at a time, so a stack of 5 in slot i means five
                // AddItem calls for slot i.
                for (var j = 0; j < inputItems[i].amount; j++)
                {
                    inventoryScript.AddItem(inputItems[i].item.itemID, i, inputItems[i].metaData);
                }
            }
        }

        playerController.OpenAltInventory(this);

        uiOpen = true;

        // UpdateUI runs at once and then every uiTickTime seconds until UiClosed cancels it.
        InvokeRepeating(nameof(UpdateUI), 0f, uiTickTime);

        // Always false; the item passed in is never used.
        return false;
    }

    /// <summary>
    /// Ends a run: it is marked complete and saved, then every unit of each recipe item is consumed
    /// through UseItem. recipe must already be set, as DoesMachineHaveItems or InitFromFile does.
    /// </summary>
    public virtual void ProcessMachine()
    {
        processComplete = true;
        StopProcessing();

        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processCompleted = true;
        
        // A recipe item with amount 3 leads to three UseItem calls, each removing one unit.
        for (var i = 0; i < recipe.recipeItems.Count; i++)
        {
            for (var j = 0; j < recipe.recipeItems[i].amount; j++)
            {
                UseItem(recipe.recipeItems[i].item.itemID);
            }
        }
    }

    /// <summary>
    /// Removes one unit of the given item ID from the first slot holding it, then saves all slots
    /// and wakes pushers. An ID of -1 changes no slot but still saves and notifies.
    /// </summary>
    public void UseItem(int itemNumber)
    {
        if (itemNumber != -1)
        {
            // The UI is updated first so it drops the same unit as the slot loop below.
            if (uiOpen)
            {
                inventoryScript.UseItem(itemNumber);
            }

            foreach (var slot in inputItems)
            {
                if (slot.item.itemID != itemNumber)
                {
                    continue;
                }

                // A last unit empties the slot with a new placeholder; amount keeps its old value,
                // as emptiness is read from itemID.
                if (slot.amount == 1)
                {
                    slot.item = ScriptableObject.CreateInstance<ItemBase>();
                    slot.item.itemID = -1;
                }
                else
                {
                    slot.amount--;
                }

                break;
            }
        }

        // The whole slot list is copied into the saved entry, which must have the same number of
        // slots.
        for (var i = 0; i < inputItems.Count; i++)
        {
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].itemID =
                inputItems[i].item.itemID;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].quantity =
                inputItems[i].amount;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].
                metaData = inputItems[i].metaData;
        }

        // Freed space lets waiting pushers try to push again.
        HasSpace();
    }

    /// <summary>
    /// Removes one unit of the item found in the given slot. The unit is taken from the first slot
    /// with that item's ID, which may come before the given slot.
    /// </summary>
    public void UseItemInSlot(int slot)
    {
        if (uiOpen)
        {
            inventoryScript.UseItemInSlot(slot);
        }

        var item = inputItems[slot].item;

        for (var i = 0; i < inputItems.Count; i++)
        {
            if (inputItems[i].item.itemID != item.itemID)
            {
                continue;
            }

            if (inputItems[i].amount == 1)
            {
                inputItems[i].item = ScriptableObject.CreateInstance<ItemBase>();
                inputItems[i].item.itemID = -1;
            }
            else
            {
                inputItems[i].amount--;
            }

            break;
        }

        for (var i = 0; i < inputItems.Count; i++)
        {
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].itemID =
                inputItems[i].item.itemID;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].quantity =
                inputItems[i].amount;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].
                metaData = inputItems[i].metaData;
        }

        HasSpace();
    }

    /// <summary>
    /// Sets the progress animation frame: full when complete, frozen at the pause point when
    /// paused, running otherwise, and zero when idle.
    /// </summary>
    protected virtual void UpdateUI()
    {
        if (processing)
        {
            if (processComplete)
            {
                progressAnimator.Play("Progress", 0, 1);
            }
            else if (processPaused)
            {
                // With uiTickTime 1 this gives elapsed / processLength (after truncating 100 x
                // length); e.g. length 30 gives 3000, and 15 s elapsed gives 15 / 3000 x 100 =
                // 0.5.
                var length = (int) (100f * processLength);
                progressAnimator.Play("Progress", 0,
                    ((pausedTime - processStartTime) / length) * 100f * uiTickTime);
            }
            else
            {
                var length = (int) (100f * processLength);
                progressAnimator.Play("Progress", 0,
                    ((Time.time - processStartTime) / length) * 100f * uiTickTime);
            }
        }
        else
        {
            // With no run in progress the bar shows empty.
            progressAnimator.Play("Progress", 0, 0);
        }
    }

    private void OnApplicationQuit()
    {
        shutdown = true;
    }

    /// <summary>
    /// Unity disables objects while quitting too, so the shutdown flag set in OnApplicationQuit is
    /// what tells removal apart from a game exit.
    /// </summary>
    private void OnDisable()
    {
        if (shutdown)
        {
            return;
        }

        onDeactivate();
    }

    /// <summary>
    /// On removal, drops every occupied slot as a world item with its amount and metadata, then
    /// deletes the saved entry so it is not restored on load.
    /// </summary>
    protected virtual void onDeactivate()
    {
        for (var i = 0; i < inputItems.Count; i++)
        {
            if (inputItems[i].item.itemID != -1)
            {
                WorldManager.instance.SpawnDropObject(inputItems[i].item, inputItems[i].metaData,
                    inputItems[i].amount, transform.position, gameObject.layer);
            }
        }

        GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].
            Remove(transform.position);
    }

    /// <summary>
    /// Takes slot contents from the UI; both lists are read by slot index and must be at least as
    /// long as inputItems.
    /// </summary>
    public virtual void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        for (var i = 0; i < inputItems.Count; i++)
        {
            inputItems[i].item = InventoryItems[i];
            // No ItemData means the UI slot is empty, so amount and metadata get -1; the item
            // reference is still taken from the UI list.
            if (itemDatas[i] == null)
            {
                inputItems[i].amount = -1;
                inputItems[i].metaData = -1f;
            }
            else
            {
                inputItems[i].amount = itemDatas[i].Amount;
                inputItems[i].metaData = itemDatas[i].metaData;
            }
        }

        for (var i = 0; i < inputItems.Count; i++)
        {
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].itemID =
                inputItems[i].item.itemID;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].quantity =
                inputItems[i].amount;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].
                metaData = inputItems[i].metaData;
        }

        HasSpace();
        // Run after saving, so a subclass that starts a run sees the new contents.
        CheckIfShouldProcess();
    }

    /// <summary>
    /// Returns the first recipe, in list order, whose total held amount reaches its total needed
    /// amount, and records its index in recipeNum and in the save. It returns null when none match.
    /// </summary>
    public MachineRecipeBase DoesMachineHaveItems()
    {
        for (var x = 0; x < localMachineRecipies.Count; x++)
        {
            if (localMachineRecipies[x] && localMachineRecipies[x].recipeItems.Count > 0)
            {
                // && binds tighter than ||, so the name exemptions apply only to the output count
                // check; the error is logged and the recipe is still checked.
                if (localMachineRecipies[x].recipeItems.Count > machineBase.inputsAmount ||
                    localMachineRecipies[x].altItems.Count + 1 > machineBase.outputAmount &&
                    !machineBase.itemName.Contains("Sieve") && machineBase.itemName != "Seed Processor")
                {
                    Debug.LogError("Machine Recipe will not fit in machine!! Idiots!!" + machineBase.itemName +
                                   " Recipe: " + localMachineRecipies[x].name);
                }

                var itemsNeeded = 0;
                var itemsHeld = 0;

                foreach (var recipeItem in localMachineRecipies[x].recipeItems)
                {
                    itemsNeeded += recipeItem.amount;
                }

                // Only totals are compared; getItemsForRecipe counts each item up to its recipe
                // amount, so a surplus of one item cannot make up for another.
                var items = getItemsForRecipe(localMachineRecipies[x]);
                foreach (var i in items)
                {
                    itemsHeld += i.Value;
                }

                // Held can equal needed because getItemsForRecipe caps merged stacks at each
                // recipe amount.
                if (itemsHeld >= itemsNeeded)
                {
                    GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].recipeNum = x;
                    recipeNum = x;
                    return localMachineRecipies[x];
                }
            }
            else
            {
                // A null recipe or one with no items ends the search here, so recipes after it are
                // never checked.
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Tallies how much of each recipe item the non-fuel slots hold, merging stacks split across
    /// slots up to the item's recipe amount. The returned dictionary is a shared field that the
    /// next call clears, so callers must not keep it.
    /// </summary>
    public Dictionary<ItemBase, int> getItemsForRecipe(MachineRecipeBase recipe)
    {
        allItemsInInventory.Clear();
        itemAmountsInInventory.Clear();

        //Don't include the fuel slot for this
        for (var i = 0; i < inputItems.Count; i++)
        {
            // The fuel slot is left out, so fuel never counts toward a recipe.
            if (i == machineBase.fuelSlot)
            {
                continue;
            }
            
            allItemsInInventory.Add(inputItems[i].item);
            itemAmountsInInventory.Add(inputItems[i].amount);
        }

        itemsToReturn.Clear();
        var itemsGathered = 0;
        var itemsNeeded = 0;

        var output = new Dictionary<ItemBase, int>();
        for (var i = 0; i < recipe.recipeItems.Count; i++)
        {
            itemsNeeded += recipe.recipeItems[i].amount;

            // Slots are matched by ItemBase reference, not by itemID.
            var index = allItemsInInventory.FindIndex(f => f == recipe.recipeItems[i].item);

            if (index != -1)
            {
                // If the first matching stack already covers the recipe amount, only that amount
                // is counted and later stacks are not looked at.
                if (itemAmountsInInventory[index] >= recipe.recipeItems[i].amount)
                {
                    // Dictionary.Add throws on a repeated key, so each item can appear only once
                    // in recipeItems.
                    output.Add(allItemsInInventory[index], recipe.recipeItems[i].amount);
                    itemsToReturn.Add(allItemsInInventory[index], recipe.recipeItems[i].amount);
                    itemsGathered += recipe.recipeItems[i].amount;
                }
                else
                {
                    // Slow path: matching stacks are taken one after another, each removed from
                    // the buffers so the next FindIndex finds the next stack. It stops once the
                    // running totals meet or the tries reach the number of slots.
                    var tries = 0;
                    var itemsInChest = allItemsInInventory.Count;
                    do
                    {
                        tries++;
                        index = allItemsInInventory.FindIndex(f => f == recipe.recipeItems[i].item);

                        if (index != -1)
                        {
                            if (!output.ContainsKey(allItemsInInventory[index]))
                            {
                                // The first stack taken is counted in full; it is smaller than the
                                // recipe amount, since the fast path did not apply.
                                output.Add(allItemsInInventory[index], itemAmountsInInventory[index]);
                                itemsToReturn.Add(allItemsInInventory[index], itemAmountsInInventory[index]);
                                itemsGathered += itemAmountsInInventory[index];
                                allItemsInInventory.RemoveAt(index);
                                itemAmountsInInventory.RemoveAt(index);
                                
                            }
                            else
                            {                                
                                var amount = itemAmountsInInventory[index];
                                // Capped at the recipe amount, as RecipeManager does: need 3, 1
                                // counted, a stack of 4 adds 2.
                                if (amount + output[allItemsInInventory[index]] > recipe.recipeItems[i].amount)
                                {
                                    amount = recipe.recipeItems[i].amount - output[allItemsInInventory[index]];
                                }
                                output[allItemsInInventory[index]] += amount;
                                itemsToReturn[allItemsInInventory[index]] += amount;
                                
                                itemsGathered += amount;
                                allItemsInInventory.RemoveAt(index);
                                itemAmountsInInventory.RemoveAt(index);
                            }
                        }
                    } while (itemsGathered < itemsNeeded && tries < itemsInChest);
                }
            }
        }

        return itemsToReturn;
    }

    public InventoryScript GetInventoryScript()
    {
        return inventoryScript;
    }

    public GameObject GetUI()
    {
        return ui;
    }

    /// <summary>
    /// Picks a slot for one more unit of an item. It returns the last stack of that ID with room,
    /// or -1 if there is none but an empty slot exists, or -2 if every considered slot is full.
    /// useFuelSlot limits the search to the fuel slot, and otherwise the fuel slot is skipped.
    /// </summary>
    public int getStackSlot(int ItemID, bool useFuelSlot)
    {
        var stackFound = -1;

        var emptySlot = false;

        for (var i = 0; i < inputItems.Count; i++)
        {
            if (i == machineBase.fuelSlot && !useFuelSlot)
            {
                continue;
            }

            if (i != machineBase.fuelSlot && useFuelSlot)
            {
                continue;
            }

            if (inputItems[i].item.itemID == -1)
            {
                emptySlot = true;
                continue;
            }

            if (inputItems[i].amount == -1)
            {
                emptySlot = true;
                continue;
            }

            // A stack has room while its amount is below the item's stackLimit; e.g. 63 of 64 has
            // room and 64 does not.
            if (inputItems[i].item.itemID == ItemID && inputItems[i].item.stackLimit > inputItems[i].amount)
            {
                stackFound = i;
            }
        }

        if (stackFound != -1)
        {
            return stackFound;
        }

        if (emptySlot)
        {
            return -1;
        }

        return -2;
    }

    /// <summary>
    /// Checks every slot, the fuel slot included, and returns false on the first empty slot or
    /// matching stack with room.
    /// </summary>
    public bool IsFullWithItem(int ItemID)
    {
        for (var i = 0; i < inputItems.Count; i++)
        {
            if (inputItems[i].item.itemID == -1)
            {
                return false;
            }

            if (inputItems[i] == null)
            {
                return false;
            }

            if (inputItems[i].item.itemID == ItemID && inputItems[i].item.stackLimit > inputItems[i].amount)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds a single unit from a pusher and returns false only when getStackSlot finds no room.
    /// With usefuelSlot the unit goes to the fuel slot, or is dropped in the world when that slot
    /// is taken; otherwise it goes to a stack with room or the first empty non-fuel slot.
    /// </summary>
    public virtual bool AddItem(ItemBase item, FacingDirect facingDirect, bool usefuelSlot)
    {
        var spotFound = false;
        var spot = -1;

        var pushSpaceFound = true;

        spot = getStackSlot(item.itemID, usefuelSlot);

        // Refusing here lets the caller keep the item instead of losing it.
        if (spot == -2)
        {
            return false;
        }

        if (!(spot == -1))
        {
            spotFound = true;
        }

        // A slot index means a matching stack with room was found, so one unit is added to it.
        if (spotFound)
        {
            if (inputItems[spot].item.itemID == item.itemID)
            {
                inputItems[spot].amount += 1;
            }
        }
        else if (!(spot == -1))
        {
            if (inputItems[spot].item.itemID == -1)
            {
                inputItems[spot].item = item;
                inputItems[spot].amount = 1;
            }
            else if (inputItems[spot].item.itemID == item.itemID)
            {
                inputItems[spot].amount += 1;
            }
        }
        else if (usefuelSlot)
        {
            // getStackSlot returned -1, so the fuel slot counts as empty; a placeholder ID of -1
            // takes the item directly.
            if (inputItems[machineBase.fuelSlot].item.itemID == -1)
            {
                inputItems[machineBase.fuelSlot].item = item;
                inputItems[machineBase.fuelSlot].amount = 1;
                spot = machineBase.fuelSlot;
            }
            else
            {
                // The dropped unit is already out of the machine, so the UI update below is
                // skipped while the method still returns true.
                pushSpaceFound = false;
                WorldManager.instance.SpawnDropObject(item, -1, 1, transform.position, gameObject.layer);
            }
        }
        else
        {
            // The first empty slot that is not the fuel slot gets the item reference and amount 1.
            for (var i = 0; i < inputItems.Count; i++)
            {
                if (inputItems[i].item.itemID == -1)
                {
                    if (i == machineBase.fuelSlot)
                    {
                        continue;
                    }

                    inputItems[i].item = item;
                    inputItems[i].amount = 1;
                    spot = i;
                    break;
                }
            }
        }

        // The saved entry is rewritten before the UI and the hook run, so the save always holds
        // the new unit.
        for (var i = 0; i < inputItems.Count; i++)
        {
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].itemID =
                inputItems[i].item.itemID;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].quantity =
                inputItems[i].amount;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].
                metaData = inputItems[i].metaData;
        }

        // spot is the slot that changed, so the UI adds the unit to the same index.
        if (uiOpen && pushSpaceFound)
        {
            inventoryScript.AddItem(item.itemID, spot, -1f);
        }

        CheckIfShouldProcess();

        // true also when the unit was dropped in the world, as the item has been taken either way.
        return true;
    }

    /// <summary>
    /// Same as the fuel-aware overload with usefuelSlot false: the fuel slot is never searched or
    /// filled.
    /// </summary>
    public virtual bool AddItem(ItemBase item, FacingDirect facingDirect)
    {
        var spotFound = false;
        var spot = -1;

        spot = getStackSlot(item.itemID, false);
        if (spot == -2)
        {
            return false;
        }

        if (!(spot == -1))
        {
            spotFound = true;
        }

        if (spotFound)
        {
            if (inputItems[spot].item.itemID == item.itemID)
            {
                inputItems[spot].amount += 1;
            }
        }
        else if (!(spot == -1))
        {
            if (inputItems[spot].item.itemID == -1)
            {
                inputItems[spot].item = item;
                inputItems[spot].amount = 1;
            }
            else if (inputItems[spot].item.itemID == item.itemID)
            {
                inputItems[spot].amount += 1;
            }
        }
        else
        {
            // Reached when getStackSlot returned -1; the first empty non-fuel slot takes the item.
            for (var i = 0; i < inputItems.Count; i++)
            {
                if (inputItems[i].item.itemID == -1)
                {
                    if (i == machineBase.fuelSlot)
                    {
                        continue;
                    }

                    inputItems[i].item = item;
                    inputItems[i].amount = 1;
                    spot = i;
                    break;
                }
            }
        }

        for (var i = 0; i < inputItems.Count; i++)
        {
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].itemID =
                inputItems[i].item.itemID;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].quantity =
                inputItems[i].amount;
            GameManager.instance.savedList.
                savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].
                metaData = inputItems[i].metaData;
        }

        if (uiOpen)
        {
            inventoryScript.AddItem(item.itemID, spot, -1f);
        }

        CheckIfShouldProcess();

        return true;
    }

    /// <summary>
    /// Tells each registered pusher that space may have opened.
    /// </summary>
    public void HasSpace()
    {
        foreach (var pusher in itemPushers)
        {
            pusher.SpaceAdded();
        }
    }

    /// <summary>
    /// Duplicates are ignored, so each pusher gets one SpaceAdded call per HasSpace.
    /// </summary>
    public void AddPusher(IItemPusher itemPusher)
    {
        if (itemPushers.Contains(itemPusher))
        {
            return;
        }

        itemPushers.Add(itemPusher);
    }

    public void RemovePusher(IItemPusher itemPusher)
    {
        itemPushers.Remove(itemPusher);
    }

    /// <summary>
    /// Hook for tile refresh; does nothing here and is called first by UpdateNeighbours.
    /// </summary>
    public virtual void UpdateSelf()
    {
    }

    /// <summary>
    /// Refreshes this machine, then calls UpdateSelf on each tileable neighbour that shares a tile
    /// type with it.
    /// </summary>
    public void UpdateNeighbours()
    {
        UpdateSelf();

        var neighbours = new List<GameObject>();
        
        neighbours.AddRange(WorldManager.instance.GetNeighbourObjects(transform.position, gameObject.layer));
        
        for (var i = 0; i < neighbours.Count; i++)
        {
            var tile = neighbours[i].GetComponent<ITile>();

            if (tile == null)
            {
                continue;
            }

            if (!tile.IsTileable())
            {
                continue;
            }

            foreach (var type in machineBase.tileTypes)
            {
                foreach (var neighType in tile.GetTileType())
                {
                    // A neighbour is refreshed once for every matching pair of types, so two
                    // shared types mean two UpdateSelf calls.
                    if (type == neighType)
                    {
                        tile.UpdateSelf();
                    }
                }
            }
        }
    }

    //BELOW IS ALL FOR TILE

    public List<TileType> GetTileType()
    {
        // Returns the definition's list itself, so neighbours compare against
        // machineBase.tileTypes directly.
        return machineBase.tileTypes;
    }

    /// <summary>
    /// Always false, so any UpdateNeighbours that uses this check, including this class's, skips
    /// machines as neighbours.
    /// </summary>
    public bool IsTileable()
    {
        return false;
    }
}
