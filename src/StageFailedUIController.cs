using UnityEngine;
using Melvezo;
using WaterToss;
using static WaterToss.Model;

/// <summary>
/// Result panel shown after a failed stage: the play time, a heart that stretches and then breaks,
/// and retry or back to the map.
/// </summary>
public class StageFailedUIController : SlidingPanelUIController
{
    private const float BROKEN_HEART_ANI_END_TIME    = 1.2f;
    private const float HEART_ANI_END_TIME     = 1f;
    private const float HEART_ANI_SPEED    = 12f;
    private const float STAMP_SHOW_DELAY        = 0.3f;
    private const string LIMITED_TIME_FORMAT    = "{0:00}m {1:00}s";
    private const string RANK_NONE_TEXT         = "-";
    
    #region Dependency Injections
    [Injection]
    ModeController mc;
    #endregion

    #region Scene Injections
    [SceneInjection("UIRoot", "StageFailed_Panel", "Window")]
    private GameObject panelObject;

    [SceneInjection("UIRoot", "StageFailed_Panel", "StageTitle_Label")]
    private UILabel stageTitleLabel;
    [SceneInjection("UIRoot", "StageFailed_Panel", "LimitedTime_Label")]
    private UILabel recordLabel;

    [SceneInjection("UIRoot", "StageFailed_Panel", "Retry_Button")]
    private UIImageButton retryBtn;

    [SceneInjection("UIRoot", "StageFailed_Panel", "Heart_Sprite")]
    private UISprite heartSprite;
    [SceneInjection("UIRoot", "StageFailed_Panel", "BrokenHeart_Sprite")]
    private UISprite brokenHeartSprite;
    [SceneInjection("UIRoot", "StageFailed_Panel", "Heart_Sprite")]
    private TweenPosition heartTween;
    [SceneInjection("UIRoot", "StageFailed_Panel", "BrokenHeart_Sprite")]
    private TweenScale brokenHeartTween;

    [SceneInjection("UIRoot", "StageFailed_Panel", "TextBalloon_Plus5Seconds", "TextBalloon_Label")]
    private UILabel heartTextBalloon;
    #endregion

    bool bIsRetryClicked;
    float elapesedTime;
    bool bIsPlayingHeartTween;

    #region Game Engine

    /// <summary>
    /// Heart timeline: up to 1.0s the tween's x range widens each frame, from 1.0s to 1.2s it
    /// collapses to zero, and after 1.2s the broken heart replaces it once and the animation stops.
    /// </summary>
    public override void Update()
    {
        if(!bIsPlayingHeartTween)
            return;

        var delta = UnityEngine.Time.deltaTime;

        elapesedTime += delta;
        if(elapesedTime > BROKEN_HEART_ANI_END_TIME)
        {
            heartSprite.gameObject.SetActive(false);
            brokenHeartSprite.gameObject.SetActive(true);

            brokenHeartTween.ResetToBeginning();
            brokenHeartTween.PlayForward();

            bIsPlayingHeartTween = false;
        }
        else if(elapesedTime > HEART_ANI_END_TIME)
        {
            heartTween.from.x = heartTween.to.x = 0f;
        }
        else
        {
            // The left bound moves at half the speed of the right, so the shake drifts rightward;
            // at 60 fps that is about 0.1 and 0.2 per frame.
            heartTween.from.x -= delta * HEART_ANI_SPEED / 2f;
            heartTween.to.x += delta * HEART_ANI_SPEED;
        }
    }

    #endregion

    #region Module Functions

    public override void OnRegistered()
    {
        base.OnRegistered();

        InitSlidingPanel("StageFailedUI", panelObject);
    }

    #endregion

    #region Panel Management

    protected override void BeginPanelInnerTween(bool playTween = true, bool enablePanel = true, float defaultDelay = 1500f)
    {
        // Only playTween is passed on, so enablePanel and the default delay given by callers are
        // ignored in favour of the base defaults.
        base.BeginPanelInnerTween(playTween);

        MasterAudio.PlaySound("Notice");
    }

    protected override void OnFinishPanelInnerTween()
    {
        base.OnFinishPanelInnerTween();
        
        // The heart animation starts only after the panel has finished sliding in.
        heartTween.from.x = heartTween.to.x = 0f;
        bIsPlayingHeartTween = true;
    }

    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();

        if(bIsRetryClicked == false)
        {
            mc.Switch(ModeController.State.Map);
        }
        else
        {
            SelectStageUIController.SelectStage req = new SelectStageUIController.SelectStage();
            req.m_Stage = stageInfo.Id;
            req.m_bPlus5SecondIsOn = true;

            GameSystem.Dispatch(req);
        }
    }

    #endregion

    #region Game Logic

    protected void InitStageFailedResources()
    {
        // 1. 스테이지 타이틀
        stageTitleLabel.text = strings.Format(3202273464u,
            MapController.GetStageName(stageInfo.Id));

        // 2. 시간 기록 라벨
        UpdateRecordLabel();

        // init for tween
        heartSprite.gameObject.SetActive(true);
        brokenHeartSprite.gameObject.SetActive(false);

        elapesedTime = 0f;
        // Reset here, because opening the panel calls this before the slide-in and the heart must
        // not animate during it.
        bIsPlayingHeartTween = false;

        heartTween.from.x = heartTween.to.x = 0f;

        heartTextBalloon.text = strings.Format(5565379u, 3);
    }

    void UpdateRecordLabel()
    {
        int record_min = (int)(stageInfo.TimeUsed / 60);
        int record_second = (int)(stageInfo.TimeUsed - (record_min * 60));

        recordLabel.text = string.Format(LIMITED_TIME_FORMAT, record_min, record_second);
    }

    [Handler]
    void Handler_WaterToss_StageFinished(WaterTossController.StageFinished e)
    {
        // Only failures open this panel; clears are handled elsewhere.
        if(e.isStageCleared == false)
            UIELayerManager.SetVisible("StageFailedUI", true);
    }

    [Handler("StageFailedUI")]
    void Handler_StageClearUI_Layer_Enabled(UIELayerManager.Showed e)
    {
        if(e.Visible)
        {
            InitStageFailedResources();

            BeginPanelInnerTween(false);
        }
    }

    [Handler("StageFailed_Panel/Retry_Button")]
    void Handler_StageFailedUI_RetryButton(UIEEventDispatcher.Clicked e)
    {
        MasterAudio.PlaySound("ButtonPressed");

        bIsRetryClicked = true;
        BeginPanelOuterTween();
    }

    [Handler("StageFailed_Panel/GoToMap_Button")]
    void Handler_StageFailedUI_ExitButton(UIEEventDispatcher.Clicked e)
    {
        MasterAudio.PlaySound("Popup_Closed");

        bIsRetryClicked = false;
        BeginPanelOuterTween();

        var trans_req = new TransitionController.FadeInOutRequest();
        trans_req.FadeTime = 1.2f;
        GameSystem.Dispatch(trans_req);
    }

    #endregion
}
