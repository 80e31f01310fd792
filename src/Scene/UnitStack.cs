using UnityEngine;
using GameRules;

public enum VisibilityModes
{
    Simple
}

/// <summary>
/// A stack on the map (prefab Prefabs/UnitStack): its graphic (StackGraphic, whose visual object
/// carries the collider on layer "Units") and its HUD.
/// </summary>
public class UnitStack : MonoBehaviour
{
    public GameObject m_graphicStack;
    public GameObject StackHud;

    public StackLogic LogicStack { get; set; }

    /// <summary>
    /// Shows the graphic when the logic visibility is above Hidden; updateHud also refreshes the HUD.
    /// </summary>
    public void UpdateVisibility(bool updateHud, bool animate)
    {
        StackGraphic graphic = m_graphicStack.GetComponent<StackGraphic>();
        graphic.m_graphicStackVisible = LogicStack.Visibility > StackVisibility.Hidden;
        m_graphicStack.SetActive(graphic.m_graphicStackVisible);
        if (updateHud)
        {
            StackHud.GetComponent<StackHud>().UpdateVisibility(LogicStack.Visibility, (int)VisibilityModes.Simple, animate);
        }
    }

    /// <summary>
    /// Puts the stack on its hex, facing its orientation, and refreshes its HUD.
    /// </summary>
    public void UpdateUnitStack(bool animate)
    {
        transform.position = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(LogicStack.GetCoordinates());
        m_graphicStack.transform.eulerAngles = new Vector3(0f, MapConstants.GetAngleFromOrientation(LogicStack.GetOrientation()), 0f);
        StackHud.GetComponent<StackHud>().UpdateInformations(30, animate, true);
    }

    public void StopMoveAndIdleEffect()
    {
        m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>().StopMoveAndIdleEffect();
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}

public class StackGraphic : MonoBehaviour
{
    public bool m_graphicStackVisible;
    public GameObject m_visualStack;
    public GameObject m_effect;
}

/// <summary>
/// The stack's label (its unit count, whether it can still act): drawn by the renderer only.
/// </summary>
public class StackHud : MonoBehaviour
{
    public void UpdateVisibility(StackVisibility visibility, int fps, bool animate)
    {
        // graphics only: nothing to draw without the renderer
    }

    public void UpdateInformations(int fps, bool animate, bool refresh)
    {
        // graphics only: nothing to draw without the renderer
    }
}
