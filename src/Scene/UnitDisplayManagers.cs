using UnityEngine;
using GameRules;

/// <summary>
/// The faction flag shown with the impulsion banner.
/// </summary>
public class FlagContainer
{
    public bool Visible { get; private set; }
    public ScenarioConstants.Faction Faction { get; private set; }

    public void DisplayFlag(ScenarioConstants.Faction faction)
    {
        Faction = faction;
        Visible = true;
    }

    public void HideFlag()
    {
        Visible = false;
    }
}

/// <summary>
/// The activation bolt played on a stack whose units get activated.
/// </summary>
public class BoltAnimationManager
{
    public UnitStack LastStack { get; private set; }

    public void DisplayAnimOnStack(UnitStack stack, bool loop)
    {
        LastStack = stack;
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
