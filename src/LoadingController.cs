using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Melvezo;
using WaterToss;

/// <summary>
/// Start-up loading: downloads the DLC packs through DLCModule from the "DLCAddress" setting, then
/// loads the resource scenes additively; later loads the EULA and account-drop panels and the stage
/// scenes on request.
/// </summary>
public class LoadingController : Module
{
	public class StageLoaded : MessageBase
	{
		public int m_Stage;
	}

	/// <summary>
	/// DLC packs downloaded one after another; currentIndex is the pack in work, and stays on the
	/// last one once the queue is completed.
	/// </summary>
	public class InitializerQueue
	{
		public List<string> _initializers = new List<string>();
		public int currentIndex;
		public bool _isCompleted;

		public InitializerQueue(params string[] names)
		{
			_initializers.AddRange(names);
			_isCompleted = _initializers.Count == 0;
		}

		public void Advance()
		{
			if (currentIndex + 1 < _initializers.Count)
				++currentIndex;
			else
				_isCompleted = true;
		}
	}

	public const string EULAScene = "UIPanel_EULA";
	public const string AccountDropScene = "UIPanel_AccountDrop";
	public const string SideStagesScene = "SideStages";
	// Loaded after the DLC step, while the loading screen shows its resource steps.
	static readonly string[] ResourceScenes = { "Audioes", "StageBasesScene" };

	[Injection]
	SceneLoadModule _sceneLoadModule;
	[Injection]
	DLCModule _dlcModule;

	public InitializerQueue initializerQueue;
	public InitializerQueue localeQueue;
	public InitializerQueue initializerQueueMD5;

	public bool isCompleteDLC;
	public float downloadProgress;

	public bool isCreateShader;
	public bool isCollecting;
	public bool isCreateAtlas;
	public bool isCreateMaterial;
	public bool isLoadFinished;
	public float progress;

	public bool IsLoadCompleted_AccountDrop;

	InitializerQueue[] _queues;
	int _queueIndex;
	int _resourceScenesLoaded;
	bool _isAccountDropLoading;
	HashSet<int> _loadedStages = new HashSet<int>();
	HashSet<int> _loadingStages = new HashSet<int>();
	bool _isSideStageLoaded;

	public override void OnRegistered()
	{
		_dlcModule.WebBasePath = DLCAddress(GameSystem.config["DLCAddress"]);

		initializerQueue = new InitializerQueue("Common");
		localeQueue = new InitializerQueue("Locale_" + GameSystem.config["Locale"]);
		initializerQueueMD5 = new InitializerQueue("CacheInfo");
		_queues = new InitializerQueue[] { initializerQueue, localeQueue, initializerQueueMD5 };
		_queueIndex = 0;
		LoadNextDLC();
	}

	/// <summary>
	/// A setting without a scheme names a folder beside the program, read as a file URL.
	/// </summary>
	static string DLCAddress(string setting)
	{
		if (string.IsNullOrEmpty(setting))
			setting = "Resources";
		if (setting.Contains("://"))
			return setting;
		return new Uri(Path.GetFullPath(Path.Combine(Application.dataPath, setting))).AbsoluteUri;
	}

	void LoadNextDLC()
	{
		while (_queueIndex < _queues.Length)
		{
			InitializerQueue queue = _queues[_queueIndex];
			if (queue._isCompleted)
			{
				++_queueIndex;
				continue;
			}

			DLC dlc = _dlcModule.Load(queue._initializers[queue.currentIndex], true);
			// Null: no usable address. Downloaded: nothing was queued. Either way go on.
			if (dlc != null && !dlc.Downloaded)
				return;
			queue.Advance();
		}

		UpdateDownloadProgress(0f);
		isCompleteDLC = true;
		LoadResources();
	}

	void UpdateDownloadProgress(float current)
	{
		int total = 0, done = 0;
		foreach (var queue in _queues)
		{
			total += queue._initializers.Count;
			done += queue._isCompleted ? queue._initializers.Count : queue.currentIndex;
		}
		downloadProgress = total == 0 ? 1f : Mathf.Clamp01((done + current) / total);
	}

	[Handler]
	public void Handler_DLCModule_Downloading(DLCModule.Downloading msg)
	{
		UpdateDownloadProgress(msg.FileCount == 0 ? 0f : (float)msg.FileIndex / msg.FileCount);
	}

	[Handler]
	public void Handler_DLCModule_DownloadCompleted(DLCModule.DownloadCompleted msg)
	{
		if (isCompleteDLC)
			return;
		if (!msg.Result)
			Debug.LogWarning("LoadingController: DLC " + msg.DLC.Name + " could not be downloaded");

		_queues[_queueIndex].Advance();
		UpdateDownloadProgress(0f);
		LoadNextDLC();
	}

	/// <summary>
	/// Queued at once; SceneLoadModule holds them while the EULA keeps loading suspended.
	/// </summary>
	void LoadResources()
	{
		foreach (string scene in ResourceScenes)
			_sceneLoadModule.Load(scene, 0, false, OnResourceSceneLoaded);
	}

	void OnResourceSceneLoaded(string scenename, bool success, float elapsedTime)
	{
		++_resourceScenesLoaded;
		progress = (float)_resourceScenesLoaded / ResourceScenes.Length;

		// The loading screen names these steps in this order.
		isCreateShader = true;
		isCollecting = true;
		if (_resourceScenesLoaded < ResourceScenes.Length)
			return;
		isCreateAtlas = true;
		isCreateMaterial = true;
		isLoadFinished = true;
	}

	public void LoadEULAPanel()
	{
		// Ahead of the resource scenes, which wait for the EULA.
		_sceneLoadModule.Load(EULAScene, 100, false, (scenename, success, elapsedTime) =>
		{
			GameSystem.RegisterModule(new EULAController());
		});
	}

	public void LoadAccountDropPanel()
	{
		if (_isAccountDropLoading)
			return;
		_isAccountDropLoading = true;
		_sceneLoadModule.Load(AccountDropScene, 100, false, (scenename, success, elapsedTime) =>
		{
			GameSystem.RegisterModule(new AccountDropUIController());
			IsLoadCompleted_AccountDrop = true;
		});
	}

	public bool IsStageLoaded(int stageNumber)
	{
		return _loadedStages.Contains(stageNumber);
	}

	public bool IsSideStageLoaded()
	{
		return _isSideStageLoaded;
	}

	/// <summary>
	/// Side stages share one scene; every other stage has its own "Stage###" scene.
	/// </summary>
	public void LoadStage(int stageNumber)
	{
		if (_loadingStages.Contains(stageNumber))
			return;
		_loadingStages.Add(stageNumber);

		bool side = Model.gameData.IsSideStageNumber(stageNumber);
		string scene = side ? SideStagesScene : string.Format("Stage{0:D03}", stageNumber);
		_sceneLoadModule.Load(scene, 0, false, (scenename, success, elapsedTime) =>
		{
			_loadingStages.Remove(stageNumber);
			if (!success)
				return;
			if (side)
				_isSideStageLoaded = true;
			else
				_loadedStages.Add(stageNumber);
			GameSystem.Dispatch(new StageLoaded { m_Stage = stageNumber });
		});
	}
}
