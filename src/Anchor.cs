/*
 * Reports the loss of the object carrying this component to the IAnchored holder given to Init,
 * then removes itself. A shutdown flag suppresses the report; quitting, the "Quitting" event or
 * DisableAnchor sets it. OnDestroy drops the subscription Init made.
 */
using BayatGames.SaveGameFree;
using UnityEngine;
public class Anchor : MonoBehaviour
{
    private IAnchored anchoredObject;

    public void Init(IAnchored anchoredObject)
    {
        this.anchoredObject = anchoredObject;
        EventManager.StartListening("Quitting", SetShutdown);
    }

    void OnApplicationQuit()
    {
        SetShutdown();
    }

    void SetShutdown()
    {
        shutdown = true;
    }

    public void DisableAnchor()
    {
        shutdown = true;
    }

    /// <summary>
    /// Once true, OnDisable no longer reports.
    /// </summary>
    bool shutdown = false;
    void OnDisable()
    {
        // A holder already destroyed (a harvested crop) is not told.
        if ((anchoredObject as Object) != null && !shutdown)
        {
            anchoredObject.AnchorDestroyed(gameObject);
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        EventManager.StopListening("Quitting", SetShutdown);
    }
}
