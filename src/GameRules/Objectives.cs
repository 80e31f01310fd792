using System.Collections.Generic;

namespace GameRules
{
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

    public class ReinforcementZone
    {
        public string Name { get; set; }
        public Dictionary<MapCoordinate, HexagonLogic> CoordinatesList { get; set; }
    }
}
