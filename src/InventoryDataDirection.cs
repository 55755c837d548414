/// <summary>
/// One saved pipe slot: an InventoryData with the side its items came from.
/// </summary>
public class InventoryDataDirection : InventoryData
{
    public FacingDirect facingDirect = FacingDirect.NULL;

    public InventoryDataDirection(int itemID, int quantity, float metaData) : base(itemID, quantity, metaData)
    {
    }
}
