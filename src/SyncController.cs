using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WaterToss;
using Cloud;
using Melvezo;

/// <summary>
/// Runs one sync at a time. Achievements upload first, then stage records, and the loop repeats
/// while work remains.
/// </summary>
public class SyncController : Melvezo.Module
{
	[Melvezo.Injection]
	private ParseController _parse;

	private bool _syncing = false;
	private bool _stageStart = false;
	
	public class RequestSync : Melvezo.MessageBase
	{
	}

	public class SyncResponse : Melvezo.MessageBase
	{
		public bool Responded;
		public bool Cheated;
		public SyncError Error;

		public bool Result;
		public int TotalGem;
		public int TotalMileage;
	}
	
	public enum SyncError
	{
		Failed,
		Syncing,
		Cheated
	}
	
	[Melvezo.Handler]
	private void Handler_RequestSync(RequestSync message)
	{
		// A second request during a sync is rejected with Syncing instead of being queued.
		if(_syncing)
		{
			ResponseFailed(message.Sender, SyncError.Syncing);
			return;
		}
		
		// Only a sender named "Login" may sync without Facebook authorization.
		if(Convert.ToString(message.Sender) != "Login" && WaterToss.Model.facebook.Authorized == false)
        {
            ResponseFailed(message.Sender, SyncError.Failed);
            return;
        }
		
		_syncing = true;
		StartSync(message);
	}
	
	[Melvezo.Handler(Melvezo.HandlerPriority.Early)]
	private void Handler_SyncResponse(SyncResponse message)
	{
		// Early priority clears the flag before other handlers react to the response.
		if(message.Responded == true)
		{
			_syncing = false;
			return;
		}

		// A Syncing rejection belongs to a request that came in while a sync was running, so the
		// flag stays set.
		if(message.Responded == false && message.Error == SyncError.Syncing)
		{
			_syncing = true;
			return;
		}
		_syncing = false;
	}
	
	[Melvezo.Handler]
	private void Handler_Cloud_RecordStageClear(Cloud.RecordStageClears.Response response)
	{
        // The records are applied only when the response is authorized and Result is not negative.
        if (response.Auth && response.Result >= 0)
        {
            SuccessUploadRecords(response);
            ResponseSuccess(response.Sender, true, response.TotalGem, response.TotalMileage);
        }
        else if (response.Result == -1)
        {
			WaterToss.Model.player.FoundCheatRecord();
			Melvezo.GameSystem.Dispatch(new StorageController.RequestSave { Immediate = true }, null, null);
			ResponseFailed(response.Sender, SyncError.Cheated);
        }
        else if (response.Failed == true)
        {
			ResponseFailed(response.Sender, SyncError.Failed);
		}
	}
	
	[Melvezo.Handler]
	private void Handler_WaterTossController_StageStarted(WaterTossController.StageStarted message)
	{
		_stageStart = true;
	}
	
	[Melvezo.Handler]
	public void Handler_WaterTossController_StageFinished(WaterTossController.StageFinished message)
	{
		// Only failed finishes sync here; successful clears arrive through StageClearRecord.
		if (message.Success == false)
		{
			_stageStart = false;
			Melvezo.GameSystem.Dispatch(new RequestSync(), "StageClearRecord", null);
		}
	}
	
	[Melvezo.Handler]
	public void Handler_UIController_GameStopped(UIController.GameStopped message)
	{
		_stageStart = false;
		Melvezo.GameSystem.Dispatch(new RequestSync(), "StageClearRecord", null);
	}
	
	[Melvezo.Handler]
	public void Handler_WaterTossController_StageClearRecord(WaterTossController.StageClearRecord message)
	{
		_stageStart = false;
		Melvezo.GameSystem.Dispatch(new RequestSync(), "StageClearRecord", null);
	}
	
	[Melvezo.Handler]
	public void Handler_AchievementUploaded(Cloud.UploadAchievement.Response response)
	{
        if(!response.Auth)
        {
	        // Achievements are marked unsynced again so the next sync retries them.
	        WaterToss.Model.player.UnsyncedAchievements();
			ResponseFailed(response.Sender, SyncError.Failed);
			return;
		}

		WaterToss.Model.player.SyncedAchievements();		
		
		// The synced state is saved before the next upload, so a crash cannot resend finished
		// achievements.
		Melvezo.GameSystem.Dispatch(new StorageController.RequestSave { Immediate = true }, null, null);
		
		//도전과제가 남았다면 원격함수 다시 호출
        if (WaterToss.Model.player.NotSyncedCount > 0 )
		{
            UploadAchievements(response.Sender);
        }
        else 
		{
            UploadLocalRecord(response.Sender);
        }

	}
	
	private void SuccessUploadRecords(Cloud.RecordStageClears.Response response)
	{
		WaterToss.Model.player.SyncToServer(WaterToss.Model.player.userID, response.TotalGem, response.TotalMileage);
		WaterToss.Model.player.SetMinItemsFromParse(response.DiscoveredFriends.DiscoveredUsers);
		WaterToss.Model.player.SyncedRecords(response.syncdRec);
		
		Melvezo.GameSystem.Dispatch(new StorageController.RequestSave { Immediate = true }, null, null);
	}
	
	private void StartSync(RequestSync message)
	{
		UploadAchievements(message.Sender);
	}
	
	private void UploadAchievements(object sender)
	{
		// With no pending achievements, the sync skips straight to the stage records.
		if(WaterToss.Model.player.NotSyncedCount == 0)
		{
			UploadLocalRecord(sender);
			return;
		}
		
		var achievementDic = new Dictionary<string, bool>(WaterToss.Model.player.achievementDic.Dic);
		var collectionDic = new Dictionary<string, int>(WaterToss.Model.player.collectionDic.Dic);
        var costumeEquipDic = new Dictionary<string, string>(WaterToss.Model.player.costumeEquipDic.Dic);

        foreach (var ac in WaterToss.Model.player.achievementDic)
		{
			achievementDic.Add(ac.Key.ToString(), true);
		}
		foreach (var col in WaterToss.Model.player.collectionDic)
		{
			collectionDic.Add(col.Key.ToString(), col.Value.cleared);
		}

        foreach (var costEquip in WaterToss.Model.player.costumeEquipDic)
        {
            costumeEquipDic.Add(costEquip.Key.ToString(), costEquip.Value.currEquip.ToString());
        }
        var recentUseCostumeId = WaterToss.Model.player.getLastChangedCostumeId;

        var call = Cloud.UploadAchievement.CallAsync (achievementDic, collectionDic, costumeEquipDic, recentUseCostumeId);
		// Sender travels with the call so the response handler can answer the original requester.
		call.HistoryBase.Sender = sender;
	}
	
	private void UploadLocalRecord(object sender)
	{
		var currentRecord = WaterToss.Model.player.revCurrentRecord;
		var recordList = currentRecord.ToList();
		// Records with stage ids of 5000 or more are never uploaded.
		recordList.RemoveAll(r => r.stageId >= 5000);
		// While a stage is running, the last record is held back.
		if(_stageStart == true)
		{
			recordList.RemoveLast();
		}
		// An empty list ends the sync with Result false and gem and mileage totals of 0.
		if(recordList.Count == 0)
		{
			ResponseSuccess(sender, false);
			return;
		}
		
		var call = Cloud.RecordStageClears.CallAsync (recordList);
		call.HistoryBase.Sender = sender;
	}
	
	private bool RemainRequests()
	{
		// A running stage keeps one record locally, so one leftover record does not count as
		// remaining work. For example, with a stage running and 1 record held, nothing remains.
		var record = _stageStart ? 1 : 0;
        if (WaterToss.Model.player.NotSyncedCount > 0 || WaterToss.Model.player.revCurrentRecord.Count > record)
            return true;
	    
		return false;
	}

	private void ResponseSuccess(object sender, bool responded, int totalGem = 0, int totalMileage = 0)
	{
		// After a successful upload, the cycle restarts while work remains. It ends only when
		// nothing is left or there was nothing to send.
		if (responded == true && RemainRequests() == true)
		{
			UploadAchievements(sender);
		}
		else
		{
			var message = new SyncResponse();
			message.Responded = true;
			message.Result = responded;
			message.TotalGem = totalGem;
			message.TotalMileage = totalMileage;
			Melvezo.GameSystem.Dispatch(message, sender, null);
		}
	}
	
	private void ResponseFailed(object sender, SyncError error = SyncError.Failed)
	{
		// Responded stays false, which lets Handler_SyncResponse clear or keep the flag based on
		// the error.
		var message = new SyncResponse();
		message.Error = error;
		Melvezo.GameSystem.Dispatch(message, sender, null);
	}
	

	
}
