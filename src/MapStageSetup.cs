using UnityEngine;
using Melvezo;
using WaterToss;

/// <summary>
/// A stage marker on the map (MapRoot/StageNNN): its kind, the path tangents the vehicle flies
/// along, and whether it shows as opened and cleared.
/// </summary>
public class MapStageSetup : MonoBehaviour
{
	public enum StageKind
	{
		Normal,
		Major,
		Pinball,
	}

	/// <summary>The marker was tapped.</summary>
	public class Clicked : MessageBase
	{
		public int stage;
	}

	public StageKind stageKind;
	public int stageNumber;
	public Vector3 prevPosition = new Vector3(-0.25f, 0f, 0f);
	public Vector3 nextPosition = new Vector3(0.25f, 0f, 0f);

	public bool isOpened;
	public bool isCleared;

	/// <summary>
	/// An unopened marker shows locked; an opened one shows cleared once the stage has a clear record.
	/// </summary>
	public void UpdateStage(bool opened)
	{
		isOpened = opened;
		isCleared = opened && Model.gameInfo.clearRecords.ContainsKey(stageNumber);
	}

	void OnClick()
	{
		GameSystem.Dispatch(new Clicked { stage = stageNumber });
	}
}
