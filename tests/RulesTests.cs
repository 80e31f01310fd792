using System.Collections.Generic;
using System.Linq;
using GameRules;
using UnityEngine;
using Xunit;
using F = GameRules.ScenarioConstants.Faction;

// The rules engine (GameRules) over the WB002 battle data.
public class RulesTests
{
    static ParametersData Parameters()
    {
        return new ParametersData(((TextAsset)Resources.Load("Data/Parameters")).text);
    }

    static ScenarioLogic Load(string id = "WB002S01", F player = F.FACTION_BLUE)
    {
        var data = ScenarioData.Load(id);
        // The side is set on the data before the logic is built from it. The start visibility
        // asserted in Visibility_ is per player side.
        data.PlayerFaction = player;
        return new ScenarioLogic(data, Parameters());
    }

    static MapCoordinate C(int x, int y) => new MapCoordinate(x, y);
    static HexagonLogic Hex(ScenarioLogic sl, int x, int y) => sl.LogicMap.GetHexagonByGridCoord(C(x, y));
    static StackLogic StackOf(ScenarioLogic sl, string unit) => sl.GetStackFromUnitsList(unit);

    // Puts a unit's whole stack on a hex, spending nothing (test set-up).
    static StackLogic Put(ScenarioLogic sl, string unit, int x, int y)
    {
        var stack = StackOf(sl, unit);
        // Returns the stack on the target hex afterwards. When a stack was already there, it is
        // the merged one: the weight 8 below is read from it.
        return sl.MoveUnits(stack, stack.Units, Hex(sl, x, y), 0f);
    }

    static List<string> Ids(params string[] ids) => ids.ToList();

    [Theory]
    [InlineData("WB002S01", 1, 6, 4)]
    [InlineData("WB002S21", 1, 4, 2)]
    public void EachCatalogueScenario_LoadsItsStacksZonesAndObjectives(string id, int turn, int endTurn, int impulsions)
    {
        var sl = Load(id);
        // U01 and U02 share one stack, so 10 stacks hold more units.
        Assert.Equal(10, sl.Stacks.Count);
        Assert.Equal(2, StackOf(sl, "WB002U01").Units.Count);
        Assert.True(StackOf(sl, "WB002U06").IsStackNaval());
        Assert.Equal(ScenarioConstants.UnitType.Commander, StackOf(sl, "WB002U11").GetUnitType(StackOf(sl, "WB002U11").Units[0]));
        Assert.Equal(2, sl.AirUnits.Count);
        Assert.Equal(new[] { "A West", "B North" }, sl.BlueReinforcementZones.Select(z => z.Name));
        // The zone maps a coordinate to the very hexagon object of the map, not to a copy.
        Assert.Same(Hex(sl, 11, 4), sl.RedReinforcementZones[0].CoordinatesList[C(11, 4)]);
        Assert.Equal(3, sl.OccupationObjectifs.Count);
        Assert.Equal(new[] { C(11, 4) }, sl.ImmediateObjectifBlue);
        Assert.Equal(turn, sl.GetCurrentTurnDisplayed());
        Assert.Equal(endTurn, sl.GetScenarioEndTurnDisplayed());
        Assert.Equal(impulsions, sl.GetMaxImpulsion());
        // Only S21 starts with red.
        Assert.Equal(id == "WB002S21" ? F.FACTION_RED : F.FACTION_BLUE, sl.ScenarioDatas.ActiveFaction);
        Assert.Equal(12, sl.LogicMap.m_mapWidth);
        // Row-major index: 15 = 1 × 12 + 3, which gives (3,1) on a 12-wide map.
        Assert.Equal(C(3, 1), sl.LogicMap.GetCoordByGridIndex(15));
    }

    [Fact]
    public void Geometry_DistanceLinesAndFacings()
    {
        Assert.Equal(4, C(2, 3).DistanceTo(C(6, 3)));
        Assert.Equal(1, C(1, 4).DistanceTo(C(0, 4)));
        var line = new MapCubeCoordinate(C(0, 0)).LineDrawing(new MapCubeCoordinate(C(2, 0)), true);
        Assert.Equal(3, line.Count);
        Assert.Equal(2, line[1].Count); // (0,0)-(2,0) runs along the edge between (1,0) and (1,-1)
        // Same column, two rows down, reads as South.
        Assert.Equal(MapOrientation.South, Hex(Load(), 3, 3).GetOrientationByHexagonFacing(C(3, 5)));
        Assert.Equal(60f, MapConstants.GetAngleFromOrientation(MapOrientation.NorthEast));
    }

    [Fact]
    public void MovementReach_FollowsTerrainCostsAndStopsInKnownZoc()
    {
        var sl = Load();
        var infantry = StackOf(sl, "WB002U03"); // (0,2), movement 3
        infantry.SelectAllUnits();
        infantry.ComputeAvailableHexagons();
        Assert.Contains(Hex(sl, 1, 4), infantry.AvailablesHexagons);      // clear 1+1+1
        Assert.Contains(Hex(sl, 0, 0), infantry.AvailablesHexagons);      // forest 2 + clear 1
        Assert.DoesNotContain(Hex(sl, 2, 1), infantry.AvailablesHexagons); // forest 2 + forest 2
        Assert.DoesNotContain(Hex(sl, 0, 8), infantry.AvailablesHexagons); // water

        var red = Put(sl, "WB002U14", 3, 2);
        sl.ComputeEnemyUnitsVisibility();
        Assert.Equal(StackVisibility.Visible, red.Visibility); // next to the blue tank
        Assert.True(Hex(sl, 2, 2).IsHexagonVisibleZoc(F.FACTION_BLUE));
        infantry.ComputeAvailableHexagons();
        Assert.Contains(Hex(sl, 2, 2), infantry.VisibleZocHexagons);
        // The enemy hex is neither a move target nor a zone hex.
        Assert.DoesNotContain(Hex(sl, 3, 2), infantry.AvailablesHexagons.Concat(infantry.VisibleZocHexagons));
        Assert.DoesNotContain(Hex(sl, 3, 3), infantry.AvailablesHexagons); // only through the zone

        var move = new MoveAction(Ids("WB002U03"), C(2, 2), 0);
        var first = new MapCoordinate();
        // No ref: the method writes into the passed object, so first comes back as the first zone
        // hex on the way, (2,2).
        Assert.True(move.EnterEnemiTerritory(sl, first));
        Assert.Equal(C(2, 2), first);
    }

    [Fact]
    public void StrategicReach_RunsAlongRoadsOutsideZones()
    {
        var sl = Load();
        var stack = StackOf(sl, "WB002U01"); // (1,4) on the road, movement 3
        stack.SelectAllUnits();
        stack.ComputeAvailableHexagons();
        stack.ComputeStratAvailableHexagons();
        // Six road hexes at 0.5 spend exactly 3. (8,4) would need 3.5.
        Assert.Contains(Hex(sl, 7, 4), stack.StratAvailablesHexagons);     // six road hexes at 0.5
        Assert.DoesNotContain(Hex(sl, 8, 4), stack.StratAvailablesHexagons);
        // The strategic set leaves out hexes the normal move already reaches.
        Assert.DoesNotContain(Hex(sl, 3, 4), stack.StratAvailablesHexagons); // normal reach already
        Assert.Contains(Hex(sl, 3, 4), stack.AvailablesHexagons);

        var path = stack.ComputeShortestPathList(Hex(sl, 7, 4), true);
        // Seven hexes with the start included, for a cost of 6 × 0.5.
        Assert.Equal(7, path.Count);
        Assert.Equal(3f, stack.CurrentPathCost);

        // Red at (2,5) puts a zone on the stack's own hex, which rules out any strategic move.
        Put(sl, "WB002U12", 2, 5);
        stack.ComputeStratAvailableHexagons();
        Assert.Empty(stack.StratAvailablesHexagons); // its hex is now controlled
    }

    [Fact]
    public void ShortestPath_PlansWithKnownEnemies_PossiblePathStopsAtHiddenOnes()
    {
        var sl = Load();
        var tank = StackOf(sl, "WB002U04"); // (2,3), movement 5
        var red = Put(sl, "WB002U14", 4, 3);
        red.Visibility = StackVisibility.Hidden;
        // The plan ignores hidden enemies: four clear hexes at 1 each.
        sl.UpdateZoc();
        tank.SelectAllUnits();
        var planned = tank.ComputeShortestPathList(Hex(sl, 6, 3), true);
        Assert.Equal(Hex(sl, 2, 3), planned[0]);
        Assert.Equal(Hex(sl, 6, 3), planned.Last());
        Assert.Equal(4f, tank.CurrentPathCost);
        var walked = tank.ComputePossiblePath(planned);
        Assert.True(walked.Count < planned.Count);
        // The walk is a prefix of the plan and stops on the first hex of a hidden zone.
        Assert.Equal(planned.Take(walked.Count), walked);
        Assert.Equal(ZocType.HIDDEN, walked.Last().zocTypeBlue);

        red.Visibility = StackVisibility.Seen;
        sl.UpdateZoc();
        tank.ComputeAvailableHexagons();
        // Once seen, the zone blocks the same target.
        Assert.DoesNotContain(Hex(sl, 6, 3), tank.AvailablesHexagons);
    }

    [Fact]
    public void Visibility_RanksByDistanceAndLineOfSight()
    {
        var sl = Load();
        // Distance 1 is Visible, 4 is Seen and 5 is Hidden. Hills turn a 4-hex sight into
        // FOG_OF_WAR.
        Assert.Equal(StackVisibility.Visible, sl.GetVisibilityLevel(C(3, 1), C(4, 1)));
        Assert.Equal(StackVisibility.FOG_OF_WAR, sl.GetVisibilityLevel(C(3, 1), C(7, 1))); // behind the hills
        Assert.Equal(StackVisibility.Seen, sl.GetVisibilityLevel(C(0, 7), C(4, 7)));
        Assert.Equal(StackVisibility.Hidden, sl.GetVisibilityLevel(C(0, 7), C(5, 7)));
        // The enum order is what ranks levels, so the best level is the greatest.
        Assert.True(StackVisibility.None < StackVisibility.Hidden && StackVisibility.FOG_OF_WAR < StackVisibility.Seen);

        Assert.All(sl.Stacks.Where(s => !s.IsPlayerStack()), s => Assert.Equal(StackVisibility.Hidden, s.Visibility));
        Assert.All(sl.GetStacks(StackGetterFlags.PLAYER_ONLY), s => Assert.Equal(StackVisibility.Visible, s.Visibility));
        var observers = sl.GetStacks(StackGetterFlags.PLAYER_ONLY);
        Assert.Equal(StackVisibility.Seen, sl.GetBestUnitVisibilityLevel(observers, StackOf(sl, "WB002U14"), C(5, 3)));
        // The level depends on the position passed for the target, not on where the stack is.
        Assert.Equal(StackVisibility.Visible, sl.GetBestUnitVisibilityLevel(observers, StackOf(sl, "WB002U14"), C(3, 3)));

        var tank = StackOf(sl, "WB002U04");
        sl.ComputeUnitImpulsionVisibility(tank, C(7, 3)); // the tank passing two hexes from the red one
        // At (7,3) the tank is two hexes from (5,3), which makes the stack Seen. U16 stays Hidden.
        Assert.Equal(StackVisibility.Seen, StackOf(sl, "WB002U14").Visibility);
        Assert.Equal(StackVisibility.Hidden, StackOf(sl, "WB002U16").Visibility);
        Assert.True(Hex(sl, 8, 3).IsHexagonVisibleZoc(F.FACTION_BLUE));
    }

    [Fact]
    public void GetStacks_FiltersBySideActiveFactionAndWater()
    {
        var sl = Load();
        Assert.Equal(4, sl.GetStacks(StackGetterFlags.PLAYER_ONLY).Count);
        Assert.Equal(4, sl.GetStacks(StackGetterFlags.ENEMY_ONLY).Count);
        // Without flags, naval and air stacks are left out; the one red naval stack counts only
        // with SEARCH_IN_WATER.
        Assert.Equal(5, sl.GetStacks(StackGetterFlags.ENEMY_ONLY | StackGetterFlags.SEARCH_IN_WATER).Count);
        Assert.Equal(10, sl.GetStacks(StackGetterFlags.SEARCH_IN_AIR | StackGetterFlags.SEARCH_IN_WATER).Count);
        Assert.All(sl.GetStacks(StackGetterFlags.StackGetterFilterFactionEnemy), s => Assert.Equal(F.FACTION_RED, s.GetStackFaction()));
        Assert.Equal(4, sl.GetStacks(StackGetterFlags.PLAYER_ONLY | StackGetterFlags.EXCLUDE_CARGO).Count);
    }

    [Fact]
    public void StackLimits_BoundMovesAndReinforcements()
    {
        var sl = Load();
        Assert.Equal(8, sl.GetMaxStackLimitForFaction(F.FACTION_BLUE));
        Assert.Equal(2, sl.GetMaxStackSpecialUnitsLimitForFaction(F.FACTION_RED));
        var infantry = StackOf(sl, "WB002U03");
        infantry.SelectAllUnits();
        infantry.ComputeAvailableHexagons();
        Assert.Contains(Hex(sl, 1, 4), infantry.AvailablesHexagons);
        Put(sl, "WB002U04", 1, 4);
        // U01's stack with U04 and U05 reaches blue's limit of 8, with 2 special units.
        var full = Put(sl, "WB002U05", 1, 4);
        Assert.Equal(8, full.GetStackWeight());
        Assert.Equal(2, full.GetSpecialUnitsCount());
        infantry.ComputeAvailableHexagons();
        // A full stack is no longer a place to end a move.
        Assert.DoesNotContain(Hex(sl, 1, 4), infantry.AvailablesHexagons);

        sl.ScenarioDatas.CurrentTurn = 3;
        Put(sl, "WB002U04", 0, 0); // the full stack, into zone B
        // Compare the success below when (0,0) is empty: only the full stack refuses U08.
        Assert.False(new ReinforcementAction(C(0, 0), Ids("WB002U08")).ExecuteAction(sl));
    }

    [Fact]
    public void Impulsions_AlternateFactions_TurnsCountVP_ThenTheEnd()
    {
        var sl = Load();
        Put(sl, "WB002U04", 5, 4);
        Put(sl, "WB002U12", 5, 6);
        var actives = new List<F>();
        for (int i = 0; i < 4; i++)
        {
            sl.EndImpulsion();
            actives.Add(sl.ScenarioDatas.ActiveFaction);
        }
        // Four impulsions a turn, alternating factions, so the fourth end starts turn 2.
        Assert.Equal(new[] { F.FACTION_RED, F.FACTION_BLUE, F.FACTION_RED, F.FACTION_BLUE }, actives);
        Assert.Equal(2, sl.ScenarioDatas.CurrentTurn);
        Assert.Equal(1, sl.ScenarioDatas.CurrentImpulsion);
        // Points are counted at each turn's end.
        Assert.Equal(1, sl.ScenarioDatas.Scores[F.FACTION_BLUE].TotalVictoryPoint); // (5,4): 1 a turn
        Assert.Equal(0, sl.ScenarioDatas.Scores[F.FACTION_RED].TotalVictoryPoint);  // (5,6): none a turn

        sl.ActivationPoints = 0;
        StackOf(sl, "WB002U02").Units[0].m_unitImpulsionData.Activated = true;
        sl.CreateImpulsionRandom();
        sl.StartNewImpulsion();
        // A new impulsion restores 3 points and clears Activated.
        Assert.Equal(3, sl.ActivationPoints);
        Assert.False(StackOf(sl, "WB002U02").Units[0].m_unitImpulsionData.Activated);

        while (!sl.IsEndGameSolo())
        {
            sl.EndImpulsion();
        }
        // The solo game ends after turn 6, at 1 point a turn for blue.
        Assert.Equal(7, sl.ScenarioDatas.CurrentTurn);
        Assert.Equal(6, sl.ScenarioDatas.Scores[F.FACTION_BLUE].TotalVictoryPoint);
        sl.EndGamePoints();
        // End-of-game points: blue 6 + 10 = 16, red 0 + 5 = 5, a difference of 11.
        Assert.Equal(16, sl.ScenarioDatas.Scores[F.FACTION_BLUE].TotalVictoryPoint);
        Assert.Equal(5, sl.ScenarioDatas.Scores[F.FACTION_RED].TotalVictoryPoint);
        Assert.Equal(11f, sl.GetVictoryPointsDifference());
        Assert.Equal(ScenarioLogic.EndGameType.PlayerVictoryPointsIA, sl.GetVictoryType(true));
        sl.ScenarioDatas.PlayerFaction = F.FACTION_RED;
        Assert.Equal(ScenarioLogic.EndGameType.PlayerDefeat, sl.GetVictoryType(false));
    }

    [Fact]
    public void ImmediateVictory_EndsTheGameForTheHolder()
    {
        var sl = Load();
        Assert.False(sl.IsEndGame_ImmediateVictory());
        Assert.False(sl.IsEndGameSolo());
        Put(sl, "WB002U04", 11, 4);
        // (11,4) is blue's immediate objective, so holding it ends the game at once.
        Assert.True(sl.IsEndGame_ImmediateVictory());
        Assert.True(sl.IsEndGameSolo());
        Assert.Equal(ScenarioLogic.EndGameType.PlayerVictory, sl.GetVictoryType(false));
        sl.ScenarioDatas.PlayerFaction = F.FACTION_RED;
        Assert.Equal(ScenarioLogic.EndGameType.PlayerDefeat, sl.GetVictoryType(false));
    }

    [Fact]
    public void Replenishment_AutomaticBySupplyLevelIsFree_ByHandCostsActivationPoints()
    {
        var sl = Load();
        FindUnit(sl, "WB002U02").Hits = 3; // (1,4), next to the supply point: Attack
        FindUnit(sl, "WB002U03").Hits = 1; // (0,2): Attack, only 1 to give back
        Put(sl, "WB002U05", 11, 0);
        FindUnit(sl, "WB002U05").Hits = 2; // far behind the enemy: no supply
        FindUnit(sl, "WB002U12").Hits = 2; // red
        Assert.Equal(SupplyLevel.Attack, StackOf(sl, "WB002U02").GetStackSupplyLevel());
        Assert.Equal(SupplyLevel.NoSupply, StackOf(sl, "WB002U05").GetStackSupplyLevel());
        Assert.Equal(ScenarioConstants.ReplenishmentMode.Auto, sl.GetReplenishmentModeForFaction(F.FACTION_BLUE));

        var actions = sl.LaunchAutomaticReplenishment(F.FACTION_BLUE);
        int points = sl.ActivationPoints;
        // Option1 is the hits given back. U02 gets 2 of its 3 back, U03 its 1. Units without
        // supply and red units get nothing.
        Assert.Equal(new[] { "WB002U02:2", "WB002U03:1" }, actions.Select(a => a.ActorsList[0] + ":" + a.Option1).OrderBy(s => s));
        foreach (var action in actions)
        {
            Assert.True(action.ExecuteAction(sl));
        }
        Assert.Equal(1, FindUnit(sl, "WB002U02").Hits);
        Assert.Equal(0, FindUnit(sl, "WB002U03").Hits);
        Assert.Equal(2, FindUnit(sl, "WB002U12").Hits);
        // Automatic replenishment spends no activation points.
        Assert.Equal(points, sl.ActivationPoints);

        var manual = Load("WB002S21"); // the Allies (red) replenish by hand
        Assert.Equal(ScenarioConstants.ReplenishmentMode.Manual, manual.GetReplenishmentModeForFaction(F.FACTION_RED));
        FindUnit(manual, "WB002U12").Hits = 2;
        manual.ActivationPoints = 0;
        // By hand it costs a point, so it is refused at 0.
        Assert.False(new ReplenishmentAction(new MapCoordinate(), Ids("WB002U12"), 2).ExecuteAction(manual));
        manual.ActivationPoints = 1;
        Assert.True(new ReplenishmentAction(new MapCoordinate(), Ids("WB002U12"), 2).ExecuteAction(manual));
        // It also marks the unit activated.
        Assert.Equal(new object[] { 0, 0, true }, new object[] { FindUnit(manual, "WB002U12").Hits, manual.ActivationPoints, FindUnit(manual, "WB002U12").m_unitImpulsionData.Activated });
    }

    static UnitData FindUnit(ScenarioLogic sl, string id) => sl.FindUnit(id);

    [Fact]
    public void Reinforcements_ComeWhenTheirTurnHasCome_IntoTheirZones()
    {
        var sl = Load();
        Assert.Empty(sl.GetReinforcementUnits(F.FACTION_BLUE));
        Assert.False(new ReinforcementAction(C(0, 4), Ids("WB002U07")).ExecuteAction(sl)); // turn 1
        sl.ScenarioDatas.CurrentTurn = 3;
        Assert.Equal(new[] { "WB002U07", "WB002U08" }, sl.GetReinforcementUnits(F.FACTION_BLUE).Select(u => u.ExcelId));
        Assert.False(new ReinforcementAction(C(0, 0), Ids("WB002U07")).ExecuteAction(sl));  // zone A only
        Assert.False(new ReinforcementAction(C(5, 5), Ids("WB002U07")).ExecuteAction(sl));  // no zone
        Assert.True(new ReinforcementAction(C(0, 0), Ids("WB002U08")).ExecuteAction(sl));
        Assert.True(new ReinforcementAction(C(0, 4), Ids("WB002U07")).ExecuteAction(sl));
        Assert.Equal(Hex(sl, 0, 4), StackOf(sl, "WB002U07").CurrentOccupiedHexagon);
        Assert.Equal(new[] { "WB002U17" }, sl.GetReinforcementUnits(F.FACTION_RED).Select(u => u.ExcelId));
        // Two reinforcements land on new hexes, so two stacks are added to the 10.
        Assert.Equal(12, sl.Stacks.Count);
    }

    [Fact]
    public void ActionList_ReplayedOnAFreshScenario_GivesTheSameState()
    {
        var sl = Load();
        var actions = new List<WBAction>
        {
            new MoveAction(Ids("WB002U02"), C(3, 4), 0),  // leaves the commander behind
            new RotationAction(C(3, 4), Ids("WB002U02"), MapOrientation.NorthEast, MapOrientation.SouthEast),
            new MoveAction(Ids("WB002U04"), C(4, 3), 0),
            new MoveAction(Ids("WB002U04"), C(5, 4), 0),  // the rest of its movement, no new point
            new ReplenishmentAction(new MapCoordinate(), Ids("WB002U05"), 1),
            new MoveAction(Ids("WB002U03", "WB002U05"), C(6, 6), 0), // two stacks: refused
        };
        FindUnit(sl, "WB002U05").Hits = 2;
        var results = actions.Select(a => a.ExecuteAction(sl)).ToList();
        Assert.Equal(new[] { true, true, true, true, true, false }, results);
        Assert.Equal(1, sl.ActivationPoints);
        // U02 leaving U01's hex splits a stack: 10 become 11.
        Assert.Equal(11, sl.Stacks.Count);
        Assert.Equal(C(3, 4), StackOf(sl, "WB002U02").GetCoordinates());
        Assert.Equal(C(1, 4), StackOf(sl, "WB002U01").GetCoordinates());

        // Hits are set again because Load builds its data fresh. The same action objects run a
        // second time here, so they must not carry state that changes the replay.
        var copy = new ScenarioLogic(new ScenarioData(Load().ScenarioDatas), Parameters());
        FindUnit(copy, "WB002U05").Hits = 2;
        foreach (var action in actions)
        {
            action.ExecuteAction(copy);
        }
        Assert.Equal(State(sl), State(copy));
        Assert.Equal(sl.GetRandom(100, "a"), copy.GetRandom(100, "a")); // same seed, turn and impulsion
        // The draw follows the data, so a logic built from a copy draws the same.
        Assert.Equal(sl.GetRandom(6, "b"), new ScenarioLogic(new ScenarioData(copy.ScenarioDatas), Parameters()).GetRandom(6, "b"));
        // Log lines begin with turn, impulsion, draw count and key.
        Assert.StartsWith("T1 I1 #1 a: ", sl.GetDebugRandomLogs());
        FindUnit(copy, "WB002U02").Hits = 5;
        // Shows that State picks up a change of hits.
        Assert.NotEqual(State(sl), State(new ScenarioLogic(new ScenarioData(copy.ScenarioDatas), Parameters())));
    }

    /// <summary>
    /// Stack count and, per unit in data order, id, coordinates, orientation, hits, activation and
    /// movement used.
    /// </summary>
    static string State(ScenarioLogic sl) => sl.ActivationPoints + " " + sl.Stacks.Count + " " + string.Join(" ", sl.ScenarioDatas.UnitsList.Select(u =>
        u.ExcelId + u.Coordinates.PrintString() + u.Orientation + u.Hits + u.m_unitImpulsionData.Activated + u.m_unitImpulsionData.MovementUsed));
}
