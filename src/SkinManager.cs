using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens the window where the player changes skin; the player stands still while it is open.
/// </summary>
public class SkinManager : MonoBehaviour
{
    public static SkinManager instance;

    public bool skinChangeWindowActive;
    public PlayerController playerCont;
    [SerializeField] private GameObject skinChangeWindow;
    [SerializeField] private GameObject skinButtonPrefab;
    [SerializeField] private Transform skinButtonParent;

    private GameObject wornSkin;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // The chosen skin is kept as its index in IAPManager's list; a new player wears the first.
        ChangeSkin(PlayerPrefs.GetInt("Skin"));
    }

    public void SetupSkinChangeWindow()
    {
        foreach (Transform button in skinButtonParent)
        {
            Destroy(button.gameObject);
        }
        // Only owned skins are offered, counted as the shop counts them.
        for (int i = 0; i < IAPManager.instance.skins.Count; i++)
        {
            SkinWrapper sw = IAPManager.instance.skins[i];
            if (sw.skin.owned || Purchaser.instance.HasProductBeenPurchased(sw.googleProductName) || PlayerPrefs.HasKey(sw.googleProductName))
            {
                int skin = i;
                GameObject button = Instantiate(skinButtonPrefab, skinButtonParent);
                button.name = sw.skin.productName;
                button.GetComponent<Button>().onClick.AddListener(() => ChangeSkin(skin));
            }
        }
        skinChangeWindow.SetActive(true);
        skinChangeWindowActive = true;
    }

    public void CloseSkinChangeWindow()
    {
        skinChangeWindow.SetActive(false);
        skinChangeWindowActive = false;
    }

    private void ChangeSkin(int skin)
    {
        Destroy(wornSkin);
        wornSkin = Instantiate(IAPManager.instance.skins[skin].skin.skinPrefab, playerCont.transform);
        PlayerPrefs.SetInt("Skin", skin);
    }
}
