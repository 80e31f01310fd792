using System;
using System.Collections.Generic;
using UnityEngine;

public class AirUnitSplineParameters
{
}

public class AirUnitSplineAnimation
{
    public List<Vector3> BezierTrajectory { get; private set; }
    public List<Vector3> KeyPoints { get; private set; }
}

public class AirUnitCombatHelper
{
    public Dictionary<string, AirUnitSplineAnimation> AirAnimations { get; private set; }

    public void Initialize(GameObject attackerStack, GameObject targetStack, AirUnitSplineParameters parameters, AirUnitSplineParameters bombingParameters)
    {
        throw new NotImplementedException("gap");
    }

    public void Update()
    {
        throw new NotImplementedException("gap");
    }

    public bool HasMovementEnded()
    {
        throw new NotImplementedException("gap");
    }

    public void DestroyGroundFxs()
    {
        throw new NotImplementedException("gap");
    }
}
