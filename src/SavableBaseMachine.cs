using System.Collections.Generic;

/// <summary>
/// A machine's saved process and input slots (all empty at first).
/// </summary>
public class SavableBaseMachine
{
    public float processStartTime;
    public float processLength;
    public bool processCompleted;
    public bool processing;
    public int recipeNum;
    public bool processPaused;
    public float pausedTime;
    public List<InventoryData> inputItems = new List<InventoryData>();

    public SavableBaseMachine(int inputsAmount)
    {
        for (int i = 0; i < inputsAmount; i++)
        {
            inputItems.Add(new InventoryData(-1, -1, -1));
        }
    }
}
