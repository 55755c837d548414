/// <summary>
/// A barrel's saved compost and water.
/// </summary>
public class SavableBarrel
{
    public bool finishedComposting;
    public float compostAmount;
    public float waterAmount;
    public float compostingTime;
    /// <summary>
    /// The constructor leaves this field out, so a new save holds false here until a caller assigns
    /// it afterwards.
    /// </summary>
    public bool containsClay;

    /// <summary>
    /// Arguments map one to one onto the four fields above, in declared order.
    /// </summary>
    public SavableBarrel(bool finishedComposting, float compostAmount, float waterAmount, float compostingTime)
    {
        this.finishedComposting = finishedComposting;
        this.compostAmount = compostAmount;
        this.waterAmount = waterAmount;
        this.compostingTime = compostingTime;
    }
}
