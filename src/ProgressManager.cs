/*
 * Tracks game progress: chapter objectives, running stats and the achievements tied to them, all
 * held in dictionaries that are loaded from the save system and handed back to it. Start restores
 * saved data, adds any objectives not yet saved, scores each chapter, then builds the tracker
 * table and begins listening for "Tracking" events. The item hooks turn crafting, output, pickup
 * and placing into "Tracking" events. Tracking adds to stats, unlocks achievements and marks
 * objectives done, which reruns CheckCompletion. Sounds, particles, leaderboard times and ad
 * refresh wait for setupComplete, so chapters found complete while loading only reapply unlocks
 * and UI state.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProgressManager : MonoBehaviour
{
    /// <summary>
    /// One chapter as set up in the inspector. Each progress item's eventName is a key in
    /// objectiveTracker, and achievementName is unlocked when every one is done. Milestone chapters
    /// post play time to leaderBoardName.
    /// </summary>
    [System.Serializable]
    public class ListWrapper
    {
        public string chapterTitle;

        public string achievementName;
        public Sprite achievementSprite;

        public bool milestone;
        public string leaderBoardName;

        public List<ProgressItem> progressItems = new List<ProgressItem>();
        public List<ItemAndAmount> rewardsItems = new List<ItemAndAmount>();
    }



    /// <summary>
    /// Inspector form of a stat tracker, keyed by eventName; Start copies each entry into trackers.
    /// A numRequired above zero is an achievement threshold. With objectiveStat set, reaching
    /// objectiveNumRequired completes the objective of the same name.
    /// </summary>
    [System.Serializable]
    public class TrackerWrapper
    {
        public string eventName;

        public bool objectiveStat;
        public int objectiveNumRequired;

        public int numRequired;
        public string achievementName;
        public Sprite achievementSprite;
        public string achievementDisplayName;
        public bool IsVisible;
        public string statDisplayName;
    }

    [System.Serializable]
    public class Tracker
    {
        public int numRequired;
        public string achievementName;
        public Sprite achievementSprite;
        public string achievemenDisplayName;

        public bool objectiveStat;
        public int objectiveNumRequired;

        public bool IsVisible;
        public string statDisplayName;

        public Tracker(int numRequired, string achievementName, Sprite achievementSprite, string achievemenDisplayName, 
            bool objectiveStat, int objectiveNumRequired, bool isVisible, string statDisplayName)
        {
            this.numRequired = numRequired;
            this.achievementName = achievementName;
            this.achievementSprite = achievementSprite;
            this.achievemenDisplayName = achievemenDisplayName;

            this.objectiveStat = objectiveStat;
            this.objectiveNumRequired = objectiveNumRequired;

            IsVisible = isVisible;

            this.statDisplayName = statDisplayName;
        }
    }

    public static ProgressManager instance;

    public InventoryScript playerInventory;

    [SerializeField]
    MobManager mobManager;
    [SerializeField]
    UIManager uiManager;

    public ParticleSystem completionPS;

    /// <summary>
    /// False during Start's first CheckCompletion, so chapters already complete on load skip the
    /// effects, leaderboard and ad refresh.
    /// </summary>
    bool setupComplete;

    /// <summary>
    /// Starts the spawner and layer UI at launch, whatever the chapter progress.
    /// </summary>
    [SerializeField]
    bool testSettings;

    public List<ListWrapper> chapters = new List<ListWrapper>();

    /// <summary>
    /// Objective eventName to done flag. Tracking indexes this directly for objectiveStat trackers,
    /// so such a tracker's eventName must also be a chapter objective or the lookup throws.
    /// </summary>
    public Dictionary<string, bool> objectiveTracker = new Dictionary<string, bool>();
    public Dictionary<string, float> statTracker = new Dictionary<string, float>();

    /// <summary>
    /// Milestone chapter title to play time in milliseconds at first completion.
    /// </summary>
    public Dictionary<string, long> savedTimes = new Dictionary<string, long>();

    [SerializeField]
    List<TrackerWrapper> trackerList = new List<TrackerWrapper>();

    public Dictionary<string, Tracker> trackers = new Dictionary<string, Tracker>();

    /// <summary>
    /// One "done/total" string per chapter, at the same index as chapters, such as "3/5".
    /// </summary>
    public string[] chapterCompletionStrings { get; private set; }
    /// <summary>
    /// Not part of the save, so it starts empty each launch and CheckCompletion marks finished
    /// chapters again.
    /// </summary>
    public Dictionary<string, bool> chapterCompleted = new Dictionary<string, bool>();
    public Dictionary<string, bool> chaptersRewarded = new Dictionary<string, bool>();

    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    private void Start()
    {
        // Saved objectives and stats replace the defaults. The rewarded and time tables are taken
        // only when present, so saves without them keep the empty dictionaries.
        if (BayatGames.SaveGameFree.SaveGame.Exists("SaveData"))
        {
            ProgressTracker save = GameManager.instance.LoadGame().progressTracker;
            objectiveTracker = save.SavedObjectives;
            statTracker = save.SavedStats;

            if(save.ChaptersRewarded != null)
            {
                chaptersRewarded = save.ChaptersRewarded;
            }
            if(save.SavedTimes != null)
            {
                savedTimes = save.SavedTimes;
            }
        }

        // Must run before CheckCompletion, which indexes objectiveTracker for every progress item;
        // objectives new to the chapters start false.
        CheckForNewObjectives();

        // Sized before CheckCompletion, which loops over its Length.
        chapterCompletionStrings = new string[chapters.Count];

        foreach(ListWrapper chapter in chapters)
        {
            if (!chapterCompleted.ContainsKey(chapter.chapterTitle))
            {
                chapterCompleted.Add(chapter.chapterTitle, false);
            }

            if (!chaptersRewarded.ContainsKey(chapter.chapterTitle))
            {
                chaptersRewarded.Add(chapter.chapterTitle, false);
            }
        }

        if(testSettings)
        {
            mobManager.StartSpawner();
            uiManager.canShowLayer = true;
            uiManager.EnableLayerUI();
        }

        // Runs before setupComplete is set, so chapters already finished only reapply
        // achievements, UI and spawner.
        CheckCompletion();

        setupComplete = true;

        // Built after setup; two entries with the same eventName make Add throw.
        foreach(TrackerWrapper tracker in trackerList)
        {
            trackers.Add(tracker.eventName, new Tracker(tracker.numRequired, tracker.achievementName, tracker.achievementSprite, tracker.achievementDisplayName, tracker.objectiveStat, tracker.objectiveNumRequired, tracker.IsVisible, tracker.statDisplayName));     
        }

        EventManager.StartListeningWithStringFloat("Tracking", Tracking);
    }



    /// <summary>
    /// Counts only event names that have a tracker. Example: numRequired 10, stored 8, amount 3
    /// gives previousValue 8 below 10 and a new total of 11 at or above it, so the achievement
    /// unlocks once; later events start at 11 and skip it. A stat's first event keeps previousValue
    /// at 0.
    /// </summary>
    void Tracking(string eventName, float amount)
    {
        if (trackers.ContainsKey(eventName))
        {
            float previousValue = 0f;

            //tracker number
            if (statTracker.ContainsKey(eventName))
            {
                previousValue = statTracker[eventName];
                statTracker[eventName] += amount;
            }
            else
            {
                statTracker.Add(eventName, amount);
            }

            //achievements
            if (trackers[eventName].numRequired > 0)
            {
                if (previousValue < trackers[eventName].numRequired && statTracker[eventName] >= trackers[eventName].numRequired)
                {
                    GameManager.UnlockAchievement(trackers[eventName].achievementName);
                }

            }

            //objectives
            if (trackers[eventName].objectiveStat && !objectiveTracker[eventName] && statTracker[eventName] >= trackers[eventName].objectiveNumRequired)
            {
                ObjectiveComplete(eventName);
            }
        }
    }

    /// <summary>
    /// Unknown names are ignored; a known one rescans every chapter, since one objective may finish
    /// a chapter.
    /// </summary>
    public void ObjectiveComplete(string objectiveName)
    {
        if (objectiveTracker.ContainsKey(objectiveName))
        {
            objectiveTracker[objectiveName] = true;
            CheckCompletion();
        }
    }

    /// <summary>
    /// The "Craft " key is sent only when an objective uses it. Tool material is checked as
    /// Diamond, then Stone, then Iron, so only the first match is counted. "Items Crafted" is sent
    /// for every item.
    /// </summary>
    public void ItemCrafted(ItemBase item)
    {

        string itemKey = "Craft ";
        itemKey += item.itemName;
        if (objectiveTracker.ContainsKey(itemKey))
        {
            EventManager.TriggerEventWithStringFloat("Tracking", itemKey, 1);
        }

        if (item.itemType == ItemTypes.Tool)
        {
            if (item.itemName.Contains("Diamond"))
            {

                EventManager.TriggerEventWithStringFloat("Tracking", "Craft Diamond Tool", 1);
            }
            else if (item.itemName.Contains("Stone"))
            {

                EventManager.TriggerEventWithStringFloat("Tracking", "Craft Stone Tool", 1);
            }
            else if (item.itemName.Contains("Iron"))
            {

                EventManager.TriggerEventWithStringFloat("Tracking", "Craft Iron Tool", 1);
            }
        }
        else if (item.itemID == 75 || item.itemID == 80 || item.itemID == 85)
        {

            EventManager.TriggerEventWithStringFloat("Tracking", "Craft Iron Ore", 1);
        }

        EventManager.TriggerEventWithStringFloat("Tracking", "Items Crafted", 1);
    }

    /// <summary>
    /// Sends "Output " plus the item name when an objective uses it, and "Output PlantableSeed" for
    /// plant items whose ID is one of the three listed.
    /// </summary>
    public void ItemOutput(ItemBase item)
    {
        string itemKey = "Output ";
        itemKey += item.itemName;
        if (objectiveTracker.ContainsKey(itemKey))
        {
            EventManager.TriggerEventWithStringFloat("Tracking", itemKey, 1);
        }

        if (item.itemType == ItemTypes.Plant)
        {
            if (item.itemID == 211 || item.itemID == 215 || item.itemID == 217)
            {

                EventManager.TriggerEventWithStringFloat("Tracking", "Output PlantableSeed", 1);
            }
        }
    }

    /// <summary>
    /// "Items Picked Up" is sent for every pickup, as well as the objective key and the crop count
    /// for the three listed IDs.
    /// </summary>
    public void ItemPickedup(ItemBase item)
    {
        string itemKey = "Pickup ";
        itemKey += item.itemName;
        if (objectiveTracker.ContainsKey(itemKey))
        {
            EventManager.TriggerEventWithStringFloat("Tracking", itemKey, 1);
        }

        EventManager.TriggerEventWithStringFloat("Tracking", "Items Picked Up", 1);

        if (item.itemID == 214 || item.itemID == 225 || item.itemID == 221)
        {
            EventManager.TriggerEventWithStringFloat("Tracking", "Pickup Crop", 1);
        }
    }

    /// <summary>
    /// Placing an item with one of the listed IDs also counts toward "Plant Seed".
    /// </summary>
    public void ItemPlaced(ItemBase item)
    {
        string itemKey = "Place ";
        itemKey += item.itemName;
        if (objectiveTracker.ContainsKey(itemKey))
        {
            EventManager.TriggerEventWithStringFloat("Tracking", itemKey, 1);
        }

        if (item.itemID == 211 || item.itemID == 215 || item.itemID == 217)
        {
            EventManager.TriggerEventWithStringFloat("Tracking", "Plant Seed", 1);
        }
    }

    /// <summary>
    /// Adds missing objectives as false and leaves saved values untouched, so progress survives new
    /// objectives being added to chapters.
    /// </summary>
    private void CheckForNewObjectives()
    {
        foreach(ListWrapper chapter in chapters)
        {
            foreach(ProgressItem progressItem in chapter.progressItems)
            {
                if(!objectiveTracker.ContainsKey(progressItem.eventName))
                {
                    objectiveTracker.Add(progressItem.eventName, false);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds every chapter string each call. Example: 4 progress items with all 4 true gives
    /// "4/4", and if the chapter is not yet marked it is completed, once per session.
    /// </summary>
    private void CheckCompletion()
    {
        for (int i = 0; i < chapterCompletionStrings.Length; i++)
        {
            string chapterString = string.Empty;
            int objectivesDone = 0;
            foreach (ProgressItem progressItem in chapters[i].progressItems)
            {
                if (objectiveTracker[progressItem.eventName]) objectivesDone += 1;
            }
            chapterString += objectivesDone + "/";
            chapterString += chapters[i].progressItems.Count;
            chapterCompletionStrings[i] = chapterString;
            if (objectivesDone == chapters[i].progressItems.Count && chapterCompleted[chapters[i].chapterTitle] == false)
            {
                CompletedChapter(i);
            }
        }
    }

    /// <summary>
    /// Marks the chapter first, so a later CheckCompletion does not call this again for it.
    /// </summary>
    private void CompletedChapter(int chapterNum)
    {
        chapterCompleted[chapters[chapterNum].chapterTitle] = true;
        if (setupComplete)
        {
            EffectsManager.instance.PlayNewSoundEffect(6, 0.8f, 1, false, playerInventory.playerControllerRef.gameObject.transform.position);
            completionPS.Play();
            
            if(chapters[chapterNum].milestone)
            {
                // Play time is scaled to milliseconds and converted to a long, so 125.5 becomes
                // 125500.
                System.Int64 time = System.Convert.ToInt64(GameManager.instance.GetTimePlayed() * 1000f);
                GameManager.AddScoreToLeaderboard(chapters[chapterNum].leaderBoardName, time);
                // A chapter completed again, after an update gave it a new objective, keeps its
                // first saved time.
                if (!savedTimes.ContainsKey(chapters[chapterNum].chapterTitle))
                {
                    savedTimes.Add(chapters[chapterNum].chapterTitle, time);
                }
            }

            AdsManager.instance.RefreshAdItems();
        }

        // Unlocked on every call, including while loading.
        GameManager.UnlockAchievement(chapters[chapterNum].achievementName);

        // Chapters 0 and 1 open the layer UI, and chapter 1 also starts the mob spawner, so a
        // loaded save past them gets both back.
        if (chapterNum == 0 || chapterNum == 1)
        {
            uiManager.canShowLayer = true; uiManager.EnableLayerUI();
        }
        if (chapterNum == 1) mobManager.StartSpawner();
    }

    /// <summary>
    /// Gathers the four saved dictionaries for the save system; chapterCompleted is left out and
    /// rebuilt in Start.
    /// </summary>
    public ProgressTracker GetProgressTracker()
    {
        ProgressTracker pt = new ProgressTracker();
        pt.SavedObjectives = objectiveTracker;
        pt.SavedStats = statTracker;
        pt.ChaptersRewarded = chaptersRewarded;
        pt.SavedTimes = savedTimes;

        return pt;
    }
}
