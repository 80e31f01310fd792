using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Smooth curve through a list of points, sampled per point: point i to point i + 1 is a cubic
/// Bezier segment whose tangents follow the neighbouring points; the last point is its own segment.
/// </summary>
public class BezierPath
{
    private List<Vector3> m_points = new List<Vector3>();

    public void Interpolate(List<Vector3> points)
    {
        m_points = new List<Vector3>(points);
    }

    public Vector3 CalculateBezierPoint(int pointIndex, float t)
    {
        int last = m_points.Count - 1;
        Vector3 p0 = m_points[pointIndex];
        Vector3 p3 = m_points[Math.Min(pointIndex + 1, last)];
        Vector3 p1 = p0 + (p3 - m_points[Math.Max(pointIndex - 1, 0)]) / 6f;
        Vector3 p2 = p3 - (m_points[Math.Min(pointIndex + 2, last)] - p0) / 6f;
        float u = 1f - t;
        return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
    }
}
