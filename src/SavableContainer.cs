using System.Collections.Generic;

/// <summary>
/// A container's saved slots (all empty at first).
/// </summary>
public class SavableContainer
{
    public List<InventoryData> items = new List<InventoryData>();

    public SavableContainer(int slotCount)
    {
        for (int i = 0; i < slotCount; i++)
        {
            items.Add(new InventoryData(-1, -1, -1));
        }
    }
}
