using System;
using System.Collections.Generic;
using GameRules;

public class PortalHelper
{
    private const string CataloguePath = "Data/Catalogue";
    private static PortalHelper m_instance = null;

    public static PortalHelper Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new PortalHelper();
            }
            return m_instance;
        }
    }

    // Scenario codes of the battle's catalogue rows ("battle;mode;faction;scenario;battle mode") for that mode and faction.
    public List<string> getScenarioList(ScenarioConstants.BattleModes mode, string battleCode, ScenarioConstants.Faction faction)
    {
        return Rows(battleCode, faction, mode.ToString(), 1).ConvertAll(row => row[3]);
    }

    // The rows of the battle and faction whose column holds the value.
    private List<string[]> Rows(string battleCode, ScenarioConstants.Faction faction, string value, int column)
    {
        List<string[]> rows = new List<string[]>();
        foreach (string line in ResourceManager.Instance.LoadText(CataloguePath).Split('\n'))
        {
            string[] row = line.Trim().Split(';');
            if (row.Length == 5 && row[0].Substring(2, 3) == battleCode && row[column] == value && faction.Equals(Enum.Parse(typeof(ScenarioConstants.Faction), row[2])))
            {
                rows.Add(row);
            }
        }
        return rows;
    }

    public List<string> getScenarioList(BattleModes mode, string battleCode, ScenarioConstants.Faction faction)
    {
        return Rows(battleCode, faction, mode.ToString(), 4).ConvertAll(row => row[3]);
    }

    // The battle mode of the scenario ("WB002S01") played by the faction.
    public BattleModes GetBattleModefromScenario(string excelId, ScenarioConstants.Faction faction)
    {
        return (BattleModes)Enum.Parse(typeof(BattleModes), Rows(excelId.Substring(2, 3), faction, excelId.Substring(5), 3)[0][4]);
    }
}
