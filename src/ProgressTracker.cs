using System.Collections.Generic;

/// <summary>
/// ProgressManager's objectives, stats, rewarded chapters and chapter times.
/// </summary>
public class ProgressTracker
{
    public Dictionary<string, bool> SavedObjectives;
    public Dictionary<string, float> SavedStats;
    public Dictionary<string, bool> ChaptersRewarded;
    public Dictionary<string, long> SavedTimes;
}
