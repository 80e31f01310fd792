using GameRules;
using UnityEngine;
using Xunit;
using States = ActionManager.ActionStates;
using static Flow;

public class DebugTests : FlowTests
{
    [Fact]
    public void DebugModes_SelectFindPathMoveAndDrawLineOfSightWithHexClicks()
    {
        Fresh();
        PersistantSceneObjectHandler.Instance.SetScenario("WB002S01");
        PersistantSceneObjectHandler.Instance.PlayerFaction = ScenarioConstants.Faction.AXIS;
        // Debug mode is set in the same frame the manager is added, so the action manager reaches
        // DebugSelection.
        new GameObject("WBGameSceneManager").AddComponent<WBGameSceneManager>().m_debugMode = true;
        Until(() => Scene.m_actionManager && State == States.DebugSelection);
        StackLogic stack = StackAt(1, 4);

        Click(1, 4);
        Assert.Equal(States.DebugSelected, State);
        Assert.Contains("(4,4)", Painted("hexagon_move"));
        Click(5, 4);
        Assert.Equal(States.DebugPathFinding, State);
        Assert.True(Scene.m_actionManager.m_movementPathRenderer.m_lineRenderer.m_positions.Count > 2);
        // A second click on the same hex confirms the path and moves the stack, leaving one
        // activation point.
        Click(5, 4);
        Until(() => State == States.DebugSelection);
        Assert.Same(stack, StackAt(5, 4));
        Assert.Equal(1, Logic.ActivationPoints);

        // Key L: a line of sight between two stacks.
        Input.SetKeyDown("l");
        Until(() => State == States.DebugLineOfSight);
        Click(5, 4);
        Click(10, 4);
        // Only the hexes between the two ends are painted, not the ends themselves.
        Assert.Equal(new[] { "(6,4)", "(7,4)", "(8,4)", "(9,4)" }, Painted("hexagon_target"));
        Input.SetKeyDown("r");
        Until(() => State == States.DebugSelection);
        Assert.Empty(Host.Errors);
    }
}
