using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using WaterToss;

/// <summary>
/// The controller, which handles the select stage panel
/// </summary>
/// \ingroup Views
public class SelectPinballUIController : SlidingPanelUIController
{
    //  Static Fields
    //  =============
    const float DelayUntilOpenStageScene = 1.0f;
    
    //  Injections
    //  ==========
    [Melvezo.Injection]
    MapController mapController;
    
    [Melvezo.Injection]
    ModeController modeController;
    
    [Melvezo.Injection]
    LoadingController loadingController;
    
    //  SceneInjections
    //  ===============
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel")]
    UIPanel panel;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Window")]
    GameObject windowGameObject;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Background_Sprite")]
    UISprite backgroundSprite;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "MileageBuff_Label")]
    UILabel mileageBuffLabel;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "MyStar_Label")]
    UILabel myStarLabel;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "MyGold")]
    Transform myGold;    
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "MyGold_Label")]
    UILabel myGoldLabel;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Gold_Sprite")]
    UISprite myGoldSprite;    
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Start_Button")]
    UIImageButton startButton;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Start_Label")]
    UILabel startLabel;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "StageLoading_Sprite")]
    UISprite stageLoadingSprite;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "BuyHeart_Button")]
    UIImageButton buyHeartButton;
    
    [Melvezo.SceneInjection("UIRoot", "SelectPinballUI_Panel", "Heart_Sprite")]
    UISprite heartSprite;

    //  Fields
    //  ======
    Int32 stageNo;
    Boolean isStageLoaded;
    Boolean isOpenReady;
    
    
    //  Overriden Methods
    //  =================
    
    /// <summary>
    /// Called when UI Controller is registered in the Engine
    /// </summary>
    public override void OnRegistered()
    {
        base.OnRegistered();
        InitSlidingPanel("SelectPinballUI", windowGameObject, backgroundSprite);
    }
    
    //  Receive Messages
    [Melvezo.Handler]
    private void Handler_SelectPinballUI_SelectStage(SelectPinballUIController.SelectStage msg)
    {
        // The stage number is stored first because the load check, the button state and the later
        // StartStage message all read it.
        stageNo = msg.stageNo;
        
        // Side stages share one loaded state, so they are checked without a stage number.
        if (Model.gameData.IsSideStageNumber(stageNo))
            isStageLoaded = loadingController.IsSideStageLoaded();
        else
            isStageLoaded = loadingController.IsStageLoaded(stageNo);
        
        // Loading starts only when needed; the StageLoaded handler then enables the buttons once
        // this stage finishes.
        if (!isStageLoaded) loadingController.LoadStage(stageNo);
        
        SetUIButtonState();
        UIELayerManager.SetVisible("SelectPinballUI", true);
    }
    
    
    /// <summary>
    /// Updates the screen with the loading status of a scene.
    /// </summary>
    /// <param name="msg">The message.</param>
    [Melvezo.Handler]
    public void Handler_LoadingController_StageLoaded(LoadingController.StageLoaded msg)
    {
        // Load notices that arrive while the panel is hidden, or for another stage, are ignored;
        // the next SelectStage checks the loaded state again.
        if (!panel.gameObject.activeSelf)
            return;
        
        if (this.stageNo == msg.m_Stage)
        {
            isStageLoaded = true;
            SetUIButtonState();
        }       
    }
    
    /// <summary>
    /// Handles when the ActionState is (re)entered to the configuration screen.
    /// Resets all variables into default state.
    /// </summary>
    /// <param name="msg">The message.</param>
    [Melvezo.Handler("SelectPinballUI")]
    private void Handler_SelectPinballUI_Layer_Enabled(UIELayerManager.Showed msg)
    {
        if (msg.Visible)
        {
            BeginPanelInnerTween();
            
            SetMileageBuffLabel();
            SetMyGoldLabel();
            
            // Reset on every show so that a plain close still counts as cancelling; only StartGame
            // sets it to true.
            isOpenReady = false;
        }
    }


    //  Receive User Clicked
    //  ====================
    /// <summary>
    /// Handles the click event of the exit button
    /// </summary>
    /// <param name="msg">The UIEEventDispatcher.Clicked message instance</param>
    [Melvezo.Handler("SelectPinballUI_Panel/Exit_Button")]
    private void Handler_SelectStageUI_Panel_ExitButton(UIEEventDispatcher.Clicked msg)
    {
        ClosePanel();
    }
    
    /// <summary>
    /// Handles the click event of the start button
    /// </summary>
    /// <param name="msg0">The UIEEventDispatcher.Clicked message instance</param>
    [Melvezo.Handler("SelectPinballUI_Panel/Start_Button")]
    private void Handler_SelectStageUI_Panel_GameStartButton(UIEEventDispatcher.Clicked msg0)
    {
        // SpendHeart returning false stops the start, so no sound, save or transition happens
        // without a heart.
        if (!Model.gameInfo.SpendHeart())
            return;
        
        Vibration.Play(6);                
        MasterAudio.PlaySound("ButtonPressed");
        
        StartGame();
        
        MasterAudio.PlaySound("StageStartUI_Airplane");        
    }
    
    /// <summary>
    /// Handles the click event of the buyHeart button
    /// 
    /// Show the Purchase Item UI 
    /// </summary>
    /// <param name="msg">The UIEEventDispatcher.Clicked message instance</param>
    [Melvezo.Handler("SelectPinballUI_Panel/BuyHeart_Button")]
    private void Handler_SelectStageUI_Panel_BuyHeartButton(UIEEventDispatcher.Clicked msg)
    {
        var requestMsg = new PurchaseItemUIController.RequestOpen();
        requestMsg.itemInfo = Model.shopInfo.HeartItem;
        
        MasterAudio.PlaySound("ButtonPressed");
        
        GameSystem.Dispatch(requestMsg);
    }
    
    
    /// <summary>
    /// When item is purchased than update ui state.
    /// </summary>
    /// <param name='msg'>
    /// Message.
    /// </param>
    [Melvezo.Handler()]
    private void Handler_ParseController_ItemPurchased(ParseController.ItemPurchased msg)
    {
        if (!panel.gameObject.activeSelf)
            return;
        
        // Only a successful purchase refreshes the buttons, so that a gained heart can swap Buy
        // Heart for Start.
        if (msg.isServerContactSucceeded)
        {
            SetUIButtonState();
            return;
        }
    }
    
    //  Receive Messages
    //  ================
    public class SelectStage : MessageBase
    {
        public Int32 stageNo;
    }    
    

    //  Tweens
    //  ======
    /// <summary>
    /// Called when [begin panel inner tween].
    /// </summary>
    protected override void BeginPanelInnerTween(bool isTweenWindow = true, bool isTweenBackStargate = true, float moveTime = 1500F)
    {
        base.BeginPanelInnerTween(isTweenWindow, isTweenBackStargate, moveTime);                
        // When a stage is starting, the background tween is skipped and the background stays as
        // the transition takes over.
        if (!isOpenReady)
            TweenMaker.BackgroundInner(backgroundSprite);
    }
    
    /// <summary>
    /// Called when [begin panel outer tween].
    /// </summary>
    protected override void BeginPanelOuterTween(bool isTweenBackStargate = true, float moveTime = 1500F)
    {
        base.BeginPanelOuterTween(isTweenBackStargate, moveTime);
        if (!isOpenReady)
            TweenMaker.BackgroundOuter(backgroundSprite);
    }
    
    /// <summary>
    /// Called when [finish panel outer tween].
    /// </summary>
    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();
                
        // isOpenReady decides the outcome once the panel has left: StartStage is sent after
        // DelayUntilOpenStageScene seconds, or else SelectionCanceled is sent.
        if (isOpenReady)
        {
            var message = new SelectStageUIController.StartStage();
            message.m_Stage = stageNo;
            // Stages start from this panel with an empty item list.
            message.m_CheckedItems = new List<GameItemType>();
            
            GameSystem.ReserveDispatch(DelayUntilOpenStageScene, message);
        }
        else
        {
            GameSystem.Dispatch(new SelectStageUIController.SelectionCanceled());
        }
    }


    //  Inner Methods
    //  =============
    
    /// <summary>
    /// Sets the mileage buff label.
    /// </summary>
    void SetMileageBuffLabel()
    {
        Int32 maxCount;
        Int32 currentCount;
        Single buff;
        mapController.GetPinballBonusMultiplier(stageNo, out maxCount, out currentCount, out buff);
        
        // Converts the multiplier to a whole percent; for example, a buff of 0.125 shows as "13%".
        System.Int32 mileageBuffPercent = Mathf.RoundToInt(buff * 100);
        
        mileageBuffLabel.text = string.Format("{0}%", mileageBuffPercent);
        // Shows stars as current over maximum, for example "3/10".
        myStarLabel.text = string.Format("{0}/{1}", currentCount, maxCount);
    }
    
    /// <summary>
    /// Sets the my gold label.
    /// </summary>
    void SetMyGoldLabel()
    {
        myGoldLabel.text = Helper.CommaString(Model.gameInfo.mileage);
    }
    
    /// <summary>
    /// Sets the state of the UI.
    /// </summary>
    void SetUIButtonState()
    {
        // Start and Buy Heart are never shown together, and neither shows until the stage has
        // loaded; the loading sprite shows in their place.
        bool isHasHeart = Model.gameInfo.heartAmount > 0;        
        startButton.gameObject.SetActive(isHasHeart && isStageLoaded);
        buyHeartButton.gameObject.SetActive(!isHasHeart && isStageLoaded);
        
        stageLoadingSprite.gameObject.SetActive(!isStageLoaded);        
        
        
        MapController.Stage st = mapController.GetStage(this.stageNo);
        if (st != null)
        {   
            // Keeps the heart icon 29 units to the left of the start label's left edge, so it
            // follows the width of the label text.
            var bounds = startLabel.CalculateBounds();
            
            heartSprite.transform.localPosition = 
                new Vector3(
                            bounds.min.x - 29f,
                            heartSprite.transform.localPosition.y,
                            heartSprite.transform.localPosition.z);

            var offsetComp = heartSprite.transform.parent.GetComponent<UIButtonOffset2>();
            // The button offset tween is refreshed so that it works from the heart's new position.
            offsetComp.RefreshTweenTarget();
        }
    }
    
    /// <summary>
    /// Starts the game
    /// </summary>
    void StartGame()
    {        
        //데이터를 저장
        GameSystem.Dispatch(new StorageController.RequestSave());
        
        // Must be set before BeginPanelOuterTween, because that tween and OnFinishPanelOuterTween
        // both read it.
        isOpenReady = true;
        BeginPanelOuterTween();
        
        // Outside game mode the plain fade waits DelayUntilOpenStageScene seconds; already in game
        // mode it is sent at once together with the trivia fade.
        if (!modeController.CurrentState.Equals(ModeController.State.Game))
        {
            GameSystem.Dispatch(new TransitionController.TriviaFadeInOutRequest() { 
                                    FadeTime = 1.2f,
                                    TableKey = stageNo
                                });
            
            GameSystem.ReserveDispatch(DelayUntilOpenStageScene,
                new TransitionController.FadeInOutRequest() { FadeTime = 1.2f});
        }
        else
        {
            GameSystem.Dispatch(new TransitionController.TriviaFadeInOutRequest() {
                                    FadeTime = 1.2f,
                                    TableKey = stageNo
                                });
            
            GameSystem.Dispatch(new TransitionController.FadeInOutRequest() { FadeTime = 1.2f});
        }
    }
}
