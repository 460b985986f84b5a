using UnityEngine;
using Melvezo;
using WaterToss;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;

/**
 * 첨벙이 게임의 주요 게임 로직을 담당한다.
 * + 첨벙이 게임에서 사용되는 모든 데이터, 하위 개체, 상태를 관리한다.
 * + 첨벙이 게임의 상태와 맵 상태에 따른 사용자 입력, UI호출, 씬 변경, 기타
 *   하위개체에 명령 등을 조정한다.
 * + 스테이지를 변경하여도 이 개체는 유지됨에 유의한다.
 */
public class WaterTossController : Module
{
    /// <summary>
    /// 맵 오브젝트 입력 차단 딜레이
    /// </summary>
    private const float WAIT_MAP_INPUT_DELAY = 1.0f;

    /// <summary>
    /// 구동 상태 컨트롤러.
    /// </summary>
    [Injection]
    private ModeController modeController;

    /// <summary>
    /// 뒷 배경 컨트롤러.
    /// </summary>
    [Injection]
    private BackgroundController backgroundController;

    /// <summary>
    /// 첨벙이 3D렌더러.
    /// </summary>
    [Injection]
    private WaterTossRenderer waterTossRenderer;

    /// <summary>
    /// 메인 3D 카메라.
    /// </summary>
    [SceneInjection("3DRoot", "Main Camera")]
    private new Camera camera;

    /// <summary>
    /// 3D박스 인풋의 트랜스폼
    /// </summary>
    [SceneInjection("3DRoot", "ParticleBasis", "BlobCollision_Surface")]
    private Transform trnaformOfWaterSurface;

    /// <summary>
    /// 비주얼 효과.
    /// </summary>
    [SceneInjection("3DRoot", "Showcase")]
    private GameObject showcasePrefab;

    /// <summary>
    /// 첨벙다리 프리팹들이 배치되는 루트 개체.
    /// </summary>
    [SceneInjection("3DRoot", "StageRoot")]
    private Transform stageRootTransform;

    /// <summary>
    /// 첨벙다리 베이스 프리팹이 배치되는 루트 개체.
    /// </summary>
    [SceneInjection("3DRoot", "StageBaseRoot")]
    private Transform stageBaseRootTransform;

    /// <summary>
    /// 공의 파편 파티클.
    /// </summary>
    [SceneInjection("ParticleBasis", "AirBlobParticles")]
    private ParticleSystem particleOfAirBlobParticles;

    private static MapController mapController = null;
    /// <summary>
    /// Found lazily once and cached in a static, so it is shared across instances.
    /// </summary>
    private static MapController MapController
    {
        get
        {
            if (mapController == null)
            {
                mapController = GameSystem.FindModule<MapController>();
            }
            return mapController;
        }
    }

    private Dictionary<GameItemType, IGameItem> gameItemMap = new Dictionary<GameItemType, IGameItem>();                 /// <summary>
    /// 사용자 입력을 받지 말아야 하는 상황에 대해서 처리한다.
    /// </summary>
    int screenEventProccessableCount = 0;

    // 레이캐스팅을 위한 레이어 마스킹. 물리 엔진 레이어가 결정된 후 초기화한다.
    int touchRayCastMask;

    Gyro gyro;

    /// <summary>
    /// 물탱크 객체.
    /// </summary>
    WaterTank waterTank;

    /// <summary>
    /// 펌프 버튼.
    /// </summary>
    PumpButton pumpButton;

    bool remainInput = true;                                    // 입력 차단을 위한 임시 변수

    private float waitMapInputTime;

    // 공이 골에 도달했는지 체크하기 위한 변수.
    bool isStageCleared;

    // Whether the last clear beat the stage's record; read when the points are tallied.
    bool isCurrentRecord;

    bool needRemainedTokenProcess;
    float needRemainedTokenProccessTime;

    Transform trans_CurrentStage;
    Transform trans_CurrentBase;
    IGameItem usedItem;
    public class AskRestartPopup : MessageBase
    {

    }

    public void ForceClearStage()
    {
        ProcessStageClear();
    }

    public GameItemState IsUsable(GameItemType a_itemType)
    {
        return gameItemMap[a_itemType].IsUsable(waterTank);
    }

    /// <summary>
    /// 갱신.
    /// </summary>
    public override void Update()
    {
        // Hearts update even while input is blocked, before the early return.
        Model.gameInfo.UpdateHeartCount();
        
        if (!remainInput)
            return;

        Model.gyro.Detect();

        Model.stageInfo.Update(Time.deltaTime);
        
        UpdateItem(Time.deltaTime);

        UCHook.AdjustWaterSurfaceCollider(trnaformOfWaterSurface, gyro.Gravity.x, gyro.Gravity.z);

        CheckStageClear();

        ProcessRemainedTokens();
    }

    /// <summary>
    /// 유니티의 Physics를 사용하는 부분은 FixedUpdate에서 처리된다.
    /// </summary>
    public override void FixedUpdate()
    {
        if (!remainInput)
            return;

        pumpButton.FixedUpdate(Time.fixedDeltaTime);
        waterTank.Simulate(Time.fixedDeltaTime);
    }

    /// <summary>
    /// 갱신 이후의 프레임. Late Update.
    /// </summary>
    public override void LastUpdate()
    {
        if (!remainInput)
            return;
        
        ProcessInput();
        waterTank.Update(Time.deltaTime);
    }

    /// <summary>
    /// 초기화.
    /// </summary>
    public override void OnRegistered()
    {
        // 유니티 인풋 채킹용 레이어 마스킹.
        touchRayCastMask
            = 1 << LayerMask.NameToLayer("TouchInput");

        CreateItems();

        
        // The showcase object is destroyed at registration and not used afterward.
        GameObject.Destroy(showcasePrefab);
        showcasePrefab = null;

        gyro = Model.gyro;

        waterTank = Model.waterTank;
        waterTank.Initialize();

        pumpButton = Model.pumpButton;
        pumpButton.Initialize();
    }

    /// <summary>
    /// 첨벙이 프로그램이 초기화되었을 때.
    /// </summary>
    /// <param name="_started"></param>
    [Handler]
    public void Handler_Started(Melvezo.InitialExecution.Started _started)
    {
        // 개발자가 미리 배치한 첨벙다리가 있다면 비활성시킨다.
        DeactivateStageTemplates();
    }

    /// <summary>
    /// 첨벙이 화면에서 터치가 발생했을 때.
    /// </summary>
    /// <param name="_message"></param>
    [Handler("UI_Panel/ScreenInput")]
    public void FrameBoxInput_Pressed(UIEEventDispatcher.Pressed _message)
    {
        // This counts presses minus releases on the screen panel, so ProcessInput proceeds only
        // while at least one touch is down.
        screenEventProccessableCount += _message.Enabled ? 1 : -1;
        this.ProcessTouch(_message);
    }

    [Handler("StagesScene")]
    public void Handler_StageScene_Loaded(LoadedEntity.Loaded a)
    {
        this.LoadStages(a.newObj);
    }

    [Handler("StageBasesScene")]
    public void Handler_StageBasesScene_Loaded(LoadedEntity.Loaded a)
    {
        this.LoadStageBases(a.newObj);
    }
    /// <summary>
    /// 펌프 버튼이 눌려졌을 때 처리.
    /// </summary>
    /// <param name="_message"></param>
    [Handler]
    public void Handler_PumpButton_Pushing(PumpButton.Pushing _message)
    {
        waterTank.ActivatePump(_message);
    }

    /// <summary>
    /// 펌프 버튼이 떼어졌을 때 처리.
    /// </summary>
    /// <param name="_message"></param>
    [Handler]
    public void Handler_PumpButton_Released(PumpButton.Released _message)
    {
        waterTank.DeactivatePump(_message);
    }

    /// <summary>
    /// 첨벙이 스테이지가 시작되었을 때 처리.
    /// </summary>
    /// <param name="_message"></param>
    [Handler]
    public void Handler_SelectStageUIController_StageStart(SelectStageUIController.StartStage message)
    {
        SetupStage(message.m_Stage, message.m_bBossStage, message.m_bCubeModeVortex, message.m_CheckedItems);

        GameSystem.Dispatch(
            new StageStarted()
            {
                simulationType = waterTank.CurrentSimulationType,
                usingItem = 0 < waterTank.itemList.Count,
            },
            null,
            null
            );

        modeController.Switch(ModeController.State.Game);
    }

    [Handler]
    public void Handler_SelectStageUIController_SelectionCanceled(SelectStageUIController.SelectionCanceled _message)
    {
        modeController.Switch(ModeController.State.Map);
    }

    [Handler]
    public void Hander_WaterToken(WaterToken.GoalAchieved _message)
    {
        isStageCleared = true;
    }

    /// <summary>
    /// 타임 오버가 발생했을 때 처리.
    /// </summary>
    /// <param name="_message"></param>
    [Handler]
    public void Handler_StageTimeOver(StageInfo.TimeOvering message)
    {
        // When the time-bonus item is owned unlimited, it is applied as time runs out.
        GameData.Item consumableItem = Model.gameInfo.GetUnlimitedItem(Model.gameData.itemTime);
        if (consumableItem != null)
        {
            UseItem(GameItemType.TimeBonus);
        }
    }

    [Handler]
    public void Handler_StageTimeOver(StageInfo.TimeOvered _message)
    {
        Debug.Log("WaterTossController: stage " + Model.stageInfo.Id + " time over");
        GameSystem.Dispatch(
            new StageFinished()
            {
            },
            null,
            null
            );
    }

    [Handler("Map")]
    public void Handler_Map(UIELayerManager.Showed _shadowed)
    {
        // Play is blocked while the map layer is shown.
        remainInput = !_shadowed.Visible;
    }
    
    [Handler]
    public void Handler_InitialExecution_Paused(Melvezo.InitialExecution.Paused _message)
    {
        // System pause only pauses the tank outside Game mode.
        if (!modeController.CurrentState.Equals(ModeController.State.Game))
        {
            if (_message.IsPaused)
            {
                waterTank.Pause();
            }
            else
            {
                waterTank.Resume(); 
            }
        }
    }

    /// <summary>
    /// 첨벙이 UI가 Pause모드에 들어가는 것에 대한 처리. 동작을 중단한다.
    /// </summary>
    /// <param name="_message"></param>
    [Handler]
    public void Handler_UIController_OpenedPauseWindow(UIController.OpenedPauseWindow _message)
    {
        remainInput = false;
        waterTank.Pause();

        PausePhysics();
        particleOfAirBlobParticles.Pause(true);
 
    }

    /// <summary>
    /// 첨벙이 UI가 Pause모드에서 빠져나오는 것에 대한 처리. 동작을 재개한다.
    /// </summary>
    /// <param name="_message"></param>
    [Handler]
    public void Handler_UIController_ClosedPauseWindow(UIController.ClosedPauseWindow _message)
    {
        // The tank resumes only when the closing message's isResume is true.
        remainInput = _message.isResume;
        if (remainInput)						// 진짜로 다시 긁을 수 있으면,
        {
            waterTank.Resume();
            ResumePhysics();
            particleOfAirBlobParticles.Play();
        }
       
    }

    [Handler("InGame")]
    public void Handler_PurchaseItemUIController_OpenPurchaseItemUI(PurchaseItemUIController.RequestOpen message)
    {
        remainInput = false;
        waterTank.Pause();
        PausePhysics();
        particleOfAirBlobParticles.Pause(true);
    }

    /// <summary>
    /// 재시작 버튼 처리
    /// </summary>
    [Handler("UI_Panel/Restart_Button")]
    public void Handler_Restart_Button(UIEEventDispatcher.Clicked _message)
    {
        remainInput = false;
        waterTank.Pause();

        PausePhysics();
        particleOfAirBlobParticles.Pause(true);

        GameSystem.Dispatch(new AskRestartPopup(), "UI_Panel/AskRestartPopup", this);


    }


    [Handler("UI_Panel/AskRestartPopup")]
    private void Handler_SettingUI_Panel_AskRestartPopup_Closing(PopupController.ClosingPopupMessage _message)
    {
        // GameStopped triggers ProcessStageCleanUp before the stage is reselected on Closed.
        if (_message.Accepted)
            GameSystem.Dispatch(new UIController.GameStopped(), null, null);
    }

    [Handler("UI_Panel/AskRestartPopup")]
    private void Handler_SettingUI_Panel_AskRestartPopup_Closed(PopupController.ClosedPopupMessage _message)
    {
        // On OK the same stage is reselected through the controller that matches its simulation
        // type; on cancel everything paused by the restart button is resumed.
        if (_message.Accepted)
        {
            if (Model.stageInfo.Type == WaterTank.SimulationType.Pinball)
            {
                var selectedStage = new SelectPinballUIController.SelectStage() { stageNo = Model.stageInfo.Id };
                GameSystem.Dispatch(selectedStage, null, null);
            }
            else
            {
                var selectedStage = new SelectStageUIController.SelectStage() { m_Stage = Model.stageInfo.Id, m_bPlus5SecondIsOn = true };
                GameSystem.Dispatch(selectedStage, null, null);
            }
        }
        else
        {

            remainInput = true;
            waterTank.Resume();
            ResumePhysics();
            particleOfAirBlobParticles.Play();
            return;
        }

    }

    [Handler("UI_Panel/Item_Magnet_Button")]
    public void Handler_UI_Panel_Item_Magnet_Button(UIEEventDispatcher.Pressed _message)
    {
        if (!_message.Enabled)
            return;

        UseItem(GameItemType.Magnet);
    }

    [Handler("UI_Panel/Item_Vortex_Button")]
    public void Handler_UI_Panel_Item_Vortex_Button(UIEEventDispatcher.Pressed _message)
    {
        if (!_message.Enabled)
            return;

        UseItem(GameItemType.Vortex);
    }

    [Handler("UI_Panel/Item_TimeBonus_Button")]
    public void Handler_UI_Panel_Item_TimeBonus_Button(UIEEventDispatcher.Pressed _message)
    {
        if (!_message.Enabled)
            return;

        UseItem(GameItemType.TimeBonus);
    }

    [Handler("UI_Panel/Item_BlueStaff_Button")]
    public void Handler_UI_Panel_Item_BlueStaff_Button(UIEEventDispatcher.Pressed _message)
    {
        if (!_message.Enabled)
            return;

        UseItem(GameItemType.BlueStaff);
    }

    /// <summary>
    /// 이동중이던 토큰이 사라지면, 점수를 올린다.
    /// </summary>
    /// <param name="_message"></param>
    [Handler]
    public void Handler_WaterToken_Disappered(WaterToken.Disappeared _message)
    {
        // Only task token disappearances add score.
        if (!_message.isPointGain)
            return;

        WaterToken waterToken = _message.Second as WaterToken;

        if (waterToken != null)
        {
            // 사라질 때의 점수를 더한다.
            Model.stageInfo.HarvestedPoint += waterToken.point * waterTank.pointBonusMultiplier;
            GameSystem.Dispatch(new StageInfo.HarvestedPointChanged(), null, null);
        }
    }

    [Handler("StageClearUI")]
    public void Handler_StageClearUI_Enabled(UIELayerManager.Showed _message)
    {
        if (!_message.Visible)
            ProcessStageCleanUp();
    }

    [Handler("StageFailedUI")]
    public void Handler_StageFailedUI_Enabled(UIELayerManager.Showed _message)
    {
        if (!_message.Visible)
            ProcessStageCleanUp();
    }

    [Handler]
    public void Handler_UIController_GameStopped(UIController.GameStopped _message)
    {
        ProcessStageCleanUp();
    }

    [Handler("UI")]
    public void Hander_UI(UIELayerManager.Showed _message)
    {
        if (_message.Visible)
        {
            foreach (var iter in gameItemMap)
            {
                iter.Value.Reset();
            }
        }
    }

    [Handler]
    public void Handler_UsedItem(UsedItem a)
    {
        GameSystem.Dispatch(new StorageController.RequestSave(), null, null);
    }
    /// <summary>
    /// 아이템 결과 갱신.
    /// </summary>
    /// <param name="a"></param>
    [Handler]
    public void Handler_UIController_RefreshItems(UIController.RefreshGameItem a)
    {
        foreach (var iter in gameItemMap)
        {
            if (iter.Value.ItemData.id == a.type)
            {
                iter.Value.Reset();
            }
        }
    }
    /// <summary>
    /// 첨벙이 화면에서 입력을 처리할 수 있는지 확인한다.
    /// </summary>
    void ProcessInput()
    {
        if (screenEventProccessableCount <= 0)
            return;
    }

    void ProcessTouch(UIEEventDispatcher.Pressed _message)
    {
        Vector2 screenPosition = UICamera.currentTouch.pos;
        Ray ray = camera.ScreenPointToRay(screenPosition);

        RaycastHit rayCastHit;
        // Only colliders on the TouchInput layer within 50 units are hit.
        bool isRayCastHit = Physics.Raycast(ray, out rayCastHit, 50.0f, this.touchRayCastMask);
        // Releasing a touch off every TouchInput collider still lets go of the pump, so it cannot
        // stay stuck pumping.
        if (!isRayCastHit && pumpButton.isPressing && !_message.Enabled)
        {
            pumpButton.Release();
        }

        // An active item may consume the touch, even when the raycast missed, before the normal
        // frame and pump handling.
        if (usedItem != null && !usedItem.IsStarting && usedItem.ProcessInput(waterTank, _message, rayCastHit))
            return;

        if (isRayCastHit == false)
            return;
        
        if (rayCastHit.collider.name == "FrameBoxInput" && _message.Enabled)
        {
            Vibration.Play(95);

            // 터치 지점에 가장 가까운 골 토큰 상단에 힌트를 표시한다.
            WaterToken nearestToken = waterTank.FindNearestGoalToken(rayCastHit.point, 1.2f);
            if (nearestToken != null)
            {
                WaterToken waterToken = nearestToken.GetComponent<WaterToken>();
                if (waterToken != null)
                {
                    waterTank.ShowHint(waterToken);
                }
            }
            else
            {
                waterTank.FingerTok(rayCastHit.point);
            }

        }

        if (rayCastHit.collider.name == "WaterRingTossButton")
        {
            if (_message.Enabled)
            {
                waterTank.IsAirBlobFlowHandling = pumpButton.Push();
            }
            else
            {
                pumpButton.Release();
            }
        }
    }

    /// <summary>
    /// 첨벙이 스테이지 설정.
    /// </summary>
    void SetupStage(int a_stageIndex, bool buttonBuy, bool buttonPause, List<GameItemType> itemControl)
    {
        // 이전 스테이지 오브젝트를 지운다.
        this.ClearStageObjects();

        //스테이지 레벨에따라 층을 바꿔준다.
        if (trans_CurrentBase != null)
        {
            trans_CurrentBase.gameObject.SetActive(false);
            trans_CurrentBase = null;
        }

        // 스테이지 프리팹 생성.
        Transform stageTemplateTransform = FindStageTemplate(a_stageIndex);
        // If no template matches, the stage is left cleared and none of the stage state or items
        // are set up.
        if (stageTemplateTransform == null)
        {
            return;
        }
     
        GameData.City info = Model.gameData.FindCity(a_stageIndex);

        // A base is optional; when parentStage is empty, or its child is not found,
        // trans_CurrentBase stays null and is passed on as null.
        if (!info.simulationBase.IsNullOrEmpty())
        {
            trans_CurrentBase = stageBaseRootTransform.FindChild(info.simulationBase);

            if (trans_CurrentBase != null)
            {
                trans_CurrentBase.gameObject.SetActive(true);
            }
        }


        GameObject instantiatedObject = UnityEngine.Object.Instantiate(stageTemplateTransform.gameObject) as GameObject;
        trans_CurrentStage = instantiatedObject.transform;
        trans_CurrentStage.parent = stageRootTransform;
        trans_CurrentStage.gameObject.SetActive(true);

        // Input is re-enabled and the clear bookkeeping reset for every new stage, because this
        // object survives stage changes.
        remainInput = true;
        isStageCleared = false;

        needRemainedTokenProcess = false;
        needRemainedTokenProccessTime = 0;


        Model.stageInfo.Setup(a_stageIndex, info, buttonBuy, buttonPause);

        if ( info.simulationType == WaterTank.SimulationType.Pinball)
        {
            int minComboForBonus;
            int randomEventPeriod;
            float pointMultiplierForBonus;
            MapController.GetPinballBonusMultiplier(a_stageIndex, out minComboForBonus, out randomEventPeriod, out pointMultiplierForBonus);
            // Only the point multiplier is used; the combo and event-period outputs are ignored.
            Model.stageInfo.MileageRatio = pointMultiplierForBonus;
        }
        
        Model.gameInfo.SetupStage(a_stageIndex);
        pumpButton.PrepareStage(info.simulationType);
        waterTank.SetupStage(info.simulationType, trans_CurrentStage, trans_CurrentBase);
        waterTank.unlimitedItemId = info.unlimitedItemId;
        waterTossRenderer.SetupStage(info);
        
        
        // 아이템.
        foreach (var iter in gameItemMap)
        {
            // All items are reset before the preselected items are applied, so items from the last
            // stage do not carry over.
            iter.Value.Reset();
        }

        foreach (GameItemType itemType in itemControl)
        {
            // Preselected items go through the normal UseItem checks and can be silently refused.
            this.UseItem(itemType);
        }
    }

    /// <summary>
    /// 첨벙이 스테이지 제거.
    /// </summary>
    void ClearStageObjects()
    {
        waterTank.ClearWaterObjects();

        if (trans_CurrentStage != null)
        {
            GameObject.DestroyImmediate(trans_CurrentStage.gameObject);
            trans_CurrentStage = null;
        }
    }

    Transform FindStageTemplate(int a_stage)
    {
        // Templates are looked up by a three-digit zero-padded name prefix. Example: stage 7 gives
        // "Stage007".
        string stageTemplateName = String.Format("Stage{0:D03}", a_stage);
        return stageRootTransform.FindChildByNamePrefix(stageTemplateName, true);
    }

    void DeactivateStageTemplates()
    {
        for (int i = 0; i < stageRootTransform.childCount; ++i)
        {
            Transform childTransform = stageRootTransform.GetChild(i);
            childTransform.gameObject.SetActive(false);
        }

        for (int i = 0; i < stageBaseRootTransform.childCount; ++i)
        {
            Transform childTransform = stageBaseRootTransform.GetChild(i);
            childTransform.gameObject.SetActive(false);
        }
    }
    

    /// <summary>
    /// 첨벙이 스테이지 완료 조건을 체크한다.
    /// </summary>
    void CheckStageClear()
    {
        if (Model.stageInfo.StageClear)
            return;

        if (Model.stageInfo.Type == WaterTank.SimulationType.Default)
        {
            // A Default stage that has timed out can no longer be cleared here; the time-over
            // messages handle it instead.
            if (Model.stageInfo.StarCondition)
                return;

			// In Default stages a clear is only considered while point tokens exist; with an empty
			// list the check is skipped entirely.
			if (this.waterTank.pointTokens.Count == 0)
				return;
        }

        // Stage-clear checks are throttled to one per WAIT_MAP_INPUT_DELAY (1.0 s) of level time,
        // unless a goal message set isStageCleared this frame. Example: last check at 10.0 s means
        // nothing runs until timeSinceLevelLoad passes 11.0 s.
        if (this.waitMapInputTime + WAIT_MAP_INPUT_DELAY >= Time.timeSinceLevelLoad && isStageCleared == false)
            return;

        // The throttle timestamp and the goal flag are reset before the clear condition is
        // evaluated, so one goal message buys exactly one immediate check.
        this.waitMapInputTime = Time.timeSinceLevelLoad;
        this.isStageCleared = false;

        if (this.waterTank.CheckClearCondition())
        {
            this.ProcessStageClear();
        }
    }

    /// <summary>
    /// 스테이지가 클리어된 후, 스테이지 내에 떠다니는 물방울이 모두 사라지면, 점수를 집계하고 스테이지 정리를 예약한다.
    /// </summary>
    void ProcessRemainedTokens()
    {
        if (!Model.stageInfo.StageClear ||
            needRemainedTokenProcess == false)
        {
            return;
        }

        // 스테이지 종료 후 이동 중인 물방울이 남아있으면 리턴
        if (Time.timeSinceLevelLoad < needRemainedTokenProccessTime + 30)
        {
            float maxMovingTime = this.waterTank.GetMaxMovingTokenLife();
            // A negative value means no token is still moving, so scoring can proceed at once.
            if (0 <= maxMovingTime)
            {
                return;
            }
        }

        // The flag is dropped first so the score is tallied and saved only once per clear.
        needRemainedTokenProcess = false;
        
        this.UpdatePointStats();

        GameSystem.Dispatch(new StorageController.RequestSave(), null, null);

        // Cleanup is delayed 1 s after the save request.
        GameSystem.ReserveDispatch(1.0f, new StageCleanUp(), null, null);
    }

    /// <summary>
    /// 첨벙이 스테이지 클리어 처리.
    /// </summary>
    void ProcessStageClear()
    {
        waterTank.ClearStage();

        // Marks the pending tally that ProcessRemainedTokens picks up on later frames, timed from
        // this moment.
        needRemainedTokenProcess = true;
        needRemainedTokenProccessTime = Time.timeSinceLevelLoad;

        Model.stageInfo.StageClear = true;
        Debug.Log(string.Format("WaterTossController: stage {0} cleared in {1:F1} s", Model.stageInfo.Id, Model.stageInfo.TimeUsed));

        // 처음으로 클리어되었는지, 기존 최고기록을 갱신했는지 체크한다.
        bool isCurrentRecord = false;
        bool isHighScore = false;

        float userTime = 0.0f;
        if (Model.stageInfo.Type == WaterTank.SimulationType.Pinball)
        {
            // Pinball stages have no clear time, so 999 is recorded as a fixed time value.
            userTime = 999;
        }
        else
        {
            userTime = Model.stageInfo.TimeUsed;
        }
        
        Model.gameInfo.SetStageClear(Model.stageInfo.Id, userTime,
            Model.stageInfo.StarCount, out isCurrentRecord, out isHighScore);

        this.isCurrentRecord = isCurrentRecord;
        StageFinished stageFinished = new StageFinished()
        {
            isStageCleared = true,
            isCurrentRecord = isCurrentRecord,
            isBestRecord = isHighScore
        };
        // The save is forced here so the clear record is stored before the result screen appears.
        GameSystem.Dispatch(new StorageController.RequestSave() { force = true }, null, null);
        if (Model.stageInfo.Type == WaterTank.SimulationType.Pinball)
        {
            // In Pinball the result message is held back 5 s; Default stages report at once.
            GameSystem.ReserveDispatch(5, stageFinished, null, null);
        }
        else
        {
            GameSystem.Dispatch(stageFinished, null, null);
        }
    }

    void LoadStages(GameObject _stages)
    {
        Transform yTrans = _stages.transform;
        for (int i = 0; i < yTrans.childCount; ++i)
        {
            Transform child = yTrans.GetChild(i);

            Transform copied = stageRootTransform.FindChildByName(child.name);
            if (copied != null)
                continue;

            // Reparenting removes the child from the source, so the index is stepped back to read
            // the next child at the same slot. Children whose name already exists under the root
            // stay in the source and are skipped.
            child.parent = stageRootTransform;
            child.gameObject.SetActive(false);
            --i;
        }
    }

    void LoadStageBases(GameObject _bases)
    {
        Transform yTrans = _bases.transform;
        for (int i = 0; i < yTrans.childCount; ++i)
        {
            Transform child = yTrans.GetChild(i);

            Transform copied = stageBaseRootTransform.FindChildByName(child.name);
            if (copied != null)
                continue;

            // Same reparenting rule as LoadStages: step back after moving, skip names already
            // present.
            child.parent = stageBaseRootTransform;
            child.gameObject.SetActive(false);
            --i;
        }
    }

    void CreateItems()
    {
        gameItemMap.Add(GameItemType.Magnet, new GameItem_Magnet());
        gameItemMap.Add(GameItemType.Vortex, new GameItem_Vortex());
        gameItemMap.Add(GameItemType.TimeBonus, new GameItem_TimeBonus());
        gameItemMap.Add(GameItemType.PointBonus, new GameItem_PointBonus());
        gameItemMap.Add(GameItemType.BlueStaff, new GameItem_BlueStaff());

    }

    /// <summary>
    /// 게임 아이템 사용 시도.
    /// </summary>
    void UseItem(GameItemType type)
    {
        // Items are refused while input is blocked, after the stage has finished, or after time is
        // over.
        if (!this.remainInput)
        {
            return;
        }
        if (Model.stageInfo.Ending || Model.stageInfo.StarCondition)
        {
            return;
        }
        if (!gameItemMap.ContainsKey(type))
        {
            return;
        }


        IGameItem item = gameItemMap[type];

        // Only one fixed-length item can be active at a time. Using the same one again ends it
        // early, and any other fixed-length item is refused while one runs.
        if (item.DurationType == GameItemDurationType.FixedLength)
        {
            if (this.usedItem == item)
            {
                this.usedItem.End(waterTank, true);
                this.usedItem = null;
                return;
            }
            else if (this.usedItem != null)
            {
                return;
            }
        }

        GameItemState usable = item.IsUsable(waterTank);
        if (usable != GameItemState.Ok)
        {
            return;
        }

        item.Begin(waterTank);
        if (type == GameItemType.Magnet)
        	MasterAudio.PlaySound("ItemButton_Magnet");
        else if (type == GameItemType.Vortex)
        	MasterAudio.PlaySound("ItemButton_Vortex");
        else if (type == GameItemType.TimeBonus)
        	MasterAudio.PlaySound("ItemButton_Time");
        else if (type == GameItemType.PointBonus)
        	MasterAudio.PlaySound("ItemButton_2x");
        else if (type == GameItemType.BlueStaff)
        	MasterAudio.PlaySound("ItemButton_BlueStaff");

        if (item.DurationType == GameItemDurationType.FixedLength)
        {
            this.usedItem = item;
        }
        else
        {
            // Items without a fixed length take effect and end immediately, so they never become
            // usedItem.
            item.End(waterTank, false);
        }

        GameSystem.Dispatch(new UsedItem() { item = item }, null, null);
    }

    /// <summary>
    /// 게임 아이템을 갱신한다.
    /// </summary>
    /// <param name="a_deltaTime"></param>
    void UpdateItem(float a_deltaTime)
    {
        foreach (KeyValuePair<GameItemType, IGameItem> iter in gameItemMap)
        {
            IGameItem item = iter.Value;
            item.Update(waterTank, camera, a_deltaTime);

            // Only the active fixed-length item is ended on expiry; every item still gets Update
            // each frame.
            if (this.usedItem == item)
            {
                if (usedItem.IsStarting == true)
                {
                    this.usedItem.End(waterTank, false);
                    this.usedItem = null;
                 
                }
            }

        }
    }

    void ProcessStageCleanUp()
    {
        remainInput = false;
        ClearStageObjects();

        if (this.usedItem != null)
        {
            this.usedItem.End(waterTank, true);
            this.usedItem = null;
        }
    }

    public void PausePhysics()
    {
        WaterToken[] waterTokens = UnityEngine.Object.FindObjectsOfType<WaterToken>();
        for (int i = 0; i < waterTokens.Length; i++)
        {
            // Only moving, non-kinematic tokens not already paused are frozen. Their velocities
            // are stored so ResumePhysics can restore them, and the pausedPhysics flag stops a
            // second pause from overwriting the saved values.
            if ((waterTokens[i].rigidbody != null) && (waterTokens[i].rigidbody.isKinematic == false) && (waterTokens[i].pausedPhysics == false))
            {
                waterTokens[i].pausedPhysics = true;
                waterTokens[i].pausedVel = waterTokens[i].rigidbody.velocity;
                waterTokens[i].pausedAngVel = waterTokens[i].rigidbody.angularVelocity;
                waterTokens[i].rigidbody.velocity = Vector3.zero;
                waterTokens[i].rigidbody.angularVelocity = Vector3.zero;
                waterTokens[i].rigidbody.isKinematic = true;
            }
        }
    }

    public void ResumePhysics()
    {
        WaterToken[] waterTokens = UnityEngine.Object.FindObjectsOfType<WaterToken>();
        for (int i = 0; i < waterTokens.Length; i++)
        {
            // Only tokens frozen by PausePhysics are restored; tokens that were kinematic before
            // never get pausedPhysics set and stay as they are.
            if ((waterTokens[i].rigidbody != null) && (waterTokens[i].rigidbody.isKinematic == true) && (waterTokens[i].pausedPhysics == true))
            {
                waterTokens[i].pausedPhysics = false;
                waterTokens[i].rigidbody.isKinematic = false;
                waterTokens[i].rigidbody.velocity = waterTokens[i].pausedVel;
                waterTokens[i].rigidbody.angularVelocity = waterTokens[i].pausedAngVel;
            }
        }
    }
    /// <summary>
    /// 스테이지 점수 통계를 갱신한다.
    /// </summary>
    void UpdatePointStats()
    {
        // top record를 먼저 저장.
        Model.stageInfo.PreviousHarvestedPoint = Model.stageInfo.HarvestedPoint;
        if (Model.stageInfo.Type == WaterTank.SimulationType.Pinball)
        {
            Model.stageInfo.HarvestedPoint = Model.stageInfo.ConvertPointToMileage(Model.stageInfo.HarvestedPoint);
        }
        
        Model.gameInfo.UpdatePointStats(Model.stageInfo.Type, Model.stageInfo.HarvestedPoint, this.isCurrentRecord);

        StageClearRecord stageClearRecord = new StageClearRecord()
        {
            levelOfStage = Model.stageInfo.Id,
            characterValue = Model.stageInfo.StarCount,
            pointCurrent = Model.stageInfo.Type == WaterTank.SimulationType.Default ? Model.stageInfo.HarvestedPoint : 0,
            pointTotal = Model.stageInfo.Type == WaterTank.SimulationType.Pinball ? Model.stageInfo.HarvestedPoint : 0,
            timeTotal = Model.stageInfo.Type == WaterTank.SimulationType.Default ? Model.stageInfo.TimeUsed : 999,
            postCountTotal = waterTank.itemList.Count,
        };


        GameSystem.Dispatch(stageClearRecord, null, null);

        // Point stats are cleared only after the record has been dispatched, because the record
        // reads them.
        Model.stageInfo.ClearPointStats();

        
    }

    /// <summary>
    /// 스테이지 시작을 알리는 메시지.
    /// </summary>
    public class StageStarted : MessageBase
    {
        public WaterTank.SimulationType simulationType;
        public bool usingItem;
    }



    /// <summary>
    /// 스테이지 종료를 알리는 메시지.
    /// </summary>
    public class StageFinished : MessageBase
    {
        public bool isStageCleared;
        public bool isCurrentRecord;
        public bool isBestRecord;
    }

    public class StageClearRecord : MessageBase
    {
        public int        levelOfStage;
        public int        characterValue;
        public int        pointCurrent;
        public int        pointTotal;
        public float      timeTotal;
        public int        postCountTotal;
        public Dictionary<string, int> categoryOfField;
    }

    public class UsedItem : MessageBase
    {
        public IGameItem item;
    }
    public class StageCleanUp : MessageBase
    {

    }
}
