// BezierCurve and BezierPoint (Bezier Curve Editor asset): working replacement; the anchors are the BezierPoints under the curve, joined by cubic Bezier segments through their handles.
using UnityEngine;

public class BezierCurve : MonoBehaviour
{
	public BezierPoint[] GetAnchorPoints()
	{
		return GetComponentsInChildren<BezierPoint>();
	}

	public Vector3 GetPointAt(float t)
	{
		BezierPoint[] points = GetAnchorPoints();
		float scaled = Mathf.Clamp01(t) * (points.Length - 1);
		int i = Mathf.Min((int)scaled, points.Length - 2);
		float u = scaled - i;
		float v = 1f - u;
		Vector3 p0 = points[i].transform.position;
		Vector3 p3 = points[i + 1].transform.position;
		Vector3 p1 = p0 + points[i].handle2;
		Vector3 p2 = p3 + points[i + 1].handle1;
		return p0 * (v * v * v) + p1 * (3f * v * v * u) + p2 * (3f * v * u * u) + p3 * (u * u * u);
	}
}
