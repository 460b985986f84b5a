using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using WaterToss;
using Cloud;

/** @brief 맵에 나타나는 UI 를 관리하는 모듈
 */
public partial class MapHudController : Module {
	#region Birth
	public class FailedFBLoginPopup : MessageBase { }

	public class SetMyNamePopup : MessageBase { }

	public class UpdateMoneyState : MessageBase { }
	#endregion

	#region Local
	private const float HeartGap = 55.0f;		//! 하트 사이 간격.
	private const float HeartHalfGap = 40.0f;	//! 하트 사이 간격의 절반.
	private const float LBButtonGap = 110.0f;	//! 좌하단 버튼 사이 간격.
	private const float RBButtonGap = 140.0f;	//! 우하단 버튼 사이 간격.
	private const int MaxHearts = 5;			//! 최대 하트 수.
	#endregion

	#region Enviroment
	[Melvezo.Injection]
	private MapController mapController = null;

	[Melvezo.Injection]
	private DailyRewardController m_ptDailyRewardController = null;

	[Melvezo.Injection]
	private SystemMessageController systemMessageController = null;
	
	[Melvezo.Injection]
	private GachaController gachaController = null;
	protected PopupController popupController
	{
		get
		{
			if (this.p_popupController == null)
				this.p_popupController = Melvezo.GameSystem.FindModule<PopupController>();
			return this.p_popupController;
		}
	}	private PopupController p_popupController = null;

	[Melvezo.Injection]
	private FBController fbController = null;
	#endregion

	#region References
	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Friend_Button")]
	private UIImageButton m_uiFriendButton  = null;

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Login_Button")]
	private UIImageButton m_uiLoginButton = null;

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Facebook_Button")]
	private UIImageButton m_uiFacebookButton = null;

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Referrer_Button")]
	private UIImageButton m_uiReferrerButton = null;

	[Melvezo.SceneInjection ("UIRoot", "Map_Panel", "Indicator_Object")]
	private GameObject m_uiIndicatorObject = null;

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Friend_Indicator_Object")]
	private GameObject m_uiFriendIndicatorObject = null;

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Friend_Indicator_Object", "Indicator_Sprite")]
	private UISprite m_uiFriendIndicatorSprite = null;

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Friend_Indicator_Object", "Indicator_Failed_Sprite")]
	private UISprite m_uiFriendIndicatorFailedSprite = null;

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "HeartBuy_Button")]
	private UIImageButton m_ptHeartBuyButton = default(UIImageButton);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "HeartTime_Object")]
	private GameObject m_ptHeartTimeObject = default(GameObject);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "RemainTime_Label")]
	private UILabel m_ptRemainTimeLabel = default(UILabel);
	
	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "HeartOver_Label")]
	private UILabel m_ptHeartOverLabel = default(UILabel);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart1_Enable")]
	private UISprite m_ptHeart1Enable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart2_Enable")]
	private UISprite m_ptHeart2Enable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart3_Enable")]
	private UISprite m_ptHeart3Enable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart4_Enable")]
	private UISprite m_ptHeart4Enable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart5_Enable")]
	private UISprite m_ptHeart5Enable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart1_Disable")]
	private UISprite m_ptHeart1Disable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart2_Disable")]
	private UISprite m_ptHeart2Disable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart3_Disable")]
	private UISprite m_ptHeart3Disable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart4_Disable")]
	private UISprite m_ptHeart4Disable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart5_Disable")]
	private UISprite m_ptHeart5Disable = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart1")]
	private Transform m_ptHeart1 = default(Transform);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart2")]
	private Transform m_ptHeart2 = default(Transform);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart3")]
	private Transform m_ptHeart3 = default(Transform);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart4")]
	private Transform m_ptHeart4 = default(Transform);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Heart5")]
	private Transform m_ptHeart5 = default(Transform);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Message_Button")]
	private UIImageButton m_uiMessageButton = default(UIImageButton);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "MessageCount_Label")]
	private UILabel m_uiMessageCountLabel = default(UILabel);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "MoneyStatus")]
	private Transform m_uiMoneyStatus = default(Transform);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Gem_Label")]
	private UILabel m_uiGemLabel = default(UILabel);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Mileage_Label")]
	private UILabel m_uiMileageLabel = default(UILabel);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Star_Label")]
	private UILabel m_uiStarLabel = default(UILabel);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Voucher_Label")]
	private UILabel m_uiVoucherLabel = default(UILabel);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Voucher_Platinum_Sprite")]
	private UISprite m_uiPlatinumSprite = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Voucher_Gold_Sprite")]
	private UISprite m_uiGoldSprite = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Voucher_Silver_Sprite")]
	private UISprite m_uiSilverSprite = default(UISprite);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "CollectionCount")]
	private GameObject m_uiCollectionCount_Root = default(GameObject);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "CollectionCount_Label")]
	private UILabel m_uiCollectionCountLabel = default(UILabel);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "DailyGacha_Button")]
	private GameObject m_uiDailyGachaButton = default(GameObject);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Gacha_Button")]
	private GameObject m_uiGachaButton = default(GameObject);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "GachaCount_Label")]
	private UILabel m_uiGachaCountLabel = default(UILabel);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Collection_Button")]
	private UIImageButton m_uiCollectionButton = default(UIImageButton);

	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Message_Button", "VibrateContainer")]
	private TweenPosition m_uiMessageButtonVibrateTween;
	#endregion

	#region Attriubtes
	private List<UISprite> hearts = new List<UISprite>();	//! 하트 목록.
	private int oldHearts = -1;	//! 마지막으로 갱신했던 하트 숫자.
	private int oldSeconds = -1;	//! 마지막으로 갱신했던 시간.
	private int oldTicket = -1;		//! 마지막으로 갱신했던 선물상자 수.
	private int oldMessage = -1;	//! 마지막으로 갱신했던 메세지 수.
	private bool isBusyFriend = false;	//! 현재 친구 요청이 진행중인지 여부.
	#endregion

	#region Callbacks
	//! 프레임 갱신.
	public override void Update ()
	{
		// Skips all per-frame HUD work while the map layer is hidden. Anything that changes
		// meanwhile is picked up when the layer's Showed handler runs.
		if (UIELayerManager.GetVisible("Map") == false)
			return;
		this.UpdateInfo();
	}

	//! 시작 갱신에 등록됐을 때.
	public override void OnRegistered()
	{
		// Entries 0 to 4 are the filled sprites and 5 to 9 are the empty sprites, both in heart
		// order.
		hearts.Add(m_ptHeart1Enable);
		hearts.Add(m_ptHeart2Enable);
		hearts.Add(m_ptHeart3Enable);
		hearts.Add(m_ptHeart4Enable);
		hearts.Add(m_ptHeart5Enable);
		hearts.Add(m_ptHeart1Disable);
		hearts.Add(m_ptHeart2Disable);
		hearts.Add(m_ptHeart3Disable);
		hearts.Add(m_ptHeart4Disable);
		hearts.Add(m_ptHeart5Disable);
		// The friend indicator starts hidden. Only a related-friends request turns it on.
		m_uiFriendIndicatorObject.SetActive(false);
	}
	#endregion

	#region Event Handlers
	//! UIELayerManager 가 켜지거나 꺼짐.
	[Melvezo.Handler("Map")]
	public void Handler_UIELayerManager_Enabled(UIELayerManager.Showed ptMessage)
	{
		// Hiding the map does nothing here. Showing it refreshes hearts, money, messages and
		// buttons, because Update skipped them while the map was hidden.
		if (ptMessage.Visible)
		{
			this.RepositionHeartsUI(Model.gameInfo.heartAmount);
			this.UpdateMoneyStatus();
			this.UpdateMessageStatus();
			this.UpdateButtonState();
		}
	}

	//! 로그인 요청됨.
	[Handler]
	public void Handler_ParseController_RequestLogin(LoginController.RequestLogin ptMessage)
	{
		this.UpdateButtonState();
	}

	//! 페이스북 연동 시작 요청당함.
	[Handler]
	public void Handler_ParseController_RequestFacebookLink(ParseController.RequestFacebookLink ptMessage)
	{
		this.m_uiIndicatorObject.SetActive(true);
		// The button is locked while the link request runs and is unlocked again only by a failed
		// FB login or a failed link result.
		this.m_uiFacebookButton.isEnabled = false;
	}

	//! 서비스 로그인 완료.
	[Handler]
	public void Handler_ParseController_LoginFinished(LoginController.LoginFinished ptMessage)
	{
		this.UpdateButtonState();
		if (ptMessage.Succeeded == false)
			return;

		this.UpdateMessageStatus();
	}

	[Melvezo.Handler]
	private void Handler_ParseController_FacebookLinked(ParseController.FacebookLinked message)
	{
		if (message.isServerContactSucceeded == false)
			return;

		this.UpdateMoneyStatus();
	}

	//! FB 초기화됨.
	[Handler]
	public void Handler_FB_Initialized(FBController.Initialized ptMessage)
	{
		// The button is shown in both branches. When FB is already logged in, it shows disabled
		// under the busy indicator, waiting for the link result.
		if (ptMessage.IsLoggedIn == false)
			this.m_uiFacebookButton.gameObject.SetActive(true);
		else
		{
			this.m_uiIndicatorObject.SetActive(true);
			this.m_uiFacebookButton.gameObject.SetActive(true);
			this.m_uiFacebookButton.isEnabled = false;
		}
		// The Facebook button's visibility may have changed, so the bottom-right stack is laid out
		// again.
		this.RepositionButtons();
		Model.userInfo.FacebookLoggedIn = ptMessage.IsLoggedIn;
	}

	//! FB 로그인 완료됨.
	[Handler]
	public void Handler_FB_LoginComplete(FBController.LoggedIn ptMessage)
	{
		if (ptMessage.Succeeded == false)
		{
			this.m_uiIndicatorObject.SetActive(false);
			this.m_uiFacebookButton.isEnabled = true;
			// Only failure is handled here. On success the indicator stays on until the Parse link
			// result arrives.
			GameSystem.Dispatch(new FailedFBLoginPopup());
		}
	}

	//! 파스 페이스북 연동 완료됨.
	[Handler]
	public void Handler_ParseController_DidFinishFacebookLink(ParseController.FacebookLinkFinished ptMessage)
	{
		this.m_uiIndicatorObject.SetActive(false);
		if (ptMessage.isServerContactSucceeded == false)
		{
			// A failed link brings the button back and makes it usable so the player can retry. A
			// successful link removes it.
			this.m_uiFacebookButton.gameObject.SetActive(true);
			this.m_uiFacebookButton.isEnabled = true;
		}
		else
			this.m_uiFacebookButton.gameObject.SetActive(false);
	}

	//! Ticket 버튼이 눌렸을 때.
	[Melvezo.Handler("Map_Panel/Message_Button")]
	private void Handler_MapUIController_MessageButton_Clicked(UIEEventDispatcher.Clicked message)
	{
		// Taps made while two or more fingers are down are ignored. This keeps pinch or drag
		// gestures on the map from also opening screens.
		if (UnityEngine.Input.touchCount >= 2)
			return;

		MasterAudio.PlaySound ("ButtonPressed");
		UIELayerManager.SetVisible("TicketUI", true);
	}

	//! Collection 버튼이 눌렸을 때.
	[Melvezo.Handler("Map_Panel/Collection_Button")]
	private void Handler_MapUIController_CollectionButton_Clicked(UIEEventDispatcher.Clicked message)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;
		
		MasterAudio.PlaySound ("ButtonPressed");
		UIELayerManager.SetVisible("CollectionUI", true);
	}

	//! DailyGacha Button이 눌렸을 때.
	[Melvezo.Handler("Map_Panel/DailyGacha_Button")]
	private void Handler_MapUIController_DailyGachaButton_Clicked(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;

		ShopItemInfo model = Model.shopInfo.Gacha01Item;

		// An unavailable product gives no sound and no popup.
		if (!Model.shopInfo.CheckAvailableProduct(model))
			return;

		MasterAudio.PlaySound ("ButtonPressed");
		
		PurchaseItemUIController.RequestOpen message = new PurchaseItemUIController.RequestOpen ();
		message.itemInfo = model;
		GameSystem.Dispatch (message);
	}

	//! Gacha Button이 눌렸을 때.
	[Melvezo.Handler("Map_Panel/Gacha_Button")]
	private void Handler_MapUIController_GachaButton_Clicked(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;

		ShopItemInfo model = Model.shopInfo.Gacha02Item;

		if (!Model.shopInfo.CheckAvailableProduct(model))
			return;

		MasterAudio.PlaySound ("ButtonPressed");
		
		PurchaseItemUIController.RequestOpen message = new PurchaseItemUIController.RequestOpen ();
		message.itemInfo = model;
		GameSystem.Dispatch (message);
	}

	//! 친구 버튼이 눌렸을 때.
	[Melvezo.Handler("Map_Panel/Friend_Button")]
	public void Handler_MapPanel_FriendButton(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;
		MasterAudio.PlaySound ("ButtonPressed");
		// Opening is skipped if the send-ticket screen is already showing, so a second tap does
		// not stack another request.
		if (UIELayerManager.GetVisible("SendTicketUI") == false)
		{
			// Clears any stale success or failure indicator before the friend screen opens.
			this.m_uiFriendIndicatorObject.SetActive(false);
			SendTicketUIController.OpenSendTicketUI message = new SendTicketUIController.OpenSendTicketUI();
			GameSystem.Dispatch(message);
		}
	}

	//! 스테이지가 끝났을 때.
	[Handler]
	public void Handler_WaterTank(WaterTossController.StageFinished ptMessage)
	{
		if (ptMessage.isStageCleared)
			this.UpdateMoneyStatus();
	}
	
	//! Cash 구매 성공했을 때.
	[Melvezo.Handler]
	private void Handler_ParseController_CashPurchased(ParseController.CashPurchased message)
	{
		if (message.isServerContactSucceeded == false)
			return;
		
		this.UpdateMoneyStatus();
	}

	//! Item 구매 성공했을 때.
	[Melvezo.Handler]
	private void Handler_ParseController_ItemPurchased(ParseController.ItemPurchased message)
	{
		if (message.isServerContactSucceeded == false)
			return;

		this.UpdateMoneyStatus();
	}
	
	//! 돈 상태를 갱신 해야 할 때.
	[Melvezo.Handler]
	private void Hander_UpdateMoneyState(UpdateMoneyState message)
	{
		this.UpdateMoneyStatus();
	}

	//! 보상 받았을 때,
	[Melvezo.Handler]
	private void Handler_GettedDailyReward(DailyRewardController.ShowWelcomeMessage message)
	{
		this.UpdateMoneyStatus();
	}

	//! 로그인 완료됐을 때,,
	[Melvezo.Handler]
	private void Handler_LoginFinished(LoginController.LoginFinished message)
	{
		if (message.Succeeded == false)
			return;
		
		this.UpdateMoneyStatus();
	}
	
	//! 메세지를 사용했을 때.
	[Handler]
	private void Handler_MessageUsed(ParseController.MessagesUsed message)
	{
		if (message.isServerContactSucceeded == false)
			return;
		
		this.UpdateMessageStatus();
		this.UpdateMoneyStatus();
	}

	//! 메세지를 사용했을 때.
	[Handler]
	private void Handler_MessageUsed(Cloud.UseMessages.Response ptResponse)
	{
		if (ptResponse.exception)
			return;

		this.UpdateMessageStatus();
		this.UpdateMoneyStatus();
	}

	//! 서버에게 자신의 현재 상태를 알려주었을 때.
	[Handler]
	private void Handler_QueryStatus_Response(Cloud.QueryStatusEx.Response ptMessage)
	{
		if (ptMessage.exception)
			return;

		this.UpdateMessageStatus();
	}

	//! 레퍼러 등록이 성공했을 때.
	[Handler]
	private void Handler_Cloud_RegisterReferrer(Cloud.RegisterReferer.Response ptMessage)
	{
		// A negative result code counts as a failed registration even when the request itself
		// succeeded.
		if (ptMessage.exception || ptMessage.code < 0)
			return;
		
		this.UpdateButtonState();
	}
	#endregion

	#region Commands
	//! 로그인 버튼이 눌렸을 때.
	[Handler("Map_Panel/Login_Button")]
	public void Handler_MapPanel_LoginButton(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;
		MasterAudio.PlaySound ("ButtonPressed");
		GameSystem.Dispatch(new LoginController.RequestLogin());
	}

	//! 페이스북 연동 버튼이 눌렸을 때.
	[Handler("Map_Panel/Facebook_Button")]
	public void Handler_MapPanel_FacebookButton(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;
		MasterAudio.PlaySound ("ButtonPressed");
		GameSystem.Dispatch(new ParseController.RequestFacebookLink());
	}

	//! 레퍼러 버튼이 눌렸을 때.
	[Handler("Map_Panel/Referrer_Button")]
	public void Handler_MapPanel_ReferrerButton(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;
		MasterAudio.PlaySound ("ButtonPressed");
		
		if (UIELayerManager.GetVisible("ReferrerUI") == false)
			UIELayerManager.SetVisible("ReferrerUI", true);
	}

	//! 구글 플레이 버튼이 눌렸을 때.
	[Handler("Map_Panel/GooglePlayGames_Button")]
	public void Handler_MapPanel_GooglePlayGamesButton(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;
		MasterAudio.PlaySound ("SelectStage");
		
		// Without a nickname the name popup opens instead and authentication is not started.
		if (Model.userInfo.Profile.hasNickName == false)
		{
			GameSystem.Dispatch(new SetMyNamePopup());
			return;
		}

		Social.localUser.Authenticate((bool success) => 
		                              {
		                              });
	}

	//! 서버에 저장하기 버튼이 눌렸을 때.
	[Handler("Map_Panel/SaveStorage_Button")]
	public void Handler_MapPanel_SaveStorageButton(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;
		MasterAudio.PlaySound ("ButtonPressed");
		GameSystem.Dispatch(new StorageController.RequestSave());
	}

	//! 설정 버튼이 눌렸을 때.
	[Handler("Map_Panel/Setting_Button")]
	public void Handler_MapPanel_SettingButton(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;
		MasterAudio.PlaySound ("ButtonPressed");
		UIELayerManager.SetVisible("SettingUI", true);
	}

	//! 상점 버튼이 눌렸을 때.
	[Handler("Map_Panel/Shop_Button")]
	public void Handler_MapPanel_ShopButton(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;

		MasterAudio.PlaySound ("ButtonPressed");
		UIELayerManager.SetVisible("ShopUI", true);
	}

	//! HeartBuy 버튼이 눌렸을 때.
	[Melvezo.Handler("Map_Panel/HeartBuy_Button")]
	private void Handler_MapUIController_HeartBuy_Button(UIEEventDispatcher.Clicked ptMessage)
	{
		if (UnityEngine.Input.touchCount >= 2)
			return;

		ShopItemInfo model = Model.shopInfo.HeartItem;

		if (!Model.shopInfo.CheckAvailableProduct(model))
			return;

		MasterAudio.PlaySound ("ButtonPressed");

        PurchaseItemUIController.RequestOpen message = new PurchaseItemUIController.RequestOpen ();
        message.itemInfo = model;
        GameSystem.Dispatch (message);
	}

	//! Esc 가 눌러졌을 때.
	[Handler(KeyCode.Escape, HandlerPriority.Late)]
	private void Handler_KeyPressed_Down_Escape(Melvezo.InputModule.KeyDowned ptMessage)
	{
		if (UIELayerManager.GetVisible("Map") == false)
			return;

		// While a daily gacha is pending, Escape shows the daily gift screen instead of asking to
		// quit.
		if (this.gachaController.HasDailyGacha == true)
		{
			UIELayerManager.SetVisible("DailyGiftUI", true);
		}
		else
		{
			PopupController.ExitGamePopup message = new PopupController.ExitGamePopup();
			// The "MapUI_ExitGamePopup" tag routes the popup's close result back to the exit
			// handler below.
			GameSystem.Dispatch(message, "MapUI_ExitGamePopup", this);
		}
	}

	//! 뒤로가기 팝업창이 종료됨.
	[Handler("MapUI_ExitGamePopup")]
	private void Handler_PopupController_ExitGamePopup(PopupController.ClosedPopupMessage message)
	{
		// The app quits only on an explicit yes. Any other answer leaves the map open.
		if (message.Accepted == true)
			UnityEngine.Application.Quit();
	}

	//! 이동이 끝났을 때,
	[Handler(HandlerPriority.Early)]
	private void Handler_IdleMessageController_RequestNickName(MapVehicle.Arrived message)
	{
		// The nickname prompt fires at most once, after at least 2 cleared stages. It needs the
		// player to be online, to have a profile without a nickname, and to have neither friend
		// screen open.
		if(Model.userInfo.NickNameRequested == true 
		   || 2 > Model.gameInfo.clearRecords.Count 
		   || Model.userInfo.IsOnline == false 
		   || Model.userInfo.Profile == null 
		   || Model.userInfo.Profile.hasNickName == true 
		   || UIELayerManager.GetVisible("SendTicketUI") == true 
		   || UIELayerManager.GetVisible("FriendUI") == true) 
			return;
		
		// Both flags are set before dispatching. NickNameRequested stops any repeat, and the
		// pending flag lets the SetMyNamePopup close handler tell that this prompt started it.
		Model.userInfo.NickNameRequested = true;
		Model.userInfo.NickNameReminderPending = true;
		GameSystem.Dispatch(new SendTicketUIController.OpenSendTicketUI());
	}
	
	//! SetMyNamePopup 팝업창이 종료됨.
	[Handler("SetMyNamePopup")]
	private void Handler_IdleMessageController(PopupController.ClosedPopupMessage message)
	{
		// Acts only on a popup this prompt started. The flag is cleared first so a later close of
		// the same popup does nothing.
		if (Model.userInfo.NickNameReminderPending)
		{
			Model.userInfo.NickNameReminderPending = false;
			
			// Declining the name sends a NickNameReminder. Accepting sends nothing more.
			if (!message.Accepted)
			{
				GameSystem.Dispatch(new NickNameReminder());
			}
		}
	}

	public class NickNameReminder : Melvezo.MessageBase { }

	/// <summary>
	/// 레퍼러 UI 가 필요 없다고 했을 때 받습니다.
	/// </summary>
	[Melvezo.Handler]
	private void Handler_ReferrerUIController_DontNeed(ReferrerUIController.DontNeed message)
	{
		this.UpdateButtonState();
	}
	
	/// <summary>
	/// 관련 친구 요청을 했을 때.
	/// </summary>
	[Melvezo.Handler(HandlerPriority.Early)]
	private void Handler_DelayedRequestController_RequestRelatedFriends(DelayedRequestController.RequestRelatedFriends message)
	{
		// The busy flag must be set before UpdateButtonState so the friend button is disabled for
		// the whole request.
		this.isBusyFriend = true;
		this.UpdateButtonState();
		this.m_uiFriendIndicatorObject.SetActive(true);
		this.m_uiFriendIndicatorSprite.cachedGameObject.SetActive(true);
		this.m_uiFriendIndicatorFailedSprite.cachedGameObject.SetActive(false);
	}
	
	/// <summary>
	/// 관련 친구 요청에 응답했을 때.
	/// </summary>
	[Melvezo.Handler]
	private void Handler_DelayedRequestController_RelatedFriendsRequested(DelayedRequestController.RelatedFriendsResponsed message)
	{
		this.isBusyFriend = false;
		this.UpdateButtonState();
		// On failure the indicator stays up with the failed sprite. On success it is removed
		// entirely.
		if (message.SendHearts == false)
		{
			this.m_uiFriendIndicatorSprite.cachedGameObject.SetActive(false);
			this.m_uiFriendIndicatorFailedSprite.cachedGameObject.SetActive(true);
		}
		else
		{
			this.m_uiFriendIndicatorObject.SetActive(false);
		}
	}

	[Handler]
	private void Handler_IsOnline(Cloud.IsOnline.Response ptResponse)
	{
		// Only a failed online check refreshes the buttons, since that can change what the login
		// and Facebook buttons show.
		if (ptResponse.exception)
			this.UpdateButtonState();
	}
	#endregion

	#region Sub Routines
	//! 정보 갱신.
	private void UpdateInfo()
	{
		// jumpCheck asks for the hearts row to be laid out again. jumpCheck2 asks for the button
		// stacks to be laid out again.
		bool jumpCheck = false;
		bool jumpCheck2 = false;

		//! 하트 업데이트.
		int hearts = Model.gameInfo.heartAmount;
		// Cached values such as oldHearts, oldSeconds and oldTicket limit label writes to the
		// frames where a value actually changed. Their starting value of -1 forces the first pass
		// to write.
		if (this.oldHearts != hearts)
		{
			this.UpdateHeartsStatus(hearts);
			// Hearts above the maximum show as an overflow label. For example, 7 hearts gives
			// "+2".
			this.m_ptHeartOverLabel.cachedGameObject.SetActive(hearts > MaxHearts);
			this.m_ptHeartOverLabel.text = string.Format("+{0}", hearts - MaxHearts);
			// The refill timer is shown only while hearts are below the maximum.
			this.m_ptHeartTimeObject.SetActive(hearts < MaxHearts);
			this.oldHearts = hearts;
			jumpCheck = true;
		}

		//! 남은 시간 업데이트.
		if (hearts < MaxHearts)
		{
			// Seconds are truncated, so the label changes at most once per second. For example,
			// 125 seconds shows as "02:05".
			int seconds = (int)(Model.gameInfo.HeartRemainTime.TotalSeconds);
			if (this.oldSeconds != seconds)
			{
				this.m_ptRemainTimeLabel.text = string.Format("{0:D02}:{1:D02}", seconds / 60, seconds % 60);
				this.oldSeconds = seconds;
				jumpCheck = true;
			}
		}

		//! 선물상자 갯수 업데이트.
		int ticket = Model.gameInfo.newUnlockCount;
		if (this.oldTicket != ticket)
		{
			// Zero or negative gift box counts hide the badge instead of showing a number.
			if (ticket <= 0)
			{
				this.m_uiCollectionCount_Root.SetActive(false);
			}
			else
			{
				this.m_uiCollectionCount_Root.SetActive(true);
				this.m_uiCollectionCountLabel.text = ticket.ToString();
			}
			this.oldTicket = ticket;
		}

		//! 뽑기 버튼 갯수 업데이트.
		if (this.gachaController.HasMileageGacha())
		{
			if (!this.m_uiGachaButton.activeSelf)
			{
				this.m_uiGachaButton.SetActive(true);
				jumpCheck2 = true;
			}

			string gc = this.gachaController.GetMileageGachaCount().ToString();
			// The count label is written only when its text changes.
			if (gc != this.m_uiGachaCountLabel.text)
				this.m_uiGachaCountLabel.text = gc;
		}
		else if (this.m_uiGachaButton.activeSelf)
		{
			this.m_uiGachaButton.SetActive (false);
			jumpCheck2 = true;
		}
		
		//! 일일 뽑기 버튼 갯수 업데이트.
		if (this.gachaController.HasDailyGacha == true)
		{
			if (!this.m_uiDailyGachaButton.activeSelf)
			{
				this.m_uiDailyGachaButton.SetActive(true);
				jumpCheck2 = true;
			}
		}
		else if (this.m_uiDailyGachaButton.activeSelf)
		{
			this.m_uiDailyGachaButton.SetActive (false);
			jumpCheck2 = true;
		}

		//! 재갱신 되어야 할 때는 위치 재조정.
		if (jumpCheck == true)
			this.RepositionHeartsUI(Model.gameInfo.heartAmount);
		if (jumpCheck2 == true)
			this.RepositionButtons();
	}

	//! 하트의 위치를 재조정합니다.
	private void RepositionHeartsUI(int a, bool b = false)
	{
		// The row is built left to right, starting from the buy button. Each heart's x comes from
		// the previous heart's x.
		Vector3 pos1 = this.m_ptHeart1.localPosition;
		pos1.x = this.m_ptHeartBuyButton.transform.localPosition.x;
		// With the buy button showing, heart 1 sits 40 to its right. Without it, heart 1 sits 30
		// to its left, taking the space the button would use.
		pos1.x += (this.m_ptHeartBuyButton.gameObject.activeSelf == true) ? HeartHalfGap : -30f;
		this.m_ptHeart1.localPosition = pos1;

		Vector3 pos2 = this.m_ptHeart2.localPosition;
		pos2.x = this.m_ptHeart1.localPosition.x;
		// A filled heart takes a full gap of 55 and an empty one takes 40. For example, from x = 0
		// with hearts 1 to 3 filled and 4 empty, hearts 2 to 5 land at 55, 110, 165 and 205.
		pos2.x += (this.m_ptHeart1Enable.gameObject.activeSelf == true) ? HeartGap : HeartHalfGap;
		this.m_ptHeart2.localPosition = pos2;

		Vector3 pos3 = this.m_ptHeart3.localPosition;
		pos3.x = pos2.x;
		pos3.x += (this.m_ptHeart2Enable.gameObject.activeSelf == true) ? HeartGap : HeartHalfGap;
		this.m_ptHeart3.localPosition = pos3;

		Vector3 pos4 = this.m_ptHeart4.localPosition;
		pos4.x = pos3.x;
		pos4.x += (this.m_ptHeart3Enable.gameObject.activeSelf == true) ? HeartGap : HeartHalfGap;
		this.m_ptHeart4.localPosition = pos4;

		Vector3 pos5 = this.m_ptHeart5.localPosition;
		pos5.x = pos4.x;
		pos5.x += (this.m_ptHeart4Enable.gameObject.activeSelf == true) ? HeartGap : HeartHalfGap;
		this.m_ptHeart5.localPosition = pos5;

		Vector3 pos6 = this.m_ptHeartTimeObject.transform.localPosition;
		// The refill timer sits 104 to the right of the fifth heart.
		pos6.x = pos5.x + 104;
		this.m_ptHeartTimeObject.transform.localPosition = pos6;

		Vector3 pos7 = this.m_ptHeartOverLabel.cachedTransform.localPosition;
		pos7.x = pos1.x;
		// The overflow label sits 42 to the right of the first heart.
		pos7.x += 42;
		this.m_ptHeartOverLabel.cachedTransform.localPosition = pos7;
	}

	//! 하트 상황을 갱신 합니다.
	private void UpdateHeartsStatus(int amount)
	{
		// The buy button appears only at 0 or 1 heart.
		if (amount < 2)
		{
			this.m_ptHeartBuyButton.gameObject.SetActive(true);
		}
		else
		{
			this.m_ptHeartBuyButton.gameObject.SetActive(false);
		}

		bool b;

		// For each slot, exactly one of the filled and empty sprites is active. Heart n is filled
		// when amount is at least n, so amounts above 5 fill all five.
		b = 1 <= amount;
		this.m_ptHeart1Enable.gameObject.SetActive(b);
		this.m_ptHeart1Disable.gameObject.SetActive(!b);
		
		b = 2 <= amount;
		this.m_ptHeart2Enable.gameObject.SetActive(b);
		this.m_ptHeart2Disable.gameObject.SetActive(!b);
		
		b = 3 <= amount;
		this.m_ptHeart3Enable.gameObject.SetActive(b);
		this.m_ptHeart3Disable.gameObject.SetActive(!b);
		
		b = 4 <= amount;
		this.m_ptHeart4Enable.gameObject.SetActive(b);
		this.m_ptHeart4Disable.gameObject.SetActive(!b);

		b = 5 <= amount;
		this.m_ptHeart5Enable.gameObject.SetActive(b);
		this.m_ptHeart5Disable.gameObject.SetActive(!b);
	}

	//! 돈 상황을 갱신 합니다.
	private void UpdateMoneyStatus()
	{
		int g = Model.gameInfo.cash;
		int m = Model.gameInfo.mileage;
		int s = this.mapController.GetTotalGainedStarCount();

		int n;
		WaterToss.GameData.DailyReward reward;
		// Gives the current voucher reward, which may be null, and a count n that is used only for
		// the non-platinum text.
		this.m_ptDailyRewardController.GetCurrentVoucherState (out reward, out n);

		this.m_uiGemLabel.text = string.Format("{0:n0}", g);
		// Each label is turned off and on after its text is set, so that its enable handling runs
		// again with the new text.
		this.m_uiGemLabel.cachedGameObject.SetActive(false);
		this.m_uiGemLabel.cachedGameObject.SetActive(true);

		this.m_uiMileageLabel.text = string.Format("{0:n0}", m);
		this.m_uiMileageLabel.cachedGameObject.SetActive(false);
		this.m_uiMileageLabel.cachedGameObject.SetActive(true);
		
		this.m_uiStarLabel.text = string.Format("{0:n0}", s);
		this.m_uiStarLabel.cachedGameObject.SetActive(false);
		this.m_uiStarLabel.cachedGameObject.SetActive(true);

		// At most one tier sprite shows, and a null reward hides all three.
		this.m_uiPlatinumSprite.cachedGameObject.SetActive(reward != null && reward.rewardType == WaterToss.GameData.DailyRewardType.AccPlayDay_PlatinumVoucher);
		this.m_uiGoldSprite.cachedGameObject.SetActive(reward != null && reward.rewardType == WaterToss.GameData.DailyRewardType.AccPlayDay_GoldVoucher);
		this.m_uiSilverSprite.cachedGameObject.SetActive(reward != null && reward.rewardType == WaterToss.GameData.DailyRewardType.AccPlayDay_SilverVoucher);
		if (reward != null)
		{
			// Platinum uses fixed text with no count. Other tiers show the count only when n is
			// above zero, and otherwise the label is left empty.
			if ((reward.rewardType == WaterToss.GameData.DailyRewardType.AccPlayDay_PlatinumVoucher))
			{
				this.m_uiVoucherLabel.text = Model.strings.Format(859288041u, new object[0]);
			}
			else if (n > 0)
			{
				this.m_uiVoucherLabel.text = Model.strings.Format(2865739709u, new object[] { n });
			}
			else
			{
				this.m_uiVoucherLabel.text = string.Empty;
			}
		}
		else
		{
			this.m_uiVoucherLabel.text = string.Empty;
		}
		this.m_uiVoucherLabel.cachedGameObject.SetActive (false);
		this.m_uiVoucherLabel.cachedGameObject.SetActive (true);
	}

	//! 메세지 상황을 갱신 합니다.
	private void UpdateMessageStatus()
	{
		// The button is refreshed and shaken only when the message count changes, not on every
		// call.
		if (this.oldMessage != Model.userInfo.MessageCount)
		{
			this.oldMessage = Model.userInfo.MessageCount;
			// A count of zero or less hides the message button.
			if (this.oldMessage <= 0)
			{
				this.m_uiMessageButton.gameObject.SetActive (false);
			}
			else
			{
				this.m_uiMessageButton.gameObject.SetActive (true);
				this.m_uiMessageCountLabel.text = string.Format ("{0}", this.oldMessage);
			}

			// The shake runs even when the count drops to zero, while the button is hidden.
			GameSystem.coroutineProcessor.StartCoroutine (this.Coroutine_MessageButtonTween ());
		}
	}

	//! Message 버튼의 tween 효과를 보여줍니다.
	private IEnumerator Coroutine_MessageButtonTween()
	{
		// Plays the vibrate tween three times back to back. Each pass waits one tween duration
		// before restarting from the beginning.
		for (int i = 0; i < 3; ++i)
		{
			this.m_uiMessageButtonVibrateTween.ResetToBeginning();
			this.m_uiMessageButtonVibrateTween.PlayForward();
			yield return new WaitForSeconds(this.m_uiMessageButtonVibrateTween.duration);
		}
		yield return 0;
	}

	//! 버튼들 상태 갱신.
	private void UpdateButtonState()
	{
		bool Friend_Indicator_On = false;
		bool FB_Btn_On = false;
		bool FB_Btn_Cont = false;
		bool Login_Btn_On = false;
		bool H_Btn_Cont = false;
		
		// The Facebook button's visibility must be settled before RepositionButtons at the end of
		// this method reads it.
		this.UpdateFacebookButtonState();
		// A faulted login shows the login button enabled. A login in progress shows it disabled
		// next to the busy indicator. After a successful login the button is hidden.
		if (Model.userInfo.LoginState == UserInfo.Login.Faulted)
		{
			Login_Btn_On = true;
			FB_Btn_On = true;
		}
		else if (Model.userInfo.LoginState == UserInfo.Login.Progressing)
		{
			Login_Btn_On = true;
			Friend_Indicator_On = true;
		}
		else if (Model.userInfo.LoginState == UserInfo.Login.Success)
		{
			// The friend button is usable only after a successful login and while no
			// related-friends request is running.
			H_Btn_Cont = (isBusyFriend == false);
			// The referrer button appears only when referrer participation is allowed after a
			// successful login.
			if (Model.userInfo.CanEnableParticipates(UserInfo.Participate.Referrer))
				FB_Btn_Cont = true;
		}

		this.m_uiIndicatorObject.SetActive(Friend_Indicator_On);
		this.m_uiLoginButton.gameObject.SetActive(Login_Btn_On);
		this.m_uiLoginButton.isEnabled = FB_Btn_On;
		this.m_uiFriendButton.isEnabled = H_Btn_Cont;
		this.m_uiReferrerButton.gameObject.SetActive(FB_Btn_Cont);

		// Laid out last, after every visibility change above, because the stacks include only
		// active buttons.
		this.RepositionButtons();
	}

	/// <summary>
	/// 버튼들을 위치 재조정합니다.
	/// </summary>
	private void RepositionButtons()
	{
		this.RepositionLBButtons();
		this.RepositionRBButtons();
	}

	/// <summary>
	/// 좌하단 버튼들을 위치 재조정합니다.
	/// </summary>
	private void RepositionLBButtons()
	{
		List<GameObject> buttons = new List<GameObject>();
		// The list order fixes the stack order from bottom to top: the gacha button first, then
		// the daily gacha button.
		if (this.m_uiGachaButton.activeSelf == true)
			buttons.Add(this.m_uiGachaButton);
		if (this.m_uiDailyGachaButton.activeSelf == true)
			buttons.Add(this.m_uiDailyGachaButton);

		Vector3 position = this.m_uiCollectionButton.transform.localPosition;
		// The stack rises from the collection button, offset by 30 and then by 110 for each active
		// button. For example, from y = 0 the gacha button goes to 140 and the daily gacha button
		// to 250.
		position.y += 30f;
		foreach (GameObject button in buttons)
		{
			position.y += LBButtonGap;
			button.transform.localPosition = position;
		}
	}

	/// <summary>
	/// 우하단 버튼들을 위치 재조정합니다.
	/// </summary>
	private void RepositionRBButtons()
	{
		List<GameObject> buttons = new List<GameObject>();
		// The list order fixes the stack order above the friend button: login, then referrer, then
		// Facebook. Hidden buttons leave no gap.
		if (this.m_uiLoginButton.gameObject.activeSelf == true)
			buttons.Add(this.m_uiLoginButton.gameObject);
		if (this.m_uiReferrerButton.gameObject.activeSelf == true)
			buttons.Add(this.m_uiReferrerButton.gameObject);
		if (this.m_uiFacebookButton.gameObject.activeSelf == true)
			buttons.Add(this.m_uiFacebookButton.gameObject);

		Vector3 position = this.m_uiFriendButton.transform.localPosition;

		foreach (GameObject button in buttons)
		{
			// Each active button sits 140 above the one before it. For example, from y = 0 the
			// positions are 140, 280 and 420.
			position.y += RBButtonGap;
			button.transform.localPosition = position;
		}
	}

	//! 페이스북 버튼 제한 상태 갱신.
	private void UpdateFacebookButtonState()
	{
		bool FB_Btn_Cont = false;
		// In the editor or while offline the button is always hidden. Otherwise it shows until FB
		// is both logged in and linked.
		if (Application.isEditor == false && Model.userInfo.IsOnline)
		{
			if (this.fbController.IsLoggedIn == false || this.fbController.IsLinked == false)
				FB_Btn_Cont = true;
		}
		this.m_uiFacebookButton.gameObject.SetActive(FB_Btn_Cont);
	}
	#endregion
}
