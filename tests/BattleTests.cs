using System;
using System.Linq;
using GameRules;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;
using Xunit;
using Faction = GameRules.ScenarioConstants.Faction;
using States = ActionManager.ActionStates;
using static Flow;

// The battle scene's jobs, from the start as examples/Play makes it: the WBGameSceneManager root,
// PersistantSceneObjectHandler set as the portal would, hot-seat play, 30 frames a second.
public class BattleTests
{
    [Theory]
    [InlineData("WB002S01", Faction.AXIS)]
    [InlineData("WB002S21", Faction.ALLIANCE)]
    public void EachCatalogueScenarioStartsThroughIntroAndJournalInSelectionForThePlayer(string scenario, Faction player)
    {
        Start(scenario, player);

        Assert.Empty(Host.Errors);
        // The list holds ids without the "WB002" prefix: "WB002S21" gives "S21".
        Assert.Contains(scenario.Substring(5), PortalHelper.Instance.getScenarioList(ScenarioConstants.BattleModes.SINGLE_PLAYER, "002", player));
        Assert.Equal(player, Logic.ScenarioDatas.ActiveFaction);
        Assert.Equal(player, Logic.ScenarioDatas.PlayerFaction);
        // Every logic stack has exactly one graphic.
        Assert.Equal(Logic.Stacks.Count, Scene.m_scenarioManager.m_unitManager.UnitStacks.Count);
        var band = Page<IngameTitleBand>(UniSWFPageId.IngameTitleBand).Root;
        Assert.True(band.visible);
        Assert.Equal(player == Faction.AXIS ? "Turn: Axis" : "Turn: Allies", band.getChildByName<TextField>("title").text);
        Assert.Equal(IngameMenuBar.IngameMenuBarState.DefaultState, Page<IngameMenuBar>(UniSWFPageId.IngameMenuBar).State);
        Assert.Equal("WB002/Sound/ambient/Ambient_Battle_01", GUIManager.Instance.m_ambientSound.CurrentMusic);
        // The player's own stacks are shown, and the fog covers what they do not see.
        Assert.All(Logic.GetStacks(StackGetterFlags.PLAYER_ONLY | StackGetterFlags.SEARCH_IN_WATER), s =>
            Assert.True(Scene.m_scenarioManager.m_unitManager.UnitStacks[s].GetComponent<UnitStack>().m_graphicStack.activeInHierarchy));
        // The map has 120 hexes, and the fog covers some of them but not all.
        Assert.InRange(Scene.m_mapManager.Hexagons.Count(h => h.m_fogged), 1, 119);
    }

    [Fact]
    public void SelectingOwnStackPaintsReachDeselectingAUnitRecomputesEnemyAndEmptyHexLeave()
    {
        Start("WB002S01", Faction.AXIS);
        Click(1, 4);
        Until(() => State == States.SelectedStateMine);
        var units = Page<UnitStackPanel>(UniSWFPageId.UnitStackPanel).Root.getChildByName<MovieClip>("units");
        Assert.Equal(new[] { "selected", "selected" }, new[] { "WB002U01", "WB002U02" }.Select(id => units.getChildByName<MovieClip>(id).currentLabel));
        Assert.Contains("(5,4)", Painted("hexagon_strategic"));
        string[] reach = Painted("hexagon_move");
        // WB002U02 (movement 3) left out: the commander alone (movement 4) reaches further.
        units.getChildByName<MovieClip>("WB002U02").dispatchEvent(new MouseEvent(MouseEvent.CLICK));
        // The dispatched click needs a few frames before the panel and the paint update.
        Steps(3);
        Assert.Equal("unselected", units.getChildByName<MovieClip>("WB002U02").currentLabel);
        Assert.Equal(new[] { "WB002U01" }, StackAt(1, 4).SelectedUnits.Select(u => u.ExcelId));
        // The reach of the commander alone contains the old reach and goes beyond it.
        Assert.Superset(reach.ToHashSet(), Painted("hexagon_move").ToHashSet());
        Assert.True(Painted("hexagon_move").Length > reach.Length);

        // An empty hex out of reach: back to selection.
        Click(6, 8);
        Until(() => State == States.SelectionState);
        Assert.False(Page<UnitStackPanel>(UniSWFPageId.UnitStackPanel).Root.visible);
        Assert.Empty(Painted("hexagon_move"));

        // A known enemy two hexes from the stack at (2,3): its zone of control is in reach.
        StackLogic enemy = StackAt(9, 3);
        // The enemy is moved two hexes from (2,3). Visibility is recomputed before its graphic and
        // the fog are refreshed, so the next selection sees it.
        Logic.MoveUnits(enemy, enemy.Units, Logic.LogicMap.GetHexagonByGridCoord(new MapCoordinate(4, 3)), 0f);
        Logic.ComputeEnemyUnitsVisibility();
        Scene.m_scenarioManager.m_unitManager.UnitStacks[enemy].GetComponent<UnitStack>().UpdateUnitStack(false);
        Scene.m_scenarioManager.m_unitManager.RefreshVisibilityInformation(false);
        Click(2, 3);
        Until(() => State == States.SelectedStateMine);
        // (3,3) lies between the two stacks and is the enemy's zone of control.
        Assert.Contains("(3,3)", Painted("hexagon_zoc"));
        Assert.NotEmpty(Painted("hexagon_move"));

        Click(4, 3);
        Until(() => State == States.SelectedStackEnemy);
        // Seen from two hexes away: its units are not shown.
        Assert.Equal(StackVisibility.Seen, enemy.Visibility);
        Assert.False(Page<UnitStackPanel>(UniSWFPageId.UnitStackPanel).Root.visible);
        // Selecting the enemy clears the zone-of-control paint.
        Assert.Empty(Painted("hexagon_zoc"));

        Click(6, 8);
        Until(() => State == States.SelectionState);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MovingShowsPathAndCostThenMovesRotatesActivatesAndRecomputesFog()
    {
        Start("WB002S01", Faction.AXIS);
        StackLogic stack = StackAt(1, 4);
        int fogged = Scene.m_mapManager.Hexagons.Count(h => h.m_fogged);
        GameObject graphic = Scene.m_scenarioManager.m_unitManager.UnitStacks[stack];

        // An unreachable hex changes nothing.
        Click(1, 4);
        Until(() => State == States.SelectedStateMine);
        Click(11, 9);
        Until(() => State == States.SelectionState);
        Assert.Same(stack, StackAt(1, 4));
        // The failed move spent no points.
        Assert.Equal(3, Logic.ActivationPoints);

        Click(1, 4);
        Until(() => State == States.SelectedStateMine);
        Click(5, 4);
        Until(() => State == States.MovementPathDisplay);
        Assert.True(Scene.m_actionManager.m_movementPathRenderer.m_lineRenderer.m_positions.Count > 0);
        var cost = UnityEngine.Object.FindObjectsOfType(typeof(FloatingText)).Cast<FloatingText>().Single(t => !t.IsOver).Message;
        Assert.Equal("Movement -2", cost.messageFirst + " " + cost.messageSecond);

        // A second click on the shown path confirms the move.
        Click(5, 4);
        Until(() => State == States.MovementState);
        Assert.Same(stack, StackAt(5, 4));
        Until(() => State == States.SelectionState);
        Assert.Equal(Scene.m_mapManager.GetWorldPositionFromGridCoordinates(new MapCoordinate(5, 4)), graphic.transform.position);
        Assert.True(stack.Units.TrueForAll(u => u.m_unitImpulsionData.Activated));
        // The shown cost of 2 is spent from 3 points, leaving 1.
        Assert.Equal(1, Logic.ActivationPoints);
        Assert.Equal(MapOrientation.SouthEast, stack.GetOrientation());
        // Moving recomputes the fog.
        Assert.NotEqual(fogged, Scene.m_mapManager.Hexagons.Count(h => h.m_fogged));
        Assert.IsType<MoveAction>(Scene.m_scenarioManager.ActionList.Single(a => a.ActionType == WBActionType.WB_ACTION_TYPE_MOVE));
        Assert.Empty(Host.Errors);
    }

    // Hidden, FullDisplay (hexes and panels), OnlyHexDisplay, Hidden; the next battle starts with the last choice.
    [Fact]
    public void ObjectivesControlCyclesTheDisplayKeptForTheNextBattle()
    {
        Start("WB002S01", Faction.AXIS);
        Func<string[]> panels = () => UnityEngine.Object.FindObjectsOfType(typeof(Objectives3DGUI)).Cast<Objectives3DGUI>().Where(p => p.gameObject.activeInHierarchy).Select(p => p.Text).ToArray();
        Func<string> frame = () => Page(UniSWFPageId.IngameMenuBar).Root.getChildByName<MovieClip>("objectives").currentLabel;
        Press(UniSWFPageId.IngameMenuBar, "objectives");
        Assert.Equal("FullDisplay", frame());
        Assert.Equal(new[] { "(5,3)", "(5,4)", "(5,6)" }, Painted("hexagon_objective"));
        Assert.Equal(new[] { "(11,4)" }, Painted("hexagon_objective_immediate"));
        Assert.Contains("(5,4) blue 1/10 red 1/10", panels());
        Assert.Equal(3, panels().Length);

        Press(UniSWFPageId.IngameMenuBar, "objectives");
        Assert.Equal("OnlyHexDisplay", frame());
        Assert.Equal(3, Painted("hexagon_objective").Length);
        Assert.Empty(panels());

        Press(UniSWFPageId.IngameMenuBar, "objectives");
        Assert.Equal("Hidden", frame());
        Assert.Empty(Painted("hexagon_objective"));
        Assert.Equal(States.SelectionState, State);

        // A fourth press wraps the cycle to FullDisplay. The new battle starts there even after a
        // reset and with no current profile.
        Press(UniSWFPageId.IngameMenuBar, "objectives");
        Host.Reset();
        WBProfileManager.Instance.CurrentProfile = null;
        Battle();
        Assert.Equal("FullDisplay", frame());
        Assert.Equal(3, panels().Length);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SupplyControlPaintsSupplyLevelsShowsClickedTerrainAndLeavingRestores()
    {
        Start("WB002S01", Faction.AXIS);
        Press(UniSWFPageId.IngameMenuBar, "supply");
        Assert.Equal(States.Supply, State);
        Assert.Equal(new[] { "(0,4)" }, Painted("hexagon_supply_SupplyPoint"));
        Assert.Contains("(1,4)", Painted("hexagon_supply_Attack"));
        Assert.Contains("(11,4)", Painted("hexagon_supply_NoSupply"));
        // Each of the 120 hexes is painted with exactly one supply level.
        Assert.Equal(120, Enum.GetNames(typeof(SupplyLevel)).Sum(level => Painted("hexagon_supply_" + level).Length));

        Click(5, 3);
        Assert.Equal("Town, elevation 1, defence 2", Page<IngameMenuBar>(UniSWFPageId.IngameMenuBar).Root.getChildByName<TextField>("terrain").text);
        // In supply mode a click shows the terrain and does not leave the mode.
        Assert.Equal(States.Supply, State);

        Press(UniSWFPageId.IngameMenuBar, "supply");
        Until(() => State == States.SelectionState);
        // Leaving supply mode restores the standard paint on all 120 hexes.
        Assert.Equal(120, Painted("hexagon_standard").Length);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EndingImpulsionsAsksThenSwapsHotSeatPlayerAndLastOneEndsTurnWithVPAndJournal()
    {
        Start("WB002S01", Faction.AXIS);
        // A blue stack takes the objective (5,4): one VP a turn.
        Click(1, 4);
        Until(() => State == States.SelectedStateMine);
        Click(5, 4);
        Click(5, 4);
        Until(() => State == States.SelectionState && StackAt(5, 4) != null);
        // The grid setting must survive each hot-seat swap.
        Press(UniSWFPageId.IngameMenuBar, "grid");

        // A turn has four impulsions: the fourth end, made while the counter reads 5, ends the
        // turn.
        for (int impulsion = 2; impulsion <= 5; impulsion++)
        {
            Press(UniSWFPageId.IngameMenuBar, "endImpulsion");
            var popup = Page<PopUpPanel>(UniSWFPageId.PopUpPanel).Root;
            Assert.True(popup.visible);
            Assert.Equal("End this impulse?", popup.getChildByName<TextField>("message").text);
            Press(UniSWFPageId.PopUpPanel, "ok");
            if (impulsion == 5) break;
            Until(() => State == States.SelectionState);
            // Even impulsions are red and odd ones blue. In hot-seat play the player follows the
            // active faction.
            Faction active = impulsion % 2 == 0 ? Faction.FACTION_RED : Faction.FACTION_BLUE;
            Assert.Equal(impulsion, Logic.ScenarioDatas.CurrentImpulsion);
            Assert.Equal(active, Logic.ScenarioDatas.ActiveFaction);
            Assert.Equal(active, Logic.ScenarioDatas.PlayerFaction);
            Assert.Equal(3, Logic.ActivationPoints);
            Assert.Equal("On", Page(UniSWFPageId.IngameMenuBar).Root.getChildByName<MovieClip>("grid").currentLabel);
        }

        Until(() => State == States.StartTurn && Page<JournalPanel>(UniSWFPageId.JournalPanel).Root.visible);
        var journal = Page<JournalPanel>(UniSWFPageId.JournalPanel).Root;
        Assert.Equal("Turn 2", journal.getChildByName<TextField>("title").text);
        // The one VP is blue's, for holding (5,4) at the end of the turn.
        Assert.Equal("VP 1 / 0", journal.getChildByName<TextField>("score").text);
        Press(UniSWFPageId.JournalPanel, "closeJournal");
        Until(() => State == States.SelectionState);
        Assert.Equal(2, Logic.ScenarioDatas.CurrentTurn);
        Assert.Equal(1, Logic.ScenarioDatas.CurrentImpulsion);
        // The new turn starts again with blue on impulsion 1.
        Assert.Equal(Faction.FACTION_BLUE, Logic.ScenarioDatas.PlayerFaction);
        Assert.Empty(Host.Errors);
    }
}
