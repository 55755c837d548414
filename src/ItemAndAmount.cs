/// <summary>
/// An item with an amount (a count, or in drop tables a "1 in amount" chance) and its meta data.
/// </summary>
[System.Serializable]
public class ItemAndAmount
{
    public ItemBase item;
    public int amount;
    public float metaData = -1;

    public ItemAndAmount(ItemBase item, int amount, float metaData = -1)
    {
        this.item = item;
        this.amount = amount;
        this.metaData = metaData;
    }
}
