using System;
using System.Collections.Generic;

namespace GameRules
{
    public enum RetreatResult { RETREAT_DEATH, RETREAT_HURT, RETREAT_RUN, RETREAT_SURRENDER }

    public class RetreatResultAnimation
    {
        public MapOrientation m_destinationOrientation;
        public RetreatResult m_retreatAction;
    }

    public class CombatLosses
    {
        public bool hasAmbushOccured;
    }

    public class CombatResult
    {
        public MapCoordinate Coordinate { get; set; }
        public bool DCA { get; set; }

        public CombatResult(StackLogic target, List<StackLogic> attackers, List<AirUnitLogic> airUnits, bool option, MapCoordinate targetPos) { throw new NotImplementedException("gap"); }
        public CombatResult(StackLogic attacker, StackLogic target, List<StackLogic> supporting, List<AirUnitLogic> airUnits, bool option, MapCoordinate targetPos) { throw new NotImplementedException("gap"); }
    }
}
