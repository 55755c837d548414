/*
 * Generates power each tick while open sky lies above it and the weather manager reports day. Init
 * and InitFromFile check at once, and the "SunRise" event rechecks through CheckIfShouldProcess.
 * "SunSet" stops generation. When CanSeeSky finds a blocker, it subscribes the panel to that
 * block's removal event, so the check runs again once the block is gone.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BayatGames.SaveGameFree;
public class SolarPanel : BaseGenerator
{
    private Vector3 blockerPos;
    private int blockerLayer;
    /// <summary>
    /// Guards CheckIfShouldProcess so a repeated sunrise or block removal doesn't start generation
    /// twice; cleared only by StopGenerating.
    /// </summary>
    private bool generating;
    public override void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas)
    {
    }
    protected override void CheckIfShouldProcess()
    {
        if (generating)
            return;
        if (CanSeeSky() && WeatherManager.instance.GetIsDay())
        {
            generating = true;
            StartGenerating();
            StartTicking();
        }
    }

    protected override void UpdateUI()
    {
        
    }

    void StartGenerating()
    {
        spriteRenderer.sprite = generatorBase.altSprites[0];
    }

    void StopGenerating()
    {
        generating = false;
        spriteRenderer.sprite = generatorBase.itemSprite;
    }

    protected virtual bool CanSeeSky()
    {
        // Casts straight up from one unit above the panel, against colliders on the panel's own
        // layer only.
        RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position + new Vector3(0, 1), Vector2.up, Mathf.Infinity, 1 << gameObject.layer);

        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider != null && !hits[i].collider.isTrigger && hits[i].collider.tag != "BaseDropObject")
            {
                LightController.LightingData data;
                // A hit blocks only if it is solid, isn't tagged as a drop, and has lighting data
                // with transparency 0 at its position. Hits without lighting data are passed over.
                if (LightController.instance.lvs[gameObject.layer - (int)LayerTypes.BACK_BLOCK].TryGetValue((Vector2)hits[i].transform.position, out data) == true)
                {
                    if (data.transparency == 0)
                    {
                        blockerPos = hits[i].collider.transform.position;
                        blockerLayer = hits[i].collider.gameObject.layer;
                        EventManager.StartListening(blockerLayer.ToString() + blockerPos + "Removed", CheckIfShouldProcess);
                        return false;
                    }
                }
            }
        }
        return true;
    }

    public override void Init(GeneratorBase generatorBase, PlayerController contRef)
    {
        base.Init(generatorBase, contRef);
        EventManager.StartListening("SunSet", StopGenerating);
        EventManager.StartListening("SunRise", CheckIfShouldProcess);
        // base.Init has started ticking, so the panel generates from its first tick.
        if (CanSeeSky() && WeatherManager.instance.GetIsDay())
        {
            generating = true;
            StartGenerating();
        }
    }

    public override void InitFromFile(GeneratorBase generatorBase, PlayerController contRef)
    {
        base.InitFromFile(generatorBase, contRef);
        EventManager.StartListening("SunSet", StopGenerating);
        EventManager.StartListening("SunRise", CheckIfShouldProcess);
        if (CanSeeSky() && WeatherManager.instance.GetIsDay())
        {
            generating = true;
            StartGenerating();
        }
    }

    protected override void UpdateOnTick()
    {
        if (generating)
        {
            // Power is added only when the sum stays below the cap. With 90 stored, 10 per tick
            // and a cap of 100, the sum 100 is refused and storage stays at 90.
            if (powerStored + generatorBase.energyGeneratedPerTick < maxPowerStorage)
            {
                powerStored += generatorBase.energyGeneratedPerTick;
            }
        }
        base.UpdateOnTick();
    }
}
