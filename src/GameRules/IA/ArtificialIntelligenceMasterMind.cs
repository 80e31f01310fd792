using System;
using System.Collections.Generic;

namespace GameRules.IA
{
    // Play: the AI thinks on its turn; DoNothing: no thinking, no action (a debug setting).
    public enum IaState { Play, DoNothing }

    /// <summary>
    /// Plays the active faction of a scenario. PrepareIAScenarioLogicCopy (at the end of the
    /// impulsion before the AI's) copies the scenario and starts the next impulsion on the copy as
    /// the states do; ExecuteRootNode (on a worker thread, or with no copy prepared on a copy of the
    /// scenario as it is) plays on it, in order:
    /// the automatic replenishment the states play first (or, in manual mode, one of its own),
    /// the reinforcements whose turn has come (into the zone hex nearest a goal), the attacks and
    /// bombings at odds of 2 or better (best first), the moves (the pair of stack and goal with the
    /// best value over distance first; goals: the objectives the faction does not hold, by their
    /// VP for it, else the enemy stacks), then the attacks again. Each action is kept only if it
    /// could be played on the copy, so the actions stay within the activation points; replayed in
    /// order on the scenario, they give the copy's state. ResultActions holds them in play order
    /// with their scores.
    /// </summary>
    public class ArtificialIntelligenceMasterMind
    {
        public const float GoodOdds = 2f;

        public Dictionary<WBAction, float> ResultActions = new Dictionary<WBAction, float>();

        private ScenarioLogic m_scenarioLogic;
        private ScenarioLogic m_copy;

        public ArtificialIntelligenceMasterMind(ScenarioLogic scenarioLogic)
        {
            m_scenarioLogic = scenarioLogic;
        }

        private ScenarioLogic Copy()
        {
            return new ScenarioLogic(new ScenarioData(m_scenarioLogic.ScenarioDatas), m_scenarioLogic.ParametersData);
        }

        public void PrepareIAScenarioLogicCopy()
        {
            ResultActions = new Dictionary<WBAction, float>();
            m_copy = Copy();
            m_copy.CreateImpulsionRandom();
            m_copy.StartNewImpulsion();
        }

        public void ExecuteRootNode()
        {
            ScenarioLogic logic = m_copy != null ? m_copy : Copy();
            Dictionary<WBAction, float> result = new Dictionary<WBAction, float>();
            ScenarioConstants.Faction faction = logic.ScenarioDatas.ActiveFaction;
            m_copy = null;
            bool auto = logic.GetReplenishmentModeForFaction(faction) == ScenarioConstants.ReplenishmentMode.Auto;
            if (!auto || logic.ScenarioDatas.CurrentImpulsion <= 2)
            {
                foreach (ReplenishmentAction action in logic.LaunchAutomaticReplenishment(faction))
                {
                    if (auto)
                    {
                        action.ExecuteAction(logic);
                    }
                    else
                    {
                        Play(logic, result, action, action.Option1);
                    }
                }
            }
            foreach (UnitData unit in logic.GetReinforcementUnits(faction))
            {
                List<HexagonLogic> hexes = new List<HexagonLogic>();
                foreach (ReinforcementZone zone in logic.GetReinforcementZones(faction))
                {
                    hexes.AddRange(zone.CoordinatesList.Values);
                }
                hexes.Sort(delegate(HexagonLogic a, HexagonLogic b) { return GoalDistance(logic, faction, a).CompareTo(GoalDistance(logic, faction, b)); });
                foreach (HexagonLogic hex in hexes)
                {
                    if (Play(logic, result, new ReinforcementAction(hex.m_gridCoordinates, new List<string>(new string[] { unit.ExcelId })), 1f))
                    {
                        break;
                    }
                }
            }
            Attack(logic, result);
            Move(logic, result, faction);
            Attack(logic, result);
            ResultActions = result;
        }

        private static bool Play(ScenarioLogic logic, Dictionary<WBAction, float> result, WBAction action, float score)
        {
            bool played = action.ExecuteAction(logic);
            if (played)
            {
                result.Add(action, score);
            }
            return played;
        }

        // What each objective is worth to the faction: its VP (20 for its immediate ones).
        private static Dictionary<HexagonLogic, float> Objectives(ScenarioLogic logic, ScenarioConstants.Faction faction)
        {
            Dictionary<HexagonLogic, float> objectives = new Dictionary<HexagonLogic, float>();
            bool red = faction == ScenarioConstants.Faction.FACTION_RED;
            foreach (OccupationObjective objective in logic.OccupationObjectifs)
            {
                objectives[logic.LogicMap.GetHexagonByGridCoord(objective.coordinate)] = red ? objective.VPRedEndPoints + objective.VPRedPerTurn : objective.VPBlueEndPoints + objective.VPBluePerTurn;
            }
            foreach (MapCoordinate coordinate in red ? logic.ImmediateObjectifRed : logic.ImmediateObjectifBlue)
            {
                objectives[logic.LogicMap.GetHexagonByGridCoord(coordinate)] = 20f;
            }
            return objectives;
        }

        // The goals of the faction: the objectives worth something to it that it does not hold,
        // else the enemy stacks, worth 1.
        private static Dictionary<HexagonLogic, float> Goals(ScenarioLogic logic, ScenarioConstants.Faction faction)
        {
            Dictionary<HexagonLogic, float> goals = new Dictionary<HexagonLogic, float>();
            foreach (KeyValuePair<HexagonLogic, float> objective in Objectives(logic, faction))
            {
                if (objective.Value > 0f && (objective.Key.StackLogic == null || objective.Key.StackLogic.GetStackFaction() != faction))
                {
                    goals[objective.Key] = objective.Value;
                }
            }
            foreach (StackLogic stack in goals.Count == 0 ? logic.Stacks : new List<StackLogic>())
            {
                if (stack.GetStackFaction() != faction)
                {
                    goals[stack.CurrentOccupiedHexagon] = 1f;
                }
            }
            return goals;
        }

        private static int GoalDistance(ScenarioLogic logic, ScenarioConstants.Faction faction, HexagonLogic hex)
        {
            int best = int.MaxValue;
            foreach (HexagonLogic goal in Goals(logic, faction).Keys)
            {
                best = Math.Min(best, hex.m_gridCoordinates.DistanceTo(goal.m_gridCoordinates));
            }
            return best;
        }

        // Selects in each stack the units that can attack the target, those not activated yet only
        // while activation points last; returns the stacks with a selection.
        private static List<StackLogic> Select(ScenarioLogic logic, List<StackLogic> stacks, HexagonLogic target, bool artilleryOnly, ref int points)
        {
            List<StackLogic> selected = new List<StackLogic>();
            foreach (StackLogic stack in stacks)
            {
                stack.SelectedUnits.Clear();
                foreach (UnitData unit in stack.Units)
                {
                    if (logic.CanAttack(stack, unit, target) && (unit.m_unitImpulsionData.Activated || points > 0)
                        && (!artilleryOnly || stack.IsUnitArtillery(unit)))
                    {
                        points -= unit.m_unitImpulsionData.Activated ? 0 : 1;
                        stack.SelectedUnits.Add(unit);
                    }
                }
                if (stack.SelectedUnits.Count > 0)
                {
                    selected.Add(stack);
                }
            }
            return selected;
        }

        private static List<string> Actors(List<StackLogic> stacks, List<AirUnitLogic> airUnits)
        {
            List<string> actors = new List<string>();
            foreach (StackLogic stack in stacks)
            {
                actors.AddRange(stack.SelectedUnits.ConvertAll(delegate(UnitData unit) { return unit.ExcelId; }));
            }
            actors.AddRange(airUnits.ConvertAll(delegate(AirUnitLogic air) { return air.AirUnitData.ExcelId; }));
            return actors;
        }

        // Plays the attack or bombing with the best odds while they are good.
        private static void Attack(ScenarioLogic logic, Dictionary<WBAction, float> result)
        {
            while (true)
            {
                WBAction best = null;
                float bestOdds = GoodOdds;
                foreach (HexagonLogic hex in logic.LogicMap.Hexagons)
                {
                    if (!logic.IsTargetableHexagon(hex))
                    {
                        continue;
                    }
                    int points = logic.ActivationPoints;
                    List<StackLogic> stacks = Select(logic, logic.GetPossibleAttackers(hex), hex, false, ref points);
                    List<AirUnitLogic> airUnits = logic.GetAirUnitsRestricted(logic.GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol_Bags), hex.m_gridCoordinates);
                    if (stacks.Count > 0)
                    {
                        StackLogic attacker = stacks.Find(delegate(StackLogic stack) { return stack.GetCoordinates().DistanceTo(hex.m_gridCoordinates) == 1; }) ?? stacks[0];
                        stacks.Remove(attacker);
                        stacks.Insert(0, attacker);
                        float odds = CombatResult.GetOdds(stacks[0], hex.StackLogic, stacks.GetRange(1, stacks.Count - 1), airUnits);
                        if (odds >= bestOdds)
                        {
                            bestOdds = odds;
                            best = new WBAction(airUnits.Count > 0 ? WBActionType.WB_ACTION_TYPE_BOMBING : WBActionType.WB_ACTION_TYPE_COMBAT, hex.m_gridCoordinates, Actors(stacks, airUnits), 0);
                        }
                    }
                    points = logic.ActivationPoints;
                    stacks = Select(logic, logic.GetBombingArtilleryStacks(hex), hex, true, ref points);
                    airUnits = logic.GetAirUnitsRestricted(logic.GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol), hex.m_gridCoordinates);
                    if (stacks.Count + airUnits.Count > 0 && CombatResult.GetOdds(null, hex.StackLogic, stacks, airUnits) > bestOdds)
                    {
                        bestOdds = CombatResult.GetOdds(null, hex.StackLogic, stacks, airUnits);
                        best = new WBAction(WBActionType.WB_ACTION_TYPE_BOMBING2, hex.m_gridCoordinates, Actors(stacks, airUnits), 0);
                    }
                }
                if (best == null || !Play(logic, result, best, bestOdds))
                {
                    return;
                }
            }
        }

        // Moves the stacks toward the goals, the best pair of stack and goal first (value over
        // distance) among those whose move plays (a path reaches the goal); a stack on an objective
        // worth something to its faction, or next to its goal, stays.
        private static void Move(ScenarioLogic logic, Dictionary<WBAction, float> result, ScenarioConstants.Faction faction)
        {
            Dictionary<HexagonLogic, float> objectives = Objectives(logic, faction);
            List<StackLogic> stacks = logic.Stacks.FindAll(delegate(StackLogic stack) { return stack.GetStackFaction() == faction && !(objectives.ContainsKey(stack.CurrentOccupiedHexagon) && objectives[stack.CurrentOccupiedHexagon] > 0f); });
            List<KeyValuePair<StackLogic, HexagonLogic>> failed = new List<KeyValuePair<StackLogic, HexagonLogic>>();
            while (true)
            {
                MoveAction best = null;
                StackLogic mover = null;
                HexagonLogic moverGoal = null;
                float bestScore = 0f;
                foreach (StackLogic stack in stacks)
                {
                    List<string> units = new List<string>();
                    int points = logic.ActivationPoints;
                    foreach (UnitData unit in stack.Units)
                    {
                        if (stack.GetUnitCurrentMovement(unit) > 0f && (unit.m_unitImpulsionData.Activated || points-- > 0))
                        {
                            units.Add(unit.ExcelId);
                        }
                    }
                    foreach (KeyValuePair<HexagonLogic, float> goal in Goals(logic, faction))
                    {
                        int distance = stack.GetCoordinates().DistanceTo(goal.Key.m_gridCoordinates);
                        HexagonLogic target = goal.Key.StackLogic == null ? goal.Key : null;
                        foreach (HexagonLogic neighbour in target == null ? goal.Key.Neighbours : new List<HexagonLogic>())
                        {
                            if (neighbour.StackLogic == null && (target == null || neighbour.m_gridCoordinates.DistanceTo(stack.GetCoordinates()) < target.m_gridCoordinates.DistanceTo(stack.GetCoordinates())))
                            {
                                target = neighbour;
                            }
                        }
                        if (units.Count > 0 && target != null && (target == goal.Key || distance > 1) && goal.Value / (1 + distance) > bestScore
                            && !failed.Contains(new KeyValuePair<StackLogic, HexagonLogic>(stack, goal.Key)))
                        {
                            bestScore = goal.Value / (1 + distance);
                            best = new MoveAction(units, target.m_gridCoordinates, 0);
                            mover = stack;
                            moverGoal = goal.Key;
                        }
                    }
                }
                if (best == null)
                {
                    return;
                }
                if (Play(logic, result, best, bestScore))
                {
                    stacks.Remove(mover);
                }
                else
                {
                    failed.Add(new KeyValuePair<StackLogic, HexagonLogic>(mover, moverGoal));
                }
            }
        }
    }
}
