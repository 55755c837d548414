/// <summary>
/// A generator's or electrical block's saved power.
/// </summary>
public class SavableBaseElectrical
{
    public float totalPower;
}
