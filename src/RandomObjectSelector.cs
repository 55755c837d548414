using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Weighted drop picker. Each entry's weight becomes 1/(amount * (1 - modifier)); a random number
/// in [0,1) walks the running sum, heaviest entry first.
/// </summary>
public class RandomObjectSelector : MonoBehaviour
{
    Dictionary<GameObject, double> randomObjectList = new Dictionary<GameObject, double>();
    Dictionary<ItemBase, double> randomItemList = new Dictionary<ItemBase, double>();
    System.Random random = new System.Random();

    public static RandomObjectSelector instance;

    private void Awake()
    {
        instance = this;
    }

    private GameObject GetObject()
    {
        double currentHighestValue = 0;
        // If the weights sum to less than the roll, no entry is hit and null is returned.
        double value = random.NextDouble();
        foreach (var x in randomObjectList)
        {
            currentHighestValue += x.Value;
            if (currentHighestValue >= value)
            {
                return x.Key;
            }
            else
                continue;
        }
        return null;
    }

    GameObject nullObject;

    //this is the public one to call
    public GameObject GetRandomObjectFromDropChances(List<ObjectAndAmount> ObjectList, float modifier)
    {
        randomObjectList.Clear();

        // The filler object from the previous call is destroyed before a new one is made.
        Destroy(nullObject);

        foreach (var x in ObjectList)
        {
            // Example: amount 4 with modifier 0.5 gives 2, so the chance is 1/2. A modifier of 1
            // gives a zero amount and an infinite weight. Zero amounts are skipped, as for items.
            if (x.amount != 0)
                AddObject(x.obj, x.amount * (1.0f - modifier)); //the higher the source, the lower the number for the random selection
        }                                                   //the battle amulet ring modifier being applied here
        nullObject = new GameObject();
        nullObject.name = "NULL";
        // The filler "NULL" entry gets the weight left after the real entries: with 0.3 used, it
        // gets 0.7, so the weights add to 1.
        AddObject(nullObject, 1 / (1 - (randomObjectList.Values.Sum())));

        // https://stackoverflow.com/questions/289/how-do-you-sort-a-dictionary-by-value

        randomObjectList = randomObjectList.OrderByDescending(x => x.Value)
                                            .ToDictionary(x => x.Key, x => x.Value);

        return GetObject();
    }

    private void AddObject(GameObject obj, double Value)
    {
        randomObjectList.Add(obj, 1/Value);
    }


    private ItemBase GetItem()
    {
        double currentHighestValue = 0;
        double value = random.NextDouble();
        foreach (var x in randomItemList)
        {
            currentHighestValue += x.Value;
            if (currentHighestValue >= value)
            {
                return x.Key;
            }
            else
                continue;
        }
        return null;
    }

    ItemBase NullItem;

    //this is the public one to call
    public ItemBase GetRandomItemFromDropChances(List<ItemAndAmount> itemList, float modifier)
    {
        randomItemList.Clear();

        foreach (var x in itemList)
        {
            // Zero amounts are skipped because 1/0 would give an infinite weight.
            if (x.amount != 0)
                AddItem(x.item, x.amount * (1.0f - modifier)); //the higher the source, the lower the number for the random selection
        }                                                  //battle amulet being applied here
        //-1 is the item id of a `null` item
        // The filler item from the previous call is destroyed before a new one is made.
        Destroy(NullItem);
        NullItem = ScriptableObject.CreateInstance<ItemBase>();
        NullItem.itemID = -1;
        // The leftover weight goes to an id -1 item, so a roll that hits it means nothing dropped.
        AddItem(NullItem, 1 / (1 - (randomItemList.Values.Sum())));

        // https://stackoverflow.com/questions/289/how-do-you-sort-a-dictionary-by-value

        randomItemList = randomItemList.OrderByDescending(x => x.Value)
                                            .ToDictionary(x => x.Key, x => x.Value);

        return GetItem();
    }

    //this is used when you have an item and now want to get an output from it
    //basically just doesn't ever return a null item, it goes for the highest chance if nothing hits the roll
    private ItemBase AlwaysGetItem()
    {
        double currentHighestValue = 0;
        double value = random.NextDouble();
        ItemBase returnItem = null;
        foreach (var x in randomItemList)
        {
            currentHighestValue += x.Value;
            if (currentHighestValue >= value)
            {
                returnItem = x.Key;
                return returnItem;
            }
            else
                continue;

        }
        if (returnItem == null || returnItem.itemID == -1)
        {
            double highestChance = 0;
            //just goes to the highest chance in the list
            foreach (var x in randomItemList)
            {
                if (x.Value > highestChance)
                {
                    highestChance = x.Value;
                    returnItem = x.Key;
                }
            }
            return returnItem;
        }
        return null;
    }

    public ItemBase AlwaysGetRandomItemFromDropChances(List<ItemAndAmount> itemList)
    {
        randomItemList.Clear();

        foreach (var x in itemList)
        {
            if (x.amount != 0)
                AddItem(x.item, x.amount); 

        }

        // https://stackoverflow.com/questions/289/how-do-you-sort-a-dictionary-by-value

        randomItemList = randomItemList.OrderByDescending(x => x.Value)
                                            .ToDictionary(x => x.Key, x => x.Value);

        return AlwaysGetItem();
    }

    private void AddItem(ItemBase item, double Value)
    {
        // Storing 1/amount makes a smaller amount a larger chance.
        randomItemList.Add(item, 1 / Value);
    }
}
