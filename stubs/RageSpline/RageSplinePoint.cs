// Stand-in for RageSpline's RageSplinePoint: a point with its in/out control offsets, width and natural flag.
using UnityEngine;

public class RageSplinePoint
{
	public Vector3 point;
	public Vector3 inCtrl;
	public Vector3 outCtrl;
	public float widthMultiplier;
	public bool natural;

	public RageSplinePoint(Vector3 point, Vector3 inCtrl, Vector3 outCtrl, float widthMultiplier, bool natural)
	{
		this.point = point;
		this.inCtrl = inCtrl;
		this.outCtrl = outCtrl;
		this.widthMultiplier = widthMultiplier;
		this.natural = natural;
	}
}
