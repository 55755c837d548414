using System.Collections.Generic;

/// <summary>
/// A saved inventory: one entry per slot, in slot order.
/// </summary>
public class Inventory
{
    public List<InventoryData> inventoryItems = new List<InventoryData>();
}
