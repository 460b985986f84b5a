using UnityEngine;
using Melvezo;
using WaterToss;
using System.Text;

public class SettingUIController : SlidingPanelUIController
{
	#region 멤버

	private const string SEPARATOR = "-";
	private const float SCALE_MIN = 0.97f;
	private const float SCALE_MAX = 1f;
	private const float TWEEN_DURATION = 0.06f;
	private const float TWEEN_DELAY = 0.5f;

	[Injection]
	private FBController m_FaceBook = null;

	[Injection]
	private SystemMessageController m_SystemMessageController = null;

	[Injection]
	private LoadingController m_LoadingController = null;

	// --- UI 시작
	[SceneInjection("UIRoot", "SettingUI_Panel")]
	private UIPanel m_SettingUI_Panel = null;

	[SceneInjection("UIRoot", "SettingUI_Panel", "Window")]
	private GameObject m_Window = null;

	[SceneInjection("UIRoot", "SettingUI_Panel", "Background_Sprite")]
	private UISprite m_Background_Sprite = null;

	[SceneInjection("UIRoot", "SettingUI_Panel", "Stamp_Texture")]
	private UISprite m_Stamp_Sprite = null;

	[SceneInjection("UIRoot", "SettingUI_Panel", "Stamp_Texture")]
	private TweenScale m_Stamp_Scale = null;

	// 게임 탭
	[SceneInjection("UIRoot", "SettingUI_Panel", "Toggle1_Game")]
	private UIToggle m_Toggle1 = null;

	[SceneInjection("UIRoot", "Toggle1_Game", "BGM_Checkbox")]
	private UIToggle m_BGM_Checkbox = null;

	[SceneInjection("UIRoot", "Toggle1_Game", "Effect_Checkbox")]
	private UIToggle m_Effect_Checkbox = null;

	[SceneInjection("UIRoot", "Toggle1_Game", "Vibrate_Checkbox")]
	private UIToggle m_Vibrate_Checkbox = null;

	[SceneInjection("UIRoot", "Toggle1_Game", "Vibrate_Checkbox", "Background_Sprite")]
	private UISprite m_Vibrate_Checkbox_Sprite = null;

	[SceneInjection("UIRoot", "Toggle1_Game", "3_Vibrate", "Label")]
	private UILabel m_Vibrate_Label_Label = null;

	[SceneInjection("UIRoot", "Toggle1_Game", "PushMessage_Checkbox")]
	private UIToggle m_PushMessage_Checkbox = null;

	[SceneInjection("UIRoot", "Toggle1_Game", "Coupon_Input")]
	private UIInput m_Coupon_Input = null;

	[SceneInjection("UIRoot", "Toggle1_Game", "Coupon")]
	private GameObject m_Coupon = null;

	// SNS 탭
	[SceneInjection("UIRoot", "Toggle2_SNS", "Facebook_Label")]
	private UILabel m_Facebook_Label = null;

	[SceneInjection("UIRoot", "Toggle2_SNS", "GooglePlay_Label")]
	private UILabel m_GooglePlay_Label = null;

	[SceneInjection("UIRoot", "Toggle2_SNS", "Twitter_Label")]
	private UILabel m_Twitter_Label = null;

	// ETC 탭
	[SceneInjection("UIRoot", "Toggle3_ETC", "KR")]
	private GameObject m_KR = null;

	[SceneInjection("UIRoot", "Toggle3_ETC", "EN")]
	private GameObject m_EN = null;

	[SceneInjection("UIRoot", "Toggle3_ETC", "EN", "101_Help")]
	private Transform m_Help = null;

	[SceneInjection("UIRoot", "Toggle3_ETC", "EN", "102_GameCenter")]
	private GameObject m_GameCenter = null;

	[SceneInjection("UIRoot", "Toggle3_ETC", "EN", "199_ResetData")]
	private GameObject m_ResetData = null;

	[SceneInjection("UIRoot", "Toggle3_ETC", "AppVersion_Label")]
	private UILabel m_AppVersion_Label = null;

	[SceneInjection("UIRoot", "Toggle3_ETC", "EN", "EN_Achievements_Button")]
	private UIEButtonForm m_EN_Achievements_Button = null;

	[SceneInjection("UIRoot", "Toggle3_ETC", "EN", "EN_Leaderboards_Button")]
	private UIEButtonForm m_EN_Leaderboards_Button = null;

	// --- UI 끝

	private Vector3 m_OriginWindowPosition;

	private UIObjectsInitializer m_UIObjectsInitializer = new UIObjectsInitializer();

	private readonly Color COLOR_DEFAULT = ColorEx.FromInt(244, 242, 222);
	private readonly Color COLOR_DISABLED = ColorEx.FromInt(214, 209, 194);

	private bool m_FlagNow = false;

	#endregion

	#region 유니티 구동

	public override void Update()
	{
		base.Update();

		if (!m_UIObjectsInitializer.Initialized)
		{
			// Runs every frame until the initializer reports done, then stops touching the panel.
			m_UIObjectsInitializer.UpdatePanel(m_SettingUI_Panel.cachedGameObject);
		}
	}

	#endregion

	#region SlidingPanelUIController 상속

	public override void OnRegistered()
	{
        base.OnRegistered();

		InitSlidingPanel("SettingUI", m_Window, m_Background_Sprite, true);

		// Audio is applied from stored values at registration so mute state is correct before the
		// panel is ever opened.
		SetBGM(Model.optionInfo.bgm, true);
		SetEffect(Model.optionInfo.effect);

		if (LocaleConfig.IsKoreaServiceBuild)
		{
			SetKRButtons();
		}
		else
		{
			SetENButtons();
		}
	}

	protected override bool ClosePanel()
	{
		// Closing is refused while the account deletion screen is visible, so settings are not
		// saved or the panel dismissed underneath it.
		if (UIELayerManager.GetVisible("AccountDropUI") == true)
		{
			return false;
		}

		// Settings are written only after the base close succeeds; on a refused close nothing is
		// saved.
		if (base.ClosePanel() == false)
		{
			return false;
		}

		Model.optionInfo.bgm = m_BGM_Checkbox.value;
		Model.optionInfo.effect = m_Effect_Checkbox.value;
		// Without vibration support the checkbox is forced off by DisableVibrate, so the stored
		// vibration value is kept instead of being overwritten with false.
		if (SystemInfo.supportsVibration == true)
		{
			Model.optionInfo.vibration = m_Vibrate_Checkbox.value;
		}
		Model.optionInfo.pushMessage = m_PushMessage_Checkbox.value;
		// Save is requested once, after all four values are copied, so one save covers every
		// change made while the panel was open.
		GameSystem.Dispatch(new StorageController.RequestSave());
		return true;
	}

	#endregion

	#region 멤버
	/// <summary>
	/// 게임 시작시 UI 를 최신 상태로 다듬어 줍니다.
	/// </summary>
	protected void InitObjects()
	{		
		// 도장 숨겨주고
		m_Stamp_Sprite.cachedGameObject.SetActive(false);
		// 게임 탭 활성화
		m_Toggle1.value = true;

		InitTab1Objects();
		InitTab2Objects();
		InitTab3Objects();
	}

	private void InitTab1Objects()
	{
		// BGM 여부
		m_BGM_Checkbox.value = Model.optionInfo.bgm;

		// Effect 여부
		m_Effect_Checkbox.value = Model.optionInfo.effect;

		// Vibrate 여부
		if (SystemInfo.supportsVibration == true)
		{
			m_Vibrate_Checkbox.value = Model.optionInfo.vibration;
		}
		else
		{
			DisableVibrate();
		}

		// Push Message 여부
		m_PushMessage_Checkbox.value = Model.optionInfo.pushMessage;

		// 쿠폰 입력 필드 초기화
		m_Coupon_Input.text = string.Empty;
	}

	private void InitTab2Objects()
	{
		// 2. SNS 연동
		RefreshSNSLabels();
	}

	private void InitTab3Objects()
	{
		// 3. ETC
		// 3-2. 앱 버전 표시
		m_AppVersion_Label.text = GameSystem.config["Version"];

		// 3-4. Game Center
		if (LocaleConfig.IsNXLiveServiceBuild && LocaleConfig.IsGlobalServiceBuild)
		{
			// Both buttons take the authentication state directly, matching the GameCenterLogged
			// handler, which also sets them to true.
			bool isAuthenticated = Social.localUser.authenticated;
			m_EN_Achievements_Button.enabled = isAuthenticated;
			m_EN_Leaderboards_Button.enabled = isAuthenticated;
		}
	}

	private void SetBGM(bool value, bool mute = false)
	{
		MasterAudioGroup[] SoundGroups = MasterAudio.Instance.GetComponentsInChildren<MasterAudioGroup>();
		foreach (MasterAudioGroup SoundGroup in SoundGroups)
		{
			// Any group whose name contains "BGM" counts as music; SetEffect uses the complement,
			// so each group is driven by exactly one of the two toggles.
			if (SoundGroup.name.Contains("BGM"))
			{
				if (value == true)
					MasterAudio.UnmuteGroup(SoundGroup.name);
				else
					MasterAudio.MuteGroup(SoundGroup.name);
			}
		}
	}

	private void SetEffect(bool value)
	{
		MasterAudioGroup[] SoundGroups = MasterAudio.Instance.GetComponentsInChildren<MasterAudioGroup>();
		foreach (MasterAudioGroup SoundGroup in SoundGroups)
		{
			// Every group not matched by SetBGM is treated as an effect, including groups added
			// later without "BGM" in their name.
			if (!SoundGroup.name.Contains("BGM"))
			{
				if (value == true)
					MasterAudio.UnmuteGroup(SoundGroup.name);
				else
					MasterAudio.MuteGroup(SoundGroup.name);
			}
		}
	}

    private void RefreshSNSLabels()
    {
		string str = Model.strings.Format(2470559180, 1500);

		// A missing player and an unlinked account show the same text; the Facebook name is read
		// only when MyPlayer exists and is linked.
		if (Model.userInfo.Profile == null)
		{
			m_Facebook_Label.text = str;
		}
		else if (string.IsNullOrEmpty(Model.userInfo.Profile.facebookId))
		{
			m_Facebook_Label.text = str;
		}
		else
		{
			m_Facebook_Label.text = Model.userInfo.FacebookUserName;
		}

		// Google Play and Twitter always show the same placeholder text, whatever the link state.
		m_GooglePlay_Label.text = str;
		m_Twitter_Label.text = str;
    }

	/// <summary>
	/// 진동을 비활성화 합니다.
	/// </summary>
	private void DisableVibrate()
	{
		// The value is cleared before the collider is disabled, so the player cannot turn it back
		// on and ClosePanel skips saving it.
		m_Vibrate_Checkbox.value = false;
		m_Vibrate_Checkbox.collider.enabled = false;
		m_Vibrate_Checkbox_Sprite.color = COLOR_DEFAULT;
		m_Vibrate_Label_Label.color = COLOR_DISABLED;
	}

	private void SetKRButtons()
	{
		m_KR.SetActive(true);
		// The EN group is destroyed, not just hidden, so only one locale's buttons ever exist; the
		// EN fields are unusable afterwards in a Korean service build.
		GameObject.Destroy(m_EN);
	}

	private void SetENButtons()
	{
		m_EN.SetActive(true);
		// The KR group is destroyed here, so m_KR must not be touched after SetENButtons has run.
		GameObject.Destroy(m_KR);

		bool active = LocaleConfig.IsGlobalServiceBuild;

		// GameCenter
		bool debugMenu = GameSystem.config.GetBool("DebugMenu");

		m_GameCenter.SetActive(active);
		if (!active)
		{
			// With the Game Center row hidden, Help is moved up 100 units so no empty row is left
			// where Game Center was.
			Vector3 localPosition = m_Help.localPosition;
			localPosition.y += 100f;
			m_Help.localPosition = localPosition;
		}
		
		// The reset-data entry is shown only when the "DebugMenu" config flag is set,
		// independently of the service build checked above.
		m_ResetData.SetActive(debugMenu);
	}

	#endregion

	#region 핸들러

	[Handler("SettingUI")]
	private void Handler_SettingUI_Layer_Enabled(UIELayerManager.Showed message)
	{
		if (message.Visible == true)
		{
			// Controls are reloaded from the saved options on every show, discarding unsaved toggle
			// changes from a previous opening.
			this.InitObjects();
			this.BeginPanelInnerTween(true, true);
		}
	}

	[Handler("SettingUI_Panel/Exit_Button")]
	private void Handler_SettingUI_Panel_ExitButton(UIEEventDispatcher.Clicked message)
	{
		ClosePanel();
	}

	[Handler("SettingUI_Panel/Toggle1_Game")]
	private void Handler_SettingUI_Panel_Toggle1_Game(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("StageStartUI_End");
	}

	[Handler("SettingUI_Panel/Toggle2_SNS")]
	private void Handler_SettingUI_Panel_Toggle2_SNS(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("StageStartUI_End");
	}

	[Handler("SettingUI_Panel/Toggle3_ETC")]
	private void Handler_SettingUI_Panel_Toggle3_ETC(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("StageStartUI_End");
	}

	[Handler("SettingUI_Panel/BGM_Checkbox")]
	private void Handler_SettingUI_Panel_BGM_CheckBox(UIEEventDispatcher.StateChanged message)
	{
		this.SetBGM(message.Value, false);
	}

	[Handler("SettingUI_Panel/Effect_Checkbox")]
	private void Handler_SettingUI_Panel_Effect_CheckBox(UIEEventDispatcher.StateChanged message)
	{
		this.SetEffect(message.Value);
	}

	[Handler("SettingUI_Panel/ResetData_Button")]
	private void Handler_SettingUI_Panel_ResetDataButton(UIEEventDispatcher.Clicked message)
	{
		if (Model.userInfo.LoginState == UserInfo.Login.Success)
		{
			GameSystem.Dispatch(new AskDropOutAccountPopup(), "SettingUI_Panel/AskDropOutAccountPopup", this);
		}
		else
		{
			GameSystem.Dispatch(new PopupController.NotLoggedIn());
		}
	}

	[Handler("SettingUI_Panel/AskDropOutAccountPopup")]
	private void Handler_SettingUI_Panel_AskDropOutAccountPopup(PopupController.ClosedPopupMessage message)
	{
		if (message.Accepted == false)
			return;

		// 계정 탈퇴창을 로딩
		if (m_LoadingController.IsLoadCompleted_AccountDrop == true)
		{
			// 이미 로딩 됐으면 바로 열어주자
			UIELayerManager.SetVisible("AccountDropUI", true);
		}
		else
		{
			m_SystemMessageController.ShowWaitingIndicator(true, false);

			m_LoadingController.LoadAccountDropPanel();
		}
	}

	[Handler("UIPanel_AccountDrop", HandlerPriority.Late)]
	public void Handler_AccountDrop_LoadCompleted(SceneLoadModule.LoadCompleted message)
	{
		// The indicator shown before LoadAccountDropPanel is hidden here before the screen becomes
		// visible.
		m_SystemMessageController.ShowWaitingIndicator(false, false);

		UIELayerManager.SetVisible("AccountDropUI", true);
	}

	[Handler("AccountDeletedPopup")]
	private void Handler_PopupController_AccountDeletedPopup(PopupController.ClosedPopupMessage message)
	{
		// 계정을 삭제했으므로 게임 종료.
		Application.Quit();
	}

	[Handler]
	private void Handler_ParseController_FacebookLinkFinished(ParseController.FacebookLinkFinished message)
	{
		// 혹시 모를 상황에서 셋팅 창을 닫았을 경우는 안뽑힙니다.
		if (this.m_SettingUI_Panel.cachedGameObject.activeSelf == false)
			return;

		if (message.isServerContactSucceeded == false)
			return;

		this.RefreshSNSLabels();
	}

	[Handler("SettingUI_Panel/RegisterCoupon_Button")]
	private void Handler_SettingUI_Panel_RegisterCoupon(UIEEventDispatcher.Clicked message)
	{
		GameSystem.Dispatch(new InvalidCoupon());
	}

	[Handler]
	private void Handler_Cloud_UseCoupon(Cloud.UseCoupon.Response message)
	{

	}

	#region 설정창 약관 & SNS

	[Handler("SettingUI_Panel/Terms_Button")]
	private void Handler_SettingUI_Panel_TermsButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		Application.OpenURL(Model.strings.Format(4237212252));
	}

	[Handler("SettingUI_Panel/PrivatePolicy_Button")]
	private void Handler_SettingUI_Panel_PrivatePolicyButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		Application.OpenURL(Model.strings.Format(3134699273));
	}

	[Handler("SettingUI_Panel/Notice_Button")]
	private void Handler_SettingUI_Panel_NoticeButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		Application.OpenURL(Model.strings.Format(12004889));

		// With "DebugMenu" set, the notice button also refreshes the referral code after opening
		// the page.
		if (GameSystem.config.GetBool("DebugMenu") == true)
		{
			// 추천인 코드 갱신
			Cloud.IntroduceFriends.CallAsync();
		}
	}

	[Handler("SettingUI_Panel/FAQ_Button")]
	private void Handler_SettingUI_Panel_FAQButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		Application.OpenURL(Model.strings.Format(893560130));

		if (GameSystem.config.GetBool("DebugMenu") == true)
		{
			// 친구 많이 붙여넣기
			Cloud.Dev_AddManyFriends.CallAsync();
		}
	}

	[Handler]
	public void Handler_Dev_AddManyFriends_Respose(Cloud.Dev_AddManyFriends.Respose message)
	{
		if (!message.exception && message.code >= 0)
		{
			// 서버 값으로 갱신
			Model.userInfo.Profile.friendList = message.friends;
		}
	}

	[Handler("SettingUI_Panel/Inquiry_Button")]
	private void Handler_SettingUI_Panel_InquiryButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		StringBuilder builder = new StringBuilder();
		builder.Append("&P1=");

		// The literal "NOTREGISTED" is sent when not logged in, no player exists or the cloud id
		// is empty, so P1 is never blank.
		if (Model.userInfo.LoginState != UserInfo.Login.Success || Model.userInfo.Profile == null || string.IsNullOrEmpty(Model.userInfo.UserId))
		{
			builder.Append("NOTREGISTED");
		}
		else
		{
			builder.Append(Model.userInfo.UserId);
		}

		builder.Append("&P2=");
		builder.Append(GameSystem.config["Version"]);

		builder.Append("&P3=");
		// Spaces are replaced by underscores and text is upper-cased, e.g. "Pixel 7" becomes
		// "PIXEL_7", so the value fits a query parameter without escaping.
		builder.Append(UnityEngine.SystemInfo.deviceModel.ToUpper().Replace(" ", "_"));

		builder.Append("&P4=");
		builder.Append(UnityEngine.SystemInfo.operatingSystem.ToUpper().Replace(" ", "_"));

		// The query string starts with "&", so the localized base address is expected to already
		// contain a "?" and its first parameter.
		UnityEngine.Application.OpenURL(Model.strings.Format(4242153774) + builder.ToString());
	}

	[Handler("SettingUI_Panel/Melvezo_Button")]
	private void Handler_SettingUI_Panel_MelvezoButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		UnityEngine.Application.OpenURL("http://credits.example/ringtoss/#ringtossCredit");
	}

	[Handler("SettingUI_Panel/FanSite_Button")]
	private void Handler_SettingUI_Panel_FanSiteButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		Application.OpenURL("http://credits.example/ringtoss/#ringtossFansite");
	}

	[Handler("SettingUI_Panel/EN_Help_Button")]
	private void Handler_SettingUI_Panel_HelpButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		Application.OpenURL("http://support.example");
	}

	[Handler("SettingUI_Panel/EN_Achievements_Button")]
	private void Handler_SettingUI_Panel_EN_Achievements_Button(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		// The button only plays its sound outside a global service build; the Game Center request
		// is dispatched only in that build.
		if (LocaleConfig.IsGlobalServiceBuild)
		{
			GameSystem.Dispatch(new PressedGCAchievement());
		}
	}

	[Handler("SettingUI_Panel/EN_Leaderboards_Button")]
	private void Handler_SettingUI_Panel_EN_Leaderboards_Button(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		if (LocaleConfig.IsGlobalServiceBuild)
		{
			GameSystem.Dispatch(new PressedGCLeaderboard());
		}
	}

	#endregion

	[Handler("Audioes")]
	public void Handler_Audioes_SceneLoadModule_LoadCompleted(SceneLoadModule.LoadCompleted message)
	{

	}

	[Handler]
	private void Handler_GameCenterController_GameCenterLogged(GameCenterController.GameCenterLogged message)
	{
		m_EN_Achievements_Button.enabled = true;
		m_EN_Leaderboards_Button.enabled = true;
	}

	#endregion

	public class AskDropOutAccountPopup : MessageBase { }
	public class InvalidCoupon : MessageBase { }

	//Achievement
	public class PressedGCAchievement : MessageBase { }
	public class PressedGCLeaderboard : MessageBase { }
}
