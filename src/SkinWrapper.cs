/// <summary>
/// A skin and the name of its product in the store.
/// </summary>
[System.Serializable]
public class SkinWrapper
{
    public string googleProductName;
    public SkinBase skin;
}
