using System;
using GameRules;

public class FogOfWar
{
    public void ComputeMovementTerritoryHexagonsVisibility(StackLogic stack, MapCoordinate coordinate)
    {
        throw new NotImplementedException("gap");
    }

    public void ComputeAllHexagonsVisibility()
    {
        throw new NotImplementedException("gap");
    }
}

public class ControledZoneBorder
{
    public void UpdateZoneBorder()
    {
        throw new NotImplementedException("gap");
    }
}
