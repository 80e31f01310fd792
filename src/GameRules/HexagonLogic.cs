using System;

namespace GameRules
{
    public enum ZocType { NONE }

    public class HexagonLogic
    {
        public MapCoordinate m_gridCoordinates;
        public int m_elevation;
        public ZocType zocTypeRed;
        public ZocType zocTypeBlue;
        public StackLogic StackLogic { get; set; }

        public MapOrientation GetOrientationByHexagonFacing(MapCoordinate target) { throw new NotImplementedException("gap"); }
        public bool IsHexagonVisibleZoc(ScenarioConstants.Faction faction) { throw new NotImplementedException("gap"); }
    }

    public class LogicMap
    {
        public int m_mapWidth;
        public int m_mapHeight;

        public HexagonLogic GetHexagonByGridCoord(MapCoordinate coordinate) { throw new NotImplementedException("gap"); }
        public MapCoordinate GetCoordByGridIndex(int gridIndex) { throw new NotImplementedException("gap"); }
    }
}
