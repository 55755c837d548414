/// <summary>
/// The Unity layers of the block depths, 25 to 29: layer minus 25 indexes the per-layer save records.
/// </summary>
public enum LayerTypes { BACK_BLOCK = 25, FRONT_BLOCK = 26, BACK_GROUND = 29 }
