using System.Collections.Generic;
using GameRules;

/// <summary>
/// The fog of war: the hexes the player's faction does not see (ScenarioLogic's visibility levels
/// below Seen).
/// </summary>
public class FogOfWar
{
    public void ComputeMovementTerritoryHexagonsVisibility(StackLogic stack, MapCoordinate coordinate)
    {
        ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        foreach (Hexagon hexagon in WBGameSceneManager.GetSceneManager().m_mapManager.Hexagons)
        {
            if (scenarioLogic.GetVisibilityLevel(coordinate, hexagon.m_logicHexagon.m_gridCoordinates) >= StackVisibility.Seen)
            {
                hexagon.m_fogged = false;
            }
        }
    }

    public void ComputeAllHexagonsVisibility()
    {
        ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        List<StackLogic> observers = scenarioLogic.GetStacks(StackGetterFlags.PLAYER_ONLY | StackGetterFlags.SEARCH_IN_WATER);
        foreach (Hexagon hexagon in WBGameSceneManager.GetSceneManager().m_mapManager.Hexagons)
        {
            hexagon.m_fogged = scenarioLogic.GetBestUnitVisibilityLevel(observers, null, hexagon.m_logicHexagon.m_gridCoordinates) < StackVisibility.Seen;
        }
    }
}

/// <summary>
/// The zone the player's faction controls: the hexes under its zone of control.
/// </summary>
public class ControledZoneBorder
{
    public void UpdateZoneBorder()
    {
        // graphics only: nothing to draw without the renderer
    }
}
