using System.Collections.Generic;
using System.Linq;
using GameRules;
using pumpkin.display;
using pumpkin.text;
using UnityEngine;
using Xunit;
using Faction = GameRules.ScenarioConstants.Faction;
using States = ActionManager.ActionStates;
using static Flow;

// The battle's combat, bombing, replenishment, reinforcement and AI jobs, from the start as
// examples/Play makes it (Flow.Start: hot-seat; Begin: against the AI).
public class BattleCombatTests
{
    [Fact]
    public void CombatWithAnAirUnitPlaysAmbushAirGroundRetreatPursuitThenShowsResult()
    {
        Start("WB002S01", Faction.AXIS);
        Put(10, 5, 1, 1);
        Click(0, 2);
        Until(() => State == States.SelectedStateMine);
        Click(1, 1);
        // No wait is needed: the click on the enemy opens the preparation at once.
        Assert.Equal(States.CombatPreparation, State);
        Assert.Equal("unselected", Row(UniSWFPageId.UnitCombatPanel, "WB002A01").currentLabel);
        Tap(Row(UniSWFPageId.UnitCombatPanel, "WB002A01"));
        Assert.Equal("selected", Row(UniSWFPageId.UnitCombatPanel, "WB002A01").currentLabel);
        Assert.Equal("8.00", Page<UnitCombatPanel>(UniSWFPageId.UnitCombatPanel).Root.getChildByName<TextField>("odds").text);

        Press(UniSWFPageId.UnitCombatPanel, "attack");
        // Only states from CombatAction to CombatPursuitChoice in enum order are kept, so the
        // ambush and air-unit phases must keep enum values inside that range. The retreat-start,
        // pursuit-start and result states are dropped, so the exact order of the six phases is
        // checked.
        var seen = Through(() => State == States.CombatPursuitChoice);
        Assert.Equal(new[] { States.CombatAmbushPhase, States.CombatAirUnitsPhase, States.CombatAction, States.CombatRetreatMovement, States.CombatRetreatHitOrDeath, States.CombatPursuitChoice },
            seen.Where(s => s >= States.CombatAction && s <= States.CombatPursuitChoice && s != States.CombatStartRetreat && s != States.CombatStartPursuit && s != States.CombatResult));
        Assert.Superset(new HashSet<string> { "Ambush", "Attack", "Retreat" }, Texts);
        Assert.Equal("WB002U03", Row(UniSWFPageId.UnitPursuitPanel, "WB002U03").getChildByName<TextField>("name").text);
        StackLogic beaten = Logic.Stacks.Single(s => s.Units.Exists(u => u.ExcelId == "WB002U15"));
        // The beaten stack has fallen back out of (1,1).
        Assert.NotEqual("(1,1)", beaten.GetCoordinates().PrintString());

        Press(UniSWFPageId.UnitPursuitPanel, "pursue");
        Until(() => State == States.SelectionState);
        Assert.Equal("WB002U03", StackAt(1, 1).Units.Single().ExcelId);
        // The pursuer's graphic is moved to the world position of its new hex.
        Assert.Equal(Scene.m_mapManager.GetWorldPositionFromGridCoordinates(new MapCoordinate(1, 1)), Scene.m_scenarioManager.m_unitManager.UnitStacks[StackAt(1, 1)].transform.position);
        // The retreated stack keeps its graphic, and that graphic still points at the same logic
        // stack.
        Assert.Same(beaten, Scene.m_scenarioManager.m_unitManager.UnitStacks[beaten].GetComponent<UnitStack>().LogicStack);
        // Of the 3 activation points, the attacking stack spends one and the air unit none, so 2
        // are left.
        Assert.Equal(2, Logic.ActivationPoints);
        Assert.True(Logic.ScenarioDatas.AirUnitsList.Single(u => u.ExcelId == "WB002A01").m_unitImpulsionData.Activated);

        // The result hex opens the result panel; its close goes back to the selection.
        Click(1, 1);
        // Clicking the hex of a finished combat shows its result instead of selecting the stack.
        Assert.Equal(States.DisplayCombatResult, State);
        var result = Page<CombatResultPanel>(UniSWFPageId.CombatResultPanel).Root;
        Assert.Equal("RETREAT_HURT", result.getChildByName<TextField>("retreat").text);
        Assert.Equal("True", result.getChildByName<TextField>("antiAir").text);
        Press(UniSWFPageId.CombatResultPanel, "close");
        Until(() => State == States.SelectionState);
        Assert.False(result.visible);
        Assert.Empty(Host.Errors);
    }

    // The supports of (1,4) join the attack of (2,3) on two units that cannot fall back: whole,
    // they surrender; worn out, they die.
    [Theory]
    [InlineData(false, "RETREAT_SURRENDER", States.CombatRetreatSurrender)]
    [InlineData(true, "RETREAT_DEATH", States.CombatRetreatHitOrDeath)]
    public void TargetThatCannotRetreatSurrendersOrDies(bool wornOut, string retreat, States state)
    {
        Start("WB002S01", Faction.AXIS);
        Put(10, 4, 1, 3);
        StackLogic target = StackAt(1, 3);
        // Each unit is left one hit short of its maximum strength.
        if (wornOut) target.Units.ForEach(u => u.Hits = target.GetUnitMaxStrength(u) - 1);
        Click(2, 3);
        Click(1, 3);
        Tap(Row(UniSWFPageId.UnitCombatPanel, "WB002U01"));
        Tap(Row(UniSWFPageId.UnitCombatPanel, "WB002U02"));
        // A third unit to activate is refused: 3 activation points.
        Tap(Row(UniSWFPageId.UnitCombatPanel, "WB002U05"));
        Assert.Equal(new[] { "selected", "selected", "unselected" }, new[] { "WB002U01", "WB002U02", "WB002U05" }.Select(id => Row(UniSWFPageId.UnitCombatPanel, id).currentLabel));
        // The main attacker WB002U04 comes first, then the supports in the order tapped. The
        // refused WB002U05 is not listed.
        Assert.Equal(new[] { "WB002U04", "WB002U01", "WB002U02" }, Page<UnitCombatPanel>(UniSWFPageId.UnitCombatPanel).GetTmpList());

        Press(UniSWFPageId.UnitCombatPanel, "attack");
        var seen = Through(() => State == States.CombatPursuitChoice);
        Assert.Contains(state, seen);
        Assert.Equal(retreat, Scene.m_actionManager.m_combatResult.Retreat.m_retreatAction.ToString());
        Assert.DoesNotContain(target, Logic.Stacks);
        Assert.False(Scene.m_scenarioManager.m_unitManager.UnitStacks.ContainsKey(target));
        // Every unit of the target counts as lost, whether it surrendered or died.
        Assert.Subset(Logic.ScenarioDatas.LostUnits.ToHashSet(), target.Units.ToHashSet());
        // The surrender meter counts only surrenders: 1 for the whole stack, 0 when worn out. It
        // reads 0 if the meter was never set.
        Assert.Equal(wornOut ? 0 : 1, WBProfileManager.Instance.CurrentProfile.AchievementMeters.GetValueOrDefault(WBProfile.WBAchievementsMeters.AM_Surrender));
        // The main attacker and two supports spend all 3 points.
        Assert.Equal(0, Logic.ActivationPoints);

        Press(UniSWFPageId.UnitPursuitPanel, "cancel");
        Until(() => State == States.SelectionState);
        Assert.Null(StackAt(1, 3));
        Assert.Empty(Host.Errors);
    }

    // The main attacker's WB002U02, left out of the attack, stays when WB002U01 pursues.
    [Fact]
    public void PartOfAStackPursuesAloneIntoTheHexOfTheSurrenderedStack()
    {
        Start("WB002S01", Faction.AXIS);
        Put(10, 4, 1, 3);
        Click(1, 4);
        // Tapping a selected unit deselects it, so only WB002U01 attacks.
        Tap(Row(UniSWFPageId.UnitStackPanel, "WB002U02"));
        Click(1, 3);
        Tap(Row(UniSWFPageId.UnitCombatPanel, "WB002U04"));
        Press(UniSWFPageId.UnitCombatPanel, "attack");
        Through(() => State == States.CombatPursuitChoice);
        Press(UniSWFPageId.UnitPursuitPanel, "pursue");
        Until(() => State == States.SelectionState);
        var graphics = Scene.m_scenarioManager.m_unitManager.UnitStacks;
        Assert.Equal("WB002U01", StackAt(1, 3).Units.Single().ExcelId);
        Assert.Equal("WB002U02", StackAt(1, 4).Units.Single().ExcelId);
        Assert.Equal(Scene.m_mapManager.GetWorldPositionFromGridCoordinates(new MapCoordinate(1, 3)), graphics[StackAt(1, 3)].transform.position);
        Assert.Equal(Scene.m_mapManager.GetWorldPositionFromGridCoordinates(new MapCoordinate(1, 4)), graphics[StackAt(1, 4)].transform.position);
        // Every logic stack has one graphic, including the new one made when the pursuer split
        // off.
        Assert.Equal(Logic.Stacks.Count, graphics.Count);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CancellingTheCombatReturnsToTheSelectedStackWithNothingPicked()
    {
        Start("WB002S01", Faction.AXIS);
        Put(10, 4, 1, 3);
        Click(2, 3);
        Click(1, 3);
        Tap(Row(UniSWFPageId.UnitCombatPanel, "WB002U01"));
        Tap(Row(UniSWFPageId.UnitCombatPanel, "WB002A01"));
        Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(MeshRenderer)).Cast<MeshRenderer>(), r => r.name.StartsWith("CombatArrow"));

        Press(UniSWFPageId.UnitCombatPanel, "cancel");
        Assert.Equal(States.SelectedStateMine, State);
        Assert.Equal(StackAt(2, 3), Page<UnitStackPanel>(UniSWFPageId.UnitStackPanel).Stack);
        Assert.False(Page<UnitCombatPanel>(UniSWFPageId.UnitCombatPanel).Root.visible);
        // The supports of (1,4) are deselected along with the main stack.
        Assert.Empty(StackAt(1, 4).SelectedUnits);
        Assert.DoesNotContain(Logic.AirUnits, a => a.Selected);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType(typeof(MeshRenderer)).Cast<MeshRenderer>(), r => r.name.StartsWith("CombatArrow"));
        // Nothing is spent, so all 3 points remain.
        Assert.Equal(3, Logic.ActivationPoints);
        // With none of its units selected, the stack attacks nobody: the enemy is selected instead.
        StackAt(2, 3).Units.ForEach(u => Tap(Row(UniSWFPageId.UnitStackPanel, u.ExcelId)));
        Assert.Empty(StackAt(2, 3).SelectedUnits);
        Click(1, 3);
        Assert.Equal(States.SelectedStackEnemy, State);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BombingAHexWithArtilleryAndAnAirUnitGivesItsResult()
    {
        Start("WB002S01", Faction.AXIS);
        Put(10, 4, 3, 3);
        Press(UniSWFPageId.IngameMenuBar, "bombing");
        Assert.Equal(States.BombingSelectionState, State);
        Click(3, 3);
        Assert.Equal(States.CombatPreparation, State);
        Tap(Row(UniSWFPageId.UnitCombatPanel, "WB002U05"));
        Tap(Row(UniSWFPageId.UnitCombatPanel, "WB002A01"));
        Press(UniSWFPageId.UnitCombatPanel, "attack");
        var seen = Through(() => State == States.SelectionState);
        Assert.Contains(States.CombatAirUnitsPhase, seen);
        Assert.Contains(States.CombatAction, seen);
        CombatResult result = Scene.m_actionManager.m_combatResult;
        // A bombing costs the attacker nothing. All the defender's hits land on the units of the
        // bombed hex.
        Assert.Equal(0, result.AttackerHits);
        Assert.Equal(result.DefenderHits, StackAt(3, 3).Units.Sum(u => u.Hits));
        // The artillery at (1,5) is activated, and with it alone spending a point, 3 becomes 2.
        Assert.True(StackAt(1, 5).Units.Single().m_unitImpulsionData.Activated);
        Assert.Equal(2, Logic.ActivationPoints);
        Assert.Empty(Host.Errors);
    }

    // S21: the Allies replenish by hand.
    [Fact]
    public void ReplenishmentPanelRestoresAndSpendsOnValidateAndChangesNothingOnCancel()
    {
        Start("WB002S21", Faction.ALLIANCE);
        UnitData hurt = StackAt(10, 4).Units.Single(u => u.ExcelId == "WB002U12");
        hurt.Hits = 3;
        Click(10, 4);
        Press(UniSWFPageId.UnitStackPanel, "replenish");
        Assert.Equal(States.ReplenishmentPreparationState, State);
        for (int i = 0; i < 2; i++) Tap(Row(UniSWFPageId.ReplenishmentPanel, "WB002U12").getChildByName<MovieClip>("plus"));
        // Two taps restore two of the three hits, but only in the panel.
        Assert.Equal("2/3", Row(UniSWFPageId.ReplenishmentPanel, "WB002U12").getChildByName<TextField>("value").text);
        Press(UniSWFPageId.ReplenishmentPanel, "cancel");
        Until(() => State == States.SelectionState);
        // Cancel leaves both the hits and the points untouched.
        Assert.Equal(3, hurt.Hits);
        Assert.Equal(3, Logic.ActivationPoints);

        Steps(15);
        Click(10, 4);
        Press(UniSWFPageId.UnitStackPanel, "replenish");
        // Five taps against three hits: the restoration stops at zero hits.
        for (int i = 0; i < 5; i++) Tap(Row(UniSWFPageId.ReplenishmentPanel, "WB002U12").getChildByName<MovieClip>("plus"));
        Press(UniSWFPageId.ReplenishmentPanel, "validate");
        Until(() => State == States.SelectionState);
        Assert.Equal(0, hurt.Hits);
        Assert.True(hurt.m_unitImpulsionData.Activated);
        // One point is spent for the replenishment: 3 becomes 2.
        Assert.Equal(2, Logic.ActivationPoints);
        // The replenishment is recorded as one action naming the unit.
        Assert.Equal("WB002U12", Scene.m_scenarioManager.ActionList.Single(a => a.ActionType == WBActionType.WB_ACTION_TYPE_REPLENISHMENT).ActorsList.Single());
        Assert.Empty(Host.Errors);
    }

    // S01: both sides resupply by themselves on their first impulsions.
    [Fact]
    public void AutomaticReplenishmentRestoresTheNewImpulsionsFaction()
    {
        Start("WB002S01", Faction.AXIS);
        UnitData red = StackAt(10, 4).Units[1], blue = StackAt(1, 4).Units[1];
        red.Hits = blue.Hits = 3;
        Press(UniSWFPageId.IngameMenuBar, "endImpulsion");
        Press(UniSWFPageId.PopUpPanel, "ok");
        Through(() => State == States.SelectionState);
        Assert.Contains("Replenished", Texts);
        // Only the faction whose impulsion begins is restored: red goes from 3 hits to 1, blue
        // stays at 3.
        Assert.Equal(1, red.Hits);
        Assert.Equal(3, blue.Hits);
        Assert.Empty(Host.Errors);
    }

    // S21, turn 3: WB002U17 (zone C, East) has come for the Allies.
    [Fact]
    public void ReinforcementGoesToAZoneHexWithinTheLimitsAndNotOutside()
    {
        Start("WB002S21", Faction.ALLIANCE);
        Press(UniSWFPageId.IngameMenuBar, "reinforcement");
        Assert.Equal(States.ReinforcementState, State);
        var units = Page<ReinforcementPanel>(UniSWFPageId.ReinforcementPanel).Root.getChildByName<MovieClip>("units");
        Assert.Equal("WB002U17", units.getChildAt(0).name);
        Assert.Equal(1, units.numChildren);
        Tap(units.getChildAt(0));
        // Exactly three hexes of the zone are marked for placing the unit.
        Assert.Equal(new[] { "(11,3)", "(11,4)", "(11,5)" }, Scene.m_mapManager.Hexagons.Where(h => h.m_marker == "ReinforcementPoint").Select(h => h.m_logicHexagon.m_gridCoordinates.PrintString()).OrderBy(s => s));

        Click(9, 9);
        // A hex outside the zone asks for no confirmation.
        Assert.False(Page<PopUpPanel>(UniSWFPageId.PopUpPanel).Root.visible);
        Click(11, 3);
        Press(UniSWFPageId.PopUpPanel, "ok");
        Until(() => State == States.SelectionState);
        Assert.Equal("WB002U17", StackAt(11, 3).Units.Single().ExcelId);
        Assert.True(Scene.m_scenarioManager.m_unitManager.UnitStacks[StackAt(11, 3)].activeInHierarchy);
        // A placed unit leaves the reinforcement box.
        Assert.DoesNotContain(Logic.ScenarioDatas.UnitsInReinforcementBox, u => u.ExcelId == "WB002U17");
        Assert.Empty(Host.Errors);
    }

    // S21 against the AI (the Axis, after the Allies): it replenishes a hurt unit, brings in its
    // reinforcement, attacks the Allied stack set next to it and moves; skipped, the same happens
    // at once.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheAIsTurnThinksPlaysItsActionsThenObservesUntilPass(bool skip)
    {
        Begin("WB002S21", Faction.ALLIANCE);
        Press(UniSWFPageId.JournalPanel, "closeJournal");
        Until(() => State == States.SelectionState);
        Put(10, 4, 3, 3);
        UnitData hurt = StackAt(2, 3).Units.Single();
        // The AI must bring these 2 hits back to 0.
        hurt.Hits = 2;
        Press(UniSWFPageId.IngameMenuBar, "endImpulsion");
        Press(UniSWFPageId.PopUpPanel, "ok");
        var panel = Page<IngameIaTurnPanel>(UniSWFPageId.IngameIaTurnPanel).Root;
        Until(() => State == States.ArtificialIntelligenceMainState);
        Assert.Equal("The enemy is playing.", panel.getChildByName<MovieClip>("playing").getChildByName<TextField>("label").text);
        if (skip) Press(UniSWFPageId.IngameIaTurnPanel, "skip");
        var seen = Through(() => State == States.ArtificialIntelligenceAnalyzeTurnState, 3000);
        // Skipping ends the AI's combat through the skip state instead of playing the combat
        // action.
        Assert.Contains(skip ? States.ArtificialIntelligenceEndCombatSkip : States.ArtificialIntelligenceCombatAction, seen);
        Assert.Contains(States.ArtificialIntelligenceReinforcementState, seen);
        Assert.Contains(States.ArtificialIntelligenceMovementState, seen);
        Assert.Equal(0, hurt.Hits);
        // The AI has placed all its reinforcements.
        Assert.Empty(Logic.GetReinforcementUnits(Faction.AXIS));
        Assert.True(panel.getChildByName<MovieClip>("observation").visible);
        Assert.True(Page<IngameMenuBar>(UniSWFPageId.IngameMenuBar).Root.getChildByName<MovieClip>("pass").visible);

        // The attacked hex shows its combat.
        Click(3, 3);
        Assert.True(Page<CombatResultPanel>(UniSWFPageId.CombatResultPanel).Root.visible);
        Press(UniSWFPageId.IngameMenuBar, "pass");
        // Passing ends the AI's turn and hands play back to the Allies.
        Until(() => State == States.StartTurn && Page<JournalPanel>(UniSWFPageId.JournalPanel).Root.visible);
        Assert.False(panel.visible);
        Assert.Equal(Faction.ALLIANCE, Logic.ScenarioDatas.ActiveFaction);
        Assert.Empty(Host.Errors);
    }
}
