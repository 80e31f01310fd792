using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Smooth curve through a list of points, sampled per point.
/// </summary>
public class BezierPath
{
    public void Interpolate(List<Vector3> points)
    {
        throw new NotImplementedException("gap");
    }

    public Vector3 CalculateBezierPoint(int pointIndex, float t)
    {
        throw new NotImplementedException("gap");
    }
}
