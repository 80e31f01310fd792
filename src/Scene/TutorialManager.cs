public static class TutorialsID
{
    public const string WB000TUTTUT002 = "WB000TUTTUT002";
}

/// <summary>
/// In-game hints: one at a time on IngameTutorialPanel, each shown until validated (then kept in the
/// profile's TutorialsDone and not shown again unless forced) or dropped.
/// </summary>
public class TutorialManager
{
    public string CurrentTutorial { get; private set; }

    public void StartTutorial(string id)
    {
        StartTutorial(id, false);
    }

    public void StartTutorial(string id, bool forced)
    {
        StartTutorial(id, forced, 0f, 0f, true, false);
    }

    public void StartTutorial(string id, bool forced, float offsetX, float offsetY, bool showArrow, bool modal)
    {
        if (forced || !WBProfileManager.Instance.CurrentProfile.TutorialsDone.Contains(id))
        {
            CurrentTutorial = id;
            Panel().DisplayTutorial(LocalstringManager.Instance.GetLocalstring(id), showArrow);
        }
    }

    public void ValidateTutorial(string id)
    {
        if (id == CurrentTutorial)
        {
            WBProfileManager.Instance.CurrentProfile.TutorialsDone.Add(id);
            DropAllTutorials();
        }
    }

    public void DropTutorial(string id)
    {
        if (id == CurrentTutorial)
        {
            DropAllTutorials();
        }
    }

    public void DropAllTutorials()
    {
        CurrentTutorial = null;
        Panel().HideTutorial();
    }

    private static IngameTutorialPanel Panel()
    {
        return (IngameTutorialPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameTutorialPanel);
    }
}
