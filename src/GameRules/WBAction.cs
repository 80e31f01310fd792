using System;
using System.Collections.Generic;

namespace GameRules
{
    public enum WBActionType
    {
        WB_ACTION_TYPE_COMBAT,
        WB_ACTION_TYPE_BOMBING,
        WB_ACTION_TYPE_BOMBING2,
        WB_ACTION_TYPE_MOVE,
        WB_ACTION_TYPE_REPLENISHMENT,
        WB_ACTION_TYPE_REINFORCEMENT
    }

    public class WBAction
    {
        public List<string> ActorsList { get; set; }
        public MapCoordinate TargetCoordinates { get; set; }
        public WBActionType ActionType { get; set; }
        public int Option1 { get; set; }

        public bool ExecuteAction(ScenarioLogic scenarioLogic) { throw new NotImplementedException("gap"); }
    }

    public class MoveAction : WBAction
    {
        public bool EnterEnemiTerritory(ScenarioLogic scenarioLogic, MapCoordinate firstHex) { throw new NotImplementedException("gap"); }
    }

    public class ReinforcementAction : WBAction
    {
    }

    public class ReplenishmentAction : WBAction
    {
        public ReplenishmentAction(MapCoordinate coordinates, List<string> unitIds, int amount) { throw new NotImplementedException("gap"); }
    }

    public class RotationAction : WBAction
    {
        public MapOrientation ActorsOriginOrientation { get; set; }
        public MapOrientation ActorsTargetOrientation { get; set; }

        public RotationAction(MapCoordinate coords, List<string> unitIds, MapOrientation origin, MapOrientation target) { throw new NotImplementedException("gap"); }
    }

    public class LastPursuitActionMoveType
    {
        public void ExecuteServerAction(ScenarioLogic scenarioLogic) { throw new NotImplementedException("gap"); }
    }
}
