using UnityEngine;

/// <summary>
/// Tuning hooks between the device sensors and the physics: the gravity the tank uses and the
/// tilt of the water surface collider.
/// </summary>
public static class UCHook
{
	// The water surface leans at most this many degrees.
	private const float MaxSurfaceTilt = 30.0f;

	/// <summary>
	/// Returns the gravity the tank uses. Without sensor input (the smoothed input equals the
	/// detected gravity, as in the editor) the detected gravity is kept; with it, the smoothed
	/// sensor direction is used at the detected strength.
	/// </summary>
	public static Vector3 AdjustPhysicsGravity(Vector3 gravity, Vector3 gyroGravity, Vector3 userAcceleration, Vector3 attitude, Vector3 accelerometer, Vector3 lowPassAccelerometer, Vector3 averageInput)
	{
		if (averageInput.sqrMagnitude <= 0.0f || averageInput == gravity)
			return gravity;

		Vector3 direction = new Vector3(averageInput.x, averageInput.y, -averageInput.z);
		return direction.normalized * gravity.magnitude;
	}

	/// <summary>
	/// Leans the water surface collider against the sideways (x) and forward (z) tilt, so the
	/// water stays level while the device tilts.
	/// </summary>
	public static void AdjustWaterSurfaceCollider(Transform surface, float tiltX, float tiltZ)
	{
		if (surface == null)
			return;

		float aroundZ = Mathf.Clamp(tiltX, -1.0f, 1.0f) * MaxSurfaceTilt;
		float aroundX = Mathf.Clamp(tiltZ, -1.0f, 1.0f) * MaxSurfaceTilt;
		surface.localRotation = Quaternion.Euler(aroundX, 0.0f, aroundZ);
	}
}
