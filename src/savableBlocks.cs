/*
 * Holds the saved state of every kind of block: for each kind of per-block data, an array of five
 * dictionaries, one per layer, each mapping a block position to that block's saved value, plus one
 * tree dictionary keyed by tree id. Every per-layer field is built by Layers, so each array and
 * each of its five dictionaries exists and is empty from construction, and any of the five layers
 * can be indexed without a null check.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The blocks' saved state. Each per-layer member has one dictionary for each block layer (index
/// layer - 25, layers 25 to 29), keyed by the block's position.
/// </summary>
public class savableBlocks
{
    /// <summary>
    /// Each initializer calls Layers anew, so no two fields or layers share a dictionary; if this
    /// object is read back with Json.NET and the text has no entry for a field, these five empty
    /// layers remain.
    /// </summary>
    public Dictionary<Vector3, SavableBaseMachine>[] baseMachineDictionary = Layers<SavableBaseMachine>();
    public Dictionary<Vector3, SavableInputAndOuputMachine>[] inputAndOutputMachineDictionary = Layers<SavableInputAndOuputMachine>();
    public Dictionary<Vector3, SavablePoweredMachine>[] poweredMachineDictionary = Layers<SavablePoweredMachine>();
    public Dictionary<Vector3, SavableFueledMachine>[] fueledMachineDictionary = Layers<SavableFueledMachine>();
    public Dictionary<Vector3, SavableWateredMachine>[] waterMachineDictionary = Layers<SavableWateredMachine>();
    public Dictionary<Vector3, SavableItemTransfer>[] itemTransferDictionary = Layers<SavableItemTransfer>();
    public Dictionary<Vector3, SavableContainer>[] containerDictionary = Layers<SavableContainer>();
    public Dictionary<Vector3, SavableBaseElectrical>[] baseElectricalDictionary = Layers<SavableBaseElectrical>();
    public Dictionary<Vector3, SavableSolidFuelGen>[] saveableSolidFuelGenDictionary = Layers<SavableSolidFuelGen>();
    public Dictionary<Vector3, SavableCrucible>[] crucibleDictionary = Layers<SavableCrucible>();
    public Dictionary<Vector3, SavableBarrel>[] barrelDictionary = Layers<SavableBarrel>();
    public Dictionary<Vector3, SavableSieve>[] sieveDictionary = Layers<SavableSieve>();
    public Dictionary<Vector3, SavablePlant>[] savablePlantDictionary = Layers<SavablePlant>();
    public Dictionary<Vector3, SavableLargeBlock>[] largeBlockDictionary = Layers<SavableLargeBlock>();
    public Dictionary<Vector3, FacingDirect>[] rotatableBlockDictionary = Layers<FacingDirect>();
    public Dictionary<Vector3, bool>[] toggleBlockDictionary = Layers<bool>();
    public Dictionary<Vector3, int>[] intBlockDictionary = Layers<int>();
    public Dictionary<Vector3, Dictionary<FacingDirect, List<int>>>[] filterPipeDictionary = Layers<Dictionary<FacingDirect, List<int>>>();

    /// <summary>WorldManager's map of the item name of the block at each position.</summary>
    public Dictionary<Vector3, string>[] basicBlockArray = Layers<string>();

    /// <summary>Trees by tree id (not per layer).</summary>
    public Dictionary<int, SavableTree> treeDictionary = new Dictionary<int, SavableTree>();

    static Dictionary<Vector3, T>[] Layers<T>()
    {
        // Five slots match layers 25 to 29: layer 27 maps to index 2, while layer 30 would give
        // index 5, past the end of the array.
        Dictionary<Vector3, T>[] layers = new Dictionary<Vector3, T>[5];
        for (int i = 0; i < layers.Length; i++)
        {
            layers[i] = new Dictionary<Vector3, T>();
        }
        return layers;
    }
}
