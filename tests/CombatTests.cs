using System.Collections.Generic;
using System.Linq;
using GameRules;
using UnityEngine;
using Xunit;

// Combat, bombing and air units in the rules engine (WB002S01: blue plays, its impulsion).
public class CombatTests
{
    /// <summary>
    /// A new ParametersData is built from the Data/Parameters text asset on every call, so each
    /// loaded scenario gets its own instance.
    /// </summary>
    internal static ParametersData Parameters() => new ParametersData(((TextAsset)Resources.Load("Data/Parameters")).text);

    /// <summary>
    /// With a fixed seed the die rolls repeat. The orientation test relies on this: two loads with
    /// the same seed give the same die.
    /// </summary>
    internal static ScenarioLogic Load(int seed = 2024)
    {
        var data = ScenarioData.Load("WB002S01");
        data.RandomSeed = seed;
        return new ScenarioLogic(data, Parameters());
    }

    internal static HexagonLogic Hex(ScenarioLogic sl, int x, int y) => sl.LogicMap.GetHexagonByGridCoord(new MapCoordinate(x, y));

    // Sets the units down together on a hex, facing north (test set-up, nothing spent).
    internal static StackLogic Put(ScenarioLogic sl, int x, int y, params string[] ids)
    {
        // Each unit is taken off its current stack and placed on the target hex one at a time, so
        // several ids end up together on that hex.
        foreach (var id in ids)
        {
            var unit = sl.FindUnit(id);
            sl.RemoveUnits(sl.GetStackFromUnitsList(id), new List<UnitData> { unit });
            sl.PlaceUnits(new List<UnitData> { unit }, Hex(sl, x, y)).SetOrientation(MapOrientation.North);
        }
        // Visibility is recomputed once, after every unit is placed, so it reflects the final
        // positions.
        sl.ComputeEnemyUnitsVisibility();
        return Hex(sl, x, y).StackLogic;
    }

    static CombatResult Fight(ScenarioLogic sl, StackLogic attacker, StackLogic target, params StackLogic[] supports)
    {
        // Every unit of the attacker and of each support is selected, so the whole stack fights.
        // The combat uses no air units.
        attacker.SelectAllUnits();
        foreach (var support in supports) support.SelectAllUnits();
        sl.ComputeStackLogicCode(attacker, supports.ToList(), target);
        return new CombatResult(attacker, target, supports.ToList(), new List<AirUnitLogic>(), true, target.GetCoordinates());
    }

    [Fact]
    public void Outcome_AtLowOddsTheTargetHolds_AtHighOddsItLeavesItsHex()
    {
        // Twelve seeds give several die results, so every assertion below has to hold whatever the
        // roll.
        for (int seed = 0; seed < 12; seed++)
        {
            var sl = Load(seed);
            var commander = Put(sl, 6, 6, "WB002U01");             // attack 1 (x1.25)
            var tank = Put(sl, 6, 7, "WB002U14");                  // defence 5
            var low = Fight(sl, commander, tank);
            // Odds are attack over defence: 1.25 against 5 gives 0.25, below 0.5.
            Assert.True(low.Attack / low.Defence < 0.5f);
            // At these odds the defender takes no hit. The attacker takes 2 hits on a die of 4 or
            // less and 1 hit above it.
            Assert.True(low.DefenderHits == 0 && low.AttackerHits == (low.Die <= 4 ? 2 : 1));
            sl.RetreatEndLogic();
            Assert.Same(tank, Hex(sl, 6, 7).StackLogic);
            // The attack spends one of the three activation points.
            Assert.Equal(3 - 1, sl.ActivationPoints);
            // The attacking commander has no movement left. The fallback to LostUnits covers the
            // case where its own hits killed it.
            Assert.Equal(0f, commander.GetUnitCurrentMovement(sl.FindUnit("WB002U01") ?? sl.ScenarioDatas.LostUnits[0]));

            sl = Load(seed);
            var strong = Put(sl, 6, 6, "WB002U04", "WB002U02");      // 8 + 4
            var weak = Put(sl, 6, 7, "WB002U12");                   // defence 4: odds 3
            // Odds (8 + 4) / 4 = 3.
            var high = Fight(sl, strong, weak);
            Assert.Equal(0, high.AttackerHits);
            Assert.True(high.DefenderHits >= 1);
            Assert.NotNull(high.Retreat);
            Assert.Equal(new MapCoordinate(6, 7), high.Coordinate);
            // While its retreat is shown, the defender is off the map. RetreatEndLogic sets it
            // down at its destination.
            Assert.Null(Hex(sl, 6, 7).StackLogic);                  // off the map until the retreat ends
            sl.RetreatEndLogic();
            Assert.NotSame(weak, Hex(sl, 6, 7).StackLogic);
            // The attacked hex is recorded, and the same attacker can no longer target it.
            Assert.Contains(Hex(sl, 6, 7), sl.HexagonAttacked.Keys);
            Assert.DoesNotContain(Hex(sl, 6, 7), sl.GetTargetableHexagons(strong));
        }
    }

    /// <summary>
    /// A flank attack (target facing south-west) counts 1.5 times the front odds and a rear attack
    /// (facing south) counts 2 times. The attacker stands north of the target.
    /// </summary>
    [Theory]
    [InlineData(MapOrientation.SouthWest, 1.5f)]
    [InlineData(MapOrientation.South, 2f)]
    public void Orientation_FlankAndRearAttacksCountMoreThanFront(MapOrientation facing, float factor)
    {
        var sl = Load();
        var attacker = Put(sl, 6, 5, "WB002U02");
        var target = Put(sl, 6, 6, "WB002U12");                 // faces north, toward the attacker
        attacker.SelectAllUnits();
        var none = new List<StackLogic>();
        float front = CombatResult.GetOdds(attacker, target, none, new List<AirUnitLogic>());
        target.SetOrientation(facing);
        // Compared to four decimal places.
        Assert.Equal(factor * front, CombatResult.GetOdds(attacker, target, none, new List<AirUnitLogic>()), 4);

        target.SetOrientation(MapOrientation.North);
        var fromFront = Fight(sl, attacker, target);
        sl = Load();
        attacker = Put(sl, 6, 5, "WB002U02");
        target = Put(sl, 6, 6, "WB002U12");
        target.SetOrientation(facing);
        var fromBehind = Fight(sl, attacker, target);
        // With the same seed the die is the same, so only the odds differ. A rear attack therefore
        // gives at least as many defender hits.
        Assert.Equal(fromFront.Die, fromBehind.Die);
        Assert.True(fromBehind.DefenderHits >= fromFront.DefenderHits);
        Assert.Equal(MapOrientation.North, target.GetOrientation()); // turned to face the attacker
    }

    [Theory]
    [InlineData(false, RetreatResult.RETREAT_HURT)]
    [InlineData(true, RetreatResult.RETREAT_SURRENDER)]
    public void Retreat_AwayFromTheAttacker_BlockedItSurrenders_ThenPursuit(bool blocked, RetreatResult fate)
    {
        var sl = Load();
        var attacker = Put(sl, 0, 6, "WB002U04", "WB002U02");
        var target = Put(sl, 0, 7, "WB002U12");
        if (blocked) Put(sl, 2, 7, "WB002U03");                  // its zone of control covers (1,7)
        var result = Fight(sl, attacker, target);
        // When free, the defender retreats from (0,7) to (1,7), away from the attacker, and is
        // hurt. When blocked, it stays and surrenders.
        Assert.Equal(fate, result.Retreat.m_retreatAction);
        Assert.Equal(blocked ? new MapCoordinate(0, 7) : new MapCoordinate(1, 7), target.GetCoordinates());
        // The attacker, with all its units, is recorded as the pursuer toward the hex the defender
        // was attacked on.
        Assert.Same(attacker, sl.m_pursuitStack);
        Assert.Equal(attacker.Units, sl.m_pursuitList);
        Assert.Same(Hex(sl, 0, 7), sl.m_pursuitHex);

        // RetreatEndLogic returns the stacks it changed. A surrendered unit goes to the lost units
        // and leaves its stack empty.
        var updated = sl.RetreatEndLogic();
        Assert.Contains(target, updated);
        Assert.Equal(blocked, sl.ScenarioDatas.LostUnits.Any(u => u.ExcelId == "WB002U12"));
        Assert.Equal(blocked ? 0 : 1, target.Units.Count);
        Assert.Equal(blocked ? null : target, Hex(sl, 1, 7).StackLogic);
        Assert.Empty(sl.m_retreatDisplayResult);
        // The pursuit moves the attacker's units into the hex the defender left.
        new PursuitMoveAction(attacker.Units.Select(u => u.ExcelId).ToList(), new MapCoordinate(0, 7)).ExecuteServerAction(sl);
        Assert.Same(attacker, Hex(sl, 0, 7).StackLogic);
    }

    [Fact]
    public void RetreatEndLogic_JoinsAFriendlyStack_AndLosesTheDead()
    {
        var sl = Load();
        var attacker = Put(sl, 0, 6, "WB002U04", "WB002U02");
        var target = Put(sl, 0, 7, "WB002U12");
        var friend = Put(sl, 1, 7, "WB002U13");
        var result = Fight(sl, attacker, target);
        // The retreating stack joins its friend only when the retreat ends.
        Assert.Same(friend, Hex(sl, 1, 7).StackLogic);          // still apart while the retreat shows
        var updated = sl.RetreatEndLogic();
        // The retreating unit is appended after the friend's own unit. The emptied stack is
        // dropped from sl.Stacks but is still reported as updated.
        Assert.Equal(new[] { "WB002U13", "WB002U12" }, friend.Units.Select(u => u.ExcelId));
        Assert.Empty(target.Units);
        Assert.DoesNotContain(target, sl.Stacks);
        Assert.Contains(friend, updated);
        Assert.Contains(target, updated);

        sl = Load();
        var commander = Put(sl, 3, 7, "WB002U11");               // strength 2: dies
        result = Fight(sl, Put(sl, 3, 8, "WB002U04", "WB002U02"), commander);
        Assert.Equal(RetreatResult.RETREAT_DEATH, result.Retreat.m_retreatAction);
        // The dying unit stays in its stack while shown. RetreatEndLogic then records it both in
        // the scenario's lost units and in TBPinfos.LostedUnits.
        Assert.Single(commander.Units);                          // shown dying
        sl.RetreatEndLogic();
        Assert.Contains(sl.ScenarioDatas.LostUnits, u => u.ExcelId == "WB002U11");
        Assert.Contains(sl.TBPinfos.LostedUnits, u => u.ExcelId == "WB002U11");
        Assert.Null(Hex(sl, 3, 7).StackLogic);
    }

    [Fact]
    public void Ambush_OnlyOnCoverTerrain_HitsTheAttackerFirst()
    {
        int ambushes = 0;
        // The ambush roll is logged on forest (9,5) and never on clear ground (9,4).
        for (int seed = 0; seed < 12; seed++)
        {
            var sl = Load(seed);
            var result = Fight(sl, Put(sl, 8, 5, "WB002U02"), Put(sl, 9, 5, "WB002U12")); // forest
            Assert.Contains("ambush", sl.GetDebugRandomLogs());
            if (sl.m_combatLosses.hasAmbushOccured)
            {
                ambushes++;
                Assert.True(result.AttackerHits >= 1);
            }
            sl = Load(seed);
            Fight(sl, Put(sl, 8, 4, "WB002U02"), Put(sl, 9, 4, "WB002U12"));                // clear
            Assert.False(sl.m_combatLosses.hasAmbushOccured);
            Assert.DoesNotContain("ambush", sl.GetDebugRandomLogs());
        }
        // The roll is random: over twelve seeds some fights are ambushed and some are not.
        Assert.InRange(ambushes, 1, 11);
    }

    [Fact]
    public void Bombing_ArtilleryAndAirUnits_HitWithoutRetreat_AntiAirOverArtillery()
    {
        var sl = Load();
        var target = Put(sl, 3, 5, "WB002U15");                  // red artillery: anti-air
        // Only the blue artillery WB002U05 can bomb (3,5). Bomber WB002A01 reaches (3,5) but not
        // (9,5).
        Assert.Contains(Hex(sl, 3, 5), sl.GetBombableHexs());
        var artillery = sl.GetBombingArtilleryStacks(Hex(sl, 3, 5));
        Assert.Equal(new[] { "WB002U05" }, artillery.SelectMany(s => s.Units).Select(u => u.ExcelId));
        var bombers = sl.GetAirUnitsRestricted(sl.GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol), target.GetCoordinates());
        Assert.Equal(new[] { "WB002A01" }, bombers.Select(a => a.AirUnitData.ExcelId));
        Assert.Empty(sl.GetAirUnitsRestricted(bombers, new MapCoordinate(9, 5)));  // beyond its range
        artillery[0].SelectAllUnits();
        bombers[0].Selected = true;
        // Anti-air fires because the target is anti-air artillery, and the roll is logged against
        // the bomber.
        var result = new CombatResult(target, artillery, sl.AirUnits, true, target.GetCoordinates());
        Assert.True(result.DCA);
        Assert.Contains("anti-air on WB002A01", sl.GetDebugRandomLogs());
        // Bombing costs the bombing side no hits. The target never runs, so there is no pursuit.
        Assert.Equal(0, result.AttackerHits);
        Assert.True(result.Retreat == null || result.Retreat.m_retreatAction != RetreatResult.RETREAT_RUN);
        Assert.Null(sl.m_pursuitStack);
        sl.RetreatEndLogic();
        Assert.Equal(target.Units.Count > 0 ? target : null, Hex(sl, 3, 5).StackLogic);
        // The bombing spends one activation point: 3 to 2.
        Assert.Equal(2, sl.ActivationPoints);
        Assert.Empty(sl.GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol));  // flies once
        // A hex already bombed cannot be bombed again.
        Assert.DoesNotContain(Hex(sl, 3, 5), sl.GetBombableHexs());

        var infantry = Put(sl, 3, 6, "WB002U12");
        // A new impulsion makes the ground-attack bombers available again.
        sl.StartNewImpulsion();
        bombers = sl.GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol);
        bombers[0].Selected = true;
        // Bombing infantry triggers no anti-air.
        Assert.False(new CombatResult(infantry, new List<StackLogic>(), bombers, false, infantry.GetCoordinates()).DCA);
        sl.EndImpulsion();
        Assert.Equal(new[] { "WB002A11" }, sl.GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol_Bags).Select(a => a.AirUnitData.ExcelId));
        Assert.Empty(sl.GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol)); // ground support only
    }
}
