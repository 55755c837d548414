/// <summary>
/// A sieve's saved fill and item.
/// </summary>
public class SavableSieve
{
    public float sieveAmount;
    public bool isSieving;
    public int itemID;
    public int currentRecipeNum;

    /// <summary>
    /// Sets all four fields from same-named arguments. itemID and currentRecipeNum are both int, so
    /// swapping them at a call site still compiles.
    /// </summary>
    public SavableSieve(float sieveAmount, bool isSieving, int itemID, int currentRecipeNum)
    {
        this.sieveAmount = sieveAmount;
        this.isSieving = isSieving;
        this.itemID = itemID;
        this.currentRecipeNum = currentRecipeNum;
    }
}
