/// <summary>
/// WeatherManager's time of day and rain intensity, filled by GameManager.SaveAll.
/// </summary>
public class weatherSave
{
    public float currentTime;
    public float rainAmount;
}
