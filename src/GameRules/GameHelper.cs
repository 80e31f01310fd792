using System;

namespace GameRules
{
    public static class GameHelper
    {
        public static float GetXpEarned(ScenarioVictory previousRecord, float playerScore) { throw new NotImplementedException("gap"); }
        public static float GetXpFromVictoryType(ScenarioLogic.EndGameType victoryType, float basicXp) { throw new NotImplementedException("gap"); }
        public static float GetXpFromMultiplayer(float basicXp, int playerGrade, int opponentGrade) { throw new NotImplementedException("gap"); }
    }

    public class ScenarioVictory
    {
        public string ScenarioId { get; set; }
        public ScenarioLogic.EndGameType VictoryType { get; set; }

        public ScenarioVictory(string scenarioId, int victoryPointsDifference, ScenarioLogic.EndGameType victoryType) { throw new NotImplementedException("gap"); }
    }
}
