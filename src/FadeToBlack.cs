using UnityEngine;

public class FadeToBlack : MonoBehaviour
{
    /// <summary>
    /// Blocks a second fade from restarting the animation while one is already playing.
    /// </summary>
    private bool isFading = false;
    public Animator ftbAnimator;

    public static FadeToBlack instance;

    private Bed lastUsedBed;

    private void Awake() //Subscribing to properties as well as any event managers
    {
        instance = this;
        EventManager.StartListening("FadeToBlack", PlayFadeToBlack);
    }

    public void SetPlayerSleeping(GameObject bed)
    {
        lastUsedBed = bed.GetComponent<Bed>();
        PlayFadeToBlack();
    }

    private void PlayFadeToBlack() //This should be the script that starts the sequence
    {
        if (!isFading)
        {
            isFading = true;
            ftbAnimator.Play("FadeToBlackAnim");
        }
    }

    /// <summary>
    /// Expected to be called at the end of the fade. Only a fade started through SetPlayerSleeping
    /// wakes its bed; one started by the FadeToBlack event has none.
    /// </summary>
    public void ResetIsFading()
    {
        isFading = false;
        ftbAnimator.Play("ResetFade");
        if (lastUsedBed != null)
        {
            lastUsedBed.WakeUp();
            lastUsedBed = null;
        }
    }
}
