/*
 * Queues additive scene loads by priority and advances only the head task, one step per Update.
 * ProcessTask starts the head unless loading is suspended. On later frames it reports completion,
 * standby or progress through the request's callbacks and through messages dispatched under the
 * scene name. A standBy load starts with scene activation off and waits until Apply turns it on.
 * Loading names the scene at the head of the queue.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Melvezo;

public class SceneLoadModule : Module
{
	public class LoadRequest : MessageBase
	{
		public string		scenename;
		/// <summary>
		/// Higher values are queued earlier; equal values keep arrival order.
		/// </summary>
		public int			priority = 0;
		public bool			standBy = false;
		public Action<string, bool, float>	onLevelLoaded;

		public Action<string, float>	onProgressing;
		public Action<string>		onStandBySucceed;
	}

	public class LoadCompleted : MessageBase
	{
		public string		scenename;
		public bool			success;
		public float		elapsedTime;
	}

	public class LoadProgress : MessageBase
	{
		public string		scenename;
		public float		progress;
	}

	public class LoadStandBy : MessageBase
	{
		public string		scenename;
	}

	public class ApplyRequest : MessageBase
	{
		public string		scenename;
	}

	#region Inner Classes

	private class LoadTask
	{
		public LoadRequest		request;
		public float			startTime;
		/// <summary>
		/// Set once LoadLevelAdditiveAsync has returned an operation; a started head is never
		/// displaced by a new request.
		/// </summary>
		public bool				sent = false;
		/// <summary>
		/// Makes the standby notice fire only once while the scene waits for Apply.
		/// </summary>
		public bool				standBySent = false;
		public AsyncOperation	async;
	}

	#endregion Inner Classes
	
	#region Private Fields

	private string		_loading = null;
	/// <summary>
	/// Only stops the next task from starting; a load already under way keeps running.
	/// </summary>
	private bool		_loadSuspended = false;

	private List<LoadTask>		_taskList = new List<LoadTask>();

	#endregion Private Fields

	#region Public Properties

	/// <summary>
	/// Starts as null and becomes String.Empty once the queue empties after a load.
	/// </summary>
	public string				Loading { get { return _loading; } private set { _loading = value; } }
	
	public bool					LoadSuspended { get { return _loadSuspended; } set { _loadSuspended = value; } }

	#endregion Public Properties


	#region Public Methods

	public override void Update()
	{
		ProcessTask();
	}
	
	public override void OnRegistered()
	{
	}

	public override void OnUnregistering()
	{
	}


	[Handler]
	public void Handler_LoadRequest(LoadRequest msg)
	{
		Load(msg);
	}

	[Handler]
	public void Handler_ApplyRequest(ApplyRequest msg)
	{
		Apply(msg.scenename);
	}
	
	public void Load(string scenename, int priority = 0, bool standBy = false, Action<string, bool, float> onLevelLoaded = null, Action<string, float> onProgressing = null, Action<string> onStandBySucceed = null)
	{
		LoadRequest req = new LoadRequest();
		req.scenename = scenename;
		req.priority = priority;
		req.standBy = standBy;
		req.onLevelLoaded = onLevelLoaded;
		req.onProgressing = onProgressing;
		req.onStandBySucceed = onStandBySucceed;
		Load(req);
	}

	/// <summary>
	/// Acts only on the head task; if it has not started yet, clearing standBy makes it start with
	/// activation allowed.
	/// </summary>
	public bool Apply(string scenename)
	{
		if (_taskList.Count == 0)
			return false;

		LoadTask task = _taskList[0];
		if (task.request.scenename != scenename)
		{
			Debug.Log("SceneLoadModule.Apply(): No such StandBy Scene: " + scenename);
			return false;
		}

		if (task.async == null)
		{
			task.request.standBy = false;
			return true;
		}

		task.async.allowSceneActivation = true;
		return true;
	}
	#endregion Public Methods

	#region Private Methods

	private void Load(LoadRequest request)
	{
		LoadTask task = new LoadTask { request=request, sent=false, };

		// New task goes before the first one with a lower priority: with heads [5 started, 3, 1],
		// priority 4 lands at 1; priority 9 gives 0, which the started head pushes back to 1.
		int takePos = _taskList.FindIndex(x => x.request.priority < request.priority);
		if (takePos == 0 && _taskList[0].sent)	// Task[0]번보다 Priority 높지만 이미 시작했다
			takePos = 1;

		_taskList.InsertOrAdd(takePos, task);	// 0~n번 사이 takePos 번째에 넣고 끝에 갖다 붙여라
	}
	
	private void ProcessTask()
	{
		if (_taskList.Count == 0)
			return;

		LoadTask task = _taskList[0];
		if (!task.sent)
		{
			if (LoadSuspended)
				return;

			// AsyncOperation 등록
			task.async = Application.LoadLevelAdditiveAsync(task.request.scenename);
			if (task.async == null)
			{	// 오류 처리
				if (task.request.onLevelLoaded != null)
					task.request.onLevelLoaded(task.request.scenename, false, 0f);

				var msg = new LoadCompleted { scenename = task.request.scenename, success = false, };
				GameSystem.Dispatch(msg, msg.scenename, null);

				_taskList.RemoveAt(0);	// 첫 아이템 삭제
				// Names the next scene even though that task has not started.
				Loading = _taskList.Count > 0 ? _taskList[0].request.scenename : String.Empty;
				return;
			}
			
			// 사건 시작
			task.sent = true;
			task.startTime = Time.realtimeSinceStartup;
			// With activation off, Unity holds progress at 0.9 and keeps isDone false until Apply
			// allows activation.
			task.async.allowSceneActivation = !task.request.standBy;
			Loading = task.request.scenename;
			return;
		}



		// 로드 완료
		if (task.async.isDone)		// Loaded (Level)!!!
		{
			// Real time, so the measured duration ignores Time.timeScale.
			float elapsedTime = Time.realtimeSinceStartup - task.startTime;
			if (task.request.onLevelLoaded != null)
				task.request.onLevelLoaded(task.request.scenename, true, elapsedTime);

			GameSystem.Dispatch(new LoadCompleted { scenename = task.request.scenename, success = true, elapsedTime = elapsedTime }, task.request.scenename, null);

			_taskList.RemoveAt(0);	// 첫 아이템 삭제
			Loading = _taskList.Count > 0 ? _taskList[0].request.scenename : String.Empty;
			return;
		}
			
		// 대기 상태 확정
		if (task.request.standBy && task.async.progress >= 0.9f)
		{
			// While waiting for Apply, every frame returns here, so no progress messages are sent
			// after standby.
			if (task.standBySent)
				return;
			task.standBySent = true;

			if (task.request.onStandBySucceed != null)
				task.request.onStandBySucceed(task.request.scenename);
				
			GameSystem.Dispatch(new LoadStandBy { scenename = task.request.scenename }, task.request.scenename, null);
			return;
		}
			
		// 진행 중
		if (task.request.onProgressing != null)
			task.request.onProgressing(task.request.scenename, task.async.progress);
			
		// Sent every frame until the load finishes or reaches standby.
		GameSystem.Dispatch(new LoadProgress { scenename = task.request.scenename, progress = task.async.progress }, task.request.scenename, null);
	}
	
	#endregion Private Methods
}
