// Stand-in for the Unity Cloud Diagnostics bug-reporting plug-in: Configure makes a client; a monitor's Trigger sends
// nothing: it logs and records the report.
using System.Collections.Generic;

namespace Unity.Cloud.BugReporting.Plugin
{
    public interface IBugReportingClient { }

    public static class UnityBugReporting
    {
        class Client : IBugReportingClient { }
        public static IBugReportingClient CurrentClient { get; private set; }
        public static void Configure() => CurrentClient = new Client();
        /// <summary>The monitor (type name) behind each report triggered, in order.</summary>
        public static readonly List<string> reports = new List<string>();
    }
}

public class BugReportingMonitor : UnityEngine.MonoBehaviour
{
    public void Trigger()
    {
        Unity.Cloud.BugReporting.Plugin.UnityBugReporting.reports.Add(GetType().Name);
        UnityEngine.Debug.Log("Bug report triggered by " + GetType().Name);
    }
}
