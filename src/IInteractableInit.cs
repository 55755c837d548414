using UnityEngine;

/// <summary>
/// A large block that is set up by whoever places it (the placer decides its facing).
/// </summary>
public interface IInteractableInit
{
    void Init(GameObject initialiser, GameObject originalBlock, int layer, BlockBase blockBase);
    void InitFromFile(GameObject originalBlock, BlockBase blockBase);
}
