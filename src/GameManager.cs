using BayatGames.SaveGameFree;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Keeps the save: savedList is the live copy every block writes its state into as it changes,
/// SaveAll writes it to the "SaveData" file and LoadGame returns what that file holds.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    public SaveData savedList;

    /// <summary>The file read by LoadGame, kept until the next SaveAll rewrites it.</summary>
    private SaveData loadedSave;
    /// <summary>Time.time up to which play time is already counted in savedList.timePlayed.</summary>
    private float playCountedTo;

    private void Awake()
    {
        instance = this;
        playCountedTo = Time.time;
        // No save file means a new game, which begins in the start's world: its blocks and tree,
        // kept in Resources/NewGame as the save keeps them. savedList is a copy of its own, never
        // the object LoadGame returns, so blocks writing into it don't change what LoadGame gives back.
        if (SaveGame.Exists("SaveData"))
        {
            savedList = SaveGame.Load<SaveData>("SaveData");
        }
        else
        {
            savedList = new SaveData();
            savedList.savableBlocks = JsonConvert.DeserializeObject<savableBlocks>(Resources.Load<TextAsset>("NewGame").text);
        }
    }

    public SaveData LoadGame()
    {
        if (loadedSave == null)
        {
            loadedSave = SaveGame.Load<SaveData>("SaveData");
        }
        return loadedSave;
    }

    /// <summary>
    /// "SaveObjects" is raised first so blocks that save only then are written too.
    /// </summary>
    public void SaveAll()
    {
        EventManager.TriggerEvent("SaveObjects");

        savedList.timePlayed = GetTimePlayed();
        playCountedTo = Time.time;
        savedList.saveTime = Time.time;
        savedList.weatherSave.currentTime = WeatherManager.currentTime;
        savedList.weatherSave.rainAmount = WeatherManager.rainIntensity;
        savedList.progressTracker = ProgressManager.instance.GetProgressTracker();

        SaveGame.Save("SaveData", savedList);
        loadedSave = null;
    }

    /// <summary>
    /// Seconds played in all sessions, this one included.
    /// </summary>
    public float GetTimePlayed()
    {
        return savedList.timePlayed + Time.time - playCountedTo;
    }

    public static void UnlockAchievement(string achievementName)
    {
        Social.ReportProgress(achievementName, 100.0, success => { });
    }

    public static void AddScoreToLeaderboard(string leaderboardName, long score)
    {
        Social.ReportScore(score, leaderboardName, success => { });
    }

    /// <summary>
    /// "Quitting" sets the blocks' shutdown flags so tearing them down keeps their saved entries;
    /// "SaveGame" has the player write its state, then the save is written (the tutorial writes
    /// its own on "SaveObjects"), before anything is torn down.
    /// </summary>
    private void OnApplicationQuit()
    {
        EventManager.TriggerEvent("Quitting");
        EventManager.TriggerEvent("SaveGame");
    }
}
