using UnityEngine;
using Melvezo;
using WaterToss;

/// <summary>
/// Consent panel; it closes only after both the privacy and the terms agree buttons have been
/// pressed.
/// </summary>
public class EULAController : SlidingPanelUIController
{
	[Injection]
	SceneLoadModule m_SceneLoadModule;

    [SceneInjection("UIRoot", "EULA_Panel", "Window")]
	GameObject EULA_Panel_WindowObject;
    [SceneInjection("UIRoot", "EULA_Panel", "Background_Sprite")]
	UISprite EULA_Panel_BackgroundSprite;

    [SceneInjection("UIRoot", "EULA_Panel", "PrivacyPolicyAgree_Button")]
	UIEButtonForm EULA_Panel_PrivatePolicy_Agree_Button;
    [SceneInjection("UIRoot", "EULA_Panel", "TermsPolicyAgree_Button")]
	UIEButtonForm EULA_Panel_TermsPolicy_Agree_Button;

    public class Closed : MessageBase {}

    public override void OnRegistered()
    {
        base.OnRegistered();

		InitSlidingPanel("EULA", EULA_Panel_WindowObject, EULA_Panel_BackgroundSprite, false);
        InitPrivatePolicyObjects();
		
		// Set as soon as the EULA registers so the scene load module knows this panel is in play.
		m_SceneLoadModule.LoadSuspended = true;
	}

    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();
        // Tells listeners the EULA is finished only once the closing slide completes, not when the
        // agreement is recorded.
        GameSystem.Dispatch(new Closed());
    }

    void InitPrivatePolicyObjects()
    {
        InitToggleButtons(true);
    }

    /// <summary>
    /// Here enabled true means not yet agreed; both must be false before the agreement time is stored
    /// and saved.
    /// </summary>
    void CheckAgreementState()
    {
        if (false == EULA_Panel_PrivatePolicy_Agree_Button.enabled && 
            false == EULA_Panel_TermsPolicy_Agree_Button.enabled)
        {
            MasterAudio.PlaySound("ButtonPressed");
            // The acceptance time is stored in UTC before the save request, so the saved data
            // carries it.
            Model.userInfo.EulaAcceptTime = System.DateTime.UtcNow;
            GameSystem.Dispatch(new StorageController.RequestSave());
            BeginPanelOuterTween(true);
        }
    }

    /// <summary>
    /// isOFF true marks both policies as not agreed, which registration always uses, so each launch
    /// of the panel starts unaccepted.
    /// </summary>
    void InitToggleButtons(bool isOFF = true)
    {
        if(isOFF)
        {
            EULA_Panel_PrivatePolicy_Agree_Button.enabled
                = true;
            EULA_Panel_TermsPolicy_Agree_Button.enabled
                = true;
        }
        else
        {
            EULA_Panel_PrivatePolicy_Agree_Button.enabled
                = false;
            EULA_Panel_TermsPolicy_Agree_Button.enabled
                = false;
        }
    }

    [Handler("EULA_Panel/PrivacyPolicyRead_Button")]
    void Handler_SettingUI_Panel_PrivatePolicy_Read_Button(UIEEventDispatcher.Clicked obj)
    {
        MasterAudio.PlaySound("ButtonPressed");
        Application.OpenURL(Model.strings.Format("HTTPS_PRIVATE_POLYCY_ADDRESS"));
    }

    [Handler("EULA_Panel/TermsPolicyRead_Button")]
    void Handler_SettingUI_Panel_TermsPolicy_Read_Button(UIEEventDispatcher.Clicked obj)
    {
        MasterAudio.PlaySound("ButtonPressed");
        Application.OpenURL(Model.strings.Format("HTTPS_TERMS_POLYCY_ADDRESS"));
    }

    [Handler("EULA_Panel/PrivacyPolicyAgree_Button")]
    void Handler_SettingUI_Panel_PrivatePolicy_Agree_Button(UIEEventDispatcher.Clicked obj)
    {
        MasterAudio.PlaySound("ButtonPressed");
        // Agreement is one-way; pressing again leaves it agreed and simply rechecks.
        EULA_Panel_PrivatePolicy_Agree_Button.enabled = false;
        CheckAgreementState();
    }

    [Handler("EULA_Panel/TermsPolicyAgree_Button")]
    void Handler_SettingUI_Panel_TermsPolicy_Agree_Button(UIEEventDispatcher.Clicked obj)
    {
        MasterAudio.PlaySound("ButtonPressed");
        EULA_Panel_TermsPolicy_Agree_Button.enabled = false;
        CheckAgreementState();
    }
}
