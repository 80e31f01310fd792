using System.Collections.Generic;

namespace GameRules
{
    // A hex whose occupant scores its faction's VP at the end of each turn and at the end.
    public class OccupationObjective
    {
        public MapCoordinate coordinate;
        public int VPBlueEndPoints;
        public int VPBluePerTurn;
        public int VPRedEndPoints;
        public int VPRedPerTurn;
    }

    public class ObjectiveDisplay
    {
        public OccupationObjective m_objective;
    }

    // A reinforcement zone of a faction, known by the first character of its name.
    public class ReinforcementZone
    {
        public ScenarioConstants.Faction Faction;
        public string Name { get; set; }
        public Dictionary<MapCoordinate, HexagonLogic> CoordinatesList { get; set; }
    }
}
