using System;
using GameRules;

public class FlagContainer
{
    public void DisplayFlag(ScenarioConstants.Faction faction)
    {
        throw new NotImplementedException("gap");
    }

    public void HideFlag()
    {
        throw new NotImplementedException("gap");
    }
}

public class BoltAnimationManager
{
    public void DisplayAnimOnStack(UnitStack stack, bool loop)
    {
        throw new NotImplementedException("gap");
    }
}

public class MeshBakerManager
{
    public void HideAllUnits()
    {
        throw new NotImplementedException("gap");
    }

    public void ShowAllUnits()
    {
        throw new NotImplementedException("gap");
    }
}
