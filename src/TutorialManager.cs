/*
 * Counts chopped tutorial logs by matching removed tiles against the positions in logVecs, and
 * remembers whether the guide button was pressed. A new game resets both and listens for
 * TileRemoved. A loaded game restores the count and listens only while fewer than four logs are
 * chopped. The count is copied into the save list whenever SaveObjects fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour
{
    public int treeChopped = 0;
    public Vector2[] logVecs = new Vector2[4];

    public static TutorialManager instance;

    private bool buttonPressed;

    [SerializeField]
    private GameObject guideArrow;

    private void Awake()
    {
        instance = this;
        EventManager.StartListening("SaveObjects", SaveTutorial);
    }

    void Start()
    {
        if(BayatGames.SaveGameFree.SaveGame.Exists("SaveData"))
        {
            InitFromFile();
        }
        else
        {
            Init();
        }
    }

    public void Init()
    {
        treeChopped = 0;
        PlayerPrefs.SetInt("GuidePressed", 0);

        EventManager.StartListeningWithParam("TileRemoved", CheckBlockBroken);
    }

    public void InitFromFile()
    {
        TutorialSave tutorialSave = GameManager.instance.LoadGame().tutorialSave;

        treeChopped = tutorialSave.treeChopped;
        
        // The guide flag lives in PlayerPrefs rather than in the save file, so it is read
        // separately from the chop count.
        if(PlayerPrefs.GetInt("GuidePressed") == 1)
        {
            buttonPressed = true;
            guideArrow.SetActive(false);
        }

        if(treeChopped < 4)
        {
            EventManager.StartListeningWithParam("TileRemoved", CheckBlockBroken);
        }
    }

    private void SaveTutorial()
    {
        GameManager.instance.savedList.tutorialSave.treeChopped = treeChopped;
    }

    public void SetButtonPressed()
    {
        if(!buttonPressed)
        {
            buttonPressed = true;
            PlayerPrefs.SetInt("GuidePressed", 1);
            guideArrow.SetActive(false);
        }
    }

    private void CheckBlockBroken(Vector2 vec, int layer)
    {
        if(treeChopped < logVecs.Length)
        {
            foreach (Vector2 logPos in logVecs)
            {
                // Each logVecs entry equal to the removed tile adds one.
                if(vec == logPos)
                {
                    treeChopped += 1;
                }
            }

            // The Tracking event fires only on the call that brings the count to exactly four.
            if(treeChopped == 4)
            {
                EventManager.TriggerEventWithStringFloat("Tracking", "ChopTree", 1);
            }
        }
    }
}
