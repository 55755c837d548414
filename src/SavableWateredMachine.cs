/// <summary>
/// A water machine's saved water.
/// </summary>
public class SavableWateredMachine
{
    public float waterStored;
    public float waterAtStartOfprocess;
}
