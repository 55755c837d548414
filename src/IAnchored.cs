using UnityEngine;

/// <summary>
/// A block hanging on another (torch, plant); told when that anchor goes.
/// </summary>
public interface IAnchored
{
    void AnchorDestroyed(GameObject anchor);
}
