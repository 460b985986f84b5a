// Stand-in for RageSpline's RageSpline: an open spline over its curve's points; the mesh is not built.
using UnityEngine;

public class RageSpline : MonoBehaviour
{
	public class LengthCorrection
	{
		public float offset;
	}

	public RageCurve spline = new RageCurve();
	public LengthCorrection LenCorrect = new LengthCorrection();
	public uint meshSegCount = 1;

	public int GetPointCount()
	{
		return spline.points.Length;
	}

	public Vector3 GetPosition(int index)
	{
		return spline.points[index].point;
	}

	// splinePosition runs 0..1 from the first point to the last.
	public Vector3 GetPosition(float splinePosition)
	{
		int i;
		float u;
		Locate(splinePosition, out i, out u);
		return RageCurve.Segment(spline.points[i], spline.points[i + 1], u);
	}

	// Splits the segment at splinePosition without changing its shape; returns the new point's index.
	public int AddPoint(float splinePosition)
	{
		int i;
		float u;
		Locate(splinePosition, out i, out u);
		RageSplinePoint a = spline.points[i];
		RageSplinePoint b = spline.points[i + 1];
		Vector3 p1 = a.point + a.outCtrl;
		Vector3 p2 = b.point + b.inCtrl;
		Vector3 q0 = Vector3.Lerp(a.point, p1, u);
		Vector3 q1 = Vector3.Lerp(p1, p2, u);
		Vector3 q2 = Vector3.Lerp(p2, b.point, u);
		Vector3 r0 = Vector3.Lerp(q0, q1, u);
		Vector3 r1 = Vector3.Lerp(q1, q2, u);
		Vector3 mid = Vector3.Lerp(r0, r1, u);

		a.outCtrl = q0 - a.point;
		b.inCtrl = q2 - b.point;
		var added = new RageSplinePoint(mid, r0 - mid, r1 - mid, Mathf.Lerp(a.widthMultiplier, b.widthMultiplier, u), false);

		var list = new System.Collections.Generic.List<RageSplinePoint>(spline.points);
		list.Insert(i + 1, added);
		spline.points = list.ToArray();
		return i + 1;
	}

	public void RefreshMesh()
	{
	}

	void Locate(float splinePosition, out int index, out float u)
	{
		int segments = spline.points.Length - 1;
		float f = Mathf.Clamp01(splinePosition) * segments;
		index = Mathf.Min((int)f, segments - 1);
		u = f - index;
	}
}
