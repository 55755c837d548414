using UnityEngine;

/// <summary>
/// A door's or bed's saved scale, layer and open state.
/// </summary>
public class SavableLargeBlock
{
    public Vector3 scale;
    public int layer;
    public bool activeState;

    public SavableLargeBlock(Vector3 scale, int layer, bool activeState)
    {
        this.scale = scale;
        this.layer = layer;
        this.activeState = activeState;
    }
}
