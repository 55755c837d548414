/*
 * Shows a magnified view by enabling this object's camera over a world point and a UI image near a
 * screen point. Start sizes the image and hides both, so it must run before ActivateZoomCam;
 * DeactivateZoomCam hides them again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoomCamera : MonoBehaviour
{
    Camera magnifyCamera;
    [SerializeField] Camera mainCamera;
    [SerializeField] Image renderImage;
    [SerializeField] Texture zoomTexture;
    [SerializeField] Vector2 zoomRect = new Vector2(10, 10);
    [SerializeField] float verticalOffset = 100;
    float width, height;

    // Start is called before the first frame update
    void Start()
    {
        if(Screen.width < 1000)
        {
            // Screens under 1000 wide get 2.5 times the size: width 800 with zoomRect 10 gives
            // 200; both sides use Screen.width.
            width = (Screen.width / zoomRect.x)*2.5f;
            height = (Screen.width / zoomRect.y)*2.5f;
        }
        else
        {
            width = Screen.width / zoomRect.x;
            height = Screen.width / zoomRect.y;
        }

        // Zero would divide by zero below.
        if(verticalOffset == 0)
        {
            verticalOffset = 1;
        }
        // Turns the stored divisor into pixels: a 1080-high screen over 100 gives 10.8.
        verticalOffset = Screen.height / verticalOffset;
        magnifyCamera = GetComponent<Camera>();
        magnifyCamera.enabled = false;
        renderImage.gameObject.SetActive(false);
        renderImage.rectTransform.sizeDelta = new Vector2(width, height);
    }

    public void ActivateZoomCam(Vector2 cameraPos, Vector2 worldPos, int layer)
    {
        magnifyCamera.enabled = true;
        renderImage.gameObject.SetActive(true);

        magnifyCamera.cullingMask = 1 << layer | 1 << 1;

        // Points within the top 1/4.5 of the screen, above 840 on a 1080 screen, place the image
        // below instead.
        if(cameraPos.y > Screen.height - Screen.height / 4.5f)
        {

            renderImage.transform.position = new Vector3(cameraPos.x, cameraPos.y - (verticalOffset + 50));
        } else
        {
            renderImage.transform.position = new Vector3(cameraPos.x, cameraPos.y + verticalOffset);
        }
        
        magnifyCamera.transform.position = new Vector3(worldPos.x, worldPos.y, -13.5f);
    }

    public void DeactivateZoomCam()
    {
        magnifyCamera.enabled = false;
        renderImage.gameObject.SetActive(false);
    }
}
