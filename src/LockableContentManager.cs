using UnityEngine;
using System.Collections.Generic;

public class LockableContentManager
{
    #region Attributes

    private static LockableContentManager m_instance = null;
    public List<string> ExcelIdUnlocked = new List<string>();
    public string LastFreeScenario { get; private set; }

    #endregion

    private LockableContentManager()
    {}

    #region Getter/Setter

    public static LockableContentManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new LockableContentManager();
            }
            return m_instance;
        }
    }

    #endregion

    public void InitLockableContent()
    {
        List<string> excelIdsWB002_1 = PortalHelper.Instance.getScenarioList(GameRules.ScenarioConstants.BattleModes.SINGLE_PLAYER, "WB002".Substring(2, 3), GameRules.ScenarioConstants.Faction.ALLIANCE);
        List<string> excelIdsWB002_2 = PortalHelper.Instance.getScenarioList(GameRules.ScenarioConstants.BattleModes.SINGLE_PLAYER, "WB002".Substring(2, 3), GameRules.ScenarioConstants.Faction.AXIS);
        List<string> excelIdsWB007_1 = PortalHelper.Instance.getScenarioList(GameRules.ScenarioConstants.BattleModes.SINGLE_PLAYER, "WB007".Substring(2, 3), GameRules.ScenarioConstants.Faction.ALLIANCE);
        List<string> excelIdsWB007_2 = PortalHelper.Instance.getScenarioList(GameRules.ScenarioConstants.BattleModes.SINGLE_PLAYER, "WB007".Substring(2, 3), GameRules.ScenarioConstants.Faction.AXIS);

        List<string> excelIds = new List<string>();

        foreach (string excelId1 in excelIdsWB002_1)
        {
            string excelId = "WB002" + excelId1;
            if (!excelIds.Contains(excelId))
            {
                excelIds.Add(excelId);
            }
        }
        foreach (string excelId2 in excelIdsWB002_2)
        {
            string excelId = "WB002" + excelId2;
            if (!excelIds.Contains(excelId))
            {
                excelIds.Add(excelId);
            }
        }
        foreach (string excelId3 in excelIdsWB007_1)
        {
            string excelId = "WB007" + excelId3;
            if (!excelIds.Contains(excelId))
            {
                excelIds.Add(excelId);
            }
        }
        foreach (string excelId4 in excelIdsWB007_2)
        {
            string excelId = "WB007" + excelId4;
            if (!excelIds.Contains(excelId))
            {
                excelIds.Add(excelId);
            }
        }

        ExcelIdUnlocked.AddRange(excelIds);

        LastFreeScenario = "S21";
    }

    public bool IsContentUnlocked(string excelId)
    {
            return true;
    }

    public void AddUnlockedContent(string excelId)
    {
		ExcelIdUnlocked.Add(excelId);
    }

    public void AddUnlockedContent(List<string> excelId)
    {
        ExcelIdUnlocked.AddRange(excelId);
    }
}
