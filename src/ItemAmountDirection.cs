/// <summary>
/// An item held in a pipe, with the side it came from.
/// </summary>
[System.Serializable]
public class ItemAmountDirection
{
    public ItemBase item;
    public int amount;
    public float metaData;
    public FacingDirect sourceDirection;

    public ItemAmountDirection(ItemBase item, int amount, float metaData, FacingDirect sourceDirection)
    {
        this.item = item;
        this.amount = amount;
        this.metaData = metaData;
        this.sourceDirection = sourceDirection;
    }
}
