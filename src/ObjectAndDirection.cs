using UnityEngine;

/// <summary>
/// A neighbouring block and the side it is on.
/// </summary>
public class ObjectAndDirection
{
    public GameObject obj;
    public FacingDirect direct;

    public ObjectAndDirection(GameObject obj, FacingDirect direct)
    {
        this.obj = obj;
        this.direct = direct;
    }
}
