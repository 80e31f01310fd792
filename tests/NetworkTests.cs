using System.Collections.Generic;
using ExitGames.Client.Photon;
using GameRules;
using pumpkin.display;
using UnityEngine;
using Xunit;
using static Flow;
using States = ActionManager.ActionStates;

public class NetworkTests : FlowTests
{
    [Fact]
    public void Multiplayer_GameCreatedFirstSidePlaysEndsAndSendsItsTurn()
    {
        Fresh();
        Portal();
        Press(UniSWFPageId.PortalMulti_NewGamePanel, "WB002S01_FACTION_RED");
        // This side is FACTION_BLUE, which has the first turn (see PlayerFaction below).
        Assert.Equal("WB002S01 FACTION_RED/FACTION_BLUE, turn of FACTION_BLUE, Open", Text(UniSWFPageId.PortalMulti_MyGamePanel, "game1", "label"));

        // Opened from the list, it starts the battle scene.
        Press(UniSWFPageId.PortalMulti_MyGamePanel, "open1");
        Until(() => Scene && Scene.m_actionManager && State == States.StartTurn && Page(UniSWFPageId.JournalPanel).Root.visible);
        // The turn stays at StartTurn until the journal is closed.
        Press(UniSWFPageId.JournalPanel, "closeJournal");
        Until(() => State == States.SelectionState);
        var handler = PersistantSceneObjectHandler.Instance;
        Assert.True(handler.MultiplayerGame);
        Assert.Equal(ScenarioConstants.Faction.FACTION_BLUE, handler.PlayerFaction);
        // Game id, turn and impulsion all start at 1.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { handler.m_gameIdOnServer, handler.MultiCurrentTurn, handler.MultiCurrentImpulsion });
        Click(1, 4);
        Click(5, 4);
        Click(5, 4);
        Until(() => State == States.SelectionState && StackAt(5, 4) != null);
        Press(UniSWFPageId.IngameMenuBar, "endImpulsion");
        Press(UniSWFPageId.PopUpPanel, "ok");
        // "Turn sent" is the English WB000TRASYS006.
        Until(() => State == States.EndImpulsionMulti && Text(UniSWFPageId.PopUpPanel, null, "title") == "Turn sent");
        // Entry 0 is the game's record. It is unchanged by the turn.
        Assert.Equal("GAME;1;WB002S01;FACTION_RED;FACTION_BLUE;FACTION_RED;Open", Game(1)[0]);
        // The sent move is stored as type, cost, x, y and space-separated unit ids.
        Assert.Contains("|WB_ACTION_TYPE_MOVE,0,5,4,WB002U01 WB002U02|", Game(1)[1]);
        // Set before the popup closes, so the portal reopens on the game list.
        Assert.Equal(UniSWFPageId.PortalMulti_MyGamePanel, handler.pageToLoadOnPortal);
        Press(UniSWFPageId.PopUpPanel, "ok");
        // Back to the portal, on its game list.
        Until(() => Page(UniSWFPageId.BattleChoicePanel) != null && !Page(UniSWFPageId.BattleChoicePanel).Root.visible);
        Assert.True(Page(UniSWFPageId.PortalMulti_MyGamePanel).Root.visible);
    }

    [Fact]
    public void Multiplayer_OtherSideOpensReplaysTheFirstSidesTurnThenPlays()
    {
        Fresh();
        NewGame();
        var units = new List<string> { "WB002U01", "WB002U02" };
        var turn = new List<WBAction> { new RotationAction(new MapCoordinate(1, 4), units, MapOrientation.NorthEast, MapOrientation.NorthEast), new MoveAction(units, new MapCoordinate(5, 4), 0) };
        // The server-side turn from blue: a rotation then a move, grade 7, with the turn handed to
        // FACTION_RED.
        Send(OperationCode.NextTurn, ParameterCode.GameId, 1, ParameterCode.Actions, WBPhotonClient.WriteActions(turn), ParameterCode.Grade, 7,
            ParameterCode.Turn, "FACTION_RED", ParameterCode.EndGame, false);

        Open(1);
        var handler = PersistantSceneObjectHandler.Instance;
        Assert.Equal(ScenarioConstants.Faction.FACTION_RED, handler.PlayerFaction);
        Assert.Equal(new[] { 1, 2, 7 }, new[] { handler.MultiCurrentTurn, handler.MultiCurrentImpulsion, handler.MultiOpponentGrade });
        // Still blue until blue's actions are replayed in the scene.
        Assert.Equal(ScenarioConstants.Faction.FACTION_BLUE, handler.m_scenarioData.ActiveFaction);
        new GameObject("WBGameSceneManager").AddComponent<WBGameSceneManager>();
        Until(() => Scene.m_actionManager && State == States.StartTurn && Page(UniSWFPageId.JournalPanel).Root.visible);
        Press(UniSWFPageId.JournalPanel, "closeJournal");
        Until(() => State == States.MultiplayerOpponentStartImpulsion);
        Until(() => State == States.ArtificialIntelligenceAnalyzeTurnState);
        // The replay must move both the logic stack and its transform to (5,4).
        Assert.Equal(units, StackAt(5, 4).Units.ConvertAll(u => u.ExcelId));
        Assert.Equal(Scene.m_mapManager.GetWorldPositionFromGridCoordinates(new MapCoordinate(5, 4)), Scene.m_scenarioManager.m_unitManager.UnitStacks[StackAt(5, 4)].transform.position);
        Assert.True(Page(UniSWFPageId.IngameIaTurnPanel).Root.getChildByName<MovieClip>("observation").visible);
        Press(UniSWFPageId.IngameMenuBar, "pass");
        Until(() => State == States.SelectionState);
        Assert.False(Page(UniSWFPageId.IngameIaTurnPanel).Root.visible);
        // After passing, red holds impulsion 2 with 3 activation points.
        Assert.Equal(new object[] { ScenarioConstants.Faction.FACTION_RED, 2, 3 }, new object[] { Logic.ScenarioDatas.ActiveFaction, Logic.ScenarioDatas.CurrentImpulsion, Logic.ActivationPoints });
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void Multiplayer_SurrenderClosesTheGame_ASendToAClosedGameShowsRetryAndCancel()
    {
        Fresh();
        NewGame();
        Portal();
        Press(UniSWFPageId.PortalMulti_MyGamePanel, "surrender1");
        // Surrender marks the record Closed.
        Assert.EndsWith(";Closed", Game(1)[0]);
        Press(UniSWFPageId.PortalMulti_MyGamePanel, "open1");
        Assert.Equal("This game is closed or unknown.", Text(UniSWFPageId.PopUpPanel, null, "message"));
        // Opening a closed game must not leave the handler in multiplayer mode.
        Assert.False(PersistantSceneObjectHandler.Instance.MultiplayerGame);

        // Game 2 is closed by the other side while this side plays.
        NewGame();
        Open(2);
        Battle();
        WBClientListener.Instance.CloseGame(2);
        Press(UniSWFPageId.IngameMenuBar, "endImpulsion");
        Press(UniSWFPageId.PopUpPanel, "ok");
        Until(() => Text(UniSWFPageId.PopUpPanel, null, "title") == "CONNECTION ERROR");
        var popup = Page(UniSWFPageId.PopUpPanel).Root;
        Assert.True(popup.getChildByName<MovieClip>("ok").visible && popup.getChildByName<MovieClip>("cancel").visible);
        Press(UniSWFPageId.PopUpPanel, "ok");
        // "ok" retries the send, which fails again on the closed game.
        Until(() => Text(UniSWFPageId.PopUpPanel, null, "title") == "CONNECTION ERROR");
        Press(UniSWFPageId.PopUpPanel, "cancel");
        Until(() => State == States.SelectionState);
        // Only the record line: no turn was stored for the closed game.
        Assert.Single(Game(2));
    }
}
