// Stand-in for RageSpline's RageCurve: cubic Bezier segments through its points (control points are offsets).
using UnityEngine;

public class RageCurve
{
	public RageSplinePoint[] points = new RageSplinePoint[0];

	public RageCurve()
	{
	}

	// ctrl holds two offsets per point: in, then out.
	public RageCurve(Vector3[] pts, Vector3[] ctrl, bool[] natural, float[] width)
	{
		points = new RageSplinePoint[pts.Length];
		for (int i = 0; i < pts.Length; i++)
			points[i] = new RageSplinePoint(pts[i], ctrl[i * 2], ctrl[i * 2 + 1], width[i], natural[i]);
	}

	// t runs over the whole loop: the last of the points.Length segments closes back to the first point.
	public Vector3 GetPoint(float t)
	{
		int n = points.Length;
		float f = Mathf.Repeat(t, 1f) * n;
		int i = Mathf.Min((int)f, n - 1);
		return Segment(points[i], points[(i + 1) % n], f - i);
	}

	public static Vector3 Segment(RageSplinePoint a, RageSplinePoint b, float u)
	{
		Vector3 p1 = a.point + a.outCtrl;
		Vector3 p2 = b.point + b.inCtrl;
		float v = 1f - u;
		return v * v * v * a.point + 3f * v * v * u * p1 + 3f * v * u * u * p2 + u * u * u * b.point;
	}
}
