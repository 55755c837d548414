/*
 * Calls Trigger when the framerate stays below MinimumFramerate for longer than
 * MaximumDurationInSeconds in a row.
 */
using UnityEngine;

public class FramerateMonitor : BugReportingMonitor
{
    float duration;
    public float MaximumDurationInSeconds;
    public float MinimumFramerate;

    public FramerateMonitor()
    {
        MaximumDurationInSeconds = 10f;
        MinimumFramerate = 15f;
    }

    void Update()
    {
        float intervalTime = Time.deltaTime;
        float framerate = 1f / intervalTime;
        if (framerate < MinimumFramerate)
        {
            duration += intervalTime;
        }
        else
        {
            // Any frame at or above the minimum restarts the count, so a slow spell must be
            // unbroken to trigger.
            duration = 0f;
        }

        if (duration > MaximumDurationInSeconds)
        {
            duration = 0f;
            Trigger();
        }
    }
}
