using System;

public static class TutorialsID
{
    public const string WB000TUTTUT002 = "WB000TUTTUT002";
}

public class TutorialManager
{
    public void StartTutorial(string id)
    {
        throw new NotImplementedException("gap");
    }

    public void StartTutorial(string id, bool forced)
    {
        throw new NotImplementedException("gap");
    }

    public void StartTutorial(string id, bool forced, float offsetX, float offsetY, bool showArrow, bool modal)
    {
        throw new NotImplementedException("gap");
    }

    public void ValidateTutorial(string id)
    {
        throw new NotImplementedException("gap");
    }

    public void DropTutorial(string id)
    {
        throw new NotImplementedException("gap");
    }

    public void DropAllTutorials()
    {
        throw new NotImplementedException("gap");
    }
}
