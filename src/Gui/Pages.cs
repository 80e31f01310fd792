using System.Collections;
using System.Collections.Generic;
using GameRules;
using pumpkin.display;
using pumpkin.tweener;
using pumpkin.text;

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
/// How the portal's scenarios are played: "ai" against the AI (the start), "twoPlayers" by two players
/// on this device; the chosen control shows "On", the other "Off".
/// </summary>
public class ModeChoicePanel : GuiUniSWF
{
    public bool IaActive { get; private set; }

    public override void Load()
    {
        base.Load();
        Control("ai", delegate { SetIaActive(true); });
        Control("twoPlayers", delegate { SetIaActive(false); });
        SetIaActive(true);
    }

    private void SetIaActive(bool iaActive)
    {
        IaActive = iaActive;
        Root.getChildByName<MovieClip>("ai").gotoAndStop(iaActive ? "On" : "Off");
        Root.getChildByName<MovieClip>("twoPlayers").gotoAndStop(iaActive ? "Off" : "On");
    }
}

/// <summary>
/// The single-player scenarios of one battle, both factions, one button per scenario named by its
/// excel id, whose label shows the portal's play text when the content is unlocked and its buy text otherwise.
/// Play on an unlocked row starts its scenario, played by the row's faction (the first the catalogue
/// lists it for) against the AI, or by two players as ModeChoicePanel says.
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
        handler.IaActive = GUIManager.Instance.GetPage<ModeChoicePanel>(UniSWFPageId.ModeChoicePanel).IaActive;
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
