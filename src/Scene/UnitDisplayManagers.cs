using UnityEngine;
using GameRules;

/// <summary>
/// The faction flag shown with the impulsion banner.
/// </summary>
public class FlagContainer
{
    public void DisplayFlag(ScenarioConstants.Faction faction)
    {
        // graphics only: nothing to draw without the renderer
    }

    public void HideFlag()
    {
        // graphics only: nothing to draw without the renderer
    }
}

/// <summary>
/// The activation bolt played on a stack whose units get activated.
/// </summary>
public class BoltAnimationManager
{
    public void DisplayAnimOnStack(UnitStack stack, bool loop)
    {
        Debug.Log("Bolt on " + stack.name);
    }
}

/// <summary>
/// The units' meshes, hidden while the 2D camera shows the banner (their colliders stay).
/// </summary>
public class MeshBakerManager
{
    public void HideAllUnits()
    {
        SetUnitsVisible(false);
    }

    public void ShowAllUnits()
    {
        SetUnitsVisible(true);
    }

    private void SetUnitsVisible(bool visible)
    {
        foreach (GameObject stack in WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks.Values)
        {
            foreach (Renderer renderer in stack.GetComponent<UnitStack>().m_graphicStack.GetComponent<StackGraphic>().m_visualStack.GetComponents<Renderer>())
            {
                renderer.enabled = visible;
            }
        }
    }
}
