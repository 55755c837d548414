/// <summary>
/// A fueled machine's saved burn.
/// </summary>
public class SavableFueledMachine
{
    public bool fuelBurning;
    public float burnLength;
    public float burnStartTime;
}
