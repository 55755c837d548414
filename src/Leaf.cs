/*
 * Gives each tree leaf block its drop item, a decay timer and an infection that spreads between
 * leaves. The owning TreeManager attaches it through Init and later calls Decay on every leaf when
 * the tree loses its root log. A leaf becomes infected in one of three ways: through Init with
 * infected true, through Interact with item ID 33, or through a neighbour's Infect call. After
 * that, IncreaseInfection darkens the sprite through a property block each tick. SpreadInfection
 * passes the infection to at most one nearby leaf per interval. Infection and removal are both
 * reported back to the TreeManager.
 */
using UnityEngine;
using UnityEngine.UI;
using BayatGames.SaveGameFree.Types;

public class Leaf : MonoBehaviour, IInteractable
{
    public bool isInfected;
    public TreeManager treeManager;
    private float infectionAmount = 0;
    public ItemBase itemToSpawn;
    public int minDecayTime = 1;
    public int maxDecayTime = 10;
    public float infectionSpreadSpeed = 25f;
    public float infectionTickUpRate = 1f;

    SpriteRenderer spriteRend;
    MaterialPropertyBlock _propBlock;
    public bool isDecayed = false;

    public Leaf Init(TreeManager manager, ItemBase item, int minDecay, int maxDecay, bool infected)
    {
        minDecayTime = minDecay;
        maxDecayTime = maxDecay;
        itemToSpawn = item;
        treeManager = manager;
        isInfected = infected;

        if (isInfected == true)
        {
            _propBlock = new MaterialPropertyBlock();

            spriteRend = GetComponent<SpriteRenderer>();
            spriteRend.GetPropertyBlock(_propBlock);
            _propBlock.SetFloat("_FlashAmount", 0.75f);
            spriteRend.SetPropertyBlock(_propBlock);
            gameObject.name = "Infested Oak Leaf";
            // Random.Range with ints excludes the maximum, so with amount 4 the roll is 0 to 3 and
            // three of four rolls give silk; otherwise the leaf drops nothing.
            if (UnityEngine.Random.Range(0, treeManager.tree.infectedLeaf.altDropItems[0].amount) <= treeManager.tree.infectedLeaf.altDropItems[0].amount / 2)
            {
                itemToSpawn = treeManager.tree.silk;
            }
            else
            {
                itemToSpawn = null;
            }
            // The first spread runs infectionSpreadSpeed seconds after this call and then repeats
            // at that interval.
            InvokeRepeating("SpreadInfection", infectionSpreadSpeed, infectionSpreadSpeed);
        }

        return this;
    }

    public bool Interact(ItemBase item)
    {
        if (item != null && item.itemID == 33)
        {
            // Returns true only when this call starts a new infection.
            if (isInfected == false)
            {
                EventManager.TriggerEventWithStringFloat("Tracking", "Use A Silk Worm", 1);
                _propBlock = new MaterialPropertyBlock();
                spriteRend = GetComponent<SpriteRenderer>();
                isInfected = true;
                treeManager.LeafInfected(this);
                InvokeRepeating("SpreadInfection", infectionSpreadSpeed, infectionSpreadSpeed);
                InvokeRepeating("IncreaseInfection", 0, infectionTickUpRate);
                return true;
            }     
        }
        return false;
    }

    public void Decay()
    {
        // The int overload excludes the maximum, so the defaults of 1 and 10 give a delay of 1 to
        // 9 seconds.
        Invoke("StartToDecay", Random.Range(minDecayTime, maxDecayTime));
    }

    void OnDisable()
    {
        if(treeManager != null)
        {
            // Lets the TreeManager drop this leaf from its lists and from the saved tree entry.
            treeManager.LeafDestroyed(gameObject, this);
        }
        
        Destroy(this);
    }

    private void StartToDecay()
    {
        if (itemToSpawn != null)
        {
            WorldManager.instance.SpawnDropObject(itemToSpawn, -1f, 1, transform.position,gameObject.layer);
        }
        // Set before Destroy so that LeafDestroyed, reached through OnDisable, also clears this
        // leaf's world tile.
        isDecayed = true;
        Destroy(gameObject);
    }

    public bool Infect()
    {
        if (isInfected == false)
        {
            InvokeRepeating("SpreadInfection", infectionSpreadSpeed, infectionSpreadSpeed);
            InvokeRepeating("IncreaseInfection", 0, infectionTickUpRate);
            spriteRend = GetComponent<SpriteRenderer>();
            _propBlock = new MaterialPropertyBlock();
            isInfected = true;
            return true;
        }
        else
        {
            return false;
        }
    }

    public void IncreaseInfection()
    {
        infectionAmount++;
        // With infectionSpreadSpeed 25 and tick rate 1, time is 2500, so after one tick the flash
        // is 1/2500*100 = 0.04 and the tint is 0.03.
        int time = (int)(100 * infectionSpreadSpeed);
        spriteRend.GetPropertyBlock(_propBlock);
        _propBlock.SetFloat("_FlashAmount", infectionAmount / time * 100 * infectionTickUpRate);
        float tint = infectionAmount/time*75*infectionTickUpRate;
        _propBlock.SetColor("_TintColor", new Color(tint, tint, tint,1));
        spriteRend.SetPropertyBlock(_propBlock);

        // With the defaults this is reached after 25 ticks, when the flash is 1.0 and the tint is
        // 0.75.
        if (infectionAmount >= infectionSpreadSpeed)
        {
            fullyInfected();
        }
    }

    public void fullyInfected()
    {
        treeManager.LeafInfected(this);
        gameObject.name = "Infested Oak Leaf";
        if (UnityEngine.Random.Range(0, treeManager.tree.infectedLeaf.altDropItems[0].amount) <= treeManager.tree.infectedLeaf.altDropItems[0].amount / 2)
        {
            itemToSpawn = treeManager.tree.silk;
        }
        else
        {
            itemToSpawn = null;
        }
        CancelInvoke("IncreaseInfection");
    }

    void SpreadInfection()
    {
        bool found = false;
        // This runs on every spread tick, so the drop item is rolled again each time.
        fullyInfected();
        
        // Infect returns false for leaves that are already infected, so the loop stops at the
        // first leaf it newly infects within radius 1.
        Collider2D[] objsInTile = Physics2D.OverlapCircleAll(transform.position, 1);
        if (objsInTile.Length > 1)
        {
            for (int i = 0; i < objsInTile.Length; i++)
            {
                if (objsInTile[i].transform.GetComponent<Leaf>())
                {
                    if (objsInTile[i].transform.GetComponent<Leaf>().Infect())
                    {
                        found = true;
                        break;
                    }
                }             
            }
        }

        // When no neighbour could be infected, the repeating spread stops for good.
        if (found == false)
        {
            CancelInvoke("SpreadInfection");
        }
    }
}
