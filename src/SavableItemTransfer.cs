using System.Collections.Generic;

/// <summary>
/// A pipe's saved slots (all empty at first).
/// </summary>
public class SavableItemTransfer
{
    public List<InventoryDataDirection> storedItems = new List<InventoryDataDirection>();

    public SavableItemTransfer(int storageSlots)
    {
        for (int i = 0; i < storageSlots; i++)
        {
            storedItems.Add(new InventoryDataDirection(-1, -1, -1));
        }
    }
}
