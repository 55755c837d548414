/// <summary>
/// A plant's saved growth and watering.
/// </summary>
public class SavablePlant
{
    public float stageStartTime;
    public int stage;
    public float wateredLength;
    public float wateredStartTime;
    public int bonemeaalUsed;
    public bool growthPaused;
    public float pausedTime;
    public bool watered;
}
