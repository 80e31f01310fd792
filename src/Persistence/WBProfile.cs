using System;
using System.Collections.Generic;
using GameRules;

/// <summary>
/// The player's profile: scores per scenario and faction, XP and grade, achievement meters, the
/// tutorials done, and the Grid and Objectives settings. Kept as ';'-separated lines.
/// </summary>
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
    public Dictionary<WBAchievementsMeters, int> AchievementMeters = new Dictionary<WBAchievementsMeters, int>();

    public void IncreaseAchievementMeter(WBAchievementsMeters meter)
    {
        IncreaseAchievementMeter(meter, 1);
    }

    public void IncreaseAchievementMeter(WBAchievementsMeters meter, int amount)
    {
        int value;
        AchievementMeters.TryGetValue(meter, out value);
        AchievementMeters[meter] = value + amount;
    }

    public void AddOrUpdateScenarioVictory(ScenarioVictory victory)
    {
        ScoreList[victory.ScenarioId] = victory;
    }

    public string Save()
    {
        List<string> lines = new List<string> { "Grade;" + Grade, "Xp;" + Xp, "Grid;" + Grid, "Objectives;" + Objectives };
        foreach (string tutorial in TutorialsDone)
        {
            lines.Add("Tutorial;" + tutorial);
        }
        foreach (ScenarioVictory victory in ScoreList.Values)
        {
            lines.Add("Score;" + victory.ScenarioId + ";" + victory.VictoryPointsDifference + ";" + victory.VictoryType);
        }
        foreach (KeyValuePair<WBAchievementsMeters, int> meter in AchievementMeters)
        {
            lines.Add("Meter;" + meter.Key + ";" + meter.Value);
        }
        return string.Join("\n", lines.ToArray());
    }

    public static WBProfile Load(string text)
    {
        WBProfile profile = new WBProfile();
        foreach (string line in text.Split('\n'))
        {
            string[] row = line.Split(';');
            switch (row[0])
            {
                case "Grade": profile.Grade = int.Parse(row[1]); break;
                case "Xp": profile.Xp = int.Parse(row[1]); break;
                case "Grid": profile.Grid = int.Parse(row[1]); break;
                case "Objectives": profile.Objectives = int.Parse(row[1]); break;
                case "Tutorial": profile.TutorialsDone.Add(row[1]); break;
                case "Score": profile.AddOrUpdateScenarioVictory(new ScenarioVictory(row[1], int.Parse(row[2]), (ScenarioLogic.EndGameType)Enum.Parse(typeof(ScenarioLogic.EndGameType), row[3]))); break;
                case "Meter": profile.AchievementMeters[(WBAchievementsMeters)Enum.Parse(typeof(WBAchievementsMeters), row[1])] = int.Parse(row[2]); break;
            }
        }
        return profile;
    }
}
