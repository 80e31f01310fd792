using System;
using UnityEngine;
using GameRules;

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

    public HexagonLogic m_logicHexagon;
    public GameObject GraphicHexagon;

    public void SetMaterial(HexagonTexture texture)
    {
        throw new NotImplementedException("gap");
    }
}

public class HexagonTextureManager
{
    public enum HexagonTextureType
    {
        AttackedHex,
        ReinforcementPoint
    }

    public void DisplayTexture(HexagonTextureType type, Hexagon hexagon, bool animate)
    {
        throw new NotImplementedException("gap");
    }

    public void HideTexture(Hexagon hexagon)
    {
        throw new NotImplementedException("gap");
    }
}
