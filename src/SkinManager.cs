using UnityEngine;

/// <summary>
/// Opens the window where the player changes skin; the player stands still while it is open.
/// </summary>
public class SkinManager : MonoBehaviour
{
    public static SkinManager instance;

    public bool skinChangeWindowActive;
    public PlayerController playerCont;
    [SerializeField] private GameObject skinChangeWindow;

    private void Awake()
    {
        instance = this;
    }

    public void SetupSkinChangeWindow()
    {
        skinChangeWindow.SetActive(true);
        skinChangeWindowActive = true;
    }

    public void CloseSkinChangeWindow()
    {
        skinChangeWindow.SetActive(false);
        skinChangeWindowActive = false;
    }
}
