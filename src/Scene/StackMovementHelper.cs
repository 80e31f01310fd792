using System;
using System.Collections.Generic;
using GameRules;

public class MovementHeightAnimationData
{
}

public class StackMovementHelper
{
    public EffectManager m_currentEffectManager;
    public UnitStack m_unitStack;

    public StackLogic StackLogic { get; private set; }
    public List<HexagonLogic> HexMovementPath { get; private set; }

    public bool Initialize(UnitStack unitStack, List<HexagonLogic> movementPath, List<HexagonLogic> displayPath, MapOrientation previousOrientation, MovementHeightAnimationData heightData, bool fast)
    {
        throw new NotImplementedException("gap");
    }

    public bool Initialize(UnitStack unitStack, List<HexagonLogic> movementPath, List<HexagonLogic> displayPath, MapOrientation previousOrientation, MovementHeightAnimationData heightData, bool fast, int option1, bool playSound)
    {
        throw new NotImplementedException("gap");
    }

    public bool Initialize(UnitStack unitStack, List<HexagonLogic> movementPath, List<HexagonLogic> displayPath, MapOrientation previousOrientation, MovementHeightAnimationData heightData, bool fast, int option1, bool playSound, MoveAction action)
    {
        throw new NotImplementedException("gap");
    }

    public void SkipAnimation(int speed)
    {
        throw new NotImplementedException("gap");
    }

    public void UpdateMovement(bool updateCamera)
    {
        throw new NotImplementedException("gap");
    }

    public bool HasSwitchedCoordinate()
    {
        throw new NotImplementedException("gap");
    }

    public MapCoordinate GetCurrentCoordinate()
    {
        throw new NotImplementedException("gap");
    }

    public MapCoordinate GetNextCoordinate(int hexesAhead)
    {
        throw new NotImplementedException("gap");
    }

    public bool HasMovementEnded()
    {
        throw new NotImplementedException("gap");
    }

    public Dictionary<UnitStack, MapOrientation> GetUnitOriginToRotate()
    {
        throw new NotImplementedException("gap");
    }

    public Dictionary<UnitStack, MapOrientation> GetUnitToRotate()
    {
        throw new NotImplementedException("gap");
    }
}
