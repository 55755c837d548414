using System.Collections.Generic;

/// <summary>
/// The whole save, kept live in GameManager.savedList and written to the "SaveData" file by
/// GameManager.SaveAll. Every member exists on a new game too.
/// </summary>
public class SaveData
{
    public savableBlocks savableBlocks = new savableBlocks();
    public playerSave playerSave = new playerSave();
    public TutorialSave tutorialSave = new TutorialSave();
    public Dictionary<string, Inventory> SavedInventories = new Dictionary<string, Inventory>();
    /// <summary>Time.time of the run that saved; blocks store start times on that clock.</summary>
    public float saveTime;
    /// <summary>Seconds played up to saveTime.</summary>
    public float timePlayed;
    public weatherSave weatherSave = new weatherSave();
    public ProgressTracker progressTracker = new ProgressTracker();
}
