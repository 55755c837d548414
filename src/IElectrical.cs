/// <summary>
/// A block that stores or uses power. AddEnergy returns the amount taken.
/// </summary>
public interface IElectrical
{
    float AddEnergy(float availableEnergy);
    float CurrentEnergy();
    int GetPriority();
    bool IsFull();
}
