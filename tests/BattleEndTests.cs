using System.IO;
using GameRules;
using pumpkin.display;
using pumpkin.text;
using UnityEngine;
using Xunit;
using Faction = GameRules.ScenarioConstants.Faction;
using States = ActionManager.ActionStates;
using static Flow;

// The end of a game and the way between the battle and the portal, through the engine's LoadLevel.
public class BattleEndTests
{
    static bool PortalOpen()
    {
        return Object.FindObjectOfType(typeof(Portal)) && GUIManager.Instance.ScenePagesLoaded && GUIManager.Instance.GetPage(UniSWFPageId.ScenarioChoicePanel);
    }

    // The portal as the start opens it.
    static void LoadPortal()
    {
        Host.Reset();
        PersistantSceneObjectHandler.Instance.pageToLoadOnPortal = UniSWFPageId.LoadingScreenPanel;
        Application.LoadLevel("Portal");
        Until(PortalOpen);
    }

    // S01 against the AI: the Axis hold (5,4), 10 VP at the end and 1 a turn; with the Allies'
    // (11,4) too they win at once, else the last impulsion of the last turn ends the game; the
    // journal's XP; the profile and the way back to the portal are followed once, from the first. The win on
    // points follows an earlier immediate win: half the score, and half that again for this win's type.
    [Theory]
    [InlineData(true, "Victory", "VP 10 / 0", ScenarioLogic.EndGameType.PlayerVictory, "+10")]
    [InlineData(false, "Victory on points", "VP 11 / 0", ScenarioLogic.EndGameType.PlayerVictoryPointsIA, "+8")]
    public void TheGameEndsWithItsJournalAndXPSavesTheProfileThenGoesBackToThePortal(bool immediate, string title, string score, ScenarioLogic.EndGameType victory, string xp)
    {
        Begin("WB002S01", Faction.AXIS);
        Press(UniSWFPageId.JournalPanel, "closeJournal");
        Until(() => State == States.SelectionState);
        Put(1, 4, 5, 4);
        if (immediate) Put(2, 3, 11, 4);
        else Logic.ScenarioDatas.CurrentTurn = Logic.ScenarioDatas.EndTurn;
        if (!immediate) Logic.ScenarioDatas.CurrentImpulsion = Logic.GetMaxImpulsion();
        if (!immediate) WBProfileManager.Instance.CurrentProfile.AddOrUpdateScenarioVictory(new ScenarioVictory("WB002S01B", 10, ScenarioLogic.EndGameType.PlayerVictory));
        Press(UniSWFPageId.IngameMenuBar, "endImpulsion");
        Press(UniSWFPageId.PopUpPanel, "ok");
        Assert.Equal(States.EndGame, State);
        var journal = Page<JournalPanel>(UniSWFPageId.JournalPanel).Root;
        Assert.Equal(title, journal.getChildByName<TextField>("title").text);
        Assert.Equal(score, journal.getChildByName<TextField>("score").text);
        Assert.Equal(victory, Logic.GetVictoryType());
        Assert.Equal("Scenario ended 3D", FlurryAndroid.Instance.Events[^1].Key);
        Assert.Equal("WB002/Sound/ambient/Journal_End", GUIManager.Instance.m_ambientSound.CurrentMusic);

        Until(() => Page<IngameXPPanel>(UniSWFPageId.IngameXPPanel).Root.visible);
        Assert.Equal("Experience: " + xp, Page<IngameXPPanel>(UniSWFPageId.IngameXPPanel).Root.getChildByName<TextField>("xp").text);
        Assert.Empty(Host.Errors);
        if (!immediate) return;
        string profile = File.ReadAllText(WBProfileManager.Instance.ProfilePath);
        Assert.Contains("Xp;10", profile);
        Assert.Contains("Score;WB002S01B;10;" + victory, profile);
        Assert.Contains("Meter;AM_VictoryBattle;1", profile);
        Steps(1);
        Assert.Equal(profile, File.ReadAllText(Path.Combine(WBPhotonClient.Instance.m_serverAddress, "Profile.txt")));

        Press(UniSWFPageId.JournalPanel, "closeJournal");
        Until(PortalOpen);
        Steps(2);
        Assert.False(WBGameSceneManager.GetSceneManager());
        Assert.Equal(UniSWFPageId.ScenarioChoicePanel, PersistantSceneObjectHandler.Instance.pageToLoadOnPortal);
        Assert.True(GUIManager.Instance.GetPage(UniSWFPageId.ScenarioChoicePanel).Root.visible);
        Assert.False(GUIManager.Instance.GetPage(UniSWFPageId.BattleChoicePanel).Root.visible);
        Assert.Null(GUIManager.Instance.GetPage(UniSWFPageId.JournalPanel));
        Assert.Empty(Host.Errors);
    }

    // Two players on this device: the side that moves first (the Axis) starts, though the row is the
    // Allies'; after the impulsion the Allies play and see their own stacks.
    [Fact]
    public void TwoPlayersChosenOnThePortalPlayHotSeatEachSideSeeingItsStacks()
    {
        LoadPortal();
        Press(UniSWFPageId.ModeChoicePanel, "twoPlayers");
        Press(UniSWFPageId.ScenarioChoicePanel, "WB002S01");
        Until(() => Scene && Scene.m_actionManager && State == States.StartTurn && Page(UniSWFPageId.JournalPanel).Root.visible);
        Assert.False(PersistantSceneObjectHandler.Instance.IaActive);
        Assert.Equal(Faction.AXIS, Logic.ScenarioDatas.PlayerFaction);
        Press(UniSWFPageId.JournalPanel, "closeJournal");
        Until(() => State == States.SelectionState);
        Press(UniSWFPageId.IngameMenuBar, "endImpulsion");
        Press(UniSWFPageId.PopUpPanel, "ok");
        Until(() => State == States.SelectionState && Logic.ScenarioDatas.CurrentImpulsion == 2);
        Assert.Equal(Faction.ALLIANCE, Logic.ScenarioDatas.ActiveFaction);
        Assert.Equal(Faction.ALLIANCE, Logic.ScenarioDatas.PlayerFaction);
        Assert.All(Logic.GetStacks(StackGetterFlags.PLAYER_ONLY), s => Assert.Equal(StackVisibility.Visible, s.Visibility));
        Assert.Empty(Host.Errors);
    }

    // S22 is listed for the Axis only, as a tutorial.
    [Fact]
    public void PlayOnAPortalScenarioStartsThatBattleForItsFactionAgainstTheAI()
    {
        LoadPortal();
        Press(UniSWFPageId.ScenarioChoicePanel, "WB002S22");
        Until(() => Scene && Scene.m_actionManager && State == States.StartTurn);
        var handler = PersistantSceneObjectHandler.Instance;
        Assert.Equal("WB002S22", Logic.ScenarioDatas.ExcelId);
        Assert.Equal(Faction.AXIS, Logic.ScenarioDatas.PlayerFaction);
        Assert.True(handler.IaActive);
        Assert.Equal(Faction.ALLIANCE, handler.DebugArtificialIntelligenceFaction);
        Assert.Equal(BattleModes.BM_Tutorial, handler.battleMode);
        Assert.False(Object.FindObjectOfType(typeof(Portal)));
        Assert.Null(GUIManager.Instance.GetPage(UniSWFPageId.ScenarioChoicePanel));
        Assert.Empty(Host.Errors);
    }
}
