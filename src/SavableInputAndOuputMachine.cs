using System.Collections.Generic;

/// <summary>
/// A machine's saved output slots (all empty at first).
/// </summary>
public class SavableInputAndOuputMachine
{
    public List<InventoryData> outputItems = new List<InventoryData>();

    public SavableInputAndOuputMachine(int outputAmount)
    {
        for (int i = 0; i < outputAmount; i++)
        {
            outputItems.Add(new InventoryData(-1, -1, -1));
        }
    }
}
