/// <summary>
/// The crafting window's recipe tabs.
/// </summary>
public enum RecipeCatagory { BASE, TOOLS, BLOCKS, CABLESPIPES, POWEREDMACHINE, MACHINES, DECORATIVE }
