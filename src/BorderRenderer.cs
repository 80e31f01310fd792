/*
 * Turns a list of border points into one or two smoothed LineRenderer strips in the scenario's
 * border color, and can place an arrow at the end of the border. CreateBorder fits a BezierPath
 * through the points and passes it to DrawBorder for each line, and HideBorder empties both lines
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

public class BorderRenderer : MonoBehaviour
{
	public LineRenderer m_alphaLineRenderer;
	public LineRenderer m_lineRenderer;
	public bool m_useAlphaLine = true;
	private int m_alphaLineResolution = 3;
	private int m_lineResolution = 5;
    public float m_yOffset = 0.8f;
	public bool m_useArrow;
	public GameObject m_arrow;
	public enum BorderWidth { threeQuarter }

	public void CreateBorder(List<Vector3> border, int lineResolution, int alphaLineResolution)
	{
		m_lineResolution = lineResolution;
		m_alphaLineResolution = alphaLineResolution;
        
        if(m_arrow != null)
        {
            m_arrow.SetActive(false);
        }

		BezierPath bezierPath = new BezierPath();
		bezierPath.Interpolate(border);

        float[] borderColorRGBA = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetBorderColor();
        Color color = new Color(borderColorRGBA[0], borderColorRGBA[1], borderColorRGBA[2], borderColorRGBA[3]);
        
        if (m_useAlphaLine)
		{
			// The alpha line has its own resolution, 3 by default against 5 for the main line.
			DrawBorder(m_alphaLineRenderer, bezierPath, border.Count, m_alphaLineResolution, color);
		}
		DrawBorder(m_lineRenderer, bezierPath, border.Count, m_lineResolution, color);
        
		if(m_arrow != null && m_useArrow)
		{
			m_arrow.SetActive(true);
			if(border.Count > 1)
			{
				// Points from the last border point back toward the one before it, so the arrow
				// sits 1 unit back from the end and LookRotation turns its forward axis toward the
				// previous point.
				Vector3 dir = border[border.Count - 2] - border[border.Count - 1];
				Vector3 arrowPos = border[border.Count - 1];
				arrowPos += dir.normalized * 1.0f;
				m_arrow.transform.position = arrowPos;
				m_arrow.transform.rotation = Quaternion.LookRotation(dir);
			}
		}
    }

	public void CreateBorder(List<Vector3> border, MapChangeBorderMaterial.Type type, BorderWidth width)
	{
		// Draws with the resolutions kept from the last full call, or the field defaults 5 and 3.
		CreateBorder(border, m_lineResolution, m_alphaLineResolution);
	}

	/// <summary>
	/// Zero vertices leaves a line with nothing to draw, so the border disappears without being
	/// destroyed.
	/// </summary>
	public void HideBorder()
	{
		if (m_useAlphaLine)
		{
			m_alphaLineRenderer.SetVertexCount(0);
		}

        if(m_arrow != null)
        {
            m_arrow.SetActive(false);
        }

		m_lineRenderer.SetVertexCount(0);
	}

	private void DrawBorder(LineRenderer lineRenderer, BezierPath bezierPath, int pointCount, int resolution, Color color)
	{
		// These values are set on sharedMaterial, so they change the material used by every
		// renderer that shares it, not a per-renderer copy.
		lineRenderer.sharedMaterial.SetColor("_Emission", color);
		lineRenderer.sharedMaterial.SetColor("_Color", color);
		lineRenderer.sharedMaterial.renderQueue = 2980;
		
		List<Vector3> pointList = new List<Vector3>();
        for (int currentPoint = 0; currentPoint < pointCount; currentPoint++)
        {
            // Each source point gives `resolution` samples at t = 0, 1/resolution, and so on,
            // never t = 1; for example, 4 points at resolution 5 give 20 vertices.
            for (int resPt = 0; resPt < resolution; resPt++)
            {
                pointList.Add(bezierPath.CalculateBezierPoint(currentPoint, resPt * (1.0f / resolution)));
            }
        }
		
		lineRenderer.SetVertexCount(pointList.Count);
		for (int i = 0; i < pointList.Count; i++)
		{
			// Each vertex is lifted by m_yOffset, 0.8 by default, above the sampled path.
			lineRenderer.SetPosition(i, new Vector3(pointList[i].x, pointList[i].y + m_yOffset, pointList[i].z));
		}
	}
}
