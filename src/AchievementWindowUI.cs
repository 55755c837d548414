/*
 * Rebuilds an achievements list each time Activate runs: it destroys the entries made by the
 * previous call, then creates one prefab entry per chapter in ProgressManager and one per tracker
 * with a positive requirement. Entries whose chapter is completed, or whose tracked stat has
 * reached its requirement, show their share button and complete icon. Each such button is bound to
 * an AchivementInfo, which ShareButtonUsed routes to the matching ScreenShotSystem share call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchievementWindowUI : MonoBehaviour
{

    [SerializeField] private GameObject achivementInfoPrefab = null;
    [SerializeField] private GameObject infoObjectParent = null;

    /// <summary>
    /// Entries created by the last Activate call, kept so the next call can destroy them before
    /// rebuilding.
    /// </summary>
    private List<GameObject> infoObjects = new List<GameObject>();

    public void Activate()
    {
        //clear out the old ones

        foreach (GameObject obj in infoObjects)
        {
            Destroy(obj);
        }

        infoObjects.Clear();

        //add achivement infos for chapter achivemenets

        for (int i = 0; i < ProgressManager.instance.chapters.Count; ++i)
        {
            GameObject infoObj = Instantiate(achivementInfoPrefab);

            // Passing false keeps the prefab's local position, rotation and scale under the new
            // parent instead of preserving its world placement.
            infoObj.transform.SetParent(infoObjectParent.transform, false);

            // The prefab is read by child index: child 0's first child holds the icon Image, child
            // 1 the name Text and child 2 the share button.
            Image icon = infoObj.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>();
            Text nameText = infoObj.transform.GetChild(1).GetComponent<Text>();
            icon.sprite = ProgressManager.instance.chapters[i].achievementSprite;
            nameText.text = ProgressManager.instance.chapters[i].chapterTitle;
            infoObjects.Add(infoObj);

            if (ProgressManager.instance.chapterCompleted[ProgressManager.instance.chapters[i].chapterTitle])
            {
                GameObject share = infoObj.transform.GetChild(2).gameObject;
                share.SetActive(true);
                infoObj.GetComponent<ChapterProgress>().SetIconComplete();

                Button button = share.transform.GetComponent<Button>();
                // info is declared inside the loop, so each lambda captures its own instance and
                // every button shares its own chapter's title.
                AchivementInfo info = new AchivementInfo(true, ProgressManager.instance.chapters[i].milestone, ProgressManager.instance.chapters[i].chapterTitle);
                button.onClick.AddListener(() => ShareButtonUsed(info));
            }
        }

        //add achivement infos for the tracking achivements

        foreach (var trackerItem in ProgressManager.instance.trackers)
        {
            // Trackers whose numRequired is zero or less get no entry at all.
            if (trackerItem.Value.numRequired > 0)
            {
                GameObject infoObj = Instantiate(achivementInfoPrefab);

                infoObj.transform.SetParent(infoObjectParent.transform, false);

                Image icon = infoObj.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>();
                Text nameText = infoObj.transform.GetChild(1).GetComponent<Text>();
                icon.sprite = ProgressManager.instance.trackers[trackerItem.Key].achievementSprite;
                nameText.text = ProgressManager.instance.trackers[trackerItem.Key].achievemenDisplayName;
                infoObjects.Add(infoObj);

                // A stat never recorded counts as not reached; a stat of 5 with numRequired 5
                // shows the share button.
                if (ProgressManager.instance.statTracker.ContainsKey(trackerItem.Key) && ProgressManager.instance.statTracker[trackerItem.Key] >= ProgressManager.instance.trackers[trackerItem.Key].numRequired)
                {
                    GameObject share = infoObj.transform.GetChild(2).gameObject;
                    share.SetActive(true);
                    infoObj.GetComponent<ChapterProgress>().SetIconComplete();

                    Button button = share.transform.GetComponent<Button>();
                    AchivementInfo info = new AchivementInfo(false, false, ProgressManager.instance.trackers[trackerItem.Key].achievemenDisplayName);
                    button.onClick.AddListener(() => ShareButtonUsed(info));
                }
            }
        }
    }

    void ShareButtonUsed(AchivementInfo info)
    {
        // milestone is tested before chapter, so a chapter flagged as a milestone shares a
        // milestone screenshot, and tracker entries, with both flags false, fall through to the
        // general share.
        if (info.milestone)
        {
            ScreenShotSystem.instance.ShareMilestoneScreenShot(info.achivementName);
        }
        else if (info.chapter)
        {
            ScreenShotSystem.instance.ShareChapterAchivementScreenShot(info.achivementName);

        }
        else
        {
            ScreenShotSystem.instance.ShareAchivementScreenShot(info.achivementName);

        }
    }

    public class AchivementInfo
    {
        public bool chapter;
        public bool milestone;
        public string achivementName;

        public AchivementInfo(bool chapter, bool milestone, string achivementName)
        {
            this.chapter = chapter;
            this.milestone = milestone;
            this.achivementName = achivementName;
        }
    }
}
