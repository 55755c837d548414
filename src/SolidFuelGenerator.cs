/*
 * Burns fuel from the first input slot and adds power each tick while fuel burns. Items arrive
 * through AddItem from pushers or through ItemsUpdated from the open inventory UI. Either path
 * writes every slot into the per-layer save entry and calls CheckIfShouldProcess, which consumes
 * one unit from slot 0 and schedules FuelBurnedUp for its burn time. FuelBurnedUp checks again, so
 * fuel burns unit after unit. Burn start, length and state are saved so InitFromFile can resume a
 * burn with the time left at save.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BayatGames.SaveGameFree;
public class SolidFuelGenerator : BaseGenerator, IItemInput
{
    /// <summary>
    /// One entry per input slot. An empty slot holds a fresh ItemBase whose itemID is set to -1,
    /// and Init starts each amount at -1.
    /// </summary>
    protected List<ItemAndAmount> inputItems = new List<ItemAndAmount>();
    protected bool fuelBurning;
    /// <summary>
    /// Time.time when the burn began. After a load it is rebased so Time.time minus it equals the
    /// time already burned, and it can be negative.
    /// </summary>
    protected float burnStartTime;
    protected float burnLength;
    Slider powerBar;
    Text powerText;
    protected SavableSolidFuelGen savableSolidFuelGen;
    Animator burnAnimator;
    protected MachineRecipeBase recipe;
    private List<IItemPusher> itemPushers = new List<IItemPusher>();

    public InventoryScript inventoryScript;

    private new ParticleSystem particleSystem;

    public override void Init(GeneratorBase generatorBase, PlayerController contRef)
    {
        float height = gameObject.GetComponent<Collider2D>().bounds.extents.y;
        // Smoke is placed at the transform's y plus the collider's half height.
        particleSystem = VFXManager.instance.AttachParticleSystem("MachineSmoke", transform, new Vector2(transform.position.x, transform.position.y + height), gameObject.layer);
       
        base.Init(generatorBase, contRef);
        // The save entry is built from inputsAmount, the same count as the local slots, and later
        // writes pair them index by index.
        GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableSolidFuelGen(generatorBase.inputsAmount));
        for (int i = 0; i < generatorBase.inputsAmount; i++)
        {
            inputItems.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1));
            inputItems[i].item.itemID = -1;
        }  
    }

    public bool isBurning()
    {
        return fuelBurning;
    }

    public override void InitFromFile(GeneratorBase generatorBase, PlayerController contRef)
    {
        base.InitFromFile(generatorBase, contRef);
        savableSolidFuelGen = GameManager.instance.LoadGame().savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        fuelBurning = savableSolidFuelGen.fuelBurning;
        burnLength = savableSolidFuelGen.burnLength;
        burnStartTime = savableSolidFuelGen.burnStartTime;
        float height = gameObject.GetComponent<Collider2D>().bounds.extents.y;
        particleSystem = VFXManager.instance.AttachParticleSystem("MachineSmoke", transform, new Vector2(transform.position.x, transform.position.y + height), gameObject.layer);

        for (int i = 0; i < savableSolidFuelGen.inputItems.Count; i++)
        {
            if (savableSolidFuelGen.inputItems[i].itemID != -1)
            {
                inputItems.Add(new ItemAndAmount(DataManager.instance.GetItemByID(savableSolidFuelGen.inputItems[i].itemID), savableSolidFuelGen.inputItems[i].quantity, savableSolidFuelGen.inputItems[i].metaData));
            }
            else
            {
                inputItems.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1));
                inputItems[i].item.itemID = -1;
            }
        }
        if (fuelBurning)
        {
            // Reduces to burnStartTime + burnLength - saveTime, the burn left at save: start 100,
            // length 30, saved at 110 gives 20.
            float newBurnLength = burnStartTime + burnLength - (burnStartTime + (GameManager.instance.savedList.saveTime - burnStartTime));
            EventManager.TriggerEvent(gameObject.layer.ToString() + transform.position + "Burning");
            Invoke("FuelBurnedUp", newBurnLength);
            // Keeps the elapsed part on this session's clock. With 20 of 30 left and Time.time 3,
            // the start becomes -7, which UpdateUI's negative branch handles.
            burnStartTime = Time.time - (burnLength - newBurnLength);
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].burnStartTime = burnStartTime;
            StartBurning();
        }
    }

    protected override void UpdateUI()
    {
        if (fuelBurning)
        {
            float currentTime = Time.time;
            float startTime = burnStartTime;
            // The animation position works out to elapsed/burnLength times uiTickTime, with the
            // divisor truncated to an int first. E.g. 10 s into a 20 s burn with uiTickTime 0.5
            // gives 10/2000*100*0.5 = 0.25.
            int multiplier = (int)(100f * burnLength);
            if (startTime < 0)
            {
                startTime += 1000;
                currentTime += 1000;
                burnAnimator.Play("FireBurn", 0, ((currentTime - startTime) / multiplier) * 100 * uiTickTime);

            }
            else
            {
                burnAnimator.Play("FireBurn", 0, ((currentTime - burnStartTime) / multiplier) * 100 * uiTickTime);
            }
        }
        else
        {
            // With no fuel burning, the fire animation is held at its end.
            burnAnimator.Play("FireBurn", 0, 1);
        }
        powerBar.value = powerStored;
        powerText.text = powerStored.ToString("0") + "/" + maxPowerStorage.ToString("0") + "BF";
    }

    public override bool Interact(ItemBase item)
    {
        // A new UI is instantiated on each call, and its parts are found by child index: slider at
        // 0, fire animator at 1, text at 2 under the slider.
        ui = Instantiate(generatorBase.uiPrefab);
        ui.transform.SetParent(UIManager.uiHolder.transform, false);
        burnAnimator = ui.transform.GetChild(1).GetComponent<Animator>();
        powerBar = ui.transform.GetChild(0).GetComponent<Slider>();
        powerText = powerBar.transform.GetChild(2).GetComponent<Text>();
        powerText.text = powerStored.ToString() + "/" + maxPowerStorage.ToString() + "BF";
        powerBar.maxValue = maxPowerStorage;
        inventoryScript = ui.GetComponent<InventoryScript>();
        inventoryScript.SetupMachineInv(this, playerController);
        for (int i = 0; i < inputItems.Count; i++)
        {
            if (inputItems[i].item.itemID != -1)
            {
                // The UI is filled one unit at a time, so a slot of 12 makes 12 AddItem calls for
                // that slot index.
                for (int j = 0; j < inputItems[i].amount; j++)
                {
                    inventoryScript.AddItem(inputItems[i].item.itemID, i, inputItems[i].metaData);
                }
            }
        }
        uiOpen = true;
        InvokeRepeating("UpdateUI", 0f, uiTickTime);
        playerController.OpenAltInventory(this);
        return false;
    }

    void StartBurning()
    {
        spriteRenderer.sprite = generatorBase.altSprites[0];
        particleSystem.Play();
    }

    void StopBurning()
    {
        spriteRenderer.sprite = generatorBase.itemSprite;
        particleSystem.Stop();
    }

    /// <summary>
    /// Copies the UI slots in by index, so both lists need at least as many entries as inputItems.
    /// A null ItemData marks a slot empty with amount and metadata -1. After saving, a burn may
    /// start and pushers are told there is space.
    /// </summary>
    public override void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        for (int i = 0; i < inputItems.Count; i++)
        {
            inputItems[i].item = InventoryItems[i];
            if (itemDatas[i] == null)
            {
                inputItems[i].amount = -1;
                inputItems[i].metaData = -1;
            }
            else
            {
                inputItems[i].amount = itemDatas[i].Amount;
                inputItems[i].metaData = itemDatas[i].metaData;
            }
        }
        for (int i = 0; i < inputItems.Count; i++)
        {
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].itemID = inputItems[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].quantity = inputItems[i].amount;
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].metaData = inputItems[i].metaData;
        }
        CheckIfShouldProcess();
        HasSpace();
    }

    protected override void CheckIfShouldProcess()
    {
        if (fuelBurning)
            return;
        // Only slot 0 is treated as fuel; without a positive burn time there, "StoppedBurning" is
        // raised and the visuals stop.
        if (inputItems[0].item.burnTime > 0)
        {
            // Burn time is read before UseItem, which swaps slot 0 for a placeholder when its last
            // unit goes.
            Invoke("FuelBurnedUp", inputItems[0].item.burnTime);
            EventManager.TriggerEvent(gameObject.layer.ToString() + transform.position + "Burning");
            burnLength = inputItems[0].item.burnTime;
            UseItem(inputItems[0].item.itemID);            
            burnStartTime = Time.time;
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].burnStartTime = burnStartTime;
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].burnLength = burnLength;
            fuelBurning = true;
            StartBurning();
            // Ticking lets UpdateOnTick add power while fuelBurning stays true.
            StartTicking();
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].fuelBurning = fuelBurning;
        }
        else
        {
            EventManager.TriggerEvent(gameObject.layer.ToString() + transform.position + "StoppedBurning");
            StopBurning();
            return;
        }
    }

    void FuelBurnedUp()
    {
        fuelBurning = false;
        GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].fuelBurning = fuelBurning;
        StopBurning();
        // Rechecking at once makes each finished burn start the next while slot 0 still holds
        // fuel.
        CheckIfShouldProcess();
    }

    /// <summary>
    /// Takes one unit from the first slot with this id and mirrors it into the open UI. Removing
    /// the last unit swaps in a placeholder with id -1 and leaves the amount at 1. An id of -1
    /// skips removal, but the save write and pusher notice still run.
    /// </summary>
    public void UseItem(int itemNumber)
    {
        if (itemNumber != -1)
        {
            if (uiOpen)
            {
                inventoryScript.UseItem(itemNumber);
            }
            for (int i = 0; i < inputItems.Count; i++)
            {
                if (inputItems[i].item.itemID == itemNumber)
                {
                    if (inputItems[i].amount == 1)
                    {
                        inputItems[i].item = ScriptableObject.CreateInstance<ItemBase>();
                        inputItems[i].item.itemID = -1;
                    }
                    else
                    {
                        inputItems[i].amount -= 1;
                    }
                    break;
                }
            }
        }
        for (int i = 0; i < inputItems.Count; i++)
        {
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].itemID = inputItems[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].quantity = inputItems[i].amount;
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].metaData = inputItems[i].metaData;
        }
        HasSpace();
    }

    /// <summary>
    /// Slot contents are dropped at the generator's position before its save entry is removed.
    /// </summary>
    protected override void onDeactivate()
    {
        base.onDeactivate();
        for (int i = 0; i < inputItems.Count; i++)
        {
            if (inputItems[i].item.itemID != -1)
            {
                WorldManager.instance.SpawnDropObject(inputItems[i].item, inputItems[i].metaData, inputItems[i].amount, transform.position, gameObject.layer);
            }
        }
        GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }

    void OnDisable()
    {
        // Skipped at quit, so shutting down neither drops items nor deletes save data; any other
        // disable tears down and removes this component.
        if (!shutdown)
        {
            onDeactivate();
            Destroy(this);
        }
    }

    bool shutdown = false;
    void OnApplicationQuit()
    {
        shutdown = true;
    }

    protected override void UpdateOnTick()
    {
        if (fuelBurning)
        {
            // With 95 stored, 5 per tick and a cap of 100, the sum 100 is not below the cap, so
            // nothing is added.
            if (powerStored + generatorBase.energyGeneratedPerTick < maxPowerStorage)
            {
                powerStored += generatorBase.energyGeneratedPerTick;
            }
        }
        base.UpdateOnTick();
    }

    public override InventoryScript GetInventoryScript()
    {
        return inventoryScript;
    }

    public override GameObject GetUI()
    {
        return (ui);
    }

    /// <summary>
    /// Returns the last slot holding this id with room under its stack limit. Otherwise it returns
    /// -1 if any slot is empty (id -1 or amount -1), and -2 if all are full. E.g. [coal 64 of 64,
    /// empty] gives -1, and [coal 10, coal 5] gives 1.
    /// </summary>
    public int getStackSlot(int ItemID)
    {
        int itemStackSlot = -1;
        bool hasEmpty = false;
        for (int i = 0; i < inputItems.Count; i++)
        {
            if (inputItems[i].item.itemID == -1)
            {
                hasEmpty = true;
            }
            else if (inputItems[i].amount == -1)
            {
                hasEmpty = true;
            }
            else if (inputItems[i].item.itemID == ItemID)
            {
                if (inputItems[i].item.stackLimit > inputItems[i].amount)
                {
                    itemStackSlot = i;
                }
            }
        }
        if (itemStackSlot != -1)
        {
            return itemStackSlot;
        }
        if (hasEmpty)
        {
            return -1;
        }
        return -2;
    }

    /// <summary>
    /// False as soon as a slot has id -1 or a slot with this id has room; true otherwise.
    /// </summary>
    public bool IsFullWithItem(int ItemID)
    {
        for (int i = 0; i < inputItems.Count; i++)
        {
            if (inputItems[i].item.itemID == -1)
            {
                return false;
            }
            if (inputItems[i] == null)
            {
                return false;
            }

            else if (inputItems[i].item.itemID == ItemID)
            {
                if (inputItems[i].item.stackLimit > inputItems[i].amount)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Takes one unit. A result of -2 from getStackSlot rejects it, and a slot index adds 1 to that
    /// stack. A result of -1 puts the item in the first slot whose id is -1, with amount 1 and
    /// metadata -1.
    /// </summary>
    public virtual bool AddItem(ItemBase item, FacingDirect facingDirect)
    {
        bool hasExistingItem = false;
        int stackPosition = -1;
        stackPosition = getStackSlot(item.itemID);
        if (stackPosition == -2)
        {
            return false;
        }
        else if (stackPosition != -1)
        {
            hasExistingItem = true;
        }

        if (hasExistingItem)
        {
            if (inputItems[stackPosition].item.itemID == item.itemID)
            {
                inputItems[stackPosition].amount += 1;
            }
        }
        else
        {
            if (stackPosition != -1)
            {
                if (inputItems[stackPosition].item.itemID == -1)
                {
                    inputItems[stackPosition].item = item;
                    inputItems[stackPosition].amount = 1;
                }
                else if (inputItems[stackPosition].item.itemID == item.itemID)
                {
                    inputItems[stackPosition].amount += 1;
                }
            }
            else
            {
                for (int i = 0; i < inputItems.Count; i++)
                {
                    if (inputItems[i].item.itemID == -1)
                    {
                        inputItems[i].item = item;
                        inputItems[i].amount = 1;
                        inputItems[i].metaData = -1;
                        stackPosition = i;
                        break;
                    }
                }
            }
        }

        for (int i = 0; i < inputItems.Count; i++)
        {
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].itemID = inputItems[i].item.itemID;
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].quantity = inputItems[i].amount;
            GameManager.instance.savedList.savableBlocks.saveableSolidFuelGenDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].inputItems[i].metaData = inputItems[i].metaData;
        }

        // Mirrored before the burn check, so a UseItem triggered by the check removes the unit
        // from a UI that already holds it.
        if (uiOpen)
        {
            inventoryScript.AddItem(item.itemID, stackPosition, -1);
        }

        // Adding to slot 0 of an idle generator starts a burn at once, consuming the unit just
        // added if it has a burn time.
        CheckIfShouldProcess();
        return true;
    }

    /// <summary>
    /// Notifies every registered pusher with no check of its own; callers invoke it after slots
    /// change.
    /// </summary>
    public void HasSpace()
    {
        foreach (IItemPusher itemPusher in itemPushers)
        {
            itemPusher.SpaceAdded();
        }
    }

    public void AddPusher(IItemPusher itemPusher)
    {
        // A pusher is registered once however often it calls AddPusher.
        if (!itemPushers.Contains(itemPusher))
        {
            itemPushers.Add(itemPusher);
        }
    }

    public void RemovePusher(IItemPusher itemPusher)
    {
        itemPushers.Remove(itemPusher);
    }
}
