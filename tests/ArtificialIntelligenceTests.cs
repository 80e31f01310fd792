using System.Collections.Generic;
using System.Linq;
using GameRules;
using GameRules.IA;
using Xunit;
using static CombatTests;

// The AI plays red's impulsion of WB002S01 as ActionManager runs it: the copy is prepared at the
// end of blue's impulsion, the impulsion starts, the AI thinks, its actions are played in order.
public class ArtificialIntelligenceTests
{
    static (ScenarioLogic, List<KeyValuePair<WBAction, float>>) RedTurn(System.Action<ScenarioLogic> setUp = null)
    {
        var sl = Load();
        setUp?.Invoke(sl);
        sl.EndImpulsion();
        var ai = new ArtificialIntelligenceMasterMind(sl);
        ai.PrepareIAScenarioLogicCopy();
        sl.CreateImpulsionRandom();
        sl.StartNewImpulsion();
        ai.ExecuteRootNode();
        var actions = ai.ResultActions.ToList();
        Assert.All(actions, a => Assert.True(a.Key.ExecuteAction(sl), a.Key.ActionType + " " + a.Key.TargetCoordinates.PrintString()));
        return (sl, actions);
    }

    [Fact]
    public void TakesAnUndefendedObjective_SpendingItsActivationPoints()
    {
        var (sl, actions) = RedTurn();
        Assert.Contains(sl.OccupationObjectifs, o => Hex(sl, o.coordinate.m_x, o.coordinate.m_y).StackLogic?.GetStackFaction() == ScenarioConstants.Faction.FACTION_RED);
        Assert.Equal(0, sl.ActivationPoints);
        Assert.Equal(3, sl.ScenarioDatas.UnitsList.Count(u => u.m_unitImpulsionData.Activated));
        Assert.All(actions, a => Assert.Equal(WBActionType.WB_ACTION_TYPE_MOVE, a.Key.ActionType));
    }

    [Fact]
    public void AttacksAtGoodOdds_NotAtBadOnes_TheSameOnesEachTime()
    {
        System.Action<ScenarioLogic> setUp = s =>
        {
            s.ScenarioDatas.ActivationPointsPerImpulsion = 9;    // points for every attack
            Put(s, 8, 3, "WB002U01");                            // a lone commander beside the red tank
            Put(s, 5, 4, "WB002U02");                            // infantry in the town: 7.5
            Put(s, 6, 4, "WB002U11", "WB002U12");                // beside it red infantry with its commander: 5
        };
        var (sl, actions) = RedTurn(setUp);
        var attacks = actions.Where(a => a.Key.ActionType != WBActionType.WB_ACTION_TYPE_MOVE).ToList();
        Assert.Contains(attacks, a => a.Key.TargetCoordinates == new MapCoordinate(8, 3) && a.Value >= ArtificialIntelligenceMasterMind.GoodOdds);
        Assert.DoesNotContain(attacks, a => a.Key.TargetCoordinates == new MapCoordinate(5, 4));
        Assert.Equal("WB002U14", attacks[0].Key.ActorsList[0]);  // the main attacker first
        Assert.Equal(WBPhotonClient.WriteActions(actions.ConvertAll(a => a.Key)), WBPhotonClient.WriteActions(RedTurn(setUp).Item2.ConvertAll(a => a.Key))); // same seed
    }
}
