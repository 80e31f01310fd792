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
        WB_ACTION_TYPE_REINFORCEMENT,
        WB_ACTION_TYPE_ROTATION
    }

    /// <summary>
    /// One play of a faction, kept in the scenario's action list. ExecuteAction applies it to a
    /// ScenarioLogic and says whether it could; replayed in order on a ScenarioLogic in the same
    /// state, a list gives the same state again (the paths are found again, the random is seeded
    /// from the state).
    /// </summary>
    public class WBAction
    {
        public List<string> ActorsList { get; set; }
        public MapCoordinate TargetCoordinates { get; set; }
        public WBActionType ActionType { get; set; }
        public int Option1 { get; set; }

        public WBAction(WBActionType type, MapCoordinate target, List<string> unitIds, int option1)
        {
            ActionType = type;
            TargetCoordinates = target;
            ActorsList = new List<string>(unitIds);
            Option1 = option1;
        }

        /// <summary>
        /// A combat (COMBAT, or BOMBING: a ground attack with air units) or a bombing (BOMBING2:
        /// artillery and air units, no main attacker) on the target's stack by the actors, played
        /// to its end (RetreatEndLogic) as the AI states play it: the stack of the first actor is
        /// the main attacker, the air units among the actors fly. Refused when there is no target
        /// or the actors' stacks lack the activation points.
        /// </summary>
        public virtual bool ExecuteAction(ScenarioLogic scenarioLogic)
        {
            HexagonLogic hex = scenarioLogic.LogicMap.GetHexagonByGridCoord(TargetCoordinates);
            List<StackLogic> stacks = scenarioLogic.GetStacksWithSelectedUnitsFromActorsList(ActorsList);
            List<AirUnitLogic> airUnits = scenarioLogic.AirUnits.FindAll(delegate(AirUnitLogic air) { return ActorsList.Contains(air.AirUnitData.ExcelId); });
            List<UnitData> units = new List<UnitData>();
            foreach (StackLogic stack in stacks)
            {
                units.AddRange(stack.SelectedUnits);
            }
            if (hex == null || hex.StackLogic == null || !scenarioLogic.CanActivate(units))
            {
                return false;
            }
            foreach (AirUnitLogic air in airUnits)
            {
                air.Selected = true;
            }
            StackLogic target = hex.StackLogic;
            target.SelectAllUnits();
            if (ActionType == WBActionType.WB_ACTION_TYPE_BOMBING2)
            {
                new CombatResult(target, stacks, airUnits, false, TargetCoordinates);
            }
            else
            {
                StackLogic attacker = scenarioLogic.GetStackFromUnitsList(ActorsList[0]);
                stacks.Remove(attacker);
                scenarioLogic.ComputeStackLogicCode(attacker, stacks, target);
                new CombatResult(attacker, target, stacks, airUnits, false, TargetCoordinates);
            }
            scenarioLogic.RetreatEndLogic();
            return true;
        }
    }

    // The actors' move to the target: along the path the rules find, as far as it can really go;
    // Option1 == 1 is a blind move (a pursuit), straight to the target at no cost.
    public class MoveAction : WBAction
    {
        // The hexes walked, set when executed.
        public List<MapCoordinate> Path;

        public MoveAction(List<string> unitIds, MapCoordinate target, int option1)
            : base(WBActionType.WB_ACTION_TYPE_MOVE, target, unitIds, option1)
        {
        }

        private List<HexagonLogic> ComputePath(ScenarioLogic scenarioLogic)
        {
            List<StackLogic> stacks = scenarioLogic.GetStacksWithSelectedUnitsFromActorsList(ActorsList);
            HexagonLogic target = scenarioLogic.LogicMap.GetHexagonByGridCoord(TargetCoordinates);
            if (stacks.Count != 1 || target == null)
            {
                return null;
            }
            if (Option1 == 1)
            {
                return new List<HexagonLogic>(new HexagonLogic[] { stacks[0].CurrentOccupiedHexagon, target });
            }
            return stacks[0].ComputePossiblePath(stacks[0].ComputeShortestPathList(target, true));
        }

        public override bool ExecuteAction(ScenarioLogic scenarioLogic)
        {
            List<HexagonLogic> path = ComputePath(scenarioLogic);
            if (path == null || path.Count < 2)
            {
                return false;
            }
            StackLogic stack = path[0].StackLogic;
            if (Option1 != 1 && !scenarioLogic.CanActivate(stack.SelectedUnits))
            {
                return false;
            }
            Path = path.ConvertAll(delegate(HexagonLogic hex) { return hex.m_gridCoordinates; });
            scenarioLogic.MoveUnits(stack, stack.SelectedUnits, path[path.Count - 1], Option1 == 1 ? 0f : stack.GetPathCost(path));
            return true;
        }

        // Whether the move enters a hex some enemy controls; firstHex is set to the first one.
        public bool EnterEnemiTerritory(ScenarioLogic scenarioLogic, MapCoordinate firstHex)
        {
            List<HexagonLogic> path = Path == null ? ComputePath(scenarioLogic) : Path.ConvertAll(delegate(MapCoordinate c) { return scenarioLogic.LogicMap.GetHexagonByGridCoord(c); });
            ScenarioConstants.Faction faction = scenarioLogic.FindUnit(ActorsList[0]).GetUnitFaction(scenarioLogic.ParametersData);
            for (int i = 1; path != null && i < path.Count; i++)
            {
                if (path[i].GetZocType(faction) != ZocType.NONE)
                {
                    firstHex.m_x = path[i].m_gridCoordinates.m_x;
                    firstHex.m_y = path[i].m_gridCoordinates.m_y;
                    return true;
                }
            }
            return false;
        }
    }

    // The actors leave the reinforcement box for the target hex: their turn has come, the hex is
    // in a zone of their faction that all of them may use, and the stack there takes them.
    public class ReinforcementAction : WBAction
    {
        public ReinforcementAction(MapCoordinate target, List<string> unitIds)
            : base(WBActionType.WB_ACTION_TYPE_REINFORCEMENT, target, unitIds, 0)
        {
        }

        public override bool ExecuteAction(ScenarioLogic scenarioLogic)
        {
            HexagonLogic hex = scenarioLogic.LogicMap.GetHexagonByGridCoord(TargetCoordinates);
            List<UnitData> units = scenarioLogic.ScenarioDatas.UnitsInReinforcementBox.FindAll(delegate(UnitData unit) { return ActorsList.Contains(unit.ExcelId) && unit.StartingTurn <= scenarioLogic.ScenarioDatas.CurrentTurn; });
            if (hex == null || units.Count != ActorsList.Count)
            {
                return false;
            }
            ScenarioConstants.Faction faction = units[0].GetUnitFaction(scenarioLogic.ParametersData);
            bool inZone = scenarioLogic.GetReinforcementZones(faction).Exists(delegate(ReinforcementZone zone) { return zone.CoordinatesList.ContainsKey(TargetCoordinates) && units.TrueForAll(delegate(UnitData unit) { return unit.PossibleReinforcementZones.Contains(zone.Name[0]); }); });
            StackLogic there = hex.StackLogic;
            if (!inZone || units.Exists(delegate(UnitData unit) { return unit.GetUnitFaction(scenarioLogic.ParametersData) != faction; }) || !StackLogic.CanEndOn(hex, units))
            {
                return false;
            }
            scenarioLogic.ScenarioDatas.UnitsInReinforcementBox.RemoveAll(units.Contains);
            scenarioLogic.ScenarioDatas.UnitsList.AddRange(units);
            StackLogic stack = scenarioLogic.PlaceUnits(units, hex);
            if (there == null)
            {
                stack.Visibility = faction == scenarioLogic.ScenarioDatas.PlayerFaction ? StackVisibility.Visible
                    : scenarioLogic.GetBestUnitVisibilityLevel(scenarioLogic.Stacks.FindAll(delegate(StackLogic s) { return s.GetStackFaction() != faction; }), stack, TargetCoordinates);
            }
            scenarioLogic.UpdateZoc();
            return true;
        }
    }

    // Gives the actors back Option1 strength (their hits go down, not below none). Done by hand (the
    // faction's mode is manual), it activates the actors it gives some, one activation point each
    // not yet activated, and is refused without the points; the automatic one is free.
    public class ReplenishmentAction : WBAction
    {
        public ReplenishmentAction(MapCoordinate coordinates, List<string> unitIds, int amount)
            : base(WBActionType.WB_ACTION_TYPE_REPLENISHMENT, coordinates, unitIds, amount)
        {
        }

        public override bool ExecuteAction(ScenarioLogic scenarioLogic)
        {
            List<UnitData> units = ActorsList.ConvertAll(scenarioLogic.FindUnit);
            if (units.Contains(null))
            {
                return false;
            }
            bool manual = Option1 > 0 && scenarioLogic.GetReplenishmentModeForFaction(units[0].GetUnitFaction(scenarioLogic.ParametersData)) == ScenarioConstants.ReplenishmentMode.Manual;
            if (manual && !scenarioLogic.CanActivate(units))
            {
                return false;
            }
            foreach (UnitData unit in units)
            {
                if (manual)
                {
                    scenarioLogic.ActivateUnit(unit);
                }
                unit.Hits = Math.Max(0, unit.Hits - Option1);
            }
            return true;
        }
    }

    // The actors (the units of one stack) turn to the target facing.
    public class RotationAction : WBAction
    {
        public MapOrientation ActorsOriginOrientation { get; set; }
        public MapOrientation ActorsTargetOrientation { get; set; }

        public RotationAction(MapCoordinate coords, List<string> unitIds, MapOrientation origin, MapOrientation target)
            : base(WBActionType.WB_ACTION_TYPE_ROTATION, coords, unitIds, 0)
        {
            ActorsOriginOrientation = origin;
            ActorsTargetOrientation = target;
        }

        public override bool ExecuteAction(ScenarioLogic scenarioLogic)
        {
            List<UnitData> units = ActorsList.ConvertAll(scenarioLogic.FindUnit);
            if (units.Contains(null))
            {
                return false;
            }
            foreach (UnitData unit in units)
            {
                unit.Orientation = ActorsTargetOrientation;
            }
            return true;
        }
    }

    // The pursuers' move into the hex the target left: a blind move (Option1 1).
    public class PursuitMoveAction : MoveAction
    {
        public PursuitMoveAction(List<string> unitIds, MapCoordinate target)
            : base(unitIds, target, 1)
        {
        }

        public void ExecuteServerAction(ScenarioLogic scenarioLogic)
        {
            ExecuteAction(scenarioLogic);
        }
    }
}
