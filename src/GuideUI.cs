/*
 * Builds the chapter guide: one button per ProgressManager chapter, the selected chapter's
 * objective panels, and a reward area for claiming its items. Init must run first, since the
 * buttons it creates are the range check in UpdateChapterSelected. Selecting a chapter informs the
 * CharacterWindow, rebuilds the content and recolours the buttons. ShowRewardScreenButton opens
 * the claim screen and blocks chapter changes until CollectRewardButton adds the rewards to the
 * inventory and marks the chapter rewarded by title. ShareButton relies on the milestone flag set
 * when the claim screen opens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuideUI : MonoBehaviour
{
    public Transform chaptersParent;
    public Transform chapterButtonsParent;
    
    [SerializeField] private UnityEngine.UI.ScrollRect scroll;
    private GameObject selectedChapter;
    /// <summary>
    /// -1 means nothing is selected yet, so the first UpdateChapterSelected call with a valid index
    /// is accepted.
    /// </summary>
    private int selectedChapterNum = -1;
    private CharacterWindow characterWindow;

    public List<Button> chapterButtons = new List<Button>();

    [SerializeField]
    private GameObject chapterPrefab;
    [SerializeField]
    private GameObject infoPanelPrefab;
    [SerializeField]
    private GameObject chapterButtonPrefab;

    [SerializeField]
    private GameObject rewardPanel;
    [SerializeField]
    private GameObject[] rewardSlots;
    [SerializeField]
    private GameObject[] claimRewardSlots;
    [SerializeField]
    private GameObject claimRewardButton;
    [SerializeField]
    private GameObject rewardText;

    [SerializeField]
    private GameObject rewardScreenPanel;

    private List<GameObject> rewardItems = new List<GameObject>();
    private List<GameObject> claimRewardItems = new List<GameObject>();
    /// <summary>
    /// UpdateChapterSelected ignores requests while this is true.
    /// </summary>
    private bool rewardScreenOpen = false;
    /// <summary>
    /// Set when the claim screen opens and read by ShareButton to choose which screenshot to share.
    /// </summary>
    private bool milestone = false;

    /// <summary>
    /// Indexed by UpdateChapterButtons: 0 plain, 1 plain selected, 2 milestone, 3 milestone
    /// selected; needs at least four entries.
    /// </summary>
    public Color[] buttonStateColors;

    /// <summary>
    /// Buttons are created first because UpdateChapterSelected rejects indexes beyond the button
    /// count.
    /// </summary>
    public void Init(CharacterWindow characterWindow, int startChapter)
    {
        this.characterWindow = characterWindow;
        SetupChapterButtons();
        UpdateChapterSelected(startChapter);
        UpdateChapterButtons(startChapter);
    }

    public void SetupChapterButtons()
    {
        for (int i = 0; i < ProgressManager.instance.chapters.Count; i++)
        {


            // Copied per iteration so each listener captures its own index; capturing i would give
            // every button the loop's final value.
            int buttonNum = i;

            GameObject goButton = Instantiate(chapterButtonPrefab);
            goButton.transform.SetParent(chapterButtonsParent, false);
            Button cb = goButton.GetComponent<Button>();
            goButton.transform.GetChild(0).GetComponent<Text>().text = ProgressManager.instance.chapters[i].chapterTitle;
            goButton.transform.GetChild(1).GetComponent<Text>().text = ProgressManager.instance.chapterCompletionStrings[i];
            cb.onClick.AddListener(() => ChapterButtonUsed(buttonNum));
            chapterButtons.Add(cb);
        }
    }

    /// <summary>
    /// Replaces the content object with one info panel per objective, ticking those whose eventName
    /// is true in objectiveTracker.
    /// </summary>
    public void SetupChapterContents(int chapterNum)
    {
        if (selectedChapter != null)
        {
            Destroy(selectedChapter);
        }
        selectedChapter = Instantiate(chapterPrefab);
        int objectivesCompleted = 0;

        for (int i = 0; i < ProgressManager.instance.chapters[chapterNum].progressItems.Count; i++)
        {
            GameObject go = Instantiate(infoPanelPrefab);
            go.transform.SetParent(selectedChapter.transform, false);

            go.transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().sprite = ProgressManager.instance.chapters[chapterNum].progressItems[i].image;
            go.transform.GetChild(1).transform.GetChild(0).GetComponent<Text>().text = ProgressManager.instance.chapters[chapterNum].progressItems[i].title;
            go.transform.GetChild(1).transform.GetChild(1).GetComponent<Text>().text = ProgressManager.instance.chapters[chapterNum].progressItems[i].info;
            if (ProgressManager.instance.objectiveTracker[ProgressManager.instance.chapters[chapterNum].progressItems[i].eventName] == true)
            {
                go.GetComponent<ChapterProgress>().SetIconComplete();
                objectivesCompleted += 1;
            }
        }

        // The reward area is hidden only when every objective is done and the title is already
        // marked rewarded. Otherwise it is rebuilt: 4 of 5 done shows the reward text, 5 of 5
        // unrewarded shows the claim button.
        if(objectivesCompleted != ProgressManager.instance.chapters[chapterNum].progressItems.Count || ProgressManager.instance.chaptersRewarded[ProgressManager.instance.chapters[chapterNum].chapterTitle] == false)
        {

            foreach (GameObject go in rewardItems)
            {
                Destroy(go);
            }
            rewardItems.Clear();
            rewardPanel.SetActive(true);
            
            for (int i = 0; i < ProgressManager.instance.chapters[chapterNum].rewardsItems.Count; i++)
            {

                // Each reward is a Recipe prefab from Resources wrapping a RecipeBase created at
                // runtime, with the reward as its final item and no inventory script.
                GameObject goRewardPanel = GameObject.Instantiate(Resources.Load("Recipe", typeof(GameObject))) as GameObject;
                RecipeData recipeData = goRewardPanel.GetComponent<RecipeData>();
                recipeData.recipe = ScriptableObject.CreateInstance("RecipeBase") as RecipeBase;
                recipeData.recipe.finalItem = ProgressManager.instance.chapters[chapterNum].rewardsItems[i];

                recipeData.recipe.recipeData = recipeData;
                recipeData.invScript = null;
                recipeData.slot = i;
                recipeData.tooltip = Tooltip.instance;

                // rewardSlots needs at least as many entries as the chapter has rewards;
                // SetAsFirstSibling puts the panel before the slot's other children, so they draw
                // over it.
                goRewardPanel.transform.SetParent(rewardSlots[i].transform, false);
                goRewardPanel.transform.SetAsFirstSibling();
                goRewardPanel.GetComponent<Image>().sprite = recipeData.recipe.finalItem.item.itemSprite;
                // Filled only above 1, so a single item keeps the prefab's own text.
                if(recipeData.recipe.finalItem.amount > 1)
                {
                    goRewardPanel.transform.GetChild(0).GetComponent<Text>().text = recipeData.recipe.finalItem.amount.ToString();
                }


                rewardItems.Add(goRewardPanel);
            }

            if (objectivesCompleted == ProgressManager.instance.chapters[chapterNum].progressItems.Count)
            {
                rewardText.SetActive(false);
                claimRewardButton.SetActive(true);
            }
            else
            {
                rewardText.SetActive(true);
                claimRewardButton.SetActive(false);
            }
        }
        else
        {
            rewardPanel.SetActive(false);
        }

        selectedChapter.transform.SetParent(chaptersParent, false);
        // Points the scroll view at the new content, since the old object was destroyed.
        scroll.content = selectedChapter.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Fills claimRewardSlots with the same reward panels that SetupChapterContents builds for the
    /// selected chapter.
    /// </summary>
    public void ShowRewardScreenButton()
    {
        rewardScreenOpen = true;
        foreach (GameObject go in claimRewardItems)
        {
            Destroy(go);
        }
        rewardScreenPanel.SetActive(true);

        for (int i = 0; i < ProgressManager.instance.chapters[selectedChapterNum].rewardsItems.Count; i++)
        {

            GameObject goRewardPanel = GameObject.Instantiate(Resources.Load("Recipe", typeof(GameObject))) as GameObject;
            RecipeData recipeData = goRewardPanel.GetComponent<RecipeData>();
            recipeData.recipe = ScriptableObject.CreateInstance("RecipeBase") as RecipeBase;
            recipeData.recipe.finalItem = ProgressManager.instance.chapters[selectedChapterNum].rewardsItems[i];

            recipeData.recipe.recipeData = recipeData;
            recipeData.invScript = null;
            recipeData.slot = i;
            recipeData.tooltip = Tooltip.instance;

            goRewardPanel.transform.SetParent(claimRewardSlots[i].transform, false);
            goRewardPanel.transform.SetAsFirstSibling();
            goRewardPanel.GetComponent<Image>().sprite = recipeData.recipe.finalItem.item.itemSprite;
            if (recipeData.recipe.finalItem.amount > 1)
            {
                goRewardPanel.transform.GetChild(0).GetComponent<Text>().text = recipeData.recipe.finalItem.amount.ToString();
            }

            claimRewardItems.Add(goRewardPanel);
        }
        if(ProgressManager.instance.chapters[selectedChapterNum].milestone == true)
        {
            milestone = true;
        }
        else
        {
            milestone = false;
        }
    }

    /// <summary>
    /// Marking the chapter rewarded makes the next SetupChapterContents hide its reward area once
    /// all objectives are done.
    /// </summary>
    public void CollectRewardButton()
    {
        foreach(ItemAndAmount iAA in ProgressManager.instance.chapters[selectedChapterNum].rewardsItems)
        {
            ProgressManager.instance.playerInventory.AddMultipleItems(iAA.item.itemID, -1, iAA.amount);
        }
        ProgressManager.instance.chaptersRewarded[ProgressManager.instance.chapters[selectedChapterNum].chapterTitle] = true;
        rewardScreenPanel.SetActive(false);
        rewardPanel.SetActive(false);
        rewardScreenOpen = false;
    }

    /// <summary>
    /// Reads the flag from the last ShowRewardScreenButton call, not from the selected chapter.
    /// </summary>
    public void ShareButton()
    {
        if (milestone == true)
        {
            ScreenShotSystem.instance.ShareMilestoneScreenShot(ProgressManager.instance.chapters[selectedChapterNum].chapterTitle);
        }
        else
        {
            ScreenShotSystem.instance.ShareChapterAchivementScreenShot(ProgressManager.instance.chapters[selectedChapterNum].chapterTitle);

        }

    }

    /// <summary>
    /// E.g. with buttonNumber 2, a milestone chapter at index 2 gets colour 3 and a plain chapter
    /// at index 0 gets colour 0.
    /// </summary>
    private void UpdateChapterButtons(int buttonNumber)
    {
        for (int i = 0; i < chapterButtons.Count; i++)
        {
            if(i != buttonNumber)
            {
                if(ProgressManager.instance.chapters[i].milestone == true)
                {
                    chapterButtons[i].image.color = buttonStateColors[2];
                }
                else
                {
                    chapterButtons[i].image.color = buttonStateColors[0];
                }
            }
            else
            {
                if (ProgressManager.instance.chapters[i].milestone == true)
                {
                    chapterButtons[i].image.color = buttonStateColors[3];
                }
                else
                {
                    chapterButtons[i].image.color = buttonStateColors[1];
                }
            }
        }
    }

    void ChapterButtonUsed(int buttonNumber)
    {
        UpdateChapterSelected(buttonNumber);
        UpdateChapterButtons(buttonNumber);
    }

    /// <summary>
    /// With five buttons, index 5 is ignored, as is a repeat of the selected chapter.
    /// </summary>
    public void UpdateChapterSelected(int chapter)
    {
        if(rewardScreenOpen == false)
        {
            if (chapter <= chapterButtons.Count - 1 && chapter != selectedChapterNum)
            {
                selectedChapterNum = chapter;
                characterWindow.UpdateChapterSelected(selectedChapterNum);
                SetupChapterContents(selectedChapterNum);
                Tooltip.instance.Deactivate();
            }
        }
        
    }
}
