using System;
using Melvezo;
using MiniJSON;
using UnityEngine;
using WaterToss;

/// <summary>
/// Startup screen driven as a state machine from Update: Loading advances NotStarted → CheckEula →
/// DLC → Resources → Complete and back to NotStarted once the next mode is entered.
/// </summary>
public class GameStartUIController:Module
{
	private enum Loading{
		NotStarted,
		CheckEula,
		DLC,
		Resources,
		Complete,
	}
	
	private const string sf_PercentFormat="{0:0.0}%";

	[Injection]
	ModeController _modeController;
	[Injection]
	SceneLoadModule _sceneLoadModule;
	[Injection]
	LoadingController _loadingController;
	[SceneInjection("GameStartUI_Panel","ProgressBar")]
	UIProgressBar	_progressBar;
	[SceneInjection("GameStartUI_Panel","Percent_Label")]
	UILabel			_percentLabel;
	[SceneInjection("GameStartUI_Panel","Description_Label")]
	UILabel			_descriptionLabel;
	[SceneInjection("GameStartUI_Panel","Copyright_Label")]
	UILabel			_copyrightLabel;
	[SceneInjection("GameStartUI_Panel","Top_Anchor")]
	GameObject		_topAnchor;
	[SceneInjection("GameStartUI_Panel","Bottom_Anchor")]
	GameObject		_bottomAnchor;
	[SceneInjection("GameStartUI_Panel","Version_Label")]
	UILabel			_versionLabel;
	[SceneInjection("UIRoot")]
	GameObject		_uiRootObject;
	[SceneInjection("GameStartUI_Panel","Grade_Sprite")]
	UISprite		_gradeSprite;
	[SceneInjection("GameStartUI_Panel","Logo_Sprite")]
	UISprite		_logoSprite;
	
	Loading _loading = Loading.NotStarted;

	//EULA 확인 여부.
	bool	_eulaConfirmed = false;
	//등급심사 문구출력 여부.
	bool	_isPushGradeImge = false;

	string	_checkEulaDesc;
	string	_downloadingDLCDesc;
	string	_createShaderDesc;
	string	_initModelDesc;
	string	_createAtlasDesc;
	string	_createMaterialDesc;
	string	_createFontDesc;
	string	_endingDesc;
	
	int		_descriptionLastDLCIndex=-1;
	
	float	_progressTargetProgress;
	
	float	_progressSpeed;
	float	_viewProgress;
	
	bool	_isRetailResolutionFixed=false;
	//setResolution은 바로쓰면 씹힌다. 한프레임 있다가 써야한다.
	int		_retailResolution;
	
	AsyncOperation	ao;
	
	/// <summary>
	/// Does nothing while the GameStartUI layer is hidden, so the loading steps only advance while
	/// this screen is shown.
	/// </summary>
	public override void Update ()
	{
		if( !UIELayerManager.GetVisible("GameStartUI") )
			return;

		CheckResolution();
		CheckLoading();
	}
	
	public override void OnRegistered()
	{
		_versionLabel.text = GameSystem.config["Version"];
		_copyrightLabel.text = Model.strings.Get("COPY_RIGHT");
		InitializeDescText();
		InitializeLogoSprite();
		ChangeResolution();
	}

	[Handler("GameStartUI")]
	public void Handler_GameStartUI_Layer_Enabled(UIELayerManager.Showed msg)
	{
		//Show이 되었으면 시작.
		if(msg.Visible)
		{
			// Each time the layer is shown, loading restarts from the EULA check.
			_loading = Loading.CheckEula;
		}
		else
		{
			// Hiding the layer destroys the panel's children and unloads the title texture, so the
			// screen cannot be shown again without rebuilding it.
			RemoveAllContent();
		}
	}
	
	[Handler]
	public void Handler_SettingUI_Panel_PrivatePolicy_Ok_Button( EULAController.Closed msg )
	{
		_eulaConfirmed = true;
		MasterAudio.PlaySound( "ButtonPressed" );
	}
	
	void InitializeDescText()
	{
		_checkEulaDesc = Model.strings.Get("LOADING_01_CHECK_EULA");
		_downloadingDLCDesc = Model.strings.Get("LOADING_02_DOWNLOADING_DLC");
		_createShaderDesc = Model.strings.Get("Create_Shader");
		_initModelDesc = Model.strings.Get("Collecting_Game_Data");
		_createAtlasDesc = Model.strings.Get("Create_Atlas");
		_createMaterialDesc = Model.strings.Get("Create_Material");
		_createFontDesc = Model.strings.Get("Create_Font");
		_endingDesc = Model.strings.Get("LOADING_03_ENDING");
	}
	
	void InitializeLogoSprite()
	{
		string spriteName = "ringtoss_title_" + GameSystem.config["Locale"];
		if(_logoSprite.spriteName != spriteName)
		{
			_logoSprite.spriteName = spriteName;
			_logoSprite.MakePixelPerfect();
		}
	}
	
	void CheckResolution()
	{
		if( _isRetailResolutionFixed )
		{
			_topAnchor.SetActive(true);
			_bottomAnchor.SetActive(true);
		}
		else
		{
			_topAnchor.SetActive(false);
			_bottomAnchor.SetActive(false);
			
			if( _retailResolution == Screen.height ) {
				_isRetailResolutionFixed = true;
			}
		}
	}

	void CheckLoading()
	{
		switch( _loading )
		{
		case Loading.NotStarted:
			//아직 시작안함.
			break;

		case Loading.CheckEula:
			//EULA 체크가 완료되었는가?
			if( LocaleConfig.useEula )
			{
				_eulaConfirmed = Model.userInfo.EulaAcceptTime != DateTime.MinValue;
			}
			else
			{
				_eulaConfirmed = true;
				// Without the EULA, the accept time is stamped once so later checks see it as
				// accepted.
				if( Model.userInfo.EulaAcceptTime == DateTime.MinValue )
				{
					Model.userInfo.EulaAcceptTime = DateTime.UtcNow;
				}
			}
			
			if( !_eulaConfirmed ) {
				UIELayerManager.SetVisible( "EULA", true );
				_loadingController.LoadEULAPanel();
			}
			// Moves on even when the EULA panel is open; the DLC step then waits for both the
			// download and _eulaConfirmed.
			_loading = Loading.DLC;
			break;
			
		case Loading.DLC:
			//DLC 체크가 완료되었는가?
			if(_loadingController.isCompleteDLC && _eulaConfirmed)
			{
				_loading = Loading.Resources;
				_sceneLoadModule.LoadSuspended=false;
				if( GameSystem.config.GetBool("Retail") || GameSystem.config.GetBool("AutoLogin") ) {
					GameSystem.Dispatch( new LoginController.RequestLogin() );
				}
			}
			break;
		
		case Loading.Resources:
			//로딩이 완료되었는가?
			if( _loadingController.isLoadFinished )
			{
				//로딩이 완료되면 다음 단계로....
				_loading=Loading.Complete;
			}
			break;
			
		case Loading.Complete:
			//프로그레스바가 100%가 되면...
			if(_viewProgress>=1f)
			{
				Model.strings.ReplaceNGUI(_uiRootObject.transform);
				
				if( GameSystem.config.GetBool("UC2612") )
				{
					GameSystem.Dispatch( new SelectStageUIController.SelectStage{
						m_Stage = GameSystem.config.GetInt("UC2612_StageNumber", 1)
					});
				}
				else
				{
					_modeController.Switch(ModeController.State.Map);
				}
				
				// Reset so this branch runs once and the mode switch is not repeated every frame.
				_loading = Loading.NotStarted;
			}
			break;
		}
		UpdateProgress();
		UpdateDescription();
		UpdateGradeSprite();
	}
	
	void UpdateProgress()
	{
		float progressBoost=1f;
		switch( _loading )
		{
		case Loading.NotStarted:
			_progressTargetProgress=0f;
			break;
			
		case Loading.CheckEula:
			_progressTargetProgress=0f;
		break;
		
		case Loading.DLC:
			_progressTargetProgress = _loadingController.downloadProgress;
			// Tripled boost makes the bar catch up faster toward download progress.
			progressBoost = 3f;
			break;
		
		case Loading.Resources:
			_progressTargetProgress = _loadingController.progress;
			break;
		
		case Loading.Complete:
			_progressTargetProgress=1f;
			break;
		}
		
		//만약 목표 프로그레스가 100%가 되면...
		if(_progressTargetProgress>=1f)
		{
			_progressSpeed = 2f;
		}
		else
		{
			// Speed is proportional to the gap, so the bar eases in, with a floor of 0.005/s so it
			// never stalls; e.g. gap 0.4 in DLC gives 1.2/s.
			_progressSpeed = Mathf.Max( (_progressTargetProgress - _viewProgress) * progressBoost, 0.005f );
		}
		
		// Capped at the target, so the displayed progress never overshoots.
		_viewProgress = Mathf.Min( _viewProgress + (_progressSpeed*Time.deltaTime),_progressTargetProgress );
		
		float fixedViewProgress = ToViewProgress(_viewProgress);
		
		// Download progress is shown linearly; other stages use the cube-root curve from
		// ToViewProgress.
		if( _loading == Loading.DLC )
			fixedViewProgress=_viewProgress;
		
		
		_progressBar.value = fixedViewProgress;
		_percentLabel.text = string.Format(sf_PercentFormat, fixedViewProgress * 100f);
	}
	
	/// <summary>
	/// Cube-root curve that makes early progress look faster; e.g. 0.125 shows as about 0.5.
	/// Clamped to 0..1.
	/// </summary>
	float ToViewProgress( float progress )
	{
		return Mathf.Clamp01( Mathf.Pow(progress, 0.33f) ); 
	}
	
	void UpdateDescription()
	{
		string description = _checkEulaDesc;
		switch( _loading )
		{
		case Loading.NotStarted:
			break;
			
		case Loading.DLC:
			// The three queues are checked in order; the label only changes when the current index
			// differs from _descriptionLastDLCIndex, otherwise the EULA text stays.
			if( !_loadingController.initializerQueue._isCompleted && _descriptionLastDLCIndex != _loadingController.initializerQueue.currentIndex )
			{
				//Downloading global dlc NN/XX
				description = Model.strings.Format("LOADING_04_DOWNLOAD_COMMON", _loadingController.initializerQueue.currentIndex+1, _loadingController.initializerQueue._initializers.Count );
			}
			else if( !_loadingController.localeQueue._isCompleted && _descriptionLastDLCIndex != _loadingController.localeQueue.currentIndex )
			{
				//Downloading locale NN/XX
				description = Model.strings.Format("LOADING_05_DOWNLOAD_LANGUAGE", _loadingController.localeQueue.currentIndex+1, _loadingController.localeQueue._initializers.Count );
			}
			else if( _descriptionLastDLCIndex != _loadingController.initializerQueueMD5.currentIndex )
			{
				//Downloading cache info NN/XX
				description = Model.strings.Format("LOADING_06_DOWNLOAD_CACHEINFO", _loadingController.initializerQueueMD5.currentIndex+1, _loadingController.initializerQueueMD5._initializers.Count );
			}
			break;
			
		case Loading.CheckEula:
			description = _downloadingDLCDesc;
			break;
			
		case Loading.Resources:
			// Flags are checked in load order, so the label names the first stage not yet
			// finished.
			if(!_loadingController.isCreateShader)
			{
				description = _createShaderDesc;
			}
			else if(!_loadingController.isCollecting)
			{
				description = _initModelDesc;
			}
			else if(!_loadingController.isCreateAtlas)
			{
				description = _createAtlasDesc;
			}
			else if(!_loadingController.isCreateMaterial)
			{
				description = _createMaterialDesc;
			}
			else if(!_loadingController.isLoadFinished)
			{
				description = _createFontDesc;
			}
			else
			{
				description = _endingDesc;
			}
			break;
		case Loading.Complete:
			description = _endingDesc;
			break;
		}
		
		if(_descriptionLabel.text!=description)
			_descriptionLabel.text = description;
	}
	
	void UpdateGradeSprite()
	{
		// The rating image is shown only for the KR locale.
		if( GameSystem.config["Locale"] != "KR" ) 
			return;
		
		// Shown once at 30% displayed progress and hidden at 70%; _isPushGradeImge stops it from
		// reappearing.
		if( _isPushGradeImge == false )
		{
			if( 0.3f <= _viewProgress )
			{
				_gradeSprite.gameObject.SetActive(true);
				_isPushGradeImge = true;
			}
		}
		else
		{
			if( 0.7f <= _viewProgress )
			{
				_gradeSprite.gameObject.SetActive(false);
			}
		}
	}
	
	void ChangeResolution()
	{
		if( Application.isEditor )
		{
			_isRetailResolutionFixed = true;
		}
		else if( Screen.height > 1280 )
		{
			Debug.Log("RawResolution: " + Screen.width + "x"+ Screen.height );
			int newWidth;
			
			// Scales to 1280 high at the same aspect ratio, rounded down to a multiple of 4; e.g.
			// 1440x2560 gives 720x1280.
			newWidth = (int)(1280f * Screen.width / Screen.height);
			newWidth = newWidth - (newWidth % 4);
			
			_retailResolution = 1280;
			Screen.SetResolution( newWidth, 1280, true );
			
			_isRetailResolutionFixed = false;
		}
		else
		{
			_retailResolution = Screen.height;
			_isRetailResolutionFixed = true;
		}
	}
	
	void RemoveAllContent()
	{
		GameObject panelObject = UIELayerManager.FindGameObject("GameStartUI");
		
		Transform parent = panelObject.transform;
		// Iterates backwards because DestroyImmediate removes each child from the list at once.
		for(int i=parent.childCount-1;i>=0;--i)
		{
			Transform go = parent.GetChild(i);
			GameObject.DestroyImmediate(go.gameObject);
		}
		
		DestroyTitleAtlas();
		// Collection runs after the destroys so freed objects can be released before
		// Resources.UnloadUnusedAssets.
		GC.Collect(2, GCCollectionMode.Forced);
		Resources.UnloadUnusedAssets ();
	}
	
	void DestroyTitleAtlas()
	{
		Texture2D[] texs = Resources.FindObjectsOfTypeAll<Texture2D>();
		foreach( Texture2D tex in texs )
		{
			// Stops at the first 1024x1024 texture named TitleImage.
			if( tex.name == "TitleImage" && tex.width==1024 && tex.height==1024 )
			{
				Resources.UnloadAsset( tex );
				return;
			}
		}
	}
	
	void PrintMemory()
	{
		float monoHeap = (float)Profiler.GetMonoHeapSize()/1024f/1024f;
		float monoUsed = (float)Profiler.GetMonoUsedSize()/1024f/1024f;
		float allocated = (float)UnityEngine.Profiler.GetTotalAllocatedMemory()/1024f/1024f;
		float allocatedInSeg =(float) UnityEngine.Profiler.GetTotalReservedMemory()/1024f/1024f;
		
		Debug.Log( string.Format( "Memory: {0:F2}M / {1:F2}M / {2:F2}M / {3:F2}M", monoHeap, monoUsed, allocated, allocatedInSeg ) );
	}

	private void CheckUnloading()
	{
		if(ao==null)
			return;
		
		if(ao.isDone)
		{
			ao = null;
			EditorApplicationEx.Pause();
		}
	}
}
