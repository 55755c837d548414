/*
 * Opens an inventory panel for this object: each Interact instantiates binBase.uiPrefab under
 * UIManager.uiHolder, connects its InventoryScript to this object and the player, and passes
 * itself to playerController.OpenAltInventory. Every later item update is answered by calling
 * ClearInventorys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Bin : MonoBehaviour, IInteractable, IAltUI
{
    private PlayerController playerController;
    private BinBase binBase;
    private InventoryScript inventoryScript;
    private GameObject ui;

    virtual public void Init(BinBase binBase, PlayerController contRef)
    {
        this.playerController = contRef;
        this.binBase = binBase;
    }

    public InventoryScript GetInventoryScript()
    {
        return inventoryScript;
    }

    public GameObject GetUI()
    {
        return ui;
    }

    public bool Interact(ItemBase item)
    {
        // Init must run first. GetUI and GetInventoryScript return null until the first call here.
        ui = Instantiate(binBase.uiPrefab);
        ui.transform.SetParent(UIManager.uiHolder.transform, false);
        inventoryScript = ui.GetComponent<InventoryScript>();
        inventoryScript.SetupMachineInv(this, playerController);

        playerController.OpenAltInventory(this);

        return false;
    }

    public void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        inventoryScript.ClearInventorys();
    }

    public virtual void UiClosed()
    {

    }
}
