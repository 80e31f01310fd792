using System;
using System.Collections.Generic;

namespace GameRules
{
    public class UnitData
    {
        public string ExcelId { get; set; }
        public MapCoordinate Coordinates { get; set; }
        public UnitImpulsionData m_unitImpulsionData;
        public int StartingTurn { get; set; }
        public List<char> PossibleReinforcementZones { get; set; }

        public ScenarioConstants.Faction GetUnitFaction(ParametersData parametersData) { throw new NotImplementedException("gap"); }
    }

    public class UnitImpulsionData
    {
        public bool Activated;
    }
}
