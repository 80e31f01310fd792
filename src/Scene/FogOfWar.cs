using System;
using System.Collections.Generic;
using GameRules;

/// <summary>
/// The fog of war: the hexes the player's faction does not see.
/// </summary>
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

/// <summary>
/// The zone the player's faction controls: the hexes under its zone of control.
/// </summary>
public class ControledZoneBorder
{
    public List<HexagonLogic> ZoneHexagons { get; private set; }

    public void UpdateZoneBorder()
    {
        ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        bool red = scenarioLogic.ScenarioDatas.PlayerFaction == ScenarioConstants.Faction.FACTION_RED;
        ZoneHexagons = new List<HexagonLogic>();
        foreach (Hexagon hexagon in WBGameSceneManager.GetSceneManager().m_mapManager.Hexagons)
        {
            // A hex's zocType of a faction is the zone of control its enemies exert there.
            if ((red ? hexagon.m_logicHexagon.zocTypeBlue : hexagon.m_logicHexagon.zocTypeRed) != ZocType.NONE)
            {
                ZoneHexagons.Add(hexagon.m_logicHexagon);
            }
        }
    }
}
