using UnityEngine;
using Melvezo;

/// <summary>
/// The ticket point after a gate stage (StageNNN/TicketPoint): where the map path passes it and
/// the tangents the vehicle flies along.
/// </summary>
public class MapTicketPointSetup : MonoBehaviour
{
	/// <summary>The ticket point was tapped.</summary>
	public class Clicked : MessageBase
	{
		public int stage;
	}

	public int stageNumber;
	public Vector3 position = Vector3.zero;
	public Vector3 angle = new Vector3(-0.25f, 0f, 0f);
	public Vector3 height = new Vector3(0.25f, 0f, 0f);
	public Vector3 prevPosition = new Vector3(-0.25f, 0f, 0f);
	public Vector3 nextPosition = new Vector3(0.25f, 0f, 0f);

	void OnClick()
	{
		GameSystem.Dispatch(new Clicked { stage = stageNumber });
	}
}
