using UnityEngine;
using WaterToss;

public class Gyro
{

	private Vector3 gravity;
	public Vector3 Gravity
	{
		get
		{
			return gravity;
		}
	}

	public Vector3 Gyro_Gravity { get; private set; }

	public Vector3 Gyro_UserAcceleration { get; private set; }

	public Vector3 Gyro_Attitude { get; private set; }

	public Vector3 Acceleromter_Input { get; private set; }

	public Vector3 LowPass_Acceleromter_Input { get; private set; }

	public Vector3 Ave_Other_Input { get; private set; }

		
	public void Detect()
	{
		DetectByAccelerometer();
		DetectByGyro();
		// Pinball uses only the x and y tilt, made unit length. A zero tilt normalizes to zero.
		if (Model.stageInfo.Type == WaterTank.SimulationType.Pinball)
		{
			Vector3 d = new Vector3(LowPass_Acceleromter_Input.x, LowPass_Acceleromter_Input.y, 0.0f);
			gravity = d.normalized;
		}
		else
		{
			gravity = UCHook.AdjustPhysicsGravity(gravity, Gyro_Gravity, Gyro_UserAcceleration, Gyro_Attitude, Acceleromter_Input, LowPass_Acceleromter_Input, Ave_Other_Input);
		}

	}
	
	private void DetectByAccelerometer()
	{
		// A zero acceleration means no sensor is reading, so the arrow keys, Home and End stand
		// in.
		if (Input.acceleration.sqrMagnitude > 0.0f)
		{
			gravity.x = Input.acceleration.x; // To match UnityEngine.Physics.gravity	
			gravity.y = Input.acceleration.y;
			gravity.z = -Input.acceleration.z;
		}
		else
		{
			gravity = Vector2.zero;
			if (Input.GetKey(KeyCode.UpArrow))
				gravity.y += 1.0f;
			if (Input.GetKey(KeyCode.DownArrow))
				gravity.y += -1.0f;
			if (Input.GetKey(KeyCode.LeftArrow))
				gravity.x -= 1.0f;
			if (Input.GetKey(KeyCode.RightArrow))
				gravity.x += 1.0f;
			if (Input.GetKey(KeyCode.Home))
				gravity.z += 1.0f;
			if (Input.GetKey(KeyCode.End))
				gravity.z -= 1.0f;
			// default
			if (gravity.sqrMagnitude == 0.0f)
				gravity = new Vector3(0, -1, 0);
			gravity = gravity.normalized;
		}
		// Both paths are scaled last. With the default of 2, keyboard gravity has length 2.
		gravity *= (float)FluidOption.SolidiferWPushingForce;
	}
	private void DetectByGyro()
	{
		if (Application.isEditor)
		{
			Gyro_Gravity = Vector3.zero;
			Gyro_UserAcceleration = Vector3.zero;
			Gyro_Attitude = Vector3.zero;
			Acceleromter_Input = Vector3.zero;
			// In the editor, the filtered input mirrors the keyboard-based gravity, which is
			// already scaled.
			LowPass_Acceleromter_Input = gravity;
			Ave_Other_Input = LowPass_Acceleromter_Input;
		}
		else
		{
			float lowPassFilterFactor = TempVariable.Motion.LowPassFilterFactor;
			float oneMinusLowPassFilterFactor = 1.0f - lowPassFilterFactor;
			Vector3 rawAcceleromter = Input.acceleration;
			Vector3 acceleromter = new Vector3();
			acceleromter.x = -rawAcceleromter.z * 1.7f;
			acceleromter.y = rawAcceleromter.x * 1.3f;
			acceleromter.z = rawAcceleromter.y * 1.3f;
			Gyro_Gravity = acceleromter;
			// Each filtered value blends previous and new by the factor. With a factor of 0.8, new
			// = 0.8·old + 0.2·input.
			Gyro_UserAcceleration = lowPassFilterFactor * Gyro_UserAcceleration + oneMinusLowPassFilterFactor * Gyro_Gravity;
			Gyro_Attitude = Vector3.zero;
			Acceleromter_Input = lowPassFilterFactor * Acceleromter_Input + oneMinusLowPassFilterFactor * Gyro_Attitude;
			LowPass_Acceleromter_Input = Input.acceleration;
			Ave_Other_Input = lowPassFilterFactor * Ave_Other_Input + oneMinusLowPassFilterFactor * LowPass_Acceleromter_Input;
		}
	}
}
