using System;
using System.Collections.Generic;

namespace GameRules
{
    public class ScenarioData
    {
        public ScenarioConstants.Faction ActiveFaction { get; set; }
        public ScenarioConstants.Faction PlayerFaction { get; set; }
        public int CurrentImpulsion { get; set; }
        public int CurrentTurn { get; set; }
        public Dictionary<ScenarioConstants.Faction, ScenarioScore> Scores { get; set; }
        public List<UnitData> UnitsInReinforcementBox { get; set; }
        public List<UnitData> UnitsList { get; set; }
        public List<UnitData> LostUnits { get; set; }
        public string ExcelId { get; set; }

        public ScenarioData(ScenarioData other) { throw new NotImplementedException("gap"); }
    }

    public class ScenarioScore
    {
        public int TotalVictoryPoint;
    }

    public class TBPInfos
    {
        public List<UnitData> LostedUnits { get; set; }
    }
}
