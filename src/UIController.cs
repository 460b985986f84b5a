/*
 * Drives the in-game heads-up display, mostly by reacting to dispatched messages rather than
 * polling. While the UI panel is active, each frame it moves the time slider and checks whether
 * the player's elapsed time has reached a friend's recorded time; when it has, it raises
 * FriendRecordPassed, which slides a friend card in and out. A stage-set message lays out the star
 * markers, friend records, tutorial hint and the gold or pinball counters. The pause window opens
 * through OpenedPauseWindow and closes through an outer tween whose finish callback acts on
 * nextState, with isAnimating and an input-block layer keeping the tweens from overlapping. Item
 * buttons either open a purchase popup or show a text balloon, and combo changes play a judge
 * sprite animation.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using Melvezo;
using System.Collections.Generic;

/// <summary>
/// Two pairs of Handler methods share a name and differ only in the message type they take, so
/// search for them by message type rather than by name.
/// </summary>
public class UIController : Module
{
   private const float SCALE_BASIS_WIDTH = 270f;

   private const float FRIEND_RECORD_POSITION_X = 0f;

   private const float PAUSE_WINDOW_POSITION_OUTER = 2;

   /// <summary>
   /// Starting local x given to a friend record card before its slide-in tween in
   /// Handler_FriendRecordPassed.
   /// </summary>
   private const float PAUSE_WINDOW_POSITION_INNER = -300;

   /// <summary>
   /// Minutes, then seconds padded to two digits, as built in SetThumnailsFromIndex: minutes 2 and
   /// seconds 5 give 2:05.
   /// </summary>
   private const string TIME_STR_FORMAT = "{0:0}:{1:00}";

   /// <summary>
   /// Sprite names that PlayComboEffect puts on JudgeSprite, one for each combo level from Good to
   /// Splendid.
   /// </summary>
   private const string PRAISE_MESSAGE_AWESOME = "PraiseMessage_AWESOME";

   private const string PRAISE_MESSAGE_EXCELLENT = "PraiseMessage_EXCELLENT";

   private const string PRAISE_MESSAGE_PERFECT = "PraiseMessage_PERFECT";

   private const string PRAISE_MESSAGE_SPLENDID = "PraiseMessage_SPLENDID";

   private const string PRAISE_MESSAGE_GREAT = "PraiseMessage_GREAT";

   private const string PRAISE_MESSAGE_GOOD = "PraiseMessage_GOOD";

   /// <summary>
   /// Raised by CheckFriendsRecord once per record per stage, when elapsed time reaches that
   /// record. index is the record's position in currentStageFriendsRecords, and myName is the
   /// attached friend's name or the default nickname.
   /// </summary>
   public class FriendRecordPassed : MessageBase
   {
      public int index;

      public FriendRecordThumbnail thumbnail;

      public string myName;
   }

   /// <summary>
   /// Raised by Escape, the pause button and InitialExecution.Paused; this class handles it itself
   /// by starting the pause window's inner tween.
   /// </summary>
   public class OpenedPauseWindow : MessageBase
   { }

   /// <summary>
   /// Raised when the pause window finishes closing, and when a shop, purchase or popup closes
   /// during play with no blocking layer left. isResume is true for Continue and for those popup
   /// closes, and false for Retry and BackToMap.
   /// </summary>
   public class ClosedPauseWindow : MessageBase
   { 
      public bool isResume;
   }

   /// <summary>
   /// Dispatched by the Retry and Back to Map buttons as soon as they are pressed, before the pause
   /// window's close animation starts.
   /// </summary>
   public class GameStopped : MessageBase
   { }

   /// <summary>
   /// Raised after a successful in-game purchase; type is the item id returned by
   /// gameData.ItemServerNameToId.
   /// </summary>
   public class RefreshGameItem : MessageBase
   {
      public int type;
   }

   /// <summary>
   /// Fields marked Injection or SceneInjection are null in code, and OnRegistered already
   /// dereferences them, so they must be populated through those attributes before registration.
   /// </summary>
   [Injection]
   private ModeController controller = null;

   [Injection]
   private BackgroundController backgroundController = null;

   [Injection]
   private WaterTossController waterTossController = null;

   [SceneInjection("UIRoot", "UI_Panel")]
   private UIPanel UIPanel = null;

   /// <summary>
   /// Turned on and off together with the other 3D scene objects by ActivateToyParts.
   /// </summary>
   [SceneInjection("3DRoot", "Main Camera")]
   private Camera MainCamera = null;

   [SceneInjection("3DRoot", "Background")]
   private GameObject Background = null;

   [SceneInjection("3DRoot", "Frame")]
   private GameObject Frame = null;

   [SceneInjection("3DRoot", "ParticleBasis")]
   private GameObject ParticleBasis = null;

   [SceneInjection("3DRoot", "StageBaseRoot")]
   private GameObject StageBaseRoot = null;

   [SceneInjection("3DRoot", "StageRoot")]
   private GameObject StageRoot = null;

   /// <summary>
   /// Visible only when the DebugMenu config value is true; it toggles the MainMenu layer.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "MainMenu_Button")]
   private GameObject Button_Debug = null;

   [SceneInjection("UIRoot", "UI_Panel", "Time_Slider")]
   private UISlider Slider_Time = null;

   [SceneInjection("UIRoot", "UI_Panel", "Friends_Image")]
   private GameObject FriendsImage = null;

   [SceneInjection("UIRoot", "UI_Panel", "MyTime_Sprite")]
   private UISprite Sprite_MyTime = null;

   /// <summary>
   /// The x positions of both star markers are set for each stage from the star times in
   /// Handler_StageInfo_Setted.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "Star2_Split_Sprite")]
   private Transform Star2Marker = null;

   [SceneInjection("UIRoot", "UI_Panel", "Star3_Split_Sprite")]
   private Transform Star3Marker = null;

   /// <summary>
   /// Four handles on the same tutorial hint: its transform and widget for the tweens and
   /// visibility, plus its description label and image.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "Tutorial2_Marker")]
   private Transform TutorialMarker = null;

   [SceneInjection("UIRoot", "UI_Panel", "Tutorial2_Marker")]
   private UIWidget TutorialMarker_UIWidget = null;

   [SceneInjection("UIRoot", "UI_Panel", "Tutorial2_Marker", "Desc_Label")]
   private UILabel TutorialMarker_DescLabel = null;

   [SceneInjection("UIRoot", "UI_Panel", "Tutorial2_Marker", "Image_Texture")]
   private UITexture TutorialMarker_ImageTexture = null;

   /// <summary>
   /// Shown when a rearrangement phase starts and hidden by the RearrangeComplete button; its label
   /// reports success or failure of each token move.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "Rearrangement_Marker")]
   private Transform RearrangementMarker = null;

   [SceneInjection("UIRoot", "Rearrangement_Marker", "Desc_Label")]
   private UILabel RearrangementDescLabel = null;

   /// <summary>
   /// Same scene path as MainCamera; ProcessRearrangement casts its touch ray through this camera.
   /// </summary>
   [SceneInjection("3DRoot", "Main Camera")]
   private Camera PopupCamera = null;

   /// <summary>
   /// The three friend card slots; InitFriendRecordThumbnails groups each index's object, texture,
   /// time label and nickname label into one FriendRecordThumbnail.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "Friend1")]
   private GameObject Friend1 = null;

   [SceneInjection("UIRoot", "UI_Panel", "Friend2")]
   private GameObject Friend2 = null;

   [SceneInjection("UIRoot", "UI_Panel", "Friend3")]
   private GameObject Friend3 = null;

   [SceneInjection("UIRoot", "UI_Panel", "Friend1_Texture")]
   private UITexture FriendTexture1 = null;

   [SceneInjection("UIRoot", "UI_Panel", "Friend2_Texture")]
   private UITexture FriendTexture2 = null;

   [SceneInjection("UIRoot", "UI_Panel", "Friend3_Texture")]
   private UITexture FriendTexture3 = null;

   [SceneInjection("UIRoot", "UI_Panel", "FriendTime1_Label")]
   private UILabel FriendTime1 = null;

   [SceneInjection("UIRoot", "UI_Panel", "FriendTime2_Label")]
   private UILabel FriendTime2 = null;

   [SceneInjection("UIRoot", "UI_Panel", "FriendTime3_Label")]
   private UILabel FriendTime3 = null;

   [SceneInjection("UIRoot", "UI_Panel", "Nickname1_Label")]
   private UILabel Nickname1 = null;

   [SceneInjection("UIRoot", "UI_Panel", "Nickname2_Label")]
   private UILabel Nickname2 = null;

   [SceneInjection("UIRoot", "UI_Panel", "Nickname3_Label")]
   private UILabel Nickname3 = null;

   /// <summary>
   /// Same scene path as UIPanel; Update does nothing while this panel's GameObject is inactive.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel")]
   private UIPanel pauseUIPanel = null;

   /// <summary>
   /// Hint shown with the UI layer while the pump tutorial is interactable, and hidden by the first
   /// pump push.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "PumpStartHelp")]
   private GameObject pumpStartHelp = null;

   /// <summary>
   /// Its activeSelf is the open or closed state that CanShowPausePopup and CanClosePausePopup
   /// read.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "PauseWindow")]
   private GameObject pauseWindow = null;

   [SceneInjection("UIRoot", "UI_Panel", "PauseWindow", "CurrentStage_Label")]
   private UILabel Stage_Label = null;

   [SceneInjection("UIRoot", "UI_Panel", "PauseBackground_Sprite")]
   private UISprite PauseBackground_Sprite = null;

   [SceneInjection("UIRoot", "UI_Panel", "PauseBackground_Input")]
   private GameObject PauseBackground_Input = null;

   [SceneInjection("UIRoot", "UI_Panel", "ItemAndGold")]
   private GameObject ItemAndGold = null;

   /// <summary>
   /// Shows harvested points plus mileage; ItemAndGold is shown only for Default simulation stages.
   /// </summary>
   [SceneInjection("UIRoot", "GoldStatus", "Point_Label")]
   private UILabel itemAndGold_Point = null;

   [SceneInjection("UIRoot", "UI_Panel", "Pinball")]
   private GameObject Pinball = null;

   /// <summary>
   /// Shows mileage alone; the Pinball group is shown only for Pinball stages.
   /// </summary>
   [SceneInjection("UIRoot", "MileageStatus", "Point_Label")]
   private UILabel Pinball_Point = null;

   /// <summary>
   /// Per-size ball counters; each label's parent object is shown only while its count is above
   /// zero.
   /// </summary>
   [SceneInjection("UIRoot", "Pinball_5", "Point_Label")]
   private UILabel Pinball5_Point = null;

   [SceneInjection("UIRoot", "Pinball_10", "Point_Label")]
   private UILabel Pinball10_Point = null;

   [SceneInjection("UIRoot", "Pinball_20", "Point_Label")]
   private UILabel Pinball20_Point = null;

   [SceneInjection("UIRoot", "Pinball_40", "Point_Label")]
   private UILabel Pinball40_Point = null;

   [SceneInjection("UIRoot", "UI_Panel", "Center_Anchor", "Judge")]
   private GameObject Judge = null;

   /// <summary>
   /// Four components on the same sprite object; InitJudgeSprite rewinds the three tweens before
   /// each combo animation.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "Center_Anchor", "Judge_Sprite")]
   private UISprite JudgeSprite = null;
                     
   [SceneInjection("UIRoot", "UI_Panel", "Center_Anchor", "Judge_Sprite")]
   private TweenScale JudgeScale = null;
                     
   [SceneInjection("UIRoot", "UI_Panel", "Center_Anchor", "Judge_Sprite")]
   private TweenAlpha JudgeAlpha = null;
                     
   [SceneInjection("UIRoot", "UI_Panel", "Center_Anchor", "Judge_Sprite")]
   private TweenPosition JudgePosition = null;

   [SceneInjection("UIRoot", "UI_Panel", "TextBalloon")]
   private GameObject TextBalloon = null;

   [SceneInjection("UIRoot", "UI_Panel", "TextBalloon")]
   private TweenScale TextBalloonScale = null;

   [SceneInjection("UIRoot", "UI_Panel", "TextBalloon", "TextBalloon_Label")]
   private UILabel TextBalloon_Label = null;

   [SceneInjection("UIRoot", "UI_Panel", "TextBalloon", "TextBalloon_Sprite")]
   private UISprite TextBalloon_Sprite = null;

   /// <summary>
   /// Item button transforms; DoItemButtonEvent passes them to ShowBalloon so the balloon appears
   /// above the pressed button.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "Item_Magnet_Button")]
   private Transform Item_Magnet_Button = null;

   [SceneInjection("UIRoot", "UI_Panel", "Item_Vortex_Button")]
   private Transform Item_Vortex_Button = null;

   [SceneInjection("UIRoot", "UI_Panel", "Item_TimeBonus_Button")]
   private Transform Item_TimeBonus_Button = null;

   [SceneInjection("UIRoot", "UI_Panel", "Item_BlueStaff_Button")]
   private Transform Item_BlueStaff_Button = null;

   /// <summary>
   /// Disabled when the stage finishes, and enabled again by Handler_StageInfo_Setted and by the UI
   /// layer show handler.
   /// </summary>
   [SceneInjection("UIRoot", "UI_Panel", "Restart_Button")]
   private UIImageButton Restart_Button = null;

   /// <summary>
   /// Records for the current stage from RandomRecordPicker. CheckFriendsRecord pairs index i with
   /// friendRecordThumbnails[i], so this list must not hold more entries than there are thumbnails,
   /// which is three.
   /// </summary>
   private List<StageConciseRecord> currentStageFriendsRecords = new List<StageConciseRecord>();

   /// <summary>
   /// Filled once by InitFriendRecordThumbnails, with three slots in Friend1, Friend2, Friend3
   /// order.
   /// </summary>
   private List<FriendRecordThumbnail> friendRecordThumbnails = new List<FriendRecordThumbnail>();

   private RandomRecordPicker randomRecordPicker = new RandomRecordPicker();

   /// <summary>
   /// Enabled ScreenInput messages count +1 and the others −1; ProcessTouchInput skips its work
   /// while this is zero.
   /// </summary>
   private int touchesCount = 0;

   /// <summary>
   /// One friend card slot. SetRandomRecords clears isActivated and CheckFriendsRecord sets it once
   /// it has announced the matching record. friend is assigned by SetThumnailsFromIndex and matched
   /// against loaded profiles.
   /// </summary>
   public class FriendRecordThumbnail
   {
      public Person friend = null;

      public GameObject gameObject;

      public UITexture uiTexture;

      public UILabel recordTimeLabel;

      public UILabel nickname;

      public bool isActivated;
   }

   /// <summary>
   /// The slider and the friend record checks pause whenever the UI panel is hidden, because of the
   /// early return.
   /// </summary>
   public override void Update()
   {
      if (pauseUIPanel.gameObject.activeSelf == false)
      {
         return;
      }

      this.UpdateTimeSlider();
      this.CheckFriendsRecord();
   }

   /// <summary>
   /// Thumbnails are built here, before stage-set or per-frame code indexes friendRecordThumbnails.
   /// The pause window, 3D objects and judge start hidden until the UI layer is shown.
   /// </summary>
   public override void OnRegistered()
   {
      DebugSystem.Log("Screen: " + Screen.width + "x" + Screen.height);

      this.Button_Debug.SetActive(GameSystem.config.GetBool("DebugMenu"));
      this.InitFriendRecordThumbnails();

      this.pauseWindow.SetActive(false);

      ActivateToyParts(false);

      Judge.SetActive(false);
   }

   /// <summary>
   /// Restart stays disabled from stage finish until Handler_StageInfo_Setted or the UI layer show
   /// handler enables it again.
   /// </summary>
   [Handler]
   private void Handler_StageCleared(WaterTossController.StageFinished message)
   {
      this.Restart_Button.isEnabled = false;
   }

   /// <summary>
   /// Only the first push changes anything; later pushes find the hint already inactive.
   /// </summary>
   [Handler]
   public void Handler_PumpButton_Pushing(PumpButton.Pushing message)
   {
      if (pumpStartHelp.activeSelf)
      {
         pumpStartHelp.SetActive(false);
      }
   }

#region EventHandling - UI
   /// <summary>
   /// Runs when the UI layer is shown or hidden. The 3D scene objects follow message.Visible,
   /// Pinball stages hide the time slider and friend image that other types show, and the combo
   /// judge is reset to hidden.
   /// </summary>
   [Handler("UI")]
   public void Handler_UIELayerManager_Enabled(UIELayerManager.Showed message)
   {
      ActivateToyParts(message.Visible);

      this.Restart_Button.isEnabled = true;
      if (WaterToss.Model.stageInfo.Type == WaterTank.SimulationType.Pinball)
      {
         this.Slider_Time.gameObject.SetActive(false);
         this.FriendsImage.SetActive(false);
      }
      else
      {
         this.Slider_Time.gameObject.SetActive(true);
         this.FriendsImage.SetActive(true);
      }

      Judge.SetActive(false);

      if (message.Visible)
      {
         // The pump hint appears while the pump tutorial is on. The first push hides it.
         pumpStartHelp.SetActive(WaterToss.Model.pumpButton.isTutorialInteractable);
      }
   }

   /// <summary>
   /// Outside the Game state it returns false and does nothing. In play it opens the pause window
   /// when allowed, or closes it as Continue when it is open and idle. It returns true in every
   /// in-game case, including while a running tween blocks both actions.
   /// </summary>
   [Handler(KeyCode.Escape, HandlerPriority.VeryEarly)]   // 27 = Escape Key
   public bool Handler_KeyPressed_Down_Escape(InputModule.KeyDowned message)
   {
      if (!controller.CurrentState.Equals(ModeController.State.Game))
      {
         return false;
      }

      if (this.CanShowPausePopup() == true)
      {
         GameSystem.Dispatch(new OpenedPauseWindow());
      }
      else if (this.CanClosePausePopup() == true)
      {
         this.nextState = PauseNextState.Continue; // 기본 계속하기로
         this.BeginPauseWindowOuterTween();
      }

      return true;
   }

   /// <summary>
   /// Same open rule as Escape, but this button never closes the window.
   /// </summary>
   [Handler("UI_Panel/Pause_Button")]
   public void Handler_Pause_Button(UIEEventDispatcher.Clicked message)
   {
      if (this.CanShowPausePopup() == true)
      {
         GameSystem.Dispatch(new OpenedPauseWindow());
      }
   }



   [Handler("UI_Panel/MainMenu_Button")]
   public void Handler_MainMenu_Button(UIEEventDispatcher.Clicked message)
   {
      UIELayerManager.ToggleVisible("MainMenu");
   }
   

   /// <summary>
   /// Each message adjusts touchesCount, but only an Enabled message can pick a token during
   /// rearrangement.
   /// </summary>
   [Handler("UI_Panel/ScreenInput")]
   public void Handler_ScreenInput(UIEEventDispatcher.Pressed message)
   {
      touchesCount += message.Enabled ? 1 : -1;

      if (message.Enabled)
      {
         ProcessRearrangement();
      }
   }

   [Handler]
   public void Handler_WaterTank_RearrangePhaseStarted(WaterTank.RearrangementStarted message)
   {
      RearrangementMarker.gameObject.SetActive(true);
   }

   /// <summary>
   /// Hides the marker before telling the water tank that rearrangement is complete.
   /// </summary>
   [Handler("UI_Panel/RearrangeComplete_Button")]
   public void Handler_UIPanel_RearrangeComplete_Button_UIEEventDispatcher_Clicked(UIEEventDispatcher.Clicked message)
   {
      RearrangementMarker.gameObject.SetActive(false);
      WaterToss.Model.waterTank.CompleteRearrangement();
   }

   /// <summary>
   /// Continue only starts the close tween; the resume is signalled when it finishes, by
   /// ClosedPauseWindow with isResume true.
   /// </summary>
   [Handler("UI_Panel/Continue_Button")]
   public void Handler_UIPanel_PauseWindow_ContinueButton(UIEEventDispatcher.Clicked message)
   {
      // 원래의 버튼 사운드를 대체함
      MasterAudio.PlaySound("ButtonPressed");

      this.nextState = PauseNextState.Continue;
      this.BeginPauseWindowOuterTween();
   }

   [Handler("UI_Panel/Retry_Button")]
   public void Handler_UIPanel_PauseWindow_RetryButton(UIEEventDispatcher.Clicked message)
   {
      // 원래의 버튼 사운드를 대체함
      MasterAudio.PlaySound("ButtonPressed");

      // nextState must be set before the tween starts, because OnFinishPauseWindowOuterTween reads
      // it to restart the stage. GameStopped is dispatched right away, ahead of the close
      // animation.
      this.nextState = PauseNextState.Retry;
      GameSystem.Dispatch(new GameStopped());
      this.BeginPauseWindowOuterTween();
   }

   [Handler("UI_Panel/BackToMap_Button")]
   public void Handler_UIPanel_PauseWindow_BackToMapButton(UIEEventDispatcher.Clicked message)
   {
      // 원래의 버튼 사운드를 대체함
      MasterAudio.PlaySound("Popup_Closed");

      // The map switch waits for the outer tween to finish, but the 1.2 second fade request is
      // dispatched immediately, so it runs alongside the closing animation.
      this.nextState = PauseNextState.BackToMap;
      GameSystem.Dispatch(new GameStopped());
      this.BeginPauseWindowOuterTween();

      GameSystem.Dispatch(new TransitionController.FadeInOutRequest() {
         FadeTime = 1.2f,
      });
   }
   #endregion

   /// <summary>
   /// Opens the pause window on InitialExecution.Paused only when the UI layer is visible and
   /// CanShowPausePopup also allows it.
   /// </summary>
   [Handler]
   private void Handler_InitialExecution_Paused(InitialExecution.Paused message)
   {
      if (UIELayerManager.GetVisible("UI") && CanShowPausePopup())
      {
         GameSystem.Dispatch(new OpenedPauseWindow());
      }
   }

   #region EventHandling - WaterTank

   /// <summary>
   /// Both overloads only change the rearrangement marker text: this one handles a successful token
   /// move, the next one a failed one.
   /// </summary>
   [Handler]
   public void Handler_WaterTank_TokenMovingFailed(WaterTank.TokenRearrangementSucceeded message)
   {
      RearrangementDescLabel.text = WaterToss.Model.strings.Format("RearrangePhaseSucceeded");
   }

   [Handler]
   public void Handler_WaterTank_TokenMovingFailed(WaterTank.TokenRearrangementFailed message)
   {
      RearrangementDescLabel.text = WaterToss.Model.strings.Format("RearrangePhaseFailed");
   }

   /// <summary>
   /// Every open path reaches the inner tween through this message rather than calling it directly.
   /// </summary>
   [Handler]
   private void Handler_OpenedPauseWindow(OpenedPauseWindow message)
   {
      this.BeginPauseWindowInnerTween();
   }
   #endregion

   #region EventHandling - Item

   /// <summary>
   /// Each item button acts on press (Enabled true) and ignores the release, and runs at Early
   /// priority.
   /// </summary>
   [Handler("UI_Panel/Item_Magnet_Button", HandlerPriority.Early)]
   public void Handler_UI_Panel_Item_Magnet_Button(UIEEventDispatcher.Pressed message)
   {
      if (message.Enabled == false)
      {
         return;
      }

      this.DoItemButtonEvent(GameItemType.Magnet, this.Item_Magnet_Button);

   }

   [Handler("UI_Panel/Item_Vortex_Button", HandlerPriority.Early)]
   public void Handler_UI_Panel_Item_Vortex_Button(UIEEventDispatcher.Pressed message)
   {
      if (message.Enabled == false)
      {
         return;
      }

      this.DoItemButtonEvent(GameItemType.Vortex, this.Item_Vortex_Button);
   }

   [Handler("UI_Panel/Item_TimeBonus_Button", HandlerPriority.Early)]
   public void Handler_UI_Panel_Item_TimeBonus_Button(UIEEventDispatcher.Pressed message)
   {
      if (message.Enabled == false)
      {
         return;
      }

      this.DoItemButtonEvent(GameItemType.TimeBonus, this.Item_TimeBonus_Button);
   }

   [Handler("UI_Panel/Item_BlueStaff_Button", HandlerPriority.Early)]
   public void Handler_UI_Panel_Item_BlueStaff_Button(UIEEventDispatcher.Pressed message)
   {
      if (message.Enabled == false)
      {
         return;
      }

      this.DoItemButtonEvent(GameItemType.BlueStaff, this.Item_BlueStaff_Button);
   }
   #endregion

   #region EventHandler - Exchanger

   /// <summary>
   /// Resets the HUD for a new stage: star markers, friend records, stage name, tutorial hint, gold
   /// or pinball counters, and the restart button.
   /// </summary>
   [Handler]
   public void Handler_StageInfo_Setted(WaterToss.StageInfo.Setted message)
   {
      // 3, 2성 표시 막대기
      float starSplit_ThreeStarPoint = WaterToss.Model.stageInfo.ThreeStarTime / WaterToss.Model.stageInfo.MaxTime * 600;
      float starSplit_TwoStarPoint = WaterToss.Model.stageInfo.MiddleStarTime / WaterToss.Model.stageInfo.MaxTime * 600;

      // Only x changes; for example, MaxTime 60 with ThreeStarTime 20 puts Star3Marker at 200, and
      // MiddleStarTime 40 puts Star2Marker at 400.
      Star3Marker.localPosition = Star3Marker.localPosition.OverrideX(starSplit_ThreeStarPoint);
      Star2Marker.localPosition = Star2Marker.localPosition.OverrideX(starSplit_TwoStarPoint);

      // 가까운 스테이지 친구들의 기록 셋팅
      this.SetRandomRecords();

      // 스테이지 이름 표시
      this.Stage_Label.text = MapController.GetStageName(WaterToss.Model.stageInfo.Id);

      // 튜토리얼 표시
      TutorialMarker.gameObject.SetActive(false);
      // Alpha starts at 0 so that the delayed fade-in below begins from invisible.
      TutorialMarker_UIWidget.alpha = 0f;

      WaterToss.GameData.City city = WaterToss.Model.gameData.FindCity(WaterToss.Model.stageInfo.Id);
      // Same test as IsBeginnerStage: a city for this stage that has a tutorial description.
      if(city != null && city.tutorialDesc.IsNullOrEmpty() == false)
      {
         TutorialMarker.gameObject.SetActive(true);
         TutorialMarker_DescLabel.text = city.tutorialDesc;
         
         TutorialMarker_ImageTexture.mainTexture = backgroundController.GetTutorialTexture(city.tutorialImage);
         // The image is forced to 400 by 350 whatever the size of the texture.
         TutorialMarker_ImageTexture.width = 400;
         TutorialMarker_ImageTexture.height = 350;
         
         // 페이드 효과 넣기
         TweenScale popUpTween = TweenScale.Begin(TutorialMarker.gameObject, 1f, Vector3.one);
         // After a 2 second delay the hint grows from 0.8 to full scale and fades in over 1
         // second. The alpha finish then starts a 10 second hold, followed by a 1 second shrink
         // and fade-out, and the shrink's finish hides the marker about 14 seconds after the stage
         // is set.
         popUpTween.delay = 2f;
         popUpTween.from = new Vector3(0.8f, 0.8f, 0.8f);
         popUpTween.method = UITweener.Method.EaseOut;

         TweenAlpha alphaTween = TweenAlpha.Begin(TutorialMarker.gameObject, 1f, 1f);
         alphaTween.delay = 2f;
         alphaTween.method = UITweener.Method.Linear;
         // The trailing true adds each callback as one-shot in NGUI, so a reused tween component
         // does not run it again on later stages.
         EventDelegate.Add(alphaTween.onFinished, ()=>{
            TweenScale hasDown = TweenScale.Begin(TutorialMarker.gameObject, 1f, new Vector3(0.8f, 0.8f, 0.8f));
            hasDown.delay = 10f;
            hasDown.method = UITweener.Method.EaseIn;

            TweenAlpha alpha2Tween = TweenAlpha.Begin(TutorialMarker.gameObject, 1f, 0f);
            alpha2Tween.delay = 10;
            alpha2Tween.method = UITweener.Method.Linear;
            
            EventDelegate.Add(hasDown.onFinished, ()=>{
               TutorialMarker.gameObject.SetActive(false);
            }, true);
         }, true);
      }

      // Gold
      ItemAndGold.SetActive(WaterToss.Model.stageInfo.Type == WaterTank.SimulationType.Default);
      // Formats with the current culture's group separator: for example, 1200 harvested plus 34
      // mileage shows 1,234 where comma grouping applies. The text is set even when ItemAndGold is
      // hidden.
      this.itemAndGold_Point.text = String.Format("{0:n0}", WaterToss.Model.stageInfo.HarvestedPoint + WaterToss.Model.gameInfo.mileage);

      // 핀볼
      Pinball.SetActive(WaterToss.Model.stageInfo.Type == WaterTank.SimulationType.Pinball);
      this.Pinball_Point.text = String.Format("{0:n0}", WaterToss.Model.gameInfo.mileage);

      // Re-enables the restart button that Handler_StageCleared disabled for the previous stage.
      Restart_Button.isEnabled = true;
   }

   /// <summary>
   /// Keeps the counter in the same form that Handler_StageInfo_Setted used for this stage type;
   /// any other type changes nothing.
   /// </summary>
   [Handler]
   public void Handler_StageInfo(WaterToss.StageInfo.HarvestedPointChanged message)
   {
      if (WaterToss.Model.stageInfo.Type == WaterTank.SimulationType.Default)
      {
         this.itemAndGold_Point.text = string.Format("{0:n0}", WaterToss.Model.stageInfo.HarvestedPoint + WaterToss.Model.gameInfo.mileage);
      }
      else if (WaterToss.Model.stageInfo.Type == WaterTank.SimulationType.Pinball)
      {
         this.Pinball_Point.text = String.Format("{0:n0}", WaterToss.Model.gameInfo.mileage);
      }
   }

   /// <summary>
   /// Ignored unless this is a Pinball stage. Each size's counter is updated, and its parent is
   /// shown only for a count above zero, so a count of 0 hides that size.
   /// </summary>
   [Handler]
   public void Handler_StageInfo(WaterTank.PinballBallCountChanged message)
   {
      if (WaterToss.Model.stageInfo.Type == WaterTank.SimulationType.Pinball)
      {
         this.Pinball5_Point.transform.parent.gameObject.SetActive((0 < message.count5));
         this.Pinball5_Point.text = string.Format("{0:n0}", message.count5);
         this.Pinball10_Point.transform.parent.gameObject.SetActive((0 < message.count10));
         this.Pinball10_Point.text = string.Format("{0:n0}", message.count10);
         this.Pinball20_Point.transform.parent.gameObject.SetActive((0 < message.count20));
         this.Pinball20_Point.text = string.Format("{0:n0}", message.count20);
         this.Pinball40_Point.transform.parent.gameObject.SetActive((0 < message.count40));
         this.Pinball40_Point.text = string.Format("{0:n0}", message.count40);
      }
   }

   /// <summary>
   /// Picks the card slot from which cards are active: none active uses slot 0, Friend1 active uses
   /// slot 1, and Friend2 active uses slot 2. It fills that slot from the record at message.index,
   /// then chains slide-in, slide-out and hide through one-shot finish callbacks.
   /// </summary>
   [Handler]
   private void Handler_FriendRecordPassed(FriendRecordPassed message)
   {
      GameObject currentObj = null;
      if (this.Friend2.activeSelf)
      {
         this.SetThumnailsFromIndex(message.index, 2);
         currentObj = this.Friend3;
      }
      else if (this.Friend1.activeSelf)
      {
         this.SetThumnailsFromIndex(message.index, 1);
         currentObj = this.Friend2;
      }
      else
      {
         this.SetThumnailsFromIndex(message.index, 0);
         currentObj = this.Friend1;
      }

      // prev holds the start position with the new x and is passed to both tweens. Hiding the card
      // at the end makes its slot free again for the active checks above.
      Vector3 prev = currentObj.transform.localPosition;
      prev.x = PAUSE_WINDOW_POSITION_INNER;
      currentObj.transform.localPosition = prev;

      TweenPosition tweenPosition = TweenMaker.InGameRecordInner(currentObj, prev);
      currentObj.SetActive(true);

      EventDelegate.Callback afterTween2 = delegate()
                                           {
                                              currentObj.SetActive(false);
                                           };

      EventDelegate.Callback afterTween1 = delegate()
                                           {
                                              TweenPosition tweenPosition2 = TweenMaker.InGameRecordOuter(currentObj, prev);
                                              EventDelegate.Add(tweenPosition2.onFinished, afterTween2, true);
                                           };

      EventDelegate.Add(tweenPosition.onFinished, afterTween1, true);
   }

   #endregion

   /// <summary>
   /// Sets the texture of the first thumbnail whose friend is the loaded person, and stops there;
   /// profiles that match no thumbnail are ignored.
   /// </summary>
   [Handler]
   private void Handler_WebModule_DownloadImageUrl(Person.ProfileLoaded message)
   {
      for (int i = 0; i < this.friendRecordThumbnails.Count; i++)
      {
         FriendRecordThumbnail thumnail = friendRecordThumbnails[i];
         if (thumnail.friend != message.Person)
         {
            continue;
         }

         thumnail.uiTexture.mainTexture = message.Person.GetProfileTexture();
         break;
      }
   }

   [Handler]
   private void Handler_WaterTank_ComboChanged(WaterTank.ComboChanged message)
   {
      this.PlayComboEffect(message.comboLevel);
   }

   #region EventHandler - Popup

   /// <summary>
   /// The three close handlers share one rule: in the Game state, a resume is signalled only when
   /// CanResumeGame finds no blocking layer still active.
   /// </summary>
   [Handler]
   public void Handler_PurchaseItemUIController_Closed(PurchaseItemUIController.Closed handler)
   {
      if (controller.CurrentState.Equals(ModeController.State.Game) == false)
      {
         return;
      }

      if (CanResumeGame() == true)
      {
         GameSystem.Dispatch(new ClosedPauseWindow() {isResume = true});
      }
   }

   [Handler]
   public void Handler_ShopUIController_Closed(ShopUIController.Closed handler)
   {
      if (controller.CurrentState.Equals(ModeController.State.Game) == false)
      {
         return;
      }

      if (CanResumeGame() == true)
      {
         GameSystem.Dispatch(new ClosedPauseWindow() {isResume = true});
      }
   }

   /// <summary>
   /// Runs late, after other handlers for the same close.
   /// </summary>
   [Handler(HandlerPriority.Late)]
   public void Handler_PopupController_Closed(PopupController.ClosedPopupMessage handler)
   {
      if (controller.CurrentState.Equals(ModeController.State.Game) == false)
      {
         return;
      }

      if (CanResumeGame() == true)
      {
         GameSystem.Dispatch(new ClosedPauseWindow() {isResume = true});
      }
   }

   /// <summary>
   /// Ignored when the server call failed or outside the Game state. Otherwise it maps the product
   /// id to its shop entry, and that entry's type to an item id for RefreshGameItem.
   /// </summary>
   [Handler]
   public void Handler_Parse_PurchasedItem(ParseController.ItemPurchased message)
   {
      if (message.isServerContactSucceeded == false)
      {
         return;
      }
      
      if (controller.CurrentState.Equals(ModeController.State.Game) == false)
      {
         return;
      }

      ShopItemInfo info = WaterToss.Model.shopInfo.FindByItemId(message.productId);
      int type = WaterToss.Model.gameData.ItemServerNameToId(info.Type);
      GameSystem.Dispatch(new RefreshGameItem() {type = type});
   }

   #endregion

   /// <summary>
   /// Writes the first touch position to a debug label, only on mobile platforms and only while
   /// touchesCount is non-zero.
   /// </summary>
   private void ProcessTouchInput()
   {
      if (this.touchesCount == 0)
      {
         return;
      }

      if (ApplicationEx.isMobilePlatform == false)
      {
         return;
      }

      if (Input.touches.Length > 0)
      {
         DebugUIController.Debug01_Label.text = Input.touches[0].position.ToString();
      }
   }

   /// <summary>
   /// Does nothing outside the rearrangement phase. Otherwise it turns the current NGUI touch
   /// position into a ray through PopupCamera and lets the water tank resolve what was clicked.
   /// </summary>
   private void ProcessRearrangement()
   {
      if (WaterToss.Model.waterTank.IsRearrangePhase == false)
      {
         return;
      }

      Vector2 screenPoint = UICamera.currentTouch.pos;
      Ray ray = this.PopupCamera.ScreenPointToRay(screenPoint);
      WaterToss.Model.waterTank.RearrangeClick(ray);
   }

   #region Action - On Update

   /// <summary>
   /// Returns early when MaxTime is zero or less, which avoids dividing by it below.
   /// </summary>
   private void UpdateTimeSlider()
   {
      if (WaterToss.Model.stageInfo.MaxTime <= 0.0f)
      {
         return;
      }

      float percentage = WaterToss.Model.stageInfo.TimeUsed / WaterToss.Model.stageInfo.MaxTime;

      // Scales the sprite width by screen width over 720 to get the slider's length in pixels. For
      // example, a 1440 wide screen and a 600 wide sprite give 1200.
      float boundaryX = Screen.width / 720.0f * this.Sprite_MyTime.localSize.x;

      float prevPosX = boundaryX * this.Slider_Time.sliderValue;
      float nextPosX = boundaryX * percentage;

      // Moves the slider only when the change is at least one pixel. With boundaryX 1200 and the
      // slider at 0.5, a value of 0.5005 (0.6 pixel) is skipped, but 0.501 (1.2 pixels) is
      // applied.
      if (Math.Abs(nextPosX - prevPosX) >= 1.0f)
      {
         this.Slider_Time.sliderValue = percentage;
      }
   }
   #endregion

   /// <summary>
   /// Turns the camera, background, frame, particles and both stage roots on or off together;
   /// called with false at registration and with the UI layer's visibility afterwards.
   /// </summary>
   private void ActivateToyParts(bool isActive)
   {
      this.MainCamera.gameObject.SetActive(isActive);
      this.Background.SetActive(isActive);
      this.Frame.SetActive(isActive);
      this.ParticleBasis.SetActive(isActive);
      this.StageBaseRoot.SetActive(isActive);
      this.StageRoot.SetActive(isActive);
   }

   /// <summary>
   /// Slot order matters: index 0, 1 and 2 are Friend1, Friend2 and Friend3, which
   /// SetThumnailsFromIndex and Handler_FriendRecordPassed rely on.
   /// </summary>
   private void InitFriendRecordThumbnails()
   {
      this.friendRecordThumbnails.Add(
         new UIController.FriendRecordThumbnail
         {
            gameObject = this.Friend1,
            uiTexture = this.FriendTexture1,
            recordTimeLabel = FriendTime1,
            nickname = Nickname1
         }
      );
      this.friendRecordThumbnails.Add(
         new UIController.FriendRecordThumbnail
         {
            gameObject = this.Friend2,
            uiTexture = this.FriendTexture2,
            recordTimeLabel = FriendTime2,
            nickname = Nickname2
         }
      );
      this.friendRecordThumbnails.Add(
         new UIController.FriendRecordThumbnail
         {
            gameObject = this.Friend3,
            uiTexture = this.FriendTexture3,
            recordTimeLabel = FriendTime3,
            nickname = Nickname3
         }
      );
   }

   /// <summary>
   /// Compares elapsed time with each picked record's Score. Once TimeUsed reaches it (for example,
   /// Score 30 fires on the first frame with TimeUsed 30 or more), it dispatches FriendRecordPassed
   /// and marks the slot activated, so each record fires once per stage.
   /// </summary>
   private void CheckFriendsRecord()
   {
      // Beginner stages never show friend pop-ups. They also cannot open the
      // pause window.
      if (this.IsBeginnerStage)
      {
         return;
      }

      float myRecordTime = WaterToss.Model.stageInfo.TimeUsed;
      for (int i = 0; i < currentStageFriendsRecords.Count; i++) // 현재 스테이지
      {
         FriendRecordThumbnail thumbnail = this.friendRecordThumbnails[i];
         if (thumbnail.isActivated)
         {
            continue;
         }

         if (myRecordTime >= currentStageFriendsRecords[i].Score)
         {
            // Uses the friend already attached to this slot, or the default nickname when none has
            // been attached.
            string myName = null;
            if (thumbnail.friend != null)
            {
               myName = thumbnail.friend.Name;
            }
            else
            {
               myName = WaterToss.Model.userInfo.DefaultNickname;
            }

            FriendRecordPassed message = new FriendRecordPassed
                                         {
                                            index = i,
                                            thumbnail = thumbnail,
                                            myName = myName,
                                         };

            GameSystem.Dispatch(message);

            thumbnail.isActivated = true;
         }
      }
   }

   /// <summary>
   /// Mutes or unmutes every MasterAudio group whose name contains BGM; SetEffect handles every
   /// other group, so together they cover all groups.
   /// </summary>
   private void SetBGM(bool isOn, bool immediate = false)
   {
      foreach (MasterAudioGroup group in MasterAudio.InstanceTransform.GetComponentsInChildren<MasterAudioGroup>())
      {
         if (group.name.Contains("BGM"))
         {
            if (isOn)
            {
               MasterAudio.UnmuteGroup(group.name);
            }
            else
            {
               MasterAudio.MuteGroup(group.name);
            }
         }
      }
   }

   private void SetEffect(bool isOn)
   {
      foreach (MasterAudioGroup group in MasterAudio.InstanceTransform.GetComponentsInChildren<MasterAudioGroup>())
      {
         if (group.name.Contains("BGM") == false)
         {
            if (isOn)
            {
               MasterAudio.UnmuteGroup(group.name);
            }
            else
            {
               MasterAudio.MuteGroup(group.name);
            }
         }
      }
   }

   /// <summary>
   /// Clears and hides the three cards before asking the picker for 3 records for this stage, so
   /// records from the previous stage cannot fire again.
   /// </summary>
   private void SetRandomRecords()
   {
      for (int i = 0; i < this.friendRecordThumbnails.Count; i++)
      {
         FriendRecordThumbnail thumbnail = this.friendRecordThumbnails[i];
         thumbnail.isActivated = false;
         thumbnail.gameObject.SetActive(false);
      }

      this.currentStageFriendsRecords = randomRecordPicker.PickupRandomRecords(WaterToss.Model.stageInfo.Id, 3);
   }

   /// <summary>
   /// Fills card destIndex with the time and nickname of record srcIndex; a srcIndex past the
   /// record count does nothing. The found friend, possibly null, is stored on thumbnail srcIndex,
   /// the slot that CheckFriendsRecord and the profile handler read. The card is activated here
   /// only when the friend is found.
   /// </summary>
   private void SetThumnailsFromIndex(int srcIndex, int destIndex)
   {
      if (srcIndex >= this.currentStageFriendsRecords.Count)
      {
         return;
      }

      Person friend = WaterToss.Model.userInfo.FindFriend(this.currentStageFriendsRecords[srcIndex].Id);
      UITexture texture = this.friendRecordThumbnails[destIndex].uiTexture;
      GameObject thumbnail = this.friendRecordThumbnails[destIndex].gameObject;

      this.friendRecordThumbnails[srcIndex].friend = friend;
 
      // Both casts truncate: a Score of 125.7 gives min 2 and sec 5, shown as 2:05.
      int min = (int)(this.currentStageFriendsRecords[srcIndex].Score / 60.0f);
      int sec = (int)(this.currentStageFriendsRecords[srcIndex].Score - min * 60);

      this.friendRecordThumbnails[destIndex].recordTimeLabel.text = string.Format(UIController.TIME_STR_FORMAT, min, sec);

      if (friend != null)
      {
         thumbnail.SetActive(true);
         this.friendRecordThumbnails[destIndex].nickname.text = friend.Name;
         texture.mainTexture = friend.GetProfileTexture();
      }
      else
      {
         // With no matching friend the card keeps whatever texture it last held;
         // Handler_FriendRecordPassed still shows it.
         this.friendRecordThumbnails[destIndex].nickname.text = WaterToss.Model.userInfo.DefaultNickname;
      }
   }

   /// <summary>
   /// Blocks input through the InputBlock layer and sets isAnimating until
   /// OnFinishPauseWindowInnerTween runs, so Escape and the pause button cannot start another tween
   /// in the meantime.
   /// </summary>
   private void BeginPauseWindowInnerTween()
   {
      UIELayerManager.SetVisible("InputBlock", true);
      this.isAnimating = true;
      
      MasterAudio.PlaySound("SelectStage_Beep");

      this.PauseBackground_Input.SetActive(true);
      this.PauseBackground_Sprite.gameObject.SetActive(true);
      this.pauseWindow.SetActive(true);
      TweenPosition innerTween = TweenMaker.PanelInner(pauseWindow, Vector3.zero, 1500.0f);
      EventDelegate.Add(innerTween.onFinished, OnFinishPauseWindowInnerTween, true);
      TweenMaker.BackgroundInner(PauseBackground_Sprite);
   }

   /// <summary>
   /// Uses the same input block. The window stays active until the finish callback runs, so
   /// CanShowPausePopup stays false during the close.
   /// </summary>
   private void BeginPauseWindowOuterTween()
   {
      UIELayerManager.SetVisible("InputBlock", true);
      this.isAnimating = true;
      
      TweenPosition innerTween = TweenMaker.PanelOuter(pauseWindow, Vector3.zero, 1500.0f);
      EventDelegate.Add(innerTween.onFinished, OnFinishPauseWindowOuterTween, true);
      TweenMaker.BackgroundOuter(PauseBackground_Sprite);
   }

   private void OnFinishPauseWindowInnerTween()
   {
      UIELayerManager.SetVisible("InputBlock", false);
      this.isAnimating = false;
   }

   /// <summary>
   /// Hides the window and background before dispatching ClosedPauseWindow, then acts on nextState:
   /// Retry selects the same stage again through the pinball or normal stage selector, BackToMap
   /// switches the mode controller to Map, and Continue does nothing more.
   /// </summary>
   private void OnFinishPauseWindowOuterTween()
   {
      UIELayerManager.SetVisible("InputBlock", false);
      this.isAnimating = false;

      this.pauseWindow.SetActive(false);
      this.PauseBackground_Sprite.gameObject.SetActive(false);
      this.PauseBackground_Input.SetActive(false);

      GameSystem.Dispatch(new ClosedPauseWindow() {isResume = (nextState == PauseNextState.Continue)});

      switch (nextState)
      {
         case PauseNextState.Retry:
            if (WaterToss.Model.stageInfo.Type == WaterTank.SimulationType.Pinball)
            {
               SelectPinballUIController.SelectStage outMessage = new SelectPinballUIController.SelectStage()
                                                               {
                                                                  stageNo = WaterToss.Model.stageInfo.Id
                                                               };

               GameSystem.Dispatch(outMessage);
            }
            else
            {
               // The normal stage selector also receives m_bPlus5SecondIsOn set to true.
               SelectStageUIController.SelectStage outMessage = new SelectStageUIController.SelectStage()
                                                                {
                                                                   m_Stage = WaterToss.Model.stageInfo.Id,
                                                                   m_bPlus5SecondIsOn = true
                                                                };

               GameSystem.Dispatch(outMessage);
            }

            break;
         case PauseNextState.BackToMap:
            controller.Switch(ModeController.State.Map);
            break;
      }
   }

   /// <summary>
   /// Chooses the sprite and a hold time that rises by 0.1 second per level, from 2.0 for Good to
   /// 2.5 for Splendid, and passes it to the pop-in tween.
   /// </summary>
   private void PlayComboEffect(WaterTank.ComboLevel level)
   {
      this.Judge.SetActive(true);

      float wait = 0.0f;

      switch (level)
      {
         case WaterTank.ComboLevel.Good:
            this.JudgeSprite.spriteName = UIController.PRAISE_MESSAGE_GOOD;
            wait = 2.0f;
            break;
         case WaterTank.ComboLevel.Great:
            this.JudgeSprite.spriteName = UIController.PRAISE_MESSAGE_GREAT;
            wait = 2.1f;
            break;
         case WaterTank.ComboLevel.Excellent:
            this.JudgeSprite.spriteName = UIController.PRAISE_MESSAGE_EXCELLENT;
            wait = 2.2f;
            break;
         case WaterTank.ComboLevel.Awesome:
            this.JudgeSprite.spriteName = UIController.PRAISE_MESSAGE_AWESOME;
            wait = 2.3f;
            break;
         case WaterTank.ComboLevel.Perfect:
            this.JudgeSprite.spriteName = UIController.PRAISE_MESSAGE_PERFECT;
            wait = 2.4f;
            break;
         case WaterTank.ComboLevel.Splendid:
            this.JudgeSprite.spriteName = UIController.PRAISE_MESSAGE_SPLENDID;
            wait = 2.5f;
            break;
         case WaterTank.ComboLevel.None:
            return;
      }

      // Resizes to the new sprite first, then rewinds the tweens and transform, so a combo that
      // arrives mid-animation restarts from full alpha, the origin and unit scale.
      this.JudgeSprite.MakePixelPerfect();

      InitJudgeSprite();

      TweenScale popup = TweenMaker.InGameComboInner(JudgeSprite.gameObject, wait);
      EventDelegate.Add(popup.onFinished, OnFinishComboInnerTween, true);
   }

   /// <summary>
   /// Second step of the chain: after the pop-in, the position and alpha out-tweens run together,
   /// and the alpha finish hides Judge.
   /// </summary>
   void OnFinishComboInnerTween()
   {
      TweenMaker.InGameComboOuterPosition(JudgeSprite.gameObject);
      TweenAlpha alphaTween = TweenMaker.InGameComboOuterAlpha(JudgeSprite.gameObject);
      EventDelegate.Add(alphaTween.onFinished, OnFinishComboOuterTween, true);
   }

   void OnFinishComboOuterTween()
   {
      Judge.SetActive(false);
   }

   /// <summary>
   /// Rewinding and disabling the tweens stops any animation left over from the previous combo from
   /// advancing further.
   /// </summary>
   private void InitJudgeSprite()
   {
      JudgeAlpha.ResetToBeginning();
      JudgePosition.ResetToBeginning();
      JudgeScale.ResetToBeginning();
      JudgeAlpha.enabled = false;
      JudgePosition.enabled = false;
      JudgeScale.enabled = false;
      JudgeSprite.cachedTransform.localPosition = Vector3.zero;
      JudgeSprite.cachedTransform.localScale = Vector3.one;
      JudgeSprite.alpha = 1.0f;
   }

   /// <summary>
   /// Places the balloon above the pressed item button, starts its pop-in tween, sets a message for
   /// the item state and sizes the background to fit that text.
   /// </summary>
   private void ShowBalloon(Transform target, GameItemState state)
   {
      // Drops the finish callbacks left from an earlier balloon before the new tween chain is
      // attached.
      TextBalloonScale.onFinished.Clear();

      Vector3 p = target.localPosition;
      // Raises the balloon 60 units above the button.
      p.y += 60;
      TextBalloon.transform.localPosition = p;

      TextBalloonScale.ResetToBeginning();

      TweenScale popUpTween = TweenMaker.BalloonInner(this.TextBalloon);
      EventDelegate.Add(popUpTween.onFinished, OnBalloonInnerTween, true);

      this.TextBalloon.SetActive(true);
      TextBalloonScale.enabled = true;

      // ZeroCount and any unlisted state fall to the default text. Ok throws, but
      // DoItemButtonEvent never passes Ok here.
      switch (state)
      {
         default:
            this.TextBalloon_Label.text = WaterToss.Model.strings.Format("NotEnoughLifeMessage");
            break;
         case GameItemState.OneTimeUsed:
            this.TextBalloon_Label.text = WaterToss.Model.strings.Format("OneTimeMessage");
            break;
         case GameItemState.NoBlueWalls:
            this.TextBalloon_Label.text = WaterToss.Model.strings.Format("NoBlueWallMessage");
            break;
         case GameItemState.Ok:
            throw new Exception("GameItemState.Ok");
      }

      // The label text is set above so its printed size is current; a printed height of 40 gives a
      // sprite height of 75.
      this.TextBalloon_Sprite.height = (int)(this.TextBalloon_Label.printedSize.y + 35);
   }

   private void OnBalloonInnerTween()
   {
      TweenScale outTween = TweenMaker.BalloonOuter(this.TextBalloon);
      EventDelegate.Add(outTween.onFinished, OnBalloonEndTween, true);
   }

   private void OnBalloonEndTween()
   {
      this.TextBalloon.SetActive(false);
   }

   /// <summary>
   /// The pause window may open only when it is closed, no pause tween is running and the stage is
   /// not a beginner stage.
   /// </summary>
   private bool CanShowPausePopup()
   {
      if (this.pauseWindow.activeSelf == false &&
         this.IsBeginnerStage == false &&
         this.isAnimating == false)
      {
         return true;
      }

      return false;
   }

   // The tutorial stages (those with a tutorial hint) are the beginner stages: no pause, no friend
   // records, and an item at zero shows a balloon instead of the shop.
   private bool IsBeginnerStage
   {
      get
      {
         WaterToss.GameData.City city = WaterToss.Model.gameData.FindCity(WaterToss.Model.stageInfo.Id);
         return city != null && city.tutorialDesc.IsNullOrEmpty() == false;
      }
   }

   /// <summary>
   /// The pause window may close only when it is open and no pause tween is running.
   /// </summary>
   private bool CanClosePausePopup()
   {
      if (this.pauseWindow.activeSelf == true &&
         this.isAnimating == false)
      {
         return true;
      }

      return false;
   }

   /// <summary>
   /// Outside beginner stages, an item at zero count opens the purchase popup on the InGame
   /// channel, and does nothing when no server name or shop entry is found. Any other state except
   /// Ok shows a balloon, and so does zero count on beginner stages.
   /// </summary>
   private void DoItemButtonEvent(GameItemType type, Transform target)
   {
      GameItemState state = waterTossController.IsUsable(type);

      if (this.IsBeginnerStage == false && state == GameItemState.ZeroCount)
      {
         int itemId = 0;
         switch (type)
         {
            case GameItemType.Magnet: itemId = WaterToss.Model.gameData.itemMagnet.id; break;
            case GameItemType.Vortex: itemId = WaterToss.Model.gameData.itemVortex.id; break;
            case GameItemType.TimeBonus: itemId = WaterToss.Model.gameData.itemTime.id; break;
            // BlueStaff is mapped to the itemBomb id.
            case GameItemType.BlueStaff: itemId = WaterToss.Model.gameData.itemBomb.id; break;
         }
         
         string itemTypeString = WaterToss.Model.gameData.ItemIdToServerName(itemId);
         if (itemTypeString.IsNullOrEmpty())
         {
            return;
         }
         
         ShopItemInfo info = WaterToss.Model.shopInfo.FindByType(itemTypeString);
         if (info == null)
         {
            return;
         }
         
         GameSystem.Dispatch(new PurchaseItemUIController.RequestOpen() {itemInfo = info}, "InGame");
      }
      else if (state != GameItemState.Ok)
      {
         this.ShowBalloon(target, state);
      }
   }
   /// <summary>
   /// Returns false as soon as any active layer is named Popup, ShopUI, PurchaseItemUI or
   /// SelectStageUI, and true otherwise, including when the layer list is empty.
   /// </summary>
   private bool CanResumeGame()
   {
      foreach (UIELayer layer in UIELayerManager.Instance.LayerList)
      {
         if (layer.gameObject.activeSelf == false)
         {
            continue;
         }

         switch (layer.Name)
         {
            case "Popup":
            case "ShopUI":
            case "PurchaseItemUI":
            case "SelectStageUI":
               if (layer.gameObject.activeSelf == true)
               {
                  return false;
               }
               break;
         }
      }

      return true;
   }

   #region Door Control

   /// <summary>
   /// What OnFinishPauseWindowOuterTween does after the pause window has closed.
   /// </summary>
   public enum PauseNextState
   {
      Continue = 0,

      Retry,

      BackToMap
   }

   #endregion

   #region Variables
   /// <summary>
   /// Persists across openings; each close path assigns it before starting the outer tween.
   /// </summary>
   private PauseNextState nextState = PauseNextState.Continue;

   /// <summary>
   /// True from the start of a pause window tween until its finish callback runs; it gates both
   /// CanShowPausePopup and CanClosePausePopup.
   /// </summary>
   private bool isAnimating = false;
   #endregion
}
