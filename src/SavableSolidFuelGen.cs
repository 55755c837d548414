using System.Collections.Generic;

/// <summary>
/// A solid fuel generator's saved burn and fuel slots (all empty at first).
/// </summary>
public class SavableSolidFuelGen
{
    public bool fuelBurning;
    public float burnLength;
    public float burnStartTime;
    public List<InventoryData> inputItems = new List<InventoryData>();

    public SavableSolidFuelGen(int inputsAmount)
    {
        for (int i = 0; i < inputsAmount; i++)
        {
            inputItems.Add(new InventoryData(-1, -1, -1));
        }
    }
}
