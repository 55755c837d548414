/*
 * Shows a storage block's charge in a pop-up panel. Interact builds the panel from the block's UI
 * prefab under the UI holder, hands the block to the player controller as its alternative
 * inventory and starts UpdateUI repeating every uiTickTime seconds until UiClosed cancels it. The
 * block holds no items, so GetInventoryScript returns null and ItemsUpdated ignores its input.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BayatGames.SaveGameFree;
using BayatGames.SaveGameFree.Types;

public class BasicBattery : ElectricalBase, IInteractable,IAltUI
{
    [SerializeField]
    protected float uiTickTime = 1;
    private Slider powerBar;
    private Text powerText;


    private GameObject ui;

    public virtual bool Interact(ItemBase item)
    {
        ui = Instantiate(electricBase.uiPrefab);
        ui.transform.SetParent(UIManager.uiHolder.transform, false);
        powerBar = ui.transform.GetChild(0).GetComponent<Slider>();
       
        // The label is child 2 of the slider and reads rounded stored power over capacity, e.g.
        // 12.6 of 100 shows 13/100BF.
        powerText = powerBar.transform.GetChild(2).GetComponent<Text>();
        powerText.text = Mathf.RoundToInt(powerStored).ToString() + "/" + maxPowerStorage.ToString()+"BF";
        powerBar.maxValue = maxPowerStorage;
        playerController.OpenAltInventory(this);
        InvokeRepeating("UpdateUI", 0, uiTickTime);
        return false;
    }
    protected virtual void UpdateUI()
    {
        powerBar.value = powerStored;
        powerText.text = Mathf.RoundToInt(powerStored).ToString() + "/" + maxPowerStorage.ToString()+"BF";
    }
    public virtual void UiClosed()
    {
        CancelInvoke("UpdateUI");
    }

    public InventoryScript GetInventoryScript()
    {
        return null;
    }

    public GameObject GetUI()
    {
        return ui;
    }

    public void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        
    }
}
