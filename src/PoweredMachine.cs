/*
 * Stores energy up to maxPowerStorage and pays for each run up front. CheckIfShouldProcess asks
 * DoesMachineHaveItems for a recipe, checks power through ProcessPower, deducts the scaled cost
 * and schedules ProcessMachine after the scaled process time. AddEnergy reports how much it
 * accepted and reruns that check, so charging can start an idle machine. Stored power,
 * start-of-run power and run timing are mirrored into GameManager's saved dictionaries, keyed by
 * layer offset and position, and UpdateUI animates the power bar as a linear drain over the run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PoweredMachine : InputAndOutputMachine, IElectrical
{
    protected float maxPowerStorage;
    protected float powerStored;
    protected float powerUsedPerOperation;
    /// <summary>
    /// Energy held just before the current run's cost was taken. UpdateUI interpolates between it
    /// and powerStored.
    /// </summary>
    protected float powerAtStartOfprocess;

    private Slider powerBar;
    private Text powerText;
    protected ParticleSystem ps;

    /// <summary>
    /// Add power to machines power storage
    /// </summary>
    public float AddEnergy(float availableEnergy)
    {
        // Accepts the lesser of free capacity and availableEnergy, and returns that amount.
        // Example: capacity 100, stored 70 and 50 offered accepts 30. A full store returns 0
        // without rechecking processing.
        float energyToReturn = 0;
        if(powerStored >= maxPowerStorage)
        {
            return 0;
        }

        energyToReturn = maxPowerStorage - powerStored;

        if(energyToReturn > availableEnergy)
        {
            energyToReturn = availableEnergy;
        }

        powerStored += energyToReturn;
        GameManager.instance.savedList.savableBlocks.poweredMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].powerStored = powerStored;

        // Every accepted amount retriggers CheckIfShouldProcess, so a machine waiting on power
        // starts as soon as it has enough.
        CheckIfShouldProcess();

        return energyToReturn;
    }

    /// <summary>
    /// Check if machine has power in storage
    /// </summary>
    private bool HasPower()
    {
        if (powerStored > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Get the amount of power stored in the machine
    /// </summary>
    public float CurrentEnergy()
    {
        return powerStored;
    }

    /// <summary>
    /// Setup the machine
    /// </summary>
    override public void Init(MachineBase machineBase, PlayerController contRef)
    {
        //create a smoke effect
        float halfHeight = gameObject.GetComponent<Collider2D>().bounds.extents.y;
        // The smoke sits at the top edge of the collider: centre y plus half the collider's
        // height.
        ps = VFXManager.instance.AttachParticleSystem("MachineSmoke", transform, new Vector2(transform.position.x, transform.position.y + halfHeight), gameObject.layer);

        base.Init(machineBase, contRef);
        maxPowerStorage = machineBase.maxPowerStorage;
        // A fresh save entry is added for this position, while InitFromFile reads an existing one
        // from LoadGame instead.
        GameManager.instance.savedList.savableBlocks.poweredMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavablePoweredMachine());
        powerUsedPerOperation = machineBase.powerUsedPerOperation;
    }

    override public void InitFromFile(MachineBase machineBase, PlayerController contRef)
    {
        //create a smoke effect
        float halfHeight = gameObject.GetComponent<Collider2D>().bounds.extents.y;
        ps = VFXManager.instance.AttachParticleSystem("MachineSmoke", transform, new Vector2(transform.position.x, transform.position.y + halfHeight), gameObject.layer);

        maxPowerStorage = machineBase.maxPowerStorage;
        powerUsedPerOperation = machineBase.powerUsedPerOperation;

        // Saved power is restored before base.InitFromFile runs.
        SavablePoweredMachine savablePoweredMachine = GameManager.instance.LoadGame().savableBlocks.poweredMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        powerAtStartOfprocess = savablePoweredMachine.powerAtStartOfprocess;
        powerStored = savablePoweredMachine.powerStored;

        base.InitFromFile(machineBase, contRef);
    }

    /// <summary>
    /// This explicit implementation is reachable only through an IElectrical reference.
    /// </summary>
    bool IElectrical.IsFull()
    {
        if(powerStored >= maxPowerStorage)
        {
            return true;
        }
        return false;
    }

    private void OnDisable()
    {
        if(!shutdown)
            onDeactivate();
    }

    protected override void onDeactivate()
    {
        base.onDeactivate();
        GameManager.instance.savedList.savableBlocks.poweredMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }

    private void OnApplicationQuit()
    {
        // Unity calls OnApplicationQuit before objects are disabled on exit, so OnDisable then
        // skips onDeactivate and the saved entries stay.
        shutdown = true;
    }

    override protected void UpdateUI()
    {
        base.UpdateUI();
        if (processing && !processComplete)
        {
            float now = Time.time;
            // drainRate spreads the energy taken for this run over processLength. Example: 100 at
            // start, 80 now and a length of 4 give 5 per second, so 2 seconds in the bar shows 90.
            float drainRate = (powerAtStartOfprocess - powerStored) / processLength;
            if(processStartTime < 0)
            {
                float shiftedStartTime = processStartTime + 1000;
                now += 1000;
                powerBar.value = powerAtStartOfprocess - ((now - shiftedStartTime) * drainRate);
                powerText.text = (powerAtStartOfprocess - ((now - shiftedStartTime) * drainRate)).ToString("0") + "/" + maxPowerStorage.ToString() + "BF";
            }
            else
            {
                powerBar.value = powerAtStartOfprocess - ((now - processStartTime) * drainRate);
                powerText.text = (powerAtStartOfprocess - ((now - processStartTime) * drainRate)).ToString("0") + "/" + maxPowerStorage.ToString() + "BF";
            }
        }
        else
        {
            powerBar.value = powerStored;
            powerText.text = powerStored.ToString("0") + "/" + maxPowerStorage.ToString("0") + "BF";
        }
    }

    override protected bool ProcessPower(float requiredPower)
    {
        // Returns true only when something is stored and it covers requiredPower, so even a zero
        // cost fails with an empty store.
        if(HasPower())
        {
            if(powerStored < requiredPower)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    override protected void CheckIfShouldProcess()
    {
        if (!processing)
        {
            // StopProcessing runs on every idle check, resetting the sprite and stopping the smoke
            // before a possible new run.
            recipe = DoesMachineHaveItems();

            StopProcessing();

            if (recipe != null)
            {
                // Cost and time scale with the recipe. Example: 10 per operation with
                // powerMultiplier 1.5 deducts 15, and processTime 4 with timeMultiplier 0.5
                // schedules ProcessMachine after 2 seconds. A processTime of 0 uses
                // baseProcessTime instead.
                if(!ProcessPower(powerUsedPerOperation * recipe.powerMultiplier))
                {
                    return;
                }

                powerAtStartOfprocess = powerStored;
                powerStored -= powerUsedPerOperation * recipe.powerMultiplier;

                GameManager.instance.savedList.savableBlocks.poweredMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].powerAtStartOfprocess = powerAtStartOfprocess;
                GameManager.instance.savedList.savableBlocks.poweredMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].powerStored = powerStored;

                processing = true;

                StartProcessing();

                processStartTime = Time.time;
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processStartTime = processStartTime;
                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processing = true;

                if (machineBase.processTime == 0)
                {
                    Invoke("ProcessMachine", baseProcessTime * recipe.timeMultiplier);
                    processLength = baseProcessTime * recipe.timeMultiplier;
                }
                else
                {
                    Invoke("ProcessMachine", machineBase.processTime * recipe.timeMultiplier);
                    processLength = machineBase.processTime * recipe.timeMultiplier;
                }

                GameManager.instance.savedList.savableBlocks.baseMachineDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].processLength = processLength;
            }
        }
        else if (processPaused)
        {
            // A paused run rechecks power and restores the running sprite and smoke.
            CheckPower();
            StartProcessing();
        }
    }

    override public bool Interact(ItemBase item)
    {
        base.Interact(item);
        // base.Interact creates ui, so it must run first. The slider is ui's second child and the
        // text is the slider's third child, so the prefab's hierarchy order matters.
        powerBar = ui.transform.GetChild(1).GetComponent<Slider>();
        powerText = powerBar.transform.GetChild(2).GetComponent<Text>();

        powerText.text = powerStored.ToString() + "/" + maxPowerStorage.ToString() + "BF";
        powerBar.maxValue = maxPowerStorage;

        return false;
    }

    override protected void StartProcessing()
    {
        spriteRenderer.sprite = machineBase.altSprites[0];
        ps.Play();
    }

    override protected void StopProcessing()
    {
        spriteRenderer.sprite = machineBase.itemSprite;
        ps.Stop();
    }

    public int GetPriority()
    {
        return 5;
    }
}
