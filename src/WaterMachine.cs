/*
 * Runs a machine that uses stored water instead of power. Each recipe run deducts water. When the
 * water falls short, an accepted item in the fuel slot is used up, a different item is added in
 * its place, and 1000 units of water are added. The water level and the water at the start of a
 * run are copied into a save record for this layer and position. Init creates that record,
 * InitFromFile reads it back from a loaded save, and onDeactivate removes it. CheckIfShouldProcess
 * drives each run, UpdateUI drains the bar over the run, and OutputItems emits a random alternate
 * item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WaterMachine : InputAndOutputMachine
{
	private bool HasWater()
	{
		if (waterStored > 0f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reports the water level itself as the machine's energy.
	/// </summary>
	public float CurrentEnergy()
	{
		return waterStored;
	}

	public override void Init(MachineBase machineBase, PlayerController contRef)
	{
		WaterMachineBase machine = machineBase as WaterMachineBase;
		// extents.y is half the collider's height, so the smoke emitter sits at the top centre of
		// the machine.
		float halfHeight = base.gameObject.GetComponent<Collider2D>().bounds.extents.y;
		this.ps = VFXManager.instance.AttachParticleSystem("MachineSmoke", base.transform, new Vector2(base.transform.position.x, base.transform.position.y + halfHeight), base.gameObject.layer);
		base.Init(machineBase, contRef);
		this.maxWaterStorage = machine.maxWaterStorage;
		// The save dictionaries are indexed by the layer's offset from BACK_BLOCK and keyed by
		// world position. Every later water write in this class indexes this entry.
		GameManager.instance.savedList.savableBlocks.waterMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(base.transform.position, new SavableWateredMachine());
		this.waterUsedPerOperation = machine.waterUsedPerOperation;
	}

	public override void InitFromFile(MachineBase machineBase, PlayerController contRef)
	{
		WaterMachineBase machine = machineBase as WaterMachineBase;
		float halfHeight = base.gameObject.GetComponent<Collider2D>().bounds.extents.y;
		this.ps = VFXManager.instance.AttachParticleSystem("MachineSmoke", base.transform, new Vector2(base.transform.position.x, base.transform.position.y + halfHeight), base.gameObject.layer);
		this.maxWaterStorage = machine.maxWaterStorage;
		this.waterUsedPerOperation = machine.waterUsedPerOperation;
		// Water state comes back from the loaded save's record for this layer and position. It is
		// restored before base.InitFromFile, so the sprite check below sees the saved level.
		SavableWateredMachine savableWateredMachine = GameManager.instance.LoadGame().savableBlocks.waterMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK][base.transform.position];
		this.waterAtStartOfprocess = savableWateredMachine.waterAtStartOfprocess;
		this.waterStored = savableWateredMachine.waterStored;
		base.InitFromFile(machineBase, contRef);
		if (!this.processing && this.HasWater())
		{
			this.spriteRenderer.sprite = machineBase.altSprites[0];
		}
	}

	private void OnDisable()
	{
		// At quit, OnApplicationQuit sets shutdown before objects are disabled. The save record is
		// therefore removed only when the machine itself goes away.
		if (!this.shutdown)
		{
			this.onDeactivate();
		}
	}

	protected override void onDeactivate()
	{
		base.onDeactivate();
		GameManager.instance.savedList.savableBlocks.waterMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(base.transform.position);
	}

	private void OnApplicationQuit()
	{
		this.shutdown = true;
	}

	protected override void UpdateUI()
	{
		base.UpdateUI();
		if (this.processing && !this.processComplete)
		{
			float now = Time.time;
			// Water per second over the run. For example, starting at 1000 and deducting 200 over
			// a 10 s run gives 20/s, so after 4 s the bar shows 1000 - 4 × 20 = 920.
			float drainRate = (this.waterAtStartOfprocess - this.waterStored) / this.processLength;
			// A negative start time is shifted, together with the current time, by the same 1000
			// s. The elapsed time is the difference between the two.
			if (this.processStartTime < 0f)
			{
				float shiftedStartTime = this.processStartTime + 1000f;
				now += 1000f;
				this.liquidBar.value = this.waterAtStartOfprocess - (now - shiftedStartTime) * drainRate;
				this.liquidText.text = (this.waterAtStartOfprocess - (now - shiftedStartTime) * drainRate).ToString("0") + "/" + this.maxWaterStorage.ToString() + "MB";
				return;
			}
			this.liquidBar.value = this.waterAtStartOfprocess - (now - this.processStartTime) * drainRate;
			this.liquidText.text = (this.waterAtStartOfprocess - (now - this.processStartTime) * drainRate).ToString("0") + "/" + this.maxWaterStorage.ToString() + "MB";
			return;
		}
		else
		{
			// When idle, or once the run is complete, the bar shows the stored water directly.
			this.liquidBar.value = this.waterStored;
			this.liquidText.text = this.waterStored.ToString("0") + "/" + this.maxWaterStorage.ToString("0") + "MB";
		}
	}

	protected override bool ProcessPower(float requiredWater)
	{
		if (this.HasWater())
		{
			// When there is water but less than required, or no water at all, one accepted fuel
			// item is used to add 1000 units, and the method reports success. It returns false
			// only when no such item is in the fuel slot.
			if (this.waterStored < requiredWater)
			{
				if (this.CheckforWaterBucket())
				{
					this.waterStored += 1000f;
					GameManager.instance.savedList.savableBlocks.waterMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK][base.transform.position].waterStored = this.waterStored;
					return true;
				}
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			if (this.CheckforWaterBucket())
			{
				this.waterStored += 1000f;
				GameManager.instance.savedList.savableBlocks.waterMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK][base.transform.position].waterStored = this.waterStored;
				return true;
			}
			return false;
		}
	}

	private void TryUseBucket()
	{
		if (this.CheckforWaterBucket())
		{
			this.waterStored += 1000f;
			GameManager.instance.savedList.savableBlocks.waterMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK][base.transform.position].waterStored = this.waterStored;
		}
	}

	private bool CheckforWaterBucket()
	{
		// Either of two item IDs in the fuel slot is accepted. Each one is used up and a different
		// item is added back, depending on which ID was used. The water itself is added by the
		// callers.
		if (this.inputItems[this.machineBase.fuelSlot].item.itemID == 107 || this.inputItems[this.machineBase.fuelSlot].item.itemID == 105)
		{
			// The ID is captured before UseItem, because using the item can change what the slot
			// holds.
			int itemID = this.inputItems[this.machineBase.fuelSlot].item.itemID;
			base.UseItem(this.inputItems[this.machineBase.fuelSlot].item.itemID);
			if (itemID == 105)
			{
				base.AddItem(DataManager.instance.GetItemByID(97), FacingDirect.NULL, true);
			}
			else
			{
				base.AddItem(DataManager.instance.GetItemByID(37), FacingDirect.NULL, true);
			}
			return true;
		}
		return false;
	}

	protected override void CheckIfShouldProcess()
	{
		if (!this.processing)
		{
			this.recipe = this.DoesMachineHaveItems();
			// StopProcessing runs before the recipe check, so the sprite matches the current water
			// and the smoke stops, even when no run starts.
			this.StopProcessing();
			if (this.recipe != null)
			{
				if (!this.ProcessPower(this.waterUsedPerOperation * this.recipe.powerMultiplier))
				{
					return;
				}
				// The level before the deduction is kept, so UpdateUI can interpolate the bar down
				// from it to the new level.
				this.waterAtStartOfprocess = this.waterStored;
				this.waterStored -= this.waterUsedPerOperation * this.recipe.powerMultiplier;
				GameManager.instance.savedList.savableBlocks.waterMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK][base.transform.position].waterAtStartOfprocess = this.waterAtStartOfprocess;
				GameManager.instance.savedList.savableBlocks.waterMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK][base.transform.position].waterStored = this.waterStored;
				// processing is set before the timer is scheduled, so later calls skip straight to
				// the paused branch.
				this.processing = true;
				this.StartProcessing();
				this.processStartTime = Time.time;
				GameManager.instance.savedList.savableBlocks.baseMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK][base.transform.position].processStartTime = this.processStartTime;
				GameManager.instance.savedList.savableBlocks.baseMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK][base.transform.position].processing = true;
				// A processTime of zero falls back to baseProcessTime. Either value is scaled by
				// the recipe's timeMultiplier, for example 5 s × 2 gives ProcessMachine after 10
				// s. processLength stores that same length for the bar and the save.
				if (this.machineBase.processTime == 0f)
				{
					base.Invoke("ProcessMachine", this.baseProcessTime * this.recipe.timeMultiplier);
					this.processLength = this.baseProcessTime * this.recipe.timeMultiplier;
				}
				else
				{
					base.Invoke("ProcessMachine", this.machineBase.processTime * this.recipe.timeMultiplier);
					this.processLength = this.machineBase.processTime * this.recipe.timeMultiplier;
				}
				GameManager.instance.savedList.savableBlocks.baseMachineDictionary[base.gameObject.layer - (int)LayerTypes.BACK_BLOCK][base.transform.position].processLength = this.processLength;
				return;
			}
		}
		else if (this.processPaused)
		{
			// A paused run does not restart the timer. It rechecks power and restores the running
			// visuals.
			base.CheckPower();
			this.StartProcessing();
		}
	}

	public override bool Interact(ItemBase item)
	{
		base.Interact(item);
		// The bar is the second child of the opened UI, and its label is the bar's third child.
		// Both must be set here before UpdateUI uses them.
		this.liquidBar = this.ui.transform.GetChild(1).GetComponent<Slider>();
		this.liquidText = this.liquidBar.transform.GetChild(2).GetComponent<Text>();
		this.liquidText.text = this.waterStored.ToString() + "/" + this.maxWaterStorage.ToString() + "MB";
		this.liquidBar.maxValue = this.maxWaterStorage;
		return false;
	}

	protected override void StartProcessing()
	{
		// altSprites[1] is the running sprite, altSprites[0] is idle with water, and itemSprite is
		// idle and empty.
		this.spriteRenderer.sprite = this.machineBase.altSprites[1];
		this.ps.Play();
	}

	protected override void StopProcessing()
	{
		if (this.HasWater())
		{
			this.spriteRenderer.sprite = this.machineBase.altSprites[0];
		}
		else
		{
			this.spriteRenderer.sprite = this.machineBase.itemSprite;
		}
		this.ps.Stop();
	}

	public override void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
	{
		base.ItemsUpdated(InventoryItems, itemDatas);
		// The bucket check waits 0.5 s through Invoke, so it runs after the base class has handled
		// the inventory change.
		base.Invoke("TryUseBucket", 0.5f);
		if (!this.processing && this.HasWater())
		{
			this.spriteRenderer.sprite = this.machineBase.altSprites[0];
		}
	}

	protected override bool OutputItems()
	{
		// A pending item is kept when the output is full, so the next call retries the same item
		// instead of picking again.
		if (this.itemToBeOutput == null)
		{
			// If no alternate item is returned, the amount stays -1, both loops are skipped, and
			// the call reports success with nothing output.
			this.itemToBeOutputAmount = -1;
			ItemBase randomItem = RandomObjectSelector.instance.AlwaysGetRandomItemFromDropChances(this.recipe.altItems);
			if (randomItem != null)
			{
				this.itemToBeOutput = randomItem;
				this.itemToBeOutputAmount = 1;
			}
		}
		// Space is checked for the whole amount before anything is added, so output is all or
		// nothing.
		for (int i = 0; i < this.itemToBeOutputAmount; i++)
		{
			if (this.isOutputFull(this.itemToBeOutput.itemID))
			{
				return false;
			}
		}
		for (int j = 0; j < this.itemToBeOutputAmount; j++)
		{
			this.AddItemToOutPut(this.itemToBeOutput, -1);
			ProgressManager.instance.ItemOutput(this.itemToBeOutput);
		}
		this.itemToBeOutput = null;
		return true;
	}

	protected float maxWaterStorage;

	protected float waterStored;

	protected float waterUsedPerOperation;

	/// <summary>
	/// This is the water level when the current run began, which is the top of the bar's drain.
	/// </summary>
	protected float waterAtStartOfprocess;

	private Slider liquidBar;
	private Text liquidText;

	protected ParticleSystem ps;

	private ItemBase itemToBeOutput;

	private int itemToBeOutputAmount = -1;
}
