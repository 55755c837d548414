using UnityEngine;

/// <summary>
/// Two fingers moving apart or together zoom the camera in or out.
/// </summary>
public class PinchZoom : MonoBehaviour
{
    public static bool zooming;

    [SerializeField] private float zoomSpeed = 0.01f;
    [SerializeField] private float minZoom = 3f;
    [SerializeField] private float maxZoom = 10f;

    private Camera cam;
    private float lastDistance;

    private void Awake()
    {
        cam = GetComponent<Camera>();
    }

    private void Update()
    {
        if (Input.touchCount == 2)
        {
            float distance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
            // The first frame of a pinch only records the distance.
            if (zooming)
            {
                cam.orthographicSize = Mathf.Clamp(cam.orthographicSize - (distance - lastDistance) * zoomSpeed, minZoom, maxZoom);
            }
            lastDistance = distance;
            zooming = true;
        }
        else
        {
            zooming = false;
        }
    }
}
