using System;
using System.Collections.Generic;
using GameRules;

public class WBProfile
{
    public enum WBAchievementsMeters
    {
        AM_Surrender,
        AM_GeosiegeCompleted,
        AM_ScenariosWinned,
        AM_VictoryWithoutLoss,
        AM_VictoryCampaign,
        AM_VictoryBattle,
        AMPH_LAND,
        KILL_SUPER_CHAR,
        KILL_VETERAN
    }

    public Dictionary<string, ScenarioVictory> ScoreList = new Dictionary<string, ScenarioVictory>();
    public int Grade;
    public int Xp;
    public List<string> TutorialsDone = new List<string>();
    public int Grid;
    public int Objectives;

    public void IncreaseAchievementMeter(WBAchievementsMeters meter)
    {
        throw new NotImplementedException("gap");
    }

    public void IncreaseAchievementMeter(WBAchievementsMeters meter, int amount)
    {
        throw new NotImplementedException("gap");
    }

    public void AddOrUpdateScenarioVictory(ScenarioVictory victory)
    {
        throw new NotImplementedException("gap");
    }
}
