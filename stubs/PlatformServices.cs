// Stand-in for the platform's achievements and leaderboards (a sign-in service reached through
// Unity's Social API): nothing is sent anywhere; each report is recorded and answered as done.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>Achievement ids reported, in order.</summary>
        public static readonly List<string> reportedAchievements = new List<string>();
        /// <summary>(leaderboard id, score) pairs reported, in order.</summary>
        public static readonly List<KeyValuePair<string, long>> reportedScores = new List<KeyValuePair<string, long>>();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            reportedAchievements.Add(achievementID);
            callback?.Invoke(true);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            reportedScores.Add(new KeyValuePair<string, long>(board, score));
            callback?.Invoke(true);
        }
    }
}
