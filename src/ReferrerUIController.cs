using Cloud;
using Melvezo;
using UnityEngine;
using static WaterToss.Model;

public class ReferrerUIController : SlidingPanelUIController
{
    //  Injections
    //  ==========
    
    [Melvezo.Injection]
    SystemMessageController sms;
    
    
    //  SceneInjections
    //  ===============
    
    [Melvezo.SceneInjection("UIRoot", "ReferrerUI_Panel")]
    UIPanel panel;
    
    [Melvezo.SceneInjection("UIRoot", "ReferrerUI_Panel", "Window")]
    GameObject windowGameObject;
    
    [Melvezo.SceneInjection("UIRoot", "ReferrerUI_Panel", "Background_Sprite")]
    UISprite backgroundSprite;
    
    [Melvezo.SceneInjection("UIRoot", "ReferrerUI_Panel", "Text_Input")]
    UIInput input;
    
    //  Overriden Methods
    //  =================
    public override void OnRegistered()
    {
        InitSlidingPanel("ReferrerUI", windowGameObject, backgroundSprite);
    }
    
    //  Receive Messages
    //  ================
    
    public class NoFriendCodePopup : MessageBase
    {}
    public class FriendCodeIsMePopup : MessageBase
    {}
    public class IsDontRegisterPopup : MessageBase
    {}
    public class DontNeed : MessageBase
    {}
    
    public class IsCorrectFriendCodePopup : MessageBase
    {
        public string inputText;
    }
    
    /// <summary>
    /// Clears the code field each time the layer becomes visible, so a code from an earlier visit
    /// never carries over.
    /// </summary>
    [Melvezo.Handler("ReferrerUI")]
    private void Handler_ReferrerUI_Layer_Enabled(UIELayerManager.Showed msg)
    {
        if (msg.Visible)
        {
            InitFriendCode();
            
            BeginPanelInnerTween();
        }
    }
    
    [Melvezo.Handler("ReferrerUI_Panel/AddFriend_Button")]
    private void Handler_ReferrerUI_Panel_AddFriend_Button(UIEEventDispatcher.Clicked msg)
    {        
        var inputText = input.value;
        if (string.IsNullOrEmpty(inputText))
        {
            var popup = new NoFriendCodePopup();
            Melvezo.GameSystem.Dispatch(popup);
            return;
        }
        // A player may not refer themselves; this check runs before any cloud call, so it never
        // reaches the server.
        if (inputText == userInfo.Profile.usrId)
        {
            var popup = new FriendCodeIsMePopup();
            Melvezo.GameSystem.Dispatch(popup);
            return;
        }
        
        // The code is carried only to the confirmation popup; the closed handler reads input.value
        // again, so the field must stay unchanged while the popup is open.
        var isCorrectFriendCodePopup = new IsCorrectFriendCodePopup();
        isCorrectFriendCodePopup.inputText = inputText;        
        Melvezo.GameSystem.Dispatch(isCorrectFriendCodePopup, "ReferrerUI/IsCorrectFriendCodePopup");
    }
    
    [Melvezo.Handler("ReferrerUI/IsCorrectFriendCodePopup")]
    private void Handler_ReferrerUI_Panel_IsCorrectFriendCodePopup(PopupController.ClosedPopupMessage msg)
    {
        if (msg.Accepted)
        {
            var inputText = input.value;
            // The request is asynchronous; Handler_Cloud_RegisterReferrer hides the waiting
            // indicator shown here once the response arrives.
            Cloud.RegisterReferer.CallAsync(inputText);
            sms.ShowWaitingIndicator(true, false);
        }
    }
    
    [Melvezo.Handler("ReferrerUI_Panel/No_Referrer_Button")]
    private void Handler_ReferrerUI_Panel_No_Referrer_Button(UIEEventDispatcher.Clicked msg)
    {
        var isDontRegisterPopup = new IsDontRegisterPopup();
        Melvezo.GameSystem.Dispatch(isDontRegisterPopup, "ReferrerUI/IsDontRegisterPopup");
    }
    
    [Melvezo.Handler("ReferrerUI/IsDontRegisterPopup")]
    private void Handler_PopupController_IsDontRegisterPopupPopup(PopupController.ClosedPopupMessage msg)
    {
        if (msg.Accepted)
        {
            // Declining is recorded on the player before closing, so the choice sticks even though
            // no server call is made.
            userInfo.IsPassedReferrer = true;
            BeginPanelOuterTween();
            
            var dontNeed = new DontNeed();
            GameSystem.Dispatch(dontNeed);
        }
    }
    
    [Melvezo.Handler("ReferrerUI_Panel/Cancel_Button")]
    private void Handler_ReferrerUI_Panel_Cancel_Button(UIEEventDispatcher.Clicked msg0)
    {
        BeginPanelOuterTween();
    }
    
    [Melvezo.Handler("ReferrerUI_Panel/Exit_Button")]
    private void Handler_ReferrerUI_Panel_Exit_Button(UIEEventDispatcher.Clicked msg0)
    {
        BeginPanelOuterTween();
    }
    
    [Melvezo.Handler()]
    private void Handler_Cloud_RegisterReferrer(Cloud.RegisterReferer.Response msg)
    {
        sms.ShowWaitingIndicator(false, false);
        
        // A transport failure or a negative result both count as failure; the result code is
        // passed on to the failure popup, and the panel stays open so the player can retry.
        if (msg.exception || msg.code < 0)
        {
            var failedPopup = new FailedPopup();
            failedPopup.code = msg.code;
            GameSystem.Dispatch(failedPopup);
            return;
        }
        
        BeginPanelOuterTween();
        
        var successPopup = new SuccessPopup();
        GameSystem.Dispatch(successPopup);
    }

    public class SuccessPopup : MessageBase
    {}
    public class FailedPopup : MessageBase
    {
        public int code;
    }
    
    
    //  Inner Methods
    //  =============
    
    void InitFriendCode()
    {
        input.value = string.Empty;
    }
}
