using System;
using System.Collections.Generic;

namespace GameRules
{
    // How well the other side knows a stack, lowest first: Hidden (not detected), FOG_OF_WAR
    // (in sight range behind a crest: there, details unknown), Seen (in line of sight), Visible
    // (adjacent, or the viewer's own). None: never shown (not selectable).
    public enum StackVisibility { None, Hidden, FOG_OF_WAR, Seen, Visible }

    // Faction filters: PLAYER_ONLY / ENEMY_ONLY against the player's faction (both or neither:
    // every faction); StackGetterFilterFactionEnemy: not the active faction. Stacks on land are
    // always searched, on water only with SEARCH_IN_WATER; air units are not stacks (AirUnits).
    // EXCLUDE_CARGO leaves out land units carried by a naval unit.
    [Flags]
    public enum StackGetterFlags
    {
        PLAYER_ONLY = 1,
        ENEMY_ONLY = 2,
        Everyone = PLAYER_ONLY | ENEMY_ONLY,
        StackGetterFilterFactionEnemy = 4,
        EXCLUDE_CARGO = 8,
        SEARCH_IN_AIR = 16,
        SEARCH_IN_WATER = 32
    }

    /// <summary>
    /// The units on one hex. Movement: the selected units move together with the least movement
    /// left among them; entering a hex costs its terrain's cost; a land stack stays off water and
    /// a naval one on it; no stack enters an enemy's hex, and one stops on entering an enemy zone
    /// of control. Strategic movement runs from road to road at 0.5 a hex, outside any zone of
    /// control, from a hex no enemy controls.
    /// </summary>
    public class StackLogic
    {
        public List<UnitData> Units { get; set; }
        public List<UnitData> SelectedUnits { get; set; }
        public HexagonLogic CurrentOccupiedHexagon { get; set; }
        public ScenarioLogic ScenarioLogic { get; set; }
        public StackVisibility Visibility { get; set; }
        public List<HexagonLogic> AvailablesHexagons { get; set; }
        public List<HexagonLogic> StratAvailablesHexagons { get; set; }
        public List<HexagonLogic> VisibleZocHexagons { get; set; }
        public List<HexagonLogic> ZocList { get; set; }
        public float CurrentPathCost { get; set; }
        public bool selectedUnitsHasChange { get; set; }

        private bool m_pathStrategic;

        public StackLogic(ScenarioLogic scenarioLogic, HexagonLogic hexagon)
        {
            ScenarioLogic = scenarioLogic;
            CurrentOccupiedHexagon = hexagon;
            hexagon.StackLogic = this;
            Units = new List<UnitData>();
            SelectedUnits = new List<UnitData>();
            AvailablesHexagons = new List<HexagonLogic>();
            StratAvailablesHexagons = new List<HexagonLogic>();
            VisibleZocHexagons = new List<HexagonLogic>();
            ZocList = new List<HexagonLogic>();
        }

        public MapCoordinate GetCoordinates()
        {
            return CurrentOccupiedHexagon.m_gridCoordinates;
        }

        private int Parameter(UnitData unit, UnitDataParameterId id)
        {
            return ScenarioLogic.ParametersData.GetParameterInt(unit.ExcelId, (int)id);
        }

        // The least movement left among the selected units.
        private float Budget()
        {
            float budget = SelectedUnits.Count == 0 ? 0f : float.MaxValue;
            foreach (UnitData unit in SelectedUnits)
            {
                budget = Math.Min(budget, GetUnitCurrentMovement(unit));
            }
            return budget;
        }

        private bool InZoc(HexagonLogic hex, bool knownOnly)
        {
            ZocType zoc = hex.GetZocType(GetStackFaction());
            return knownOnly ? zoc == ZocType.VISIBLE : zoc != ZocType.NONE;
        }

        // The cost of one step, or -1 when it is not allowed. knownOnly: only the enemies this
        // side knows of block (what the player plans with).
        private float StepCost(HexagonLogic from, HexagonLogic to, bool strategic, bool knownOnly)
        {
            StackLogic other = to.StackLogic;
            if (to.Terrain.IsWater != IsStackNaval() || (from != CurrentOccupiedHexagon && InZoc(from, knownOnly))
                || (other != null && other.GetStackFaction() != GetStackFaction() && (!knownOnly || other.Visibility > StackVisibility.Hidden)))
            {
                return -1f;
            }
            if (strategic)
            {
                return from.Road && to.Road && !InZoc(to, knownOnly) ? 0.5f : -1f;
            }
            return to.Terrain.MoveCost;
        }

        // Cheapest costs from the stack's hex within the budget; fills previous.
        private Dictionary<HexagonLogic, float> Search(bool strategic, bool knownOnly, float budget, Dictionary<HexagonLogic, HexagonLogic> previous)
        {
            Dictionary<HexagonLogic, float> costs = new Dictionary<HexagonLogic, float>();
            costs[CurrentOccupiedHexagon] = 0f;
            if (strategic && CurrentOccupiedHexagon.GetZocType(GetStackFaction()) != ZocType.NONE)
            {
                return costs;
            }
            List<HexagonLogic> open = new List<HexagonLogic>();
            open.Add(CurrentOccupiedHexagon);
            while (open.Count > 0)
            {
                HexagonLogic hex = open[0];
                foreach (HexagonLogic candidate in open)
                {
                    if (costs[candidate] < costs[hex])
                    {
                        hex = candidate;
                    }
                }
                open.Remove(hex);
                foreach (HexagonLogic neighbour in hex.Neighbours)
                {
                    float step = StepCost(hex, neighbour, strategic, knownOnly);
                    float cost = costs[hex] + step;
                    if (step >= 0f && cost <= budget && (!costs.ContainsKey(neighbour) || cost < costs[neighbour]))
                    {
                        costs[neighbour] = cost;
                        previous[neighbour] = hex;
                        if (!open.Contains(neighbour))
                        {
                            open.Add(neighbour);
                        }
                    }
                }
            }
            return costs;
        }

        // Whether the selected units may end their move on the hex (stack limits).
        public bool CanEndOn(HexagonLogic hex)
        {
            return hex.StackLogic == this || CanEndOn(hex, SelectedUnits);
        }

        // Whether the units may join the hex's stack, if any: same faction, within its stack limits.
        public static bool CanEndOn(HexagonLogic hex, List<UnitData> units)
        {
            StackLogic other = hex.StackLogic;
            if (other == null)
            {
                return true;
            }
            ScenarioConstants.Faction faction = other.GetStackFaction();
            List<UnitData> all = new List<UnitData>(other.Units);
            all.AddRange(units);
            return units.TrueForAll(delegate(UnitData unit) { return unit.GetUnitFaction(other.ScenarioLogic.ParametersData) == faction; })
                && other.ScenarioLogic.IsWithinStackLimits(all, faction);
        }

        // AvailablesHexagons: reachable hexes outside a known enemy zone of control;
        // VisibleZocHexagons: reachable ones inside. Clears the strategic hexes.
        public void ComputeAvailableHexagons()
        {
            AvailablesHexagons = new List<HexagonLogic>();
            VisibleZocHexagons = new List<HexagonLogic>();
            StratAvailablesHexagons = new List<HexagonLogic>();
            foreach (HexagonLogic hex in Search(false, true, Budget(), new Dictionary<HexagonLogic, HexagonLogic>()).Keys)
            {
                if (hex != CurrentOccupiedHexagon && CanEndOn(hex))
                {
                    (InZoc(hex, true) ? VisibleZocHexagons : AvailablesHexagons).Add(hex);
                }
            }
        }

        // The hexes only strategic movement reaches.
        public void ComputeStratAvailableHexagons()
        {
            StratAvailablesHexagons = new List<HexagonLogic>();
            foreach (HexagonLogic hex in Search(true, true, Budget(), new Dictionary<HexagonLogic, HexagonLogic>()).Keys)
            {
                if (hex != CurrentOccupiedHexagon && !AvailablesHexagons.Contains(hex) && !VisibleZocHexagons.Contains(hex) && CanEndOn(hex))
                {
                    StratAvailablesHexagons.Add(hex);
                }
            }
        }

        /// <summary>
        /// The cheapest path from the stack's hex (first) to the target: by normal movement, else
        /// by strategic movement, else the cheapest whatever the movement left; just the stack's
        /// hex when none. knownOnly: plan with the enemies this side knows of only.
        /// CurrentPathCost is its cost.
        /// </summary>
        public List<HexagonLogic> ComputeShortestPathList(HexagonLogic target, bool knownOnly)
        {
            Dictionary<HexagonLogic, HexagonLogic> previous = new Dictionary<HexagonLogic, HexagonLogic>();
            Dictionary<HexagonLogic, float> costs = null;
            for (int pass = 0; pass < 3; pass++)
            {
                previous.Clear();
                m_pathStrategic = pass == 1;
                costs = Search(m_pathStrategic, knownOnly, pass == 2 ? float.MaxValue : Budget(), previous);
                if (costs.ContainsKey(target))
                {
                    break;
                }
            }
            List<HexagonLogic> path = new List<HexagonLogic>();
            CurrentPathCost = costs.ContainsKey(target) ? costs[target] : 0f;
            for (HexagonLogic hex = costs.ContainsKey(target) ? target : CurrentOccupiedHexagon; hex != null; hex = previous.ContainsKey(hex) ? previous[hex] : null)
            {
                path.Insert(0, hex);
            }
            return path;
        }

        /// <summary>
        /// The part of a path from ComputeShortestPathList that can really be walked: it stops
        /// before an enemy's hex (hidden ones too), on entering any enemy zone of control, when the
        /// movement left runs out, and steps back from hexes it may not end on.
        /// </summary>
        public List<HexagonLogic> ComputePossiblePath(List<HexagonLogic> path)
        {
            List<HexagonLogic> walked = new List<HexagonLogic>();
            float cost = 0f;
            float budget = Budget();
            for (int i = 0; i < path.Count; i++)
            {
                float step = i == 0 ? 0f : StepCost(path[i - 1], path[i], m_pathStrategic, false);
                if (step < 0f || cost + step > budget)
                {
                    break;
                }
                cost += step;
                walked.Add(path[i]);
            }
            while (walked.Count > 1 && !CanEndOn(walked[walked.Count - 1]))
            {
                walked.RemoveAt(walked.Count - 1);
            }
            return walked;
        }

        // The movement a path from ComputePossiblePath costs.
        public float GetPathCost(List<HexagonLogic> path)
        {
            float cost = 0f;
            for (int i = 1; i < path.Count; i++)
            {
                cost += StepCost(path[i - 1], path[i], m_pathStrategic, false);
            }
            return cost;
        }

        public int GetUnactivatedUnitsCountInSelection()
        {
            return SelectedUnits.FindAll(delegate(UnitData unit) { return !unit.m_unitImpulsionData.Activated; }).Count;
        }

        // The stack belongs to the active faction and a unit of it can still move.
        public bool IsStackAvailable()
        {
            return GetStackFaction() == ScenarioLogic.ScenarioDatas.ActiveFaction && Units.Exists(delegate(UnitData unit) { return GetUnitCurrentMovement(unit) > 0f; });
        }

        // The stack belongs to the active faction and every selected unit can still move.
        public bool IsSelectedAvailable()
        {
            return GetStackFaction() == ScenarioLogic.ScenarioDatas.ActiveFaction && SelectedUnits.Count > 0 && SelectedUnits.TrueForAll(delegate(UnitData unit) { return GetUnitCurrentMovement(unit) > 0f; });
        }

        public void SelectAllUnits()
        {
            SelectedUnits.Clear();
            SelectedUnits.AddRange(Units);
        }

        public void ResetSelectedUnits()
        {
            SelectedUnits.Clear();
        }

        // Only artillery (support) is selected: the attack is a bombardment.
        public bool OnlySupportsAreSelected()
        {
            return SelectedUnits.Count > 0 && SelectedUnits.TrueForAll(IsUnitArtillery);
        }

        public MapOrientation GetOrientation()
        {
            return Units[0].Orientation;
        }

        public void SetOrientation(MapOrientation orientation)
        {
            foreach (UnitData unit in Units)
            {
                unit.Orientation = orientation;
            }
        }

        public MapOrientation GetAttackOrientationByLine(MapCoordinate target)
        {
            return CurrentOccupiedHexagon.GetOrientationByHexagonFacing(target);
        }

        public ScenarioConstants.Faction GetStackFaction()
        {
            return Units[0].GetUnitFaction(ScenarioLogic.ParametersData);
        }

        // The shoot type of the first selected unit (else the first unit).
        public int GetShootType()
        {
            return Parameter(SelectedUnits.Count > 0 ? SelectedUnits[0] : Units[0], UnitDataParameterId.SHOOT);
        }

        public int GetDeathType()
        {
            return Parameter(Units[0], UnitDataParameterId.DEATH);
        }

        public int GetStackWeight()
        {
            return ScenarioLogic.GetStackWeight(Units);
        }

        public int GetSpecialUnitsCount()
        {
            return ScenarioLogic.GetSpecialUnitsCount(Units);
        }

        public SupplyLevel GetStackSupplyLevel()
        {
            return ScenarioLogic.GetSupplyLevel(CurrentOccupiedHexagon, GetStackFaction());
        }

        public bool IsStackNaval()
        {
            return Units.Exists(IsUnitNaval);
        }

        public bool IsPlayerStack()
        {
            return GetStackFaction() == ScenarioLogic.ScenarioDatas.PlayerFaction;
        }

        public bool IsUnitCommander(UnitData unit)
        {
            return Parameter(unit, UnitDataParameterId.ROLE) == (int)UnitDataRoleId.ComId;
        }

        public bool IsUnitNaval(UnitData unit)
        {
            return Parameter(unit, UnitDataParameterId.TYPE) == (int)ScenarioParameters.UnitType.NAVAL;
        }

        public bool IsUnitArtillery(UnitData unit)
        {
            return Parameter(unit, UnitDataParameterId.TYPE) == (int)ScenarioParameters.UnitType.ARTILLERY;
        }

        public float GetUnitCurrentMovement(UnitData unit)
        {
            return GetUnitBaseMovement(unit) - unit.m_unitImpulsionData.MovementUsed;
        }

        public float GetUnitBaseMovement(UnitData unit)
        {
            return Parameter(unit, UnitDataParameterId.MOVEMENT);
        }

        public float GetUnitNormalMovement(UnitData unit)
        {
            return GetUnitBaseMovement(unit);
        }

        public int GetUnitAttackRange(UnitData unit)
        {
            return Parameter(unit, UnitDataParameterId.RANGE);
        }

        public int GetUnitNormalAttack(UnitData unit)
        {
            return Parameter(unit, UnitDataParameterId.ATTACK);
        }

        public int GetUnitDefence(UnitData unit)
        {
            return Parameter(unit, UnitDataParameterId.DEFENCE);
        }

        public int GetUnitMaxStrength(UnitData unit)
        {
            return Parameter(unit, UnitDataParameterId.STRENGTH);
        }

        // The strength left: the table's strength less the hits taken.
        public int GetUnitStrength(UnitData unit)
        {
            return GetUnitMaxStrength(unit) - unit.Hits;
        }

        public ScenarioConstants.UnitType GetUnitType(UnitData unit)
        {
            return IsUnitCommander(unit) ? ScenarioConstants.UnitType.Commander : ScenarioConstants.UnitType.Troop;
        }
    }
}
