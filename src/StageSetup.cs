using UnityEngine;

public class StageSetup : MonoBehaviour {

	public WaterTank.SimulationType simulationType;
	public string stageSetting;
	/// <summary>
	/// Per-stage speed factor, 0.96 unless set on the component in the scene.
	/// </summary>
	public float gameSpeed = 0.96f;
	
	public StageSetup() { }

}
