using UnityEngine;
using Melvezo;

public class GameOption
{
	public GameOption()
	{

	}
}

public class UITouchOption
{
	public UITouchOption()
	{

	}
}

public class UIOption
{
	public UIOption()
	{

	}
}

public class FluidOption
{
	public FluidOption()
	{

	}
	/// <summary>
	/// Each variable takes its minimum, default and maximum in that order, as the trailing comments
	/// repeat.
	/// </summary>
	public static IntVariable SimulatorIterations = new IntVariable(1, 3, 6);  // 1 3 6
	public static IntVariable SolidiferSubStepCount = new IntVariable(10, 16, 70);  // 10 16 70
	public static FloatVariable EnergyLossPerSec = new FloatVariable(0.9f, 0.95f, 1.0f);  // 0.9 0.95 1.00
	public static FloatVariable Damping = new FloatVariable(0.9f, 0.93f, 1.0f);  // 0.9 0.93 1.00
	public static FloatVariable SimulatorParticleCountFactor = new FloatVariable(1, 3.5f, 20);  // 1 3.5 20

	public static FloatVariable SolidiferSpriteRatio = new FloatVariable(0.1f, 2, 5);  // 0.1 2 5
	public static FloatVariable SolidiferTouchScale = new FloatVariable(0.1f, 2.5f, 5);  // 0.1 2.5 5
	public static FloatVariable SolidiferTouchWeight = new FloatVariable(0, 12f, 20);  // 0 12 20
	public static FloatVariable SolidiferClingingForce = new FloatVariable(0, 0.2f, 1);  // 0 0.2 1
	public static FloatVariable SolidiferDampingForce = new FloatVariable(0, 0.5f, 1);  // 0 0.5 1
	public static FloatVariable SolidiferCenterPos = new FloatVariable(0, 12, 20);  // 0 12 20
	public static FloatVariable SolidiferPushingPos = new FloatVariable(0, 15, 20);  // 0 15 20

	public static FloatVariable SolidiferRSpriteRatio = new FloatVariable(0, 12, 20);    // 0 12 20
	public static FloatVariable SolidiferRPushingForce = new FloatVariable(10f, 42f, 100f); // 10 42 100
	public static FloatVariable SolidiferRMaxHorizonForce = new FloatVariable(0, 1, 10); // 0 1 10
	/// <summary>
	/// This value also scales the gravity vector in Gyro.DetectByAccelerometer, so changing it
	/// changes tilt strength.
	/// </summary>
	public static FloatVariable SolidiferWPushingForce = new FloatVariable(0, 2, 5); // 0 2 5
	public static FloatVariable SolidiferWPushingForceDifforPoly = new FloatVariable(0, 0.15f, 2); // 0 0.15 2
	public static FloatVariable SolidiferWringingForce = new FloatVariable(0, 0.2f, 2); // 0 0.2 2

	// Drag of the water tokens' rigidbodies (debug sliders).
	public static FloatVariable Drag = new FloatVariable(0, 1, 10); // 0 1 10
	public static FloatVariable AngularDrag = new FloatVariable(0, 0.05f, 10); // 0 0.05 10


}

public class GraphicOption
{
	public GraphicOption()
	{

	}
	/// <summary>
	/// Draw order and die distance share the same range of -0.2 to 0.2, with a default of 0.025.
	/// </summary>
	public static FloatVariable TokenDrawOrder = new FloatVariable(-0.200f, 0.025f, 0.2f);
	public static FloatVariable TokenDieDistanceZ = new FloatVariable(-0.200f, 0.025f, 0.2f);
	public static FloatVariable TokenDisappearSpeed = new FloatVariable(0.5f, 0.8f, 10);
}

public class DebugOption
{
	public DebugOption()
	{

	}

	public static bool DEBUG_OPTION_DRAW_BOUNDINGBOX = true;
	public static bool DEBUG_OPTION_DIALOG = true;
	public static bool DEBUG_OPTION_DRAW_RING = true;
}
