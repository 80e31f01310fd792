using System;
using System.Collections.Generic;

namespace GameRules
{
    // One unit of a scenario, keyed by its ExcelId (its row in Data/Parameters). Its state is
    // here: where it stands and faces, the hits it has taken and its impulsion data.
    public class UnitData
    {
        public string ExcelId { get; set; }
        public MapCoordinate Coordinates { get; set; }
        public MapOrientation Orientation;
        public int Hits;
        public UnitImpulsionData m_unitImpulsionData = new UnitImpulsionData();
        public int StartingTurn { get; set; }
        public List<char> PossibleReinforcementZones { get; set; }

        public UnitData()
        {
            PossibleReinforcementZones = new List<char>();
        }

        public UnitData(UnitData other)
        {
            ExcelId = other.ExcelId;
            Coordinates = other.Coordinates == null ? null : new MapCoordinate(other.Coordinates.m_x, other.Coordinates.m_y);
            Orientation = other.Orientation;
            Hits = other.Hits;
            m_unitImpulsionData = new UnitImpulsionData();
            m_unitImpulsionData.Activated = other.m_unitImpulsionData.Activated;
            m_unitImpulsionData.MovementUsed = other.m_unitImpulsionData.MovementUsed;
            StartingTurn = other.StartingTurn;
            PossibleReinforcementZones = other.PossibleReinforcementZones;
        }

        public ScenarioConstants.Faction GetUnitFaction(ParametersData parametersData)
        {
            return (ScenarioConstants.Faction)parametersData.GetParameterInt(ExcelId, (int)UnitDataParameterId.FACTION);
        }
    }

    // What a unit did in the current impulsion: whether it was activated, and the movement spent.
    public class UnitImpulsionData
    {
        public bool Activated;
        public float MovementUsed;
    }
}
