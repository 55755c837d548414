/*
 * Shows a chapter objective's completed tick when SetIconComplete runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChapterProgress : MonoBehaviour
{
    public GameObject completedTick;

    public void SetIconComplete()
    {
        completedTick.SetActive(true);
    }
}
