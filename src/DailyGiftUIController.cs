using UnityEngine;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;

/// <summary>
/// Sliding panel that sells the daily gift ticket through the purchase window; it stays open while
/// that window is showing.
/// </summary>
public class DailyGiftUIController : SlidingPanelUIController
{
    [SceneInjection("UIRoot", "DailyGiftUI_Panel")]
    UIPanel DailyGiftUI_Panel;
    [SceneInjection("UIRoot", "DailyGiftUI_Panel", "Window")]
    GameObject DailyGiftUI_Panel_WindowObject;
    [SceneInjection("UIRoot", "DailyGiftUI_Panel", "Background_Sprite")]
    UISprite DailyGiftUI_Panel_BackgroundSprite;

    [SceneInjection("UIRoot", "DailyGiftUI_Panel", "DailyGift_Button")]
    UIImageButton DailyGiftUI_Panel_DailyGiftButton;
    [SceneInjection("UIRoot", "DailyGiftUI_Panel", "DailyGiftDescription_Label")]
    UILabel DailyGiftUI_Panel_DailyGiftDescriptionLabel;

    public override void OnRegistered()
    {
        base.OnRegistered();

        InitSlidingPanel("DailyGiftUI", DailyGiftUI_Panel_WindowObject, DailyGiftUI_Panel_BackgroundSprite, true);
    }

	/// <summary>
	/// Refuses to close while the purchase window is visible, so the gift panel never slides away
	/// underneath an open purchase.
	/// </summary>
	protected override bool ClosePanel()
	{
		if (UIELayerManager.GetVisible("PurchaseItemUI"))
			return false;
		return base.ClosePanel();
	}

    [Handler("DailyGiftUI_Panel/Exit_Button")]
    void Handler_DailyGiftUI_Panel_ExitButton(UIEEventDispatcher.Clicked clicked)
    {
        ClosePanel();
    }

    [Handler("DailyGiftUI_Panel/Cancel_Button")]
    void Handler_DailyGiftUI_Panel_CancelButton(UIEEventDispatcher.Clicked clicked)
    {
		ClosePanel();
	}

    [Handler("DailyGiftUI_Panel/Abort_Button")]
    void Handler_DailyGiftUI_Panel_AbortButton(UIEEventDispatcher.Clicked clicked)
    {
        // This button quits the application outright rather than closing the panel.
        Application.Quit();
    }

    [Handler("DailyGiftUI_Panel/DailyGift_Button")]
    void Handler_DailyGiftUI_Panel_DailyGiftButton(UIEEventDispatcher.Clicked clicked)
    {
        // Purchasing needs a logged-in player; otherwise a not-logged-in popup is raised and
        // nothing is bought.
        if (!Model.userInfo.IsOnline)
        {
			GameSystem.Dispatch(new PopupController.NotLoggedIn());
			return;
        }

        ShopItemInfo shopItemInfo = Model.shopInfo.Gacha01Item;
        // Stops here when the product check fails; the check is told to report the problem itself,
        // so no popup is raised here.
        if (!Model.shopInfo.CheckAvailableProduct(shopItemInfo, true))
        {
			return;
        }

		PurchaseItemUIController.RequestOpen request = new PurchaseItemUIController.RequestOpen();
        request.itemInfo = shopItemInfo;
        GameSystem.Dispatch(request);
    }

    [Handler("DailyGiftUI")]
    void Handler_DailyGiftUIController_Layer_Enabled(UIELayerManager.Showed message)
    {
        if (message.Visible)
        {
            BeginPanelInnerTween(true, true);
            // The gift button is re-enabled every time the layer shows, undoing the disable
            // applied when a gacha draw opens.
            DailyGiftUI_Panel_DailyGiftButton.isEnabled = true;
            DailyGiftUI_Panel_DailyGiftDescriptionLabel.text = Model.strings.Format("{HAVE_TICKET} : {MAX_TICKET_COUNT}", Model.userInfo.TicketCount);
        }
	}

    [Handler]
    public void Handler_DailyGiftUI_OpenGachaWindow(GachaUIController.OpenGachaWindow message)
    {
        // Disables the gift button once a gacha draw starts, so the gift cannot be claimed twice
        // while the result is shown.
        this.DailyGiftUI_Panel_DailyGiftButton.isEnabled = false;
    }
}
