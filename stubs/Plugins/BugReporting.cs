// Stand-in for the Unity Cloud Diagnostics bug-reporting plug-in: Configure makes a client; a monitor's Trigger only logs.
namespace Unity.Cloud.BugReporting.Plugin
{
    public interface IBugReportingClient { }

    public static class UnityBugReporting
    {
        class Client : IBugReportingClient { }
        public static IBugReportingClient CurrentClient { get; private set; }
        public static void Configure() => CurrentClient = new Client();
    }
}

public class BugReportingMonitor : UnityEngine.MonoBehaviour
{
    public void Trigger() => UnityEngine.Debug.Log("Bug report triggered by " + GetType().Name);
}
