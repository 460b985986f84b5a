using UnityEngine;
using Melvezo;
using Cloud;
using WaterToss;


/// <summary>
/// Panel that deletes the account only after the user types an exact localized confirmation word.
/// </summary>
public class AccountDropUIController : SlidingPanelUIController
{
    public class QueryDropOutAccount : MessageBase { }

    public class AccountDroppedPopup : MessageBase { }

    public class AccountNotDroppedPopup : MessageBase { }

    public class WrongInputtedPopup : MessageBase { }

    [Injection] 
    SystemMessageController systemMessageController;

    [Injection] FBController fbController;
    
    [SceneInjection("UIRoot", "AccountDropUI_Panel")]
    UIPanel AccountDropUIElay;

    [SceneInjection("UIRoot", "AccountDropUI_Panel", "Window")]
    GameObject WITH_WINDOW;

    [SceneInjection("UIRoot", "AccountDropUI_Panel", "Background_Sprite")]
    UISprite SlidingPanel_Background_Sprite;

    [SceneInjection("UIRoot", "AccountDropUI_Panel", "Text_Input")]
    UIInput INT_InputLabel;

    // public methods

    public override void OnRegistered()
    {
        base.OnRegistered();
    
        // false disables closing by background tap or Escape, so the panel closes only by its
        // buttons.
        InitSlidingPanel("AccountDropUI",WITH_WINDOW,SlidingPanel_Background_Sprite,false);

    }

    [Handler("AccountDropUI")]
    void Handler_AccountDropUIController_Layer_Enabled(UIELayerManager.Showed e)
    {
        if (e.Visible == true)
        {
            BeginPanelInnerTween();
            // The input is cleared on every show so an earlier confirmation is not reused.
            INT_InputLabel.value = string.Empty;
        }
    }

    [Handler("AccountDropUI_Panel/Drop_Button")]
    void Handler_AccountDropUI_Panel_Drop_Button(UIEEventDispatcher.Clicked e)
    {
        // Comparison is exact and case-sensitive against the localized string.
        if (INT_InputLabel.value == Model.strings.Format(1710636u))
        {
            systemMessageController.ShowWaitingIndicator(true);
            Melvezo.GameSystem.Dispatch(new QueryDropOutAccount());
        }
        else
        {
            Melvezo.GameSystem.Dispatch(new WrongInputtedPopup());
        }
    }

    [Handler("AccountDropUI_Panel/Cancel_Button")]
    void Handler_AccountDropUI_Panel_Cancel_Button(UIEEventDispatcher.Clicked e)
    {
        BeginPanelOuterTween();
    }


    [Handler]
    void Handler_ParseController_AccountDeleted(DropOutAccount.Response message)
    {
        systemMessageController.ShowWaitingIndicator(false);
        
        // On failure the panel stays open so the user can retry or cancel.
        if (message.exception || message.code < 0)
        {
            Melvezo.GameSystem.Dispatch(new AccountNotDroppedPopup());
            return;
        }
        
        // Logout and local account removal happen before the popup, so closing it only needs to
        // quit.
        fbController.Logout();
        Model.storage.Delete();
        
        Melvezo.GameSystem.Dispatch(new AccountDroppedPopup(), "AccountDropUIContrller/AccountDeletedPopup", this);
        BeginPanelOuterTween();
        
    }
    
    [Handler("AccountDropUIContrller/AccountDeletedPopup")]
    void Handler_PopupController_AccountDeletedPopup(PopupController.ClosedPopupMessage message)
    {
        // The app quits once the deletion popup is closed.
        Application.Quit();
    }
}
