/*
 * Each interaction adds energyGeneratedPerTick to storage, calls StartTicking and alternates
 * between two sprites to show the crank turning, then runs the base interaction. Item updates,
 * processing checks and UI refreshes are overridden to do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandCrankedGenerator :BaseGenerator
{
    private bool leftCrank=true;
    

    public override bool Interact(ItemBase item)
    {
        powerStored += generatorBase.energyGeneratedPerTick;
        StartTicking();
        if (leftCrank)
        {
            leftCrank = false;
            spriteRenderer.sprite = generatorBase.altSprites[0];
        }
        else
        {
            leftCrank = true;
            spriteRenderer.sprite = generatorBase.itemSprite;
        }
        return base.Interact(item);
    }

    public override void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
        //Does nothing
    }

    protected override void CheckIfShouldProcess()
    {
        //does nothing
    }

    protected override void UpdateUI()
    {
        //does nothing
    }
}
