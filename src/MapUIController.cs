using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using WaterToss;

/// <summary>
/// Taps on the map: a stage marker opens its selection window, a locked one tells why, and a
/// ticket point reopens its gate. Taps are ignored while any stage button lock is held.
/// </summary>
public class MapUIController : Module
{
	#region Birth
	/// <summary>A stage marker beyond the player's progress was tapped.</summary>
	public class DisabledStageClicked : MessageBase
	{
		public string text;
	}

	/// <summary>A ticket point needs the server, and the player is not logged in.</summary>
	public class NotLoggedWhenTicketPopup : MessageBase { }

	/// <summary>Releases the lock taken when a stage is finished, once the vehicle sets off.</summary>
	public class StageClearedLockUnlock : MessageBase { }

	/// <summary>
	/// One holder of the shared stage button lock: held from Lock until Unlock's delay has run.
	/// </summary>
	public class OneLockStageButton
	{
		private static List<OneLockStageButton> locks = new List<OneLockStageButton>();

		private bool held;
		private float releaseTime;

		public static bool IsStageButtonLocked
		{
			get
			{
				foreach (OneLockStageButton l in locks)
				{
					if (l.held || Time.realtimeSinceStartup < l.releaseTime)
						return true;
				}
				return false;
			}
		}

		/// <summary>Forgets every holder: a map UI that has just been registered starts unlocked.</summary>
		public static void ReleaseAll()
		{
			locks.Clear();
		}

		/// <summary>True when this holder newly takes the lock.</summary>
		public bool Lock(string reason)
		{
			if (held)
				return false;
			held = true;
			if (!locks.Contains(this))
				locks.Add(this);
			return true;
		}

		/// <summary>True when this holder held the lock; stage buttons stay locked delay seconds more.</summary>
		public bool Unlock(float delay, string reason)
		{
			if (!held)
				return false;
			held = false;
			releaseTime = Time.realtimeSinceStartup + delay;
			return true;
		}
	}
	#endregion

	[Injection]
	private MapController mapController = null;

	private OneLockStageButton stageClearedLock = new OneLockStageButton();

	public override void OnRegistered()
	{
		base.OnRegistered();
		OneLockStageButton.ReleaseAll();
	}

	#region Handlers
	[Handler]
	private void Handler_MapStageSetup_Clicked(MapStageSetup.Clicked message)
	{
		if (OneLockStageButton.IsStageButtonLocked || UIELayerManager.GetVisible("Map") == false)
			return;

		MapController.Stage stage = mapController.GetStage(message.stage);
		if (stage == null)
			return;

		if (mapController.IsStageOpened(message.stage) == false)
		{
			// The stage right after a closed gate opens the gate window again.
			if (mapController.IsGateStage(message.stage - 1))
			{
				mapController.RequestGate(message.stage - 1);
				return;
			}
			GameSystem.Dispatch(new DisabledStageClicked { text = Model.strings.Format("MapUI_DisabledStage", MapController.GetStageName(message.stage)) });
			return;
		}

		MasterAudio.PlaySound("SelectStage");
		if (stage.stageSetup.stageKind == MapStageSetup.StageKind.Pinball)
			GameSystem.Dispatch(new SelectPinballUIController.SelectStage { stageNo = message.stage });
		else
			GameSystem.Dispatch(new SelectStageUIController.SelectStage { m_Stage = message.stage });
	}

	[Handler]
	private void Handler_MapTicketPointSetup_Clicked(MapTicketPointSetup.Clicked message)
	{
		if (OneLockStageButton.IsStageButtonLocked || UIELayerManager.GetVisible("Map") == false)
			return;

		if (mapController.IsGateStage(message.stage))
			mapController.RequestGate(message.stage);
	}

	/// <summary>Stage buttons stay locked from the end of a stage until the vehicle sets off.</summary>
	[Handler]
	private void Handler_WaterTossController_StageFinished(WaterTossController.StageFinished message)
	{
		stageClearedLock.Lock("Stage Cleared");
	}

	[Handler]
	private void Handler_StageClearedLockUnlock(StageClearedLockUnlock message)
	{
		stageClearedLock.Unlock(0f, "Stage Cleared");
	}

	[Handler("Map")]
	private void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed message)
	{
		// With no move to make the vehicle never sets off, so the lock ends once the map is back.
		if (message.Visible && !mapController.vehicle.isMove)
			stageClearedLock.Unlock(0.5f, "Map Showed");
	}
	#endregion
}
