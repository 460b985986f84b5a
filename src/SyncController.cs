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

	// What the server was last sent, to tell what changed since. Kept in memory: after a restart
	// everything is sent once again.
	private Dictionary<string, bool> _sentAchievements = new Dictionary<string, bool>();
	private Dictionary<string, int> _sentCollections = new Dictionary<string, int>();
	private Dictionary<string, string> _sentCostumes = new Dictionary<string, string>();
	private Dictionary<int, StageRecord> _sentRecords = new Dictionary<int, StageRecord>();
	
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
			ResponseFailed(message.First, SyncError.Syncing);
			return;
		}
		
		// Only a sender named "Login" may sync without Facebook authorization.
		if(Convert.ToString(message.First) != "Login" && WaterToss.Model.userInfo.FacebookLoggedIn == false)
        {
            ResponseFailed(message.First, SyncError.Failed);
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
        if (!response.exception && response.code >= 0)
        {
            SuccessUploadRecords(response);
            ResponseSuccess(response.ut, true, response.gold, response.currentMileage);
        }
        else if (response.code == -1)
        {
			WaterToss.Model.gameInfo.cheated = true;
			Melvezo.GameSystem.Dispatch(new StorageController.RequestSave { force = true }, null, null);
			ResponseFailed(response.ut, SyncError.Cheated);
        }
        else if (response.exception == true)
        {
			ResponseFailed(response.ut, SyncError.Failed);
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
		if (message.isStageCleared == false)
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
        if(response.exception)
        {
	        // Nothing is marked sent, so the next sync retries them.
			ResponseFailed(response.ut, SyncError.Failed);
			return;
		}

		SyncedAchievements(response.Request);
		
		// The synced state is saved before the next upload, so a crash cannot resend finished
		// achievements.
		Melvezo.GameSystem.Dispatch(new StorageController.RequestSave { force = true }, null, null);
		
		//도전과제가 남았다면 원격함수 다시 호출
        if (NotSyncedCount > 0 )
		{
            UploadAchievements(response.ut);
        }
        else 
		{
            UploadLocalRecord(response.ut);
        }

	}
	
	private void SuccessUploadRecords(Cloud.RecordStageClears.Response response)
	{
		// The profile keeps the server's balances.
		var profile = WaterToss.Model.userInfo.Profile.parseUser;
		profile["Gold"] = response.gold;
		profile["Mileage"] = response.currentMileage;
		if (response.items != null)
		{
			WaterToss.Model.gameInfo.SetItemsFromParse(response.items.dictionary);
		}
		SyncedRecords(response.Request.records, response.acceptCount);
		
		Melvezo.GameSystem.Dispatch(new StorageController.RequestSave { force = true }, null, null);
	}
	
	private void StartSync(RequestSync message)
	{
		UploadAchievements(message.First);
	}
	
	private void UploadAchievements(object sender)
	{
		// With no pending achievements, the sync skips straight to the stage records.
		if(NotSyncedCount == 0)
		{
			UploadLocalRecord(sender);
			return;
		}
		
		var achievementDic = new Dictionary<string, bool>();
		var collectionDic = new Dictionary<string, int>();
        var costumeEquipDic = new Dictionary<string, string>();

        foreach (var ac in WaterToss.Model.gameInfo.achievements)
		{
			achievementDic.Add(ac.Key.ToString(), true);
		}
		foreach (var col in WaterToss.Model.gameInfo.collections)
		{
			collectionDic.Add(col.Key.ToString(), col.Value.Count);
		}

        foreach (var costEquip in WaterToss.Model.gameInfo.costumes)
        {
            costumeEquipDic.Add(costEquip.Key.ToString(), costEquip.Value.state.ToString());
        }

        var call = Cloud.UploadAchievement.CallAsync (achievementDic, collectionDic, costumeEquipDic, 0);
		// Sender travels with the call so the response handler can answer the original requester.
		call.ut = sender;
	}
	
	private void UploadLocalRecord(object sender)
	{
		var recordList = UnsyncedRecords();
		// Records with stage ids of 5000 or more are never uploaded.
		recordList.RemoveAll(r => r.Stage >= 5000);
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
		call.ut = sender;
	}
	
	private bool RemainRequests()
	{
		// A running stage keeps one record locally, so one leftover record does not count as
		// remaining work. For example, with a stage running and 1 record held, nothing remains.
		var record = _stageStart ? 1 : 0;
        if (NotSyncedCount > 0 || UnsyncedRecords().Count > record)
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

	/// <summary>
	/// Achievements, collections and costumes that are new or changed since the last upload.
	/// </summary>
	private int NotSyncedCount
	{
		get
		{
			var gameInfo = WaterToss.Model.gameInfo;
			return gameInfo.achievements.Count(p => !_sentAchievements.ContainsKey(p.Key.ToString()))
				+ gameInfo.collections.Count(p => !_sentCollections.ContainsKey(p.Key.ToString()) || _sentCollections[p.Key.ToString()] != p.Value.Count)
				+ gameInfo.costumes.Count(p => !_sentCostumes.ContainsKey(p.Key.ToString()) || _sentCostumes[p.Key.ToString()] != p.Value.state.ToString());
		}
	}

	private void SyncedAchievements(Cloud.UploadAchievement.Request sent)
	{
		_sentAchievements = sent.achievements;
		_sentCollections = sent.collections;
		_sentCostumes = sent.costumes;
	}

	/// <summary>
	/// Clear records that are new or better since the last upload, by stage.
	/// </summary>
	private List<StageRecord> UnsyncedRecords()
	{
		return WaterToss.Model.gameInfo.clearRecords.Values
			.Where(r => !_sentRecords.ContainsKey(r.Stage) || _sentRecords[r.Stage].Score != r.Score || _sentRecords[r.Stage].Star != r.Star)
			.OrderBy(r => r.Stage).ToList();
	}

	/// <summary>
	/// The server took the first acceptCount of the records sent.
	/// </summary>
	private void SyncedRecords(List<StageRecord> sent, int acceptCount)
	{
		for (int i = 0; i < acceptCount && i < sent.Count; ++i)
		{
			_sentRecords[sent[i].Stage] = new StageRecord { Stage = sent[i].Stage, Score = sent[i].Score, Star = sent[i].Star };
		}
	}
}
