using System;
using System.Collections.Generic;

namespace GameRules
{
    /// <summary>
    /// The rules of a running scenario, over its ScenarioData (the whole state) and the battle's
    /// map. Built with new ScenarioLogic(ScenarioData, ParametersData), e.g. from
    /// ScenarioData.Load("WB002S01") or from a saved ScenarioData.
    /// Turns: each turn has GetMaxImpulsion() impulsions; FIRST plays the odd ones, the other
    /// faction the even ones. VP: at each turn's end the occupant of each objective scores its
    /// per-turn VP, and its end VP at EndGamePoints. A faction holding all its immediate
    /// objectives wins at once.
    /// </summary>
    public class ScenarioLogic
    {
        public enum EndGameType { PlayerVictory, PlayerVictoryPointsPlayer, PlayerVictoryPointsIA, PlayerDefeat, Draw }

        // Sight range in hexes.
        public const int SightRange = 4;

        public ScenarioData ScenarioDatas { get; set; }
        public LogicMap LogicMap { get; set; }
        public ParametersData ParametersData { get; set; }
        public string BattleName { get; set; }
        public List<AirUnitLogic> AirUnits { get; set; }
        public CombatLosses m_combatLosses;
        public List<KeyValuePair<StackLogic, RetreatResultAnimation>> m_retreatDisplayResult;
        public List<UnitData> m_pursuitList;
        public StackLogic m_pursuitStack;
        public HexagonLogic m_pursuitHex;
        public MapCoordinate m_upCorner;
        public MapCoordinate m_downCorner;
        public int m_startingTurn;
        public Dictionary<HexagonLogic, int> HexagonAttacked { get; set; }
        public TBPInfos TBPinfos { get; set; }
        public List<OccupationObjective> OccupationObjectifs { get; set; }
        public List<MapCoordinate> ImmediateObjectifBlue { get; set; }
        public List<MapCoordinate> ImmediateObjectifRed { get; set; }
        public List<ReinforcementZone> RedReinforcementZones { get; set; }
        public List<ReinforcementZone> BlueReinforcementZones { get; set; }
        public List<StackLogic> Stacks { get; set; }

        private Random m_random;
        private List<string> m_randomLogs = new List<string>();

        public ScenarioLogic(ScenarioData scenarioData, ParametersData parametersData)
        {
            ScenarioDatas = scenarioData;
            ParametersData = parametersData;
            BattleName = scenarioData.BattleName;
            LogicMap = new LogicMap(BattleName);
            m_startingTurn = scenarioData.StartTurn;
            m_upCorner = scenarioData.UpCorner;
            m_downCorner = scenarioData.DownCorner;
            AirUnits = new List<AirUnitLogic>();
            foreach (UnitData unit in scenarioData.AirUnitsList)
            {
                AirUnitLogic air = new AirUnitLogic();
                air.AirUnitData = new AirUnitData();
                air.AirUnitData.ExcelId = unit.ExcelId;
                air.AirUnitData.Base = unit.Coordinates;
                AirUnits.Add(air);
            }
            m_combatLosses = new CombatLosses();
            m_retreatDisplayResult = new List<KeyValuePair<StackLogic, RetreatResultAnimation>>();
            m_pursuitList = new List<UnitData>();
            HexagonAttacked = new Dictionary<HexagonLogic, int>();
            TBPinfos = new TBPInfos();
            OccupationObjectifs = scenarioData.OccupationObjectives;
            ImmediateObjectifBlue = scenarioData.ImmediateObjectiveBlue;
            ImmediateObjectifRed = scenarioData.ImmediateObjectiveRed;
            RedReinforcementZones = new List<ReinforcementZone>();
            BlueReinforcementZones = new List<ReinforcementZone>();
            foreach (ReinforcementZone definition in scenarioData.ReinforcementZones)
            {
                ReinforcementZone zone = new ReinforcementZone();
                zone.Faction = definition.Faction;
                zone.Name = definition.Name;
                zone.CoordinatesList = new Dictionary<MapCoordinate, HexagonLogic>();
                foreach (MapCoordinate coordinate in definition.CoordinatesList.Keys)
                {
                    zone.CoordinatesList[coordinate] = LogicMap.GetHexagonByGridCoord(coordinate);
                }
                GetReinforcementZones(zone.Faction).Add(zone);
            }
            Stacks = new List<StackLogic>();
            foreach (UnitData unit in scenarioData.UnitsList)
            {
                PlaceUnits(new List<UnitData>(new UnitData[] { unit }), LogicMap.GetHexagonByGridCoord(unit.Coordinates));
            }
            m_random = new Random(ImpulsionSeed());
            for (int i = 0; i < scenarioData.RandomDraws; i++)
            {
                m_random.Next(2);
            }
            ComputeEnemyUnitsVisibility();
        }

        public int ActivationPoints
        {
            get { return ScenarioDatas.ActivationPoints; }
            set { ScenarioDatas.ActivationPoints = value; }
        }

        public static ScenarioConstants.Faction Other(ScenarioConstants.Faction faction)
        {
            return faction == ScenarioConstants.Faction.FACTION_RED ? ScenarioConstants.Faction.FACTION_BLUE : ScenarioConstants.Faction.FACTION_RED;
        }

        // ---- Units and stacks

        // Puts the units on the hex, joining the stack there (taking its facing) or making one.
        public StackLogic PlaceUnits(List<UnitData> units, HexagonLogic hex)
        {
            StackLogic stack = hex.StackLogic;
            if (stack == null)
            {
                stack = new StackLogic(this, hex);
                Stacks.Add(stack);
            }
            foreach (UnitData unit in units)
            {
                unit.Coordinates = new MapCoordinate(hex.m_gridCoordinates.m_x, hex.m_gridCoordinates.m_y);
                if (stack.Units.Count > 0)
                {
                    unit.Orientation = stack.GetOrientation();
                }
                stack.Units.Add(unit);
            }
            return stack;
        }

        // Takes the units out of their stack; an emptied stack leaves the map.
        public void RemoveUnits(StackLogic stack, List<UnitData> units)
        {
            stack.Units.RemoveAll(units.Contains);
            stack.SelectedUnits.RemoveAll(units.Contains);
            if (stack.Units.Count == 0)
            {
                Stacks.Remove(stack);
                stack.CurrentOccupiedHexagon.StackLogic = null;
            }
        }

        // A unit acting for the first time this impulsion spends one activation point.
        public void ActivateUnit(UnitData unit)
        {
            if (!unit.m_unitImpulsionData.Activated)
            {
                unit.m_unitImpulsionData.Activated = true;
                ActivationPoints--;
            }
        }

        // Whether the activation points left cover the units not activated yet.
        public bool CanActivate(List<UnitData> units)
        {
            return units.FindAll(delegate(UnitData unit) { return !unit.m_unitImpulsionData.Activated; }).Count <= ActivationPoints;
        }

        /// <summary>
        /// Moves the units of the stack to the hex, spending the cost from their movement and one
        /// activation point for each unit not yet activated this impulsion. Returns the stack they
        /// then form (the same one when the whole stack moves to an empty hex), with them selected.
        /// </summary>
        public StackLogic MoveUnits(StackLogic stack, List<UnitData> units, HexagonLogic destination, float cost)
        {
            units = new List<UnitData>(units);
            foreach (UnitData unit in units)
            {
                ActivateUnit(unit);
                unit.m_unitImpulsionData.MovementUsed += cost;
            }
            StackLogic result = stack;
            if (units.Count == stack.Units.Count && destination.StackLogic == null)
            {
                stack.CurrentOccupiedHexagon.StackLogic = null;
                stack.CurrentOccupiedHexagon = destination;
                destination.StackLogic = stack;
                foreach (UnitData unit in units)
                {
                    unit.Coordinates = new MapCoordinate(destination.m_gridCoordinates.m_x, destination.m_gridCoordinates.m_y);
                }
            }
            else
            {
                RemoveUnits(stack, units);
                bool split = destination.StackLogic == null;
                result = PlaceUnits(units, destination);
                if (split)
                {
                    result.Visibility = stack.Visibility;
                }
            }
            result.SelectedUnits.Clear();
            result.SelectedUnits.AddRange(units);
            UpdateZoc();
            return result;
        }

        public UnitData FindUnit(string unitId)
        {
            return ScenarioDatas.UnitsList.Find(delegate(UnitData unit) { return unit.ExcelId == unitId; });
        }

        public StackLogic GetStackFromUnitsList(string unitId)
        {
            return Stacks.Find(delegate(StackLogic stack) { return stack.Units.Exists(delegate(UnitData unit) { return unit.ExcelId == unitId; }); });
        }

        // The stacks holding any of the actors, each with just those actors selected.
        public List<StackLogic> GetStacksWithSelectedUnitsFromActorsList(List<string> actors)
        {
            List<StackLogic> result = new List<StackLogic>();
            foreach (StackLogic stack in Stacks)
            {
                List<UnitData> selected = stack.Units.FindAll(delegate(UnitData unit) { return actors.Contains(unit.ExcelId); });
                if (selected.Count > 0)
                {
                    stack.SelectedUnits.Clear();
                    stack.SelectedUnits.AddRange(selected);
                    result.Add(stack);
                }
            }
            return result;
        }

        public List<StackLogic> GetStacks(StackGetterFlags flags)
        {
            List<StackLogic> result = new List<StackLogic>();
            foreach (StackLogic stack in Stacks)
            {
                StackGetterFlags side = stack.IsPlayerStack() ? StackGetterFlags.PLAYER_ONLY : StackGetterFlags.ENEMY_ONLY;
                if (((flags & StackGetterFlags.Everyone) == 0 || (flags & side) != 0)
                    && ((flags & StackGetterFlags.StackGetterFilterFactionEnemy) == 0 || stack.GetStackFaction() != ScenarioDatas.ActiveFaction)
                    && (!stack.CurrentOccupiedHexagon.Terrain.IsWater || (flags & StackGetterFlags.SEARCH_IN_WATER) != 0)
                    && ((flags & StackGetterFlags.EXCLUDE_CARGO) == 0 || !stack.IsStackNaval() || stack.Units.TrueForAll(stack.IsUnitNaval)))
                {
                    result.Add(stack);
                }
            }
            return result;
        }

        public int GetMaxStackLimitForFaction(ScenarioConstants.Faction faction)
        {
            return ScenarioDatas.StackLimits[faction][0];
        }

        public int GetMaxStackSpecialUnitsLimitForFaction(ScenarioConstants.Faction faction)
        {
            return ScenarioDatas.StackLimits[faction][1];
        }

        public int GetStackWeight(List<UnitData> units)
        {
            int weight = 0;
            foreach (UnitData unit in units)
            {
                weight += ParametersData.GetParameterInt(unit.ExcelId, (int)UnitDataParameterId.WEIGHT);
            }
            return weight;
        }

        // The units whose SPECIAL is 1.
        public int GetSpecialUnitsCount(List<UnitData> units)
        {
            return units.FindAll(delegate(UnitData unit) { return ParametersData.GetParameterInt(unit.ExcelId, (int)UnitDataParameterId.SPECIAL) == 1; }).Count;
        }

        // Whether the units, as one stack of the faction, keep within its stack limits.
        public bool IsWithinStackLimits(List<UnitData> units, ScenarioConstants.Faction faction)
        {
            return GetStackWeight(units) <= GetMaxStackLimitForFaction(faction) && GetSpecialUnitsCount(units) <= GetMaxStackSpecialUnitsLimitForFaction(faction);
        }

        // ---- Zones of control and visibility

        // Each stack controls its neighbours against the other faction: VISIBLE where that faction
        // knows of it (Visibility above Hidden), else HIDDEN.
        public void UpdateZoc()
        {
            foreach (HexagonLogic hex in LogicMap.Hexagons)
            {
                hex.zocTypeRed = ZocType.NONE;
                hex.zocTypeBlue = ZocType.NONE;
            }
            foreach (StackLogic stack in Stacks)
            {
                ScenarioConstants.Faction enemy = Other(stack.GetStackFaction());
                ZocType zoc = stack.Visibility > StackVisibility.Hidden ? ZocType.VISIBLE : ZocType.HIDDEN;
                stack.ZocList = new List<HexagonLogic>(stack.CurrentOccupiedHexagon.Neighbours);
                foreach (HexagonLogic hex in stack.ZocList)
                {
                    if (zoc > hex.GetZocType(enemy))
                    {
                        hex.SetZocType(enemy, zoc);
                    }
                }
            }
        }

        // Sight between two hexes: blocked by a step of the line all of whose hexes stand higher
        // than both ends.
        public bool IsLineOfSightClear(MapCoordinate from, MapCoordinate to)
        {
            int top = Math.Max(LogicMap.GetHexagonByGridCoord(from).m_elevation, LogicMap.GetHexagonByGridCoord(to).m_elevation);
            foreach (List<MapCoordinate> step in new MapCubeCoordinate(from).LineDrawing(new MapCubeCoordinate(to), false))
            {
                if (step.TrueForAll(delegate(MapCoordinate c) { HexagonLogic hex = LogicMap.GetHexagonByGridCoord(c); return hex != null && hex.m_elevation > top; }))
                {
                    return false;
                }
            }
            return true;
        }

        // What an observer at one hex knows of a stack at another: Visible when adjacent; within
        // SightRange Seen, or FOG_OF_WAR behind a crest; else Hidden.
        public StackVisibility GetVisibilityLevel(MapCoordinate observer, MapCoordinate target)
        {
            int distance = observer.DistanceTo(target);
            if (distance <= 1)
            {
                return StackVisibility.Visible;
            }
            if (distance > SightRange)
            {
                return StackVisibility.Hidden;
            }
            return IsLineOfSightClear(observer, target) ? StackVisibility.Seen : StackVisibility.FOG_OF_WAR;
        }

        public StackVisibility GetBestUnitVisibilityLevel(List<StackLogic> observers, StackLogic stack, MapCoordinate coordinate)
        {
            StackVisibility best = StackVisibility.Hidden;
            foreach (StackLogic observer in observers)
            {
                StackVisibility level = GetVisibilityLevel(observer.GetCoordinates(), coordinate);
                if (observer != stack && level > best)
                {
                    best = level;
                }
            }
            return best;
        }

        public void ComputeEnemyUnitsVisibility()
        {
            ComputeEnemyUnitsVisibility(true);
        }

        // Every stack's visibility as the player's faction (playerView) or the active one sees
        // it: its own stacks are Visible, the others get the best level its stacks give.
        public void ComputeEnemyUnitsVisibility(bool playerView)
        {
            ScenarioConstants.Faction viewer = playerView ? ScenarioDatas.PlayerFaction : ScenarioDatas.ActiveFaction;
            List<StackLogic> observers = Stacks.FindAll(delegate(StackLogic stack) { return stack.GetStackFaction() == viewer; });
            foreach (StackLogic stack in Stacks)
            {
                stack.Visibility = stack.GetStackFaction() == viewer ? StackVisibility.Visible : GetBestUnitVisibilityLevel(observers, stack, stack.GetCoordinates());
            }
            UpdateZoc();
        }

        // A stack passing the coordinate raises what it sees of the other faction's stacks.
        public void ComputeUnitImpulsionVisibility(StackLogic stack, MapCoordinate coordinate)
        {
            foreach (StackLogic other in Stacks)
            {
                StackVisibility level = GetVisibilityLevel(coordinate, other.GetCoordinates());
                if (other.GetStackFaction() != stack.GetStackFaction() && level > other.Visibility)
                {
                    other.Visibility = level;
                }
            }
            UpdateZoc();
        }

        // How well a stack is known once it enters ground the enemy controls (MoveAction).
        public StackVisibility GetDetection()
        {
            return ScenarioDatas.Detection;
        }

        // ---- Turns and impulsions

        public int GetCurrentTurnDisplayed()
        {
            return GetCurrentTurnDisplayed(ScenarioDatas.CurrentTurn);
        }

        // Turns are shown counted from the scenario's start turn (which shows as 1).
        public int GetCurrentTurnDisplayed(int turn)
        {
            return turn - m_startingTurn + 1;
        }

        public int GetScenarioEndTurnDisplayed()
        {
            return GetCurrentTurnDisplayed(ScenarioDatas.EndTurn);
        }

        public void OverwriteEndTurn(int endTurn)
        {
            ScenarioDatas.EndTurn = endTurn;
        }

        public int GetMaxImpulsion()
        {
            return ScenarioDatas.ImpulsionsPerTurn;
        }

        public bool IsPlayerTurn()
        {
            return ScenarioDatas.ActiveFaction == ScenarioDatas.PlayerFaction;
        }

        private int ImpulsionSeed()
        {
            return ScenarioDatas.RandomSeed + ScenarioDatas.CurrentTurn * 100 + ScenarioDatas.CurrentImpulsion;
        }

        // The impulsion's random, seeded from the scenario's seed, turn and impulsion, so that
        // the same state and actions give the same draws.
        public void CreateImpulsionRandom()
        {
            ScenarioDatas.RandomDraws = 0;
            m_random = new Random(ImpulsionSeed());
            m_randomLogs.Clear();
        }

        // A draw in [0, max) from the impulsion's random, logged with its reason.
        public int GetRandom(int max, string reason)
        {
            int value = m_random.Next(max);
            ScenarioDatas.RandomDraws++;
            m_randomLogs.Add("T" + ScenarioDatas.CurrentTurn + " I" + ScenarioDatas.CurrentImpulsion + " #" + ScenarioDatas.RandomDraws + " " + reason + ": " + value + "/" + max);
            return value;
        }

        public string GetDebugRandomLogs()
        {
            return string.Join("\n", m_randomLogs.ToArray());
        }

        // Every unit gets its full movement and is not activated, the air units can fly again
        // and none is picked; the activation points refill.
        public void StartNewImpulsion()
        {
            foreach (UnitData unit in ScenarioDatas.UnitsList)
            {
                unit.m_unitImpulsionData = new UnitImpulsionData();
            }
            foreach (UnitData unit in ScenarioDatas.AirUnitsList)
            {
                unit.m_unitImpulsionData = new UnitImpulsionData();
            }
            foreach (AirUnitLogic air in AirUnits)
            {
                air.Selected = false;
            }
            ActivationPoints = ScenarioDatas.ActivationPointsPerImpulsion;
            HexagonAttacked.Clear();
            TBPinfos.LostedUnits.Clear();
            if (ScenarioDatas.CurrentImpulsion == 1)
            {
                LoadTurnBeginningPanelInfos(ScenarioDatas.PlayerFaction);
            }
        }

        // Advances the impulsion; after the turn's last one, the turn's VP are counted and the
        // next turn begins. The impulsion's faction becomes active.
        public void EndImpulsion()
        {
            ScenarioDatas.CurrentImpulsion++;
            if (ScenarioDatas.CurrentImpulsion > ScenarioDatas.ImpulsionsPerTurn)
            {
                CountObjectives(false);
                ScenarioDatas.CurrentImpulsion = 1;
                ScenarioDatas.CurrentTurn++;
            }
            ScenarioDatas.ActiveFaction = ScenarioDatas.CurrentImpulsion % 2 == 1 ? ScenarioDatas.FirstFaction : Other(ScenarioDatas.FirstFaction);
        }

        public void LoadTurnBeginningPanelInfos(ScenarioConstants.Faction faction)
        {
            TBPinfos = new TBPInfos();
            TBPinfos.Reinforcements = GetReinforcementUnits(faction).FindAll(delegate(UnitData unit) { return unit.StartingTurn == ScenarioDatas.CurrentTurn; });
        }

        // ---- Objectives and score

        private ScenarioConstants.Faction? Occupant(MapCoordinate coordinate)
        {
            StackLogic stack = LogicMap.GetHexagonByGridCoord(coordinate).StackLogic;
            return stack == null ? (ScenarioConstants.Faction?)null : stack.GetStackFaction();
        }

        private void CountObjectives(bool endPoints)
        {
            foreach (OccupationObjective objective in OccupationObjectifs)
            {
                ScenarioConstants.Faction? occupant = Occupant(objective.coordinate);
                if (occupant == ScenarioConstants.Faction.FACTION_BLUE)
                {
                    ScenarioDatas.Scores[ScenarioConstants.Faction.FACTION_BLUE].TotalVictoryPoint += endPoints ? objective.VPBlueEndPoints : objective.VPBluePerTurn;
                }
                else if (occupant == ScenarioConstants.Faction.FACTION_RED)
                {
                    ScenarioDatas.Scores[ScenarioConstants.Faction.FACTION_RED].TotalVictoryPoint += endPoints ? objective.VPRedEndPoints : objective.VPRedPerTurn;
                }
            }
        }

        public void EndGamePoints()
        {
            CountObjectives(true);
        }

        public List<ObjectiveDisplay> GetObjectivesDisplay3D()
        {
            return OccupationObjectifs.ConvertAll(delegate(OccupationObjective objective) { ObjectiveDisplay display = new ObjectiveDisplay(); display.m_objective = objective; return display; });
        }

        // The faction holding every one of its immediate objectives, if any.
        private ScenarioConstants.Faction? ImmediateWinner()
        {
            if (ImmediateObjectifBlue.Count > 0 && ImmediateObjectifBlue.TrueForAll(delegate(MapCoordinate c) { return Occupant(c) == ScenarioConstants.Faction.FACTION_BLUE; }))
            {
                return ScenarioConstants.Faction.FACTION_BLUE;
            }
            if (ImmediateObjectifRed.Count > 0 && ImmediateObjectifRed.TrueForAll(delegate(MapCoordinate c) { return Occupant(c) == ScenarioConstants.Faction.FACTION_RED; }))
            {
                return ScenarioConstants.Faction.FACTION_RED;
            }
            return null;
        }

        public bool IsEndGame_ImmediateVictory()
        {
            return ImmediateWinner() != null;
        }

        // The end turn is over or a faction won at once.
        public bool IsEndGameSolo()
        {
            return ScenarioDatas.CurrentTurn > ScenarioDatas.EndTurn || IsEndGame_ImmediateVictory();
        }

        public bool IsEndGameMultiPlayer()
        {
            return IsEndGameSolo();
        }

        public EndGameType GetVictoryType()
        {
            return GetVictoryType(PersistantSceneObjectHandler.Instance.IaActive);
        }

        // The player's result: immediate victory or defeat, else by VP (a win on VP against the
        // AI when againstIa).
        public EndGameType GetVictoryType(bool againstIa)
        {
            ScenarioConstants.Faction? winner = ImmediateWinner();
            if (winner != null)
            {
                return winner == ScenarioDatas.PlayerFaction ? EndGameType.PlayerVictory : EndGameType.PlayerDefeat;
            }
            float difference = GetVictoryPointsDifference();
            if (difference > 0)
            {
                return againstIa ? EndGameType.PlayerVictoryPointsIA : EndGameType.PlayerVictoryPointsPlayer;
            }
            return difference < 0 ? EndGameType.PlayerDefeat : EndGameType.Draw;
        }

        public float GetVictoryPointsDifference()
        {
            return GetPlayerScore() - ScenarioDatas.Scores[Other(ScenarioDatas.PlayerFaction)].TotalVictoryPoint;
        }

        public float GetPlayerScore()
        {
            return ScenarioDatas.Scores[ScenarioDatas.PlayerFaction].TotalVictoryPoint;
        }

        public static string GetFactionKey(ScenarioConstants.Faction faction)
        {
            return faction == ScenarioConstants.Faction.FACTION_RED ? "R" : "B";
        }

        public float[] GetFactionLightColor(ScenarioConstants.Faction faction)
        {
            return faction == ScenarioConstants.Faction.FACTION_RED ? new float[] { 1f, 0.45f, 0.4f, 1f } : new float[] { 0.45f, 0.6f, 1f, 1f };
        }

        // Borders are drawn in the active faction's colour.
        public float[] GetBorderColor()
        {
            return GetFactionLightColor(ScenarioDatas.ActiveFaction);
        }

        // ---- Reinforcement and replenishment

        // The faction's units in the box whose starting turn has come.
        public List<UnitData> GetReinforcementUnits(ScenarioConstants.Faction faction)
        {
            return ScenarioDatas.UnitsInReinforcementBox.FindAll(delegate(UnitData unit) { return unit.StartingTurn <= ScenarioDatas.CurrentTurn && unit.GetUnitFaction(ParametersData) == faction; });
        }

        public List<ReinforcementZone> GetReinforcementZones(ScenarioConstants.Faction faction)
        {
            return faction == ScenarioConstants.Faction.FACTION_RED ? RedReinforcementZones : BlueReinforcementZones;
        }

        public ScenarioConstants.ReplenishmentMode GetReplenishmentModeForFaction(ScenarioConstants.Faction faction)
        {
            return ScenarioDatas.ReplenishmentModes[faction];
        }

        // From the distance d to the faction's nearest supply point: SupplyPoint at 0, then one
        // level less every two hexes (Attack at 1-2 ... VeryLow at 9-10), NoSupply beyond.
        public SupplyLevel GetSupplyLevel(HexagonLogic hex, ScenarioConstants.Faction faction)
        {
            int best = (int)SupplyLevel.NoSupply;
            foreach (HexagonLogic point in LogicMap.Hexagons)
            {
                if (point.SupplyPoint == faction)
                {
                    best = Math.Max(best, (int)SupplyLevel.SupplyPoint - (hex.m_gridCoordinates.DistanceTo(point.m_gridCoordinates) + 1) / 2);
                }
            }
            return (SupplyLevel)best;
        }

        // One action per hurt unit of the faction: 2 strength back at Attack supply or better, 1
        // at Medium or better, none below.
        public List<ReplenishmentAction> LaunchAutomaticReplenishment(ScenarioConstants.Faction faction)
        {
            List<ReplenishmentAction> actions = new List<ReplenishmentAction>();
            foreach (StackLogic stack in Stacks)
            {
                SupplyLevel level = stack.GetStackSupplyLevel();
                int amount = level >= SupplyLevel.Attack ? 2 : (level >= SupplyLevel.Medium ? 1 : 0);
                foreach (UnitData unit in stack.Units)
                {
                    if (stack.GetStackFaction() == faction && unit.Hits > 0 && amount > 0)
                    {
                        actions.Add(new ReplenishmentAction(stack.GetCoordinates(), new List<string>(new string[] { unit.ExcelId }), Math.Min(amount, unit.Hits)));
                    }
                }
            }
            return actions;
        }

        // ---- Combat, air units and bombing

        // The stacks of the last combat, for RetreatEndLogic.
        internal List<StackLogic> CombatStacks = new List<StackLogic>();

        // The unit can attack the hex: it has an attack, movement left and the hex in range.
        public bool CanAttack(StackLogic stack, UnitData unit, HexagonLogic target)
        {
            return stack.GetUnitNormalAttack(unit) > 0 && stack.GetUnitCurrentMovement(unit) > 0f && stack.GetUnitAttackRange(unit) >= stack.GetCoordinates().DistanceTo(target.m_gridCoordinates);
        }

        // A hex holding a stack of the other faction that is known (above Hidden) and was not
        // attacked yet this impulsion.
        private bool IsEnemyTarget(HexagonLogic hex, ScenarioConstants.Faction faction)
        {
            return hex.StackLogic != null && hex.StackLogic.GetStackFaction() != faction && hex.StackLogic.Visibility > StackVisibility.Hidden && !HexagonAttacked.ContainsKey(hex);
        }

        // The enemy hexes a selected unit of the stack can attack.
        public List<HexagonLogic> GetTargetableHexagons(StackLogic stack)
        {
            List<HexagonLogic> result = new List<HexagonLogic>();
            foreach (HexagonLogic hex in LogicMap.Hexagons)
            {
                if (IsEnemyTarget(hex, stack.GetStackFaction()) && stack.SelectedUnits.Exists(delegate(UnitData unit) { return CanAttack(stack, unit, hex); }))
                {
                    result.Add(hex);
                }
            }
            return result;
        }

        // Some stack of the active faction can attack the hex.
        public bool IsTargetableHexagon(HexagonLogic hexagon)
        {
            return IsEnemyTarget(hexagon, ScenarioDatas.ActiveFaction) && GetPossibleAttackers(hexagon).Count > 0;
        }

        // The active faction's stacks with a unit that can attack the target (the attacker among
        // them); selections are kept.
        public List<StackLogic> GetPossibleAttackers(HexagonLogic target)
        {
            return Stacks.FindAll(delegate(StackLogic stack) { return stack.GetStackFaction() == ScenarioDatas.ActiveFaction && stack.Units.Exists(delegate(UnitData unit) { return CanAttack(stack, unit, target); }); });
        }

        // Before a ground attack: the attacker and supporting stacks keep selected only the units
        // that can attack the target; all the target's units are selected.
        public void ComputeStackLogicCode(StackLogic attacker, List<StackLogic> supporting, StackLogic target)
        {
            List<StackLogic> stacks = new List<StackLogic>(supporting);
            stacks.Add(attacker);
            foreach (StackLogic stack in stacks)
            {
                stack.SelectedUnits.RemoveAll(delegate(UnitData unit) { return !CanAttack(stack, unit, target.CurrentOccupiedHexagon); });
            }
            target.SelectAllUnits();
        }

        // The enemy hexes the active faction's artillery or bombers (Air_Sol) can reach.
        public List<HexagonLogic> GetBombableHexs()
        {
            List<HexagonLogic> result = new List<HexagonLogic>();
            List<AirUnitLogic> bombers = GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol);
            foreach (HexagonLogic hex in LogicMap.Hexagons)
            {
                if (IsEnemyTarget(hex, ScenarioDatas.ActiveFaction) && (GetBombingArtilleryStacks(hex).Count > 0 || GetAirUnitsRestricted(bombers, hex.m_gridCoordinates).Count > 0))
                {
                    result.Add(hex);
                }
            }
            return result;
        }

        // The air units of the list picked for the combat (Selected).
        public List<AirUnitLogic> GetAndSelectAirUnitsFromList(List<AirUnitLogic> airUnits)
        {
            return airUnits.FindAll(delegate(AirUnitLogic air) { return air.Selected; });
        }

        private UnitData FindAirUnit(AirUnitLogic air)
        {
            return ScenarioDatas.AirUnitsList.Find(delegate(UnitData unit) { return unit.ExcelId == air.AirUnitData.ExcelId; });
        }

        // The active faction's air units that have not flown this impulsion and fly one of the
        // missions (column MISSION), filtered by side as GetStacks does.
        public List<AirUnitLogic> GetAirUnits(StackGetterFlags flags, AirUnitMissionFlags missions)
        {
            return AirUnits.FindAll(delegate(AirUnitLogic air)
            {
                UnitData unit = FindAirUnit(air);
                ScenarioConstants.Faction faction = unit.GetUnitFaction(ParametersData);
                StackGetterFlags side = faction == ScenarioDatas.PlayerFaction ? StackGetterFlags.PLAYER_ONLY : StackGetterFlags.ENEMY_ONLY;
                return faction == ScenarioDatas.ActiveFaction && ((flags & StackGetterFlags.Everyone) == 0 || (flags & side) != 0) && !unit.m_unitImpulsionData.Activated
                    && (ParametersData.GetParameterInt(unit.ExcelId, (int)UnitDataParameterId.MISSION) & (int)missions) != 0;
            });
        }

        // Those whose base is within their range of the coordinate.
        public List<AirUnitLogic> GetAirUnitsRestricted(List<AirUnitLogic> airUnits, MapCoordinate coordinate)
        {
            return airUnits.FindAll(delegate(AirUnitLogic air) { return air.AirUnitData.Base.DistanceTo(coordinate) <= ParametersData.GetParameterInt(air.AirUnitData.ExcelId, (int)UnitDataParameterId.RANGE); });
        }

        // The active faction's stacks with an artillery unit that can fire at the target.
        public List<StackLogic> GetBombingArtilleryStacks(HexagonLogic target)
        {
            return GetPossibleAttackers(target).FindAll(delegate(StackLogic stack) { return stack.Units.Exists(delegate(UnitData unit) { return stack.IsUnitArtillery(unit) && CanAttack(stack, unit, target); }); });
        }

        // The units leave their stack and the game (LostUnits, and this impulsion's TBPinfos).
        public void LoseUnits(StackLogic stack, List<UnitData> units)
        {
            ScenarioDatas.UnitsList.RemoveAll(units.Contains);
            ScenarioDatas.LostUnits.AddRange(units);
            TBPinfos.LostedUnits.AddRange(units);
            RemoveUnits(stack, units);
        }

        /// <summary>
        /// Ends the last combat: the stacks of m_retreatDisplayResult come back on the map at
        /// their CurrentOccupiedHexagon with their destination orientation (joining a friendly
        /// stack there), or are lost (death, surrender). Returns the stacks of the combat to
        /// update, those with no unit left to destroy.
        /// </summary>
        public List<StackLogic> RetreatEndLogic()
        {
            List<StackLogic> result = CombatStacks;
            foreach (KeyValuePair<StackLogic, RetreatResultAnimation> retreat in m_retreatDisplayResult)
            {
                StackLogic stack = retreat.Key;
                HexagonLogic hex = stack.CurrentOccupiedHexagon;
                List<UnitData> units = new List<UnitData>(stack.Units);
                if (retreat.Value.m_retreatAction == RetreatResult.RETREAT_DEATH || retreat.Value.m_retreatAction == RetreatResult.RETREAT_SURRENDER)
                {
                    LoseUnits(stack, units);
                }
                else if (hex.StackLogic == null)
                {
                    hex.StackLogic = stack;
                    stack.SetOrientation(retreat.Value.m_destinationOrientation);
                    foreach (UnitData unit in units)
                    {
                        unit.Coordinates = new MapCoordinate(hex.m_gridCoordinates.m_x, hex.m_gridCoordinates.m_y);
                    }
                }
                else
                {
                    stack.Units.Clear();
                    stack.SelectedUnits.Clear();
                    Stacks.Remove(stack);
                    result.Add(PlaceUnits(units, hex));
                }
            }
            m_retreatDisplayResult.Clear();
            CombatStacks = new List<StackLogic>();
            UpdateZoc();
            return result;
        }
    }
}
