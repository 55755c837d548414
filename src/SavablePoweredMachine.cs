/// <summary>
/// A powered machine's saved power.
/// </summary>
public class SavablePoweredMachine
{
    public float powerStored;
    public float powerAtStartOfprocess;
}
