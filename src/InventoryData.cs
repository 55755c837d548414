/// <summary>
/// One saved slot: item id, amount and meta data; itemID -1 is an empty slot. Also the slot record
/// of the machines, containers and character window.
/// </summary>
public class InventoryData
{
    public int itemID;
    public int quantity;
    public float metaData;

    public InventoryData(int itemID, int quantity, float metaData)
    {
        this.itemID = itemID;
        this.quantity = quantity;
        this.metaData = metaData;
    }
}
