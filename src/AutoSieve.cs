/*
 * A powered sieve that rolls its output from the recipe's drop chances and shows a particle effect
 * while running. Init and InitFromFile each replace any existing particle system with a new one.
 * StartProcessing textures the effect with the first input's sprite. OutputItems keeps a rolled
 * result pending until the output has room for all of it.
 */
using UnityEngine;

[System.Serializable]
public class AutoSieve : PoweredMachine
{
    private ItemBase itemToBeOutput = null;
    private int itemToBeOutputAmount = -1;

    public override void Init(MachineBase machineBase, PlayerController contRef)
    {
        base.Init(machineBase, contRef);
        // Destroying the old system first keeps a repeated init from leaving a second effect
        // attached.
        if (ps != null)
            Destroy(ps.gameObject);

        ps = VFXManager.instance.AttachParticleSystem("ElectricSieve", transform, new Vector2(transform.position.x, transform.position.y), gameObject.layer);
    }
    public override void InitFromFile(MachineBase machineBase, PlayerController contRef)
    {
        base.InitFromFile(machineBase, contRef);
        if (ps != null)
            Destroy(ps.gameObject);

        ps = VFXManager.instance.AttachParticleSystem("ElectricSieve", transform, new Vector2(transform.position.x, transform.position.y), gameObject.layer);
    }

    protected override bool OutputItems()
    {
        if (itemToBeOutput == null)
        {
            itemToBeOutputAmount = -1;
            ItemBase randomItem = RandomObjectSelector.instance.AlwaysGetRandomItemFromDropChances(recipe.altItems);
            if (randomItem == null)
            {
                if (recipe.finalItem.item.itemID == 18 || recipe.finalItem.item.itemID == 226)
                {
                    // Integer Random.Range excludes its upper bound, so an amount of 5 yields 1 to
                    // 4.
                    int dustAmount = Random.Range(1, recipe.finalItem.amount);
                    itemToBeOutput = recipe.finalItem.item;
                    itemToBeOutputAmount = dustAmount;
                }
                else if (recipe.finalItem.item != null)
                {
                    itemToBeOutput = recipe.finalItem.item;
                    itemToBeOutputAmount = recipe.finalItem.amount;
                }
            }
            else
            {
                itemToBeOutput = randomItem;

                if (randomItem.itemID == 18 || randomItem.itemID == 226)
                {
                    // Yields 1 to 3, since the integer upper bound is exclusive.
                    int dustAmount = Random.Range(1, 4);
                    itemToBeOutputAmount = dustAmount;
                }
                else
                {
                    itemToBeOutputAmount = 1;
                }
            }
        }

        for (int i = 0; i < itemToBeOutputAmount; i++)
        {
            // Returning false leaves itemToBeOutput set, so the next call retries the same roll
            // instead of rolling again.
            if (isOutputFull(itemToBeOutput.itemID, i + 1))
                return false;
        }

        for (int i = 0; i < itemToBeOutputAmount; i++)
        {
            // Items are added one at a time, matching the per-count room check above.
            AddItemToOutPut(itemToBeOutput, -1);
        }
        itemToBeOutput = null;
        return true;
    }

    protected override void StartProcessing()
    {
        ps.GetComponent<ParticleSystemRenderer>().material.mainTexture = Utilities.GetTexture(recipe.recipeItems[0].item.itemSprite);
        ps.Play();
    }

    protected override void StopProcessing()
    {
        ps.Stop();
    }
}
