using System;

namespace GameRules
{
    public static class GameHelper
    {
        // A scenario won before earns half its score again.
        public static float GetXpEarned(ScenarioVictory previousRecord, float playerScore)
        {
            return playerScore / 2f;
        }

        // An immediate victory doubles the basic XP, a victory on VP adds half of it.
        public static float GetXpFromVictoryType(ScenarioLogic.EndGameType victoryType, float basicXp)
        {
            if (victoryType == ScenarioLogic.EndGameType.PlayerVictory)
            {
                return basicXp;
            }
            return victoryType == ScenarioLogic.EndGameType.PlayerVictoryPointsPlayer || victoryType == ScenarioLogic.EndGameType.PlayerVictoryPointsIA ? basicXp / 2f : 0f;
        }

        // A tenth of the basic XP for each grade the opponent stands above the player.
        public static float GetXpFromMultiplayer(float basicXp, int playerGrade, int opponentGrade)
        {
            return basicXp * Math.Max(0, opponentGrade - playerGrade) / 10f;
        }
    }

    public class ScenarioVictory
    {
        public string ScenarioId { get; set; }
        public int VictoryPointsDifference { get; set; }
        public ScenarioLogic.EndGameType VictoryType { get; set; }

        public ScenarioVictory(string scenarioId, int victoryPointsDifference, ScenarioLogic.EndGameType victoryType)
        {
            ScenarioId = scenarioId;
            VictoryPointsDifference = victoryPointsDifference;
            VictoryType = victoryType;
        }
    }
}
