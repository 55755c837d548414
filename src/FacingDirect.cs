/// <summary>
/// The six sides of a block: DOWN first and BACK last so that rotating by one cycles through all of them.
/// BACK is the same cell on layer + 1, FRONT on layer - 1. The names build Invoke names ("PullOnTick" + side).
/// </summary>
public enum FacingDirect { DOWN, LEFT, RIGHT, UP, FRONT, BACK, NULL }
