using System;
using System.Collections.Generic;

namespace GameRules
{
    public class ScenarioLogic
    {
        public enum EndGameType { PlayerVictory, PlayerVictoryPointsPlayer, PlayerVictoryPointsIA }

        public ScenarioData ScenarioDatas { get; set; }
        public int ActivationPoints { get; set; }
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

        public static string GetFactionKey(ScenarioConstants.Faction faction) { throw new NotImplementedException("gap"); }

        public List<HexagonLogic> GetTargetableHexagons(StackLogic stack) { throw new NotImplementedException("gap"); }
        public bool IsTargetableHexagon(HexagonLogic hexagon) { throw new NotImplementedException("gap"); }
        public void ComputeUnitImpulsionVisibility(StackLogic stack, MapCoordinate coordinate) { throw new NotImplementedException("gap"); }
        public void ComputeEnemyUnitsVisibility() { throw new NotImplementedException("gap"); }
        public void ComputeEnemyUnitsVisibility(bool displayVisibility) { throw new NotImplementedException("gap"); }
        public int GetCurrentTurnDisplayed() { throw new NotImplementedException("gap"); }
        public int GetCurrentTurnDisplayed(int turn) { throw new NotImplementedException("gap"); }
        public int GetScenarioEndTurnDisplayed() { throw new NotImplementedException("gap"); }
        public List<StackLogic> GetStacksWithSelectedUnitsFromActorsList(List<string> actors) { throw new NotImplementedException("gap"); }
        public void ComputeStackLogicCode(StackLogic attacker, List<StackLogic> supporting, StackLogic target) { throw new NotImplementedException("gap"); }
        public StackVisibility GetDetection() { throw new NotImplementedException("gap"); }
        public List<StackLogic> GetStacks(StackGetterFlags flags) { throw new NotImplementedException("gap"); }
        public StackVisibility GetBestUnitVisibilityLevel(List<StackLogic> observers, StackLogic stack, MapCoordinate coordinate) { throw new NotImplementedException("gap"); }
        public ScenarioConstants.ReplenishmentMode GetReplenishmentModeForFaction(ScenarioConstants.Faction faction) { throw new NotImplementedException("gap"); }
        public List<ReplenishmentAction> LaunchAutomaticReplenishment(ScenarioConstants.Faction faction) { throw new NotImplementedException("gap"); }
        public List<HexagonLogic> GetBombableHexs() { throw new NotImplementedException("gap"); }
        public List<AirUnitLogic> GetAndSelectAirUnitsFromList(List<AirUnitLogic> airUnits) { throw new NotImplementedException("gap"); }
        public List<AirUnitLogic> GetAirUnits(StackGetterFlags flags, AirUnitMissionFlags missions) { throw new NotImplementedException("gap"); }
        public List<AirUnitLogic> GetAirUnitsRestricted(List<AirUnitLogic> airUnits, MapCoordinate coordinate) { throw new NotImplementedException("gap"); }
        public List<StackLogic> GetBombingArtilleryStacks(HexagonLogic target) { throw new NotImplementedException("gap"); }
        public List<StackLogic> GetPossibleAttackers(HexagonLogic target) { throw new NotImplementedException("gap"); }
        public List<StackLogic> RetreatEndLogic() { throw new NotImplementedException("gap"); }
        public bool IsPlayerTurn() { throw new NotImplementedException("gap"); }
        public void LoadTurnBeginningPanelInfos(ScenarioConstants.Faction faction) { throw new NotImplementedException("gap"); }
        public void EndGamePoints() { throw new NotImplementedException("gap"); }
        public EndGameType GetVictoryType() { throw new NotImplementedException("gap"); }
        public EndGameType GetVictoryType(bool option) { throw new NotImplementedException("gap"); }
        public float GetVictoryPointsDifference() { throw new NotImplementedException("gap"); }
        public bool IsEndGame_ImmediateVictory() { throw new NotImplementedException("gap"); }
        public float GetPlayerScore() { throw new NotImplementedException("gap"); }
        public void EndImpulsion() { throw new NotImplementedException("gap"); }
        public bool IsEndGameSolo() { throw new NotImplementedException("gap"); }
        public bool IsEndGameMultiPlayer() { throw new NotImplementedException("gap"); }
        public string GetDebugRandomLogs() { throw new NotImplementedException("gap"); }
        public float[] GetFactionLightColor(ScenarioConstants.Faction faction) { throw new NotImplementedException("gap"); }
        public float[] GetBorderColor() { throw new NotImplementedException("gap"); }
        public List<ObjectiveDisplay> GetObjectivesDisplay3D() { throw new NotImplementedException("gap"); }
        public int GetMaxStackLimitForFaction(ScenarioConstants.Faction faction) { throw new NotImplementedException("gap"); }
        public int GetMaxStackSpecialUnitsLimitForFaction(ScenarioConstants.Faction faction) { throw new NotImplementedException("gap"); }
        public StackLogic GetStackFromUnitsList(string unitId) { throw new NotImplementedException("gap"); }
        public void OverwriteEndTurn(int endTurn) { throw new NotImplementedException("gap"); }
        public int GetMaxImpulsion() { throw new NotImplementedException("gap"); }
        public void CreateImpulsionRandom() { throw new NotImplementedException("gap"); }
        public void StartNewImpulsion() { throw new NotImplementedException("gap"); }
    }
}
