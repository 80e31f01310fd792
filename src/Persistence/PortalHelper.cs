using System;
using System.Collections.Generic;
using GameRules;
using UnityEngine;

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

    // Scenario codes of the battle's catalogue rows ("battle;mode;faction;scenario") for that mode and faction.
    public List<string> getScenarioList(ScenarioConstants.BattleModes mode, string battleCode, ScenarioConstants.Faction faction)
    {
        TextAsset catalogue = Resources.Load(CataloguePath) as TextAsset;
        if (null == catalogue)
        {
            throw new KeyNotFoundException("Unable to load resource: " + CataloguePath);
        }

        List<string> scenarios = new List<string>();
        foreach (string line in catalogue.text.Split('\n'))
        {
            string[] row = line.Trim().Split(';');
            if (row.Length == 4 && row[0].Substring(2, 3) == battleCode && mode.Equals(Enum.Parse(typeof(ScenarioConstants.BattleModes), row[1])) && faction.Equals(Enum.Parse(typeof(ScenarioConstants.Faction), row[2])))
            {
                scenarios.Add(row[3]);
            }
        }
        return scenarios;
    }

    public List<string> getScenarioList(BattleModes mode, string battleCode, ScenarioConstants.Faction faction)
    {
        throw new NotImplementedException("gap");
    }

    public BattleModes GetBattleModefromScenario(string battleName, ScenarioConstants.Faction faction)
    {
        throw new NotImplementedException("gap");
    }
}
