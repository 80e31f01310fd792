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
/// Play on an unlocked row starts its scenario, played by the row's faction (the first the catalogue
/// lists it for) against the AI.
/// </summary>
public class ScenarioChoicePanel : GuiUniSWF
{
    public string m_battleName = "WB002";

    private Dictionary<string, ScenarioConstants.Faction> m_factions = new Dictionary<string, ScenarioConstants.Faction>();

    public override void Load()
    {
        base.Load();
        RefreshPlayAndBuyButton();
        foreach (string excelId in GetScenarios())
        {
            string scenario = excelId;
            Control(scenario, delegate { Play(scenario); });
        }
    }

    private void Play(string excelId)
    {
        if (!LockableContentManager.Instance.IsContentUnlocked(excelId))
        {
            return;
        }
        PersistantSceneObjectHandler handler = PersistantSceneObjectHandler.Instance;
        handler.SetScenario(excelId);
        handler.PlayerFaction = m_factions[excelId];
        handler.DebugArtificialIntelligenceFaction = ScenarioLogic.Other(handler.PlayerFaction);
        handler.IaActive = true;
        handler.MultiplayerGame = false;
        handler.LoadingFromSave = false;
        handler.m_scenarioData = null;
        handler.battleMode = PortalHelper.Instance.GetBattleModefromScenario(excelId, handler.PlayerFaction);
        PortalLoadPanel.StartBattle();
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
                    m_factions[m_battleName + scenario] = faction;
                }
            }
        }
        return excelIds;
    }
}
