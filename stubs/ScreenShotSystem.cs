// Stand-in for sharing a screenshot through the phone's share sheet. There is no renderer or share
// sheet here: it records the title of each screenshot that would have been shared.
using System.Collections.Generic;

public class ScreenShotSystem
{
    public static ScreenShotSystem instance = new ScreenShotSystem();

    public List<string> shared = new List<string>();

    public void ShareMilestoneScreenShot(string title)
    {
        shared.Add(title);
    }

    public void ShareChapterAchivementScreenShot(string title)
    {
        shared.Add(title);
    }

    public void ShareAchivementScreenShot(string title)
    {
        shared.Add(title);
    }
}
