/*
 * Turns recipe input items into drops over repeated interactions, mirroring its state into a
 * per-layer save map keyed by position. Init creates that save entry and InitFromFile reads it
 * back, so one of them must run before Interact. Interact starts a cycle with a recipe item, and
 * later calls add 8 to sieveAmount through SieveIncreased. At 100, EjectItem spawns the output and
 * resets the cycle. OnDisable removes the save entry, the light block and the linked original
 * block.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
public class Sieve : MonoBehaviour, IInteractable
{
    private float sieveAmount;
    private Animator animator;
    private new ParticleSystem particleSystem;
    private SpriteRenderer childSpriteRenderer;
    private bool isSieving;
    [SerializeField] private SpriteRenderer fillObjectRend;
    public ItemBase currentItem;
    public GameObject originalBlock;

    public List<MachineRecipeBase> recipes = new List<MachineRecipeBase>();
    /// <summary>
    /// Index into recipes of the cycle in progress; -1 until Interact picks one, and EjectItem
    /// indexes recipes with it.
    /// </summary>
    private int recipeNumberInUse = -1;

    public void Init(GameObject originalBlock)
    {
        this.originalBlock = originalBlock;
        // The per-layer map is picked by the layer's offset from BACK_BLOCK; later steps update
        // this entry's fields in place.
        GameManager.instance.savedList.savableBlocks.sieveDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavableSieve(sieveAmount, isSieving, -1, 0));
        animator = gameObject.GetComponent<Animator>();
        particleSystem = gameObject.GetComponent<ParticleSystem>();
        childSpriteRenderer = transform.GetChild(0).GetComponent<SpriteRenderer>();
        ParticleSystem.CollisionModule collision = particleSystem.collision;
        // Mask with only this layer's bit set, e.g. layer 9 gives 512, so particles collide only
        // with blocks on the same layer.
        collision.collidesWith = 1 << gameObject.layer;
        SetupFillObject();
    }

    public void InitFromFile(GameObject originalBlock)
    {
        this.originalBlock = originalBlock;
        animator = gameObject.GetComponent<Animator>();
        particleSystem = gameObject.GetComponent<ParticleSystem>();
        childSpriteRenderer = transform.GetChild(0).GetComponent<SpriteRenderer>();
        SavableSieve savedSieve = GameManager.instance.savedList.savableBlocks.sieveDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        sieveAmount = savedSieve.sieveAmount;
        isSieving = savedSieve.isSieving;
        currentItem = DataManager.instance.GetItemByID(savedSieve.itemID);
        recipeNumberInUse = savedSieve.currentRecipeNum;
        if (savedSieve.itemID != -1)
        {
            childSpriteRenderer.sprite = currentItem.itemSprite;
            particleSystem.GetComponent<ParticleSystemRenderer>().material.mainTexture = Utilities.GetTexture(currentItem.itemSprite);
        }
        if (sieveAmount > 0)
        {
            // Resumes at the saved progress as normalized time, e.g. sieveAmount 40 starts the
            // animation 40% through.
            animator.Play("SievingAnimation", 0, (sieveAmount / 100));
        }
        else
        {
            animator.Play("SieveEmptyAnimation");
        }
        SetupFillObject();
    }

    void SetupFillObject()
    {
        // The fill object sits on the sieve only while AddBlock registers it, so lighting records
        // it at the sieve's position. The 30 matches the value RemoveBlock gets in OnDisable.
        Vector3 savedPos = fillObjectRend.transform.position;
        fillObjectRend.transform.position = transform.position;
        // Sorts just behind its layer, e.g. layer 12 gives order -13.
        fillObjectRend.sortingOrder = ((gameObject.layer + 1) * -1);
        fillObjectRend.sortingLayerName = gameObject.GetComponent<SpriteRenderer>().sortingLayerName;
        LightController.instance.AddBlock(fillObjectRend.gameObject, ScriptableObject.CreateInstance<BlockBase>(), false, 30);
        fillObjectRend.transform.position = savedPos;
    }

    /// <summary>
    /// Returns true only on the call that starts a cycle. While a cycle runs, any item passed in
    /// adds progress, because the first comparison either matches or falls into the mismatch
    /// branch. With no cycle running, a mismatch skips straight to the next recipe.
    /// </summary>
    public bool Interact(ItemBase itemToSieve)
    {
        for (int i = 0; i < recipes.Count; i++)
        {
            for (int j = 0; j < recipes[i].recipeItems.Count; j++)
            {
                if (recipes[i].recipeItems[j].item == itemToSieve)
                {
                    // An item is adopted only when the sieve is empty; during a cycle the item and
                    // recipe index stay put.
                    if (currentItem == null || currentItem.itemID == -1)
                    {
                        currentItem = itemToSieve;
                        recipeNumberInUse = i;
                        GameManager.instance.savedList.savableBlocks.sieveDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].currentRecipeNum = recipeNumberInUse;
                        GameManager.instance.savedList.savableBlocks.sieveDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].itemID = currentItem.itemID;
                    }
                    if (sieveAmount < 100)
                    {
                        if (isSieving == false)
                        {
                            isSieving = true;
                            GameManager.instance.savedList.savableBlocks.sieveDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].isSieving = isSieving;
                            childSpriteRenderer.sprite = currentItem.itemSprite;
                            particleSystem.GetComponent<ParticleSystemRenderer>().material.mainTexture = Utilities.GetTexture(currentItem.itemSprite);
                            animator.Play("SievingAnimation", 0, (sieveAmount / 100));
                            return true;
                        }
                        else
                        {
                            // A cycle from 0 ejects on the 13th advancing call: 12 calls reach 96
                            // and the next gives 104.
                            sieveAmount += 8;
                            SieveIncreased();
                            return false;
                        }
                    }
                }
                else
                {
                    if (isSieving)
                    {
                        sieveAmount += 8;
                        SieveIncreased();
                        return false;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        // Reached when no recipe matched and no cycle is running.
        return false;
    }

    private void EjectItem()
    {
        Vector2 spawnPos = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y + 0.5f);
        // A drawn alternative drop replaces the final item; the final item drops only when none is
        // drawn.
        ItemBase altItem = RandomObjectSelector.instance.AlwaysGetRandomItemFromDropChances(recipes[recipeNumberInUse].altItems);
        if (altItem == null)
        {
            if (recipes[recipeNumberInUse].finalItem.item != null && (recipes[recipeNumberInUse].finalItem.item.itemID == 18 || recipes[recipeNumberInUse].finalItem.item.itemID == 226))
            {
                // The int Range excludes its upper bound, so an amount of 5 yields 1 to 4, and
                // likewise 1 to 3 for alternatives below.
                int itemToSpawn = UnityEngine.Random.Range(1, recipes[recipeNumberInUse].finalItem.amount);
                WorldManager.instance.SpawnDropObject(recipes[recipeNumberInUse].finalItem.item, -1, itemToSpawn, spawnPos, gameObject.layer);
            }
            else if (recipes[recipeNumberInUse].finalItem.item != null)
            {
                WorldManager.instance.SpawnDropObject(recipes[recipeNumberInUse].finalItem.item, -1, recipes[recipeNumberInUse].finalItem.amount, spawnPos, gameObject.layer);
            }
        }
        else if (altItem.itemID == 18 || altItem.itemID == 226)
        {
            int itemToSpawn = UnityEngine.Random.Range(1, 4);
            WorldManager.instance.SpawnDropObject(altItem, -1, itemToSpawn, spawnPos, gameObject.layer);
        }
        else
        {
            WorldManager.instance.SpawnDropObject(altItem, -1, 1, spawnPos, gameObject.layer);
        }
        // The saved recipe number is left as is, and the saved sieveAmount becomes 0 when
        // SieveIncreased writes it after this returns.
        animator.Play("SieveEmptyAnimation");
        sieveAmount = 0;
        isSieving = false;
        currentItem = null;
        GameManager.instance.savedList.savableBlocks.sieveDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].itemID = -1;
        GameManager.instance.savedList.savableBlocks.sieveDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].isSieving = isSieving;
    }

    private void SieveIncreased()
    {
        if (sieveAmount < 100)
        {
            animator.Play("SievingAnimation", 0, (sieveAmount / 100));
            particleSystem.Play();
        }
        else
        {
            EjectItem();
        }
        // Written after a possible ejection, so the save holds 0 rather than the overflowed value.
        GameManager.instance.savedList.savableBlocks.sieveDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].sieveAmount = sieveAmount;
    }

    void OnDisable()
    {
        if (originalBlock != null)
            Destroy(originalBlock);
        LightController.instance.RemoveBlock(transform.position, 30);
        GameManager.instance.savedList.savableBlocks.sieveDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }
}
