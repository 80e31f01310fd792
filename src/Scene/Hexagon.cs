using UnityEngine;
using GameRules;

/// <summary>
/// A map hex: its rules hexagon and its graphic object, whose texture shows the hex's highlight.
/// </summary>
public class Hexagon : MonoBehaviour
{
    public enum HexagonTexture
    {
        StandardTexture,
        MoveTexture,
        ZocTexture,
        StrategicMoveTexture,
        AttackTexture,
        ImmediateObjectiveTexture,
        NormalObjectiveTexture
    }

    private static readonly string[] TextureNames = { "standard", "move", "zoc", "strategic", "target", "objective_immediate", "objective" };

    public HexagonLogic m_logicHexagon;
    public GameObject GraphicHexagon;
    // Hidden from the player's faction by the fog of war.
    public bool m_fogged;
    // The marker shown over the hex by HexagonTextureManager, if any.
    public string m_marker;

    public void SetMaterial(HexagonTexture texture)
    {
        SetTexture("hexagon_" + TextureNames[(int)texture]);
    }

    public void SetTexture(string name)
    {
        GraphicHexagon.renderer.material.mainTexture = Resources.Load("Textures/Hexagons/" + name) as Texture;
    }
}

/// <summary>
/// Markers drawn over a hex: the attacked hex, the reinforcement points.
/// </summary>
public class HexagonTextureManager
{
    public enum HexagonTextureType
    {
        AttackedHex,
        ReinforcementPoint
    }

    public void DisplayTexture(HexagonTextureType type, Hexagon hexagon, bool animate)
    {
        hexagon.m_marker = type.ToString();
    }

    public void HideTexture(Hexagon hexagon)
    {
        hexagon.m_marker = null;
    }
}
