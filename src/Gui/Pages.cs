using System.Collections;
using System.Collections.Generic;
using GameRules;
using pumpkin.display;
using pumpkin.tweener;

// The fade page; no member is used.
public class Fade : GuiUniSWF
{
}

// In-game messages: a title and a text shown for a time, then faded out.
public class IngameMessages : GuiUniSWF
{
    public void AddMessage(string titleId, string mainId, float displayTime)
    {
        Root.getChildByName<TextField>("title").text = LocalstringManager.Instance.GetLocalstring(titleId);
        Root.getChildByName<TextField>("message").text = LocalstringManager.Instance.GetLocalstring(mainId);
        Tweener.removeTweens(Root);
        Root.visible = true;
        Root.alpha = 1f;
        GUIManager.AddTween(Root, new Hashtable { { "alpha", 0f }, { "delay", displayTime }, { "time", 0.5f } });
    }
}

/// <summary>
/// The single-player scenarios of one battle, both factions, one button per scenario named by its
/// excel id, whose label shows the portal's play text when the content is unlocked and its buy text otherwise.
/// </summary>
public class ScenarioChoicePanel : GuiUniSWF
{
    public string m_battleName = "WB002";

    public override void Load()
    {
        base.Load();
        RefreshPlayAndBuyButton();
    }

    public void RefreshPlayAndBuyButton()
    {
        foreach (string excelId in GetScenarios())
        {
            var label = Root.getChildByName<MovieClip>(excelId).getChildByName<TextField>("label");
            label.text = LocalstringManager.Instance.GetLocalstring(LockableContentManager.Instance.IsContentUnlocked(excelId) ? "WB000TRAPOR002" : "WB000TRAPOR003");
        }
    }

    private List<string> GetScenarios()
    {
        var excelIds = new List<string>();
        foreach (ScenarioConstants.Faction faction in new[] { ScenarioConstants.Faction.ALLIANCE, ScenarioConstants.Faction.AXIS })
        {
            foreach (string scenario in PortalHelper.Instance.getScenarioList(ScenarioConstants.BattleModes.SINGLE_PLAYER, m_battleName.Substring(2, 3), faction))
            {
                if (!excelIds.Contains(m_battleName + scenario))
                {
                    excelIds.Add(m_battleName + scenario);
                }
            }
        }
        return excelIds;
    }
}
