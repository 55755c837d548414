/// <summary>
/// The tutorial's progress: logs chopped so far.
/// </summary>
public class TutorialSave
{
    public int treeChopped;
}
