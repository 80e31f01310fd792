using System;
using System.Collections.Generic;

namespace GameRules
{
    public enum StackVisibility { None, Hidden, FOG_OF_WAR, Seen, Visible }

    [Flags]
    public enum StackGetterFlags
    {
        PLAYER_ONLY = 1,
        ENEMY_ONLY = 2,
        Everyone = PLAYER_ONLY | ENEMY_ONLY,
        StackGetterFilterFactionEnemy = ENEMY_ONLY,
        EXCLUDE_CARGO = 4,
        SEARCH_IN_AIR = 8,
        SEARCH_IN_WATER = 16
    }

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

        public MapCoordinate GetCoordinates() { throw new NotImplementedException("gap"); }
        public List<HexagonLogic> ComputeShortestPathList(HexagonLogic target, bool option) { throw new NotImplementedException("gap"); }
        public List<HexagonLogic> ComputePossiblePath(List<HexagonLogic> path) { throw new NotImplementedException("gap"); }
        public void ComputeAvailableHexagons() { throw new NotImplementedException("gap"); }
        public void ComputeStratAvailableHexagons() { throw new NotImplementedException("gap"); }
        public int GetUnactivatedUnitsCountInSelection() { throw new NotImplementedException("gap"); }
        public bool IsStackAvailable() { throw new NotImplementedException("gap"); }
        public bool IsSelectedAvailable() { throw new NotImplementedException("gap"); }
        public void SelectAllUnits() { throw new NotImplementedException("gap"); }
        public void ResetSelectedUnits() { throw new NotImplementedException("gap"); }
        public bool OnlySupportsAreSelected() { throw new NotImplementedException("gap"); }
        public MapOrientation GetOrientation() { throw new NotImplementedException("gap"); }
        public void SetOrientation(MapOrientation orientation) { throw new NotImplementedException("gap"); }
        public MapOrientation GetAttackOrientationByLine(MapCoordinate target) { throw new NotImplementedException("gap"); }
        public ScenarioConstants.Faction GetStackFaction() { throw new NotImplementedException("gap"); }
        public int GetShootType() { throw new NotImplementedException("gap"); }
        public int GetDeathType() { throw new NotImplementedException("gap"); }
        public int GetStackWeight() { throw new NotImplementedException("gap"); }
        public int GetSpecialUnitsCount() { throw new NotImplementedException("gap"); }
        public int GetStackSupplyLevel() { throw new NotImplementedException("gap"); }
        public bool IsStackNaval() { throw new NotImplementedException("gap"); }
        public bool IsPlayerStack() { throw new NotImplementedException("gap"); }
        public bool IsUnitCommander(UnitData unit) { throw new NotImplementedException("gap"); }
        public bool IsUnitNaval(UnitData unit) { throw new NotImplementedException("gap"); }
        public float GetUnitCurrentMovement(UnitData unit) { throw new NotImplementedException("gap"); }
        public float GetUnitBaseMovement(UnitData unit) { throw new NotImplementedException("gap"); }
        public float GetUnitNormalMovement(UnitData unit) { throw new NotImplementedException("gap"); }
        public int GetUnitAttackRange(UnitData unit) { throw new NotImplementedException("gap"); }
        public int GetUnitNormalAttack(UnitData unit) { throw new NotImplementedException("gap"); }
        public ScenarioConstants.UnitType GetUnitType(UnitData unit) { throw new NotImplementedException("gap"); }
    }
}
