using System.Collections.Generic;
using ExitGames.Client.Photon;
using GameRules;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

/// <summary>
/// Creates a multiplayer game on the server: one control per catalogue row of the battle, named
/// &lt;excel id&gt;_&lt;faction&gt;, for that scenario played by that faction. The game list is then shown again.
/// </summary>
public class PortalMulti_NewGamePanel : GuiUniSWF
{
    public string m_battleName = "WB002";

    public override void Load()
    {
        base.Load();
        foreach (ScenarioConstants.Faction faction in new ScenarioConstants.Faction[] { ScenarioConstants.Faction.ALLIANCE, ScenarioConstants.Faction.AXIS })
        {
            foreach (string scenario in PortalHelper.Instance.getScenarioList(ScenarioConstants.BattleModes.SINGLE_PLAYER, m_battleName.Substring(2, 3), faction))
            {
                ScenarioConstants.Faction side = faction;
                string excelId = m_battleName + scenario;
                Control(excelId + "_" + faction, delegate(CEvent e) { CreateGame(excelId, side); });
            }
        }
        WBClientListener.Instance.SubscribeToPhotonClient(GameCreated, OperationCode.CreateGame, ReturnCode.Ok);
    }

    // The side whose turn it is first is the scenario's first faction.
    private void CreateGame(string excelId, ScenarioConstants.Faction faction)
    {
        Dictionary<byte, object> parameters = new Dictionary<byte, object>();
        parameters[ParameterCode.Scenario] = excelId;
        parameters[ParameterCode.Faction] = faction.ToString();
        parameters[ParameterCode.OtherFaction] = ScenarioLogic.Other(faction).ToString();
        parameters[ParameterCode.Turn] = ScenarioData.Load(excelId).ActiveFaction.ToString();
        WBPhotonClient.Instance.Send(OperationCode.CreateGame, parameters);
    }

    private void GameCreated(OperationResponse response)
    {
        GUIManager.Instance.GetPage<PortalMulti_MyGamePanel>(UniSWFPageId.PortalMulti_MyGamePanel).Refresh();
    }
}

/// <summary>
/// The games on the server, one clip game&lt;id&gt; each: its label, and the controls open&lt;id&gt;, which plays
/// the game as the side whose turn it is, and surrender&lt;id&gt;, which closes it.
/// </summary>
public class PortalMulti_MyGamePanel : GuiUniSWF
{
    private bool m_listed;

    public override void Load()
    {
        base.Load();
        Root.addEventListener(MouseEvent.CLICK, OnClick);
        WBClientListener.Instance.SubscribeToPhotonClient(ShowGames, OperationCode.GetGames, ReturnCode.Ok);
    }

    // The games are asked for once the client is connected.
    private void Update()
    {
        if (!m_listed && Root != null && WBPhotonClient.Instance.IsLogged)
        {
            m_listed = true;
            Refresh();
        }
    }

    public void Refresh()
    {
        WBPhotonClient.Instance.Send(OperationCode.GetGames, new Dictionary<byte, object>());
    }

    private void ShowGames(OperationResponse response)
    {
        Root.removeAllChildren();
        foreach (string game in (string[])response.Parameters[ParameterCode.Games])
        {
            string[] field = game.Split(';');
            MovieClip clip = Root.getChildByName<MovieClip>("game" + field[0]);
            clip.getChildByName<TextField>("label").text = field[1] + " " + field[2] + "/" + field[3] + ", turn of " + field[4] + ", " + field[5];
            clip.getChildByName<MovieClip>("open" + field[0]);
            clip.getChildByName<MovieClip>("surrender" + field[0]);
        }
    }

    private void OnClick(CEvent e)
    {
        string name = ((DisplayObject)e.target).name;
        if (name.StartsWith("open"))
        {
            WBClientListener.Instance.SubscribeToPhotonClient(Opened, OperationCode.GetGameInfo, ReturnCode.Ok);
            WBClientListener.Instance.SubscribeToPhotonClient(Refused, OperationCode.GetGameInfo | OperationCode.EndGame, ReturnCode.Error);
            WBPhotonClient.Instance.OpenGame(int.Parse(name.Substring(4)));
        }
        else if (name.StartsWith("surrender"))
        {
            WBClientListener.Instance.SubscribeToPhotonClient(Closed, OperationCode.EndGame, ReturnCode.Ok);
            WBClientListener.Instance.SubscribeToPhotonClient(Refused, OperationCode.GetGameInfo | OperationCode.EndGame, ReturnCode.Error);
            WBClientListener.Instance.CloseGame(int.Parse(name.Substring(9)));
        }
    }

    private void StopListening()
    {
        WBClientListener.Instance.UnSubscribeToPhotonClient(Opened);
        WBClientListener.Instance.UnSubscribeToPhotonClient(Closed);
        WBClientListener.Instance.UnSubscribeToPhotonClient(Refused);
    }

    // PersistantSceneObjectHandler holds the game (WBPhotonClient.OpenGame).
    private void Opened(OperationResponse response)
    {
        StopListening();
        PortalLoadPanel.StartBattle();
    }

    private void Closed(OperationResponse response)
    {
        StopListening();
        Refresh();
    }

    private void Refused(OperationResponse response)
    {
        StopListening();
        GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).DisplayErrorMessage(LocalstringManager.Instance.GetLocalstring("WB000TRASYS015"), false, null);
        Refresh();
    }
}

/// <summary>
/// The saved slots, one control each named by the slot, with its label; a click continues that game.
/// </summary>
public class PortalLoadPanel : GuiUniSWF
{
    public override void Load()
    {
        base.Load();
        foreach (string slot in SaveManager.Instance.GetSlots())
        {
            Root.getChildByName<MovieClip>(slot).getChildByName<TextField>("label").text = SaveManager.Instance.GetSlotLabel(slot);
        }
        Root.addEventListener(MouseEvent.CLICK, OnClick);
    }

    private void OnClick(CEvent e)
    {
        if (SaveManager.Instance.LoadGame(((DisplayObject)e.target).name))
        {
            StartBattle();
        }
        else
        {
            GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).DisplayErrorMessage(LocalstringManager.Instance.GetLocalstring("WB000TRASYS016"), false, null);
        }
    }

    // The battle of PersistantSceneObjectHandler.ScenarioId.
    public static void StartBattle()
    {
        TransitionManager.Instance.LoadingScreenInstance.DisplayTransitionScene("Battle", true, TransitionManager.TransitionType.TOGAME);
    }
}
