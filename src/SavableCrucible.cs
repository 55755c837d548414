/// <summary>
/// A crucible's saved liquid and conversion.
/// </summary>
public class SavableCrucible
{
    public float liquidAmount;
    public int itemsAdded;
    public bool isConverting;
    public int itemID;
    public float tempLiquidAmount;
    public float liquidCounter;
    public float predictedLiquidAmount;

    /// <summary>
    /// Copies all seven arguments into the same-named fields, in declared order. The last three
    /// parameters are all float, so swapping them at a call site still compiles but stores each
    /// value in the wrong field.
    /// </summary>
    public SavableCrucible(float liquidAmount, int itemsAdded, bool isConverting, int itemID, float tempLiquidAmount, float liquidCounter, float predictedLiquidAmount)
    {
        this.liquidAmount = liquidAmount;
        this.itemsAdded = itemsAdded;
        this.isConverting = isConverting;
        this.itemID = itemID;
        this.tempLiquidAmount = tempLiquidAmount;
        this.liquidCounter = liquidCounter;
        this.predictedLiquidAmount = predictedLiquidAmount;
    }
}
