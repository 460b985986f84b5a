/*
 * Queues popup requests that arrive as messages from many game controllers, then shows them one at
 * a time on a shared popup panel. Most handlers turn their message into an OpenPopupMessage (text,
 * popup type, sender) and add it to popupQueue. Each frame, Update hands the next request to
 * OpenPopup once no popup is open or tweening, outside the Title state. OpenPopup fills the
 * matching window, SetPopupType switches on that window and its buttons, and a scale-in tween
 * plays. Button, Escape, background and outside-close handlers call ClosePopup, which plays a
 * scale-out tween and sends Closing and Closed messages back to the stored sender.
 */
using Melvezo;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using WaterToss;

/// <summary>
/// Runs as a framework module: fields marked Injection and SceneInjection are filled in from
/// outside, and each Handler method is called for the message type of its parameter or for the UI
/// path or key named in its attribute.
/// </summary>
public class PopupController : Melvezo.Module
{
    /// <summary>
    /// A request for one popup. Handlers build it and Update passes it to OpenPopup. Subclasses add
    /// the data that the reward, collection guide and daily windows need.
    /// </summary>
    public class OpenPopupMessage : Melvezo.MessageBase
    {
        public string Description;
        /// <summary>
        /// Receives the Opened, Closing, Closed and Input replies for this popup. OpenPopup reads
        /// its First and Second members to route those replies, so a queued request needs a
        /// non-null Sender.
        /// </summary>
        public Melvezo.MessageBase Sender;
        public string Name;
        /// <summary>
        /// Chooses the window and buttons in SetPopupType. A request built without setting it keeps
        /// the default Ok, the first enum member, and so opens the modal window.
        /// </summary>
        public PopupController.PopupType Type;
        public OpenPopupMessage()
        {
        }
    }
    /// <summary>
    /// Like NetworkFailed and CurrenlyUnavailable, it carries no data; its handler below turns it
    /// into an AlertOk popup with one fixed localized string.
    /// </summary>
    public class NotLoggedIn : Melvezo.MessageBase
    {
        public NotLoggedIn()
        {
        }
    }
    public class NetworkFailed : Melvezo.MessageBase
    {
        public NetworkFailed()
        {
        }
    }
    public class CurrenlyUnavailable : Melvezo.MessageBase
    {
        public CurrenlyUnavailable()
        {
        }
    }
    /// <summary>
    /// Sent to the current sender when the Input window's Ok button is pressed with non-blank text.
    /// The popup is not closed by that press.
    /// </summary>
    public class InputPopupMessage : Melvezo.MessageBase
    {
        public string Text;
        public InputPopupMessage()
        {
        }
    }
    /// <summary>
    /// Sent right after a popup starts its scale-in tween, carrying the request that opened it, so
    /// the sender knows its popup is on screen.
    /// </summary>
    public class OpenedPopupMessage : Melvezo.MessageBase
    {
        public PopupController.OpenPopupMessage Message;
        public OpenedPopupMessage()
        {
        }
    }
    /// <summary>
    /// Sent as soon as the scale-out tween starts. Accepted holds the same value that the later
    /// ClosedPopupMessage carries.
    /// </summary>
    public class ClosingPopupMessage : Melvezo.MessageBase
    {
        public bool Accepted;
        public ClosingPopupMessage()
        {
        }
    }
    /// <summary>
    /// Sent when the scale-out tween has finished and the popup state has been reset, so a new
    /// popup may open on the next frame.
    /// </summary>
    public class ClosedPopupMessage : Melvezo.MessageBase
    {
        public bool Accepted;
        public ClosedPopupMessage()
        {
        }
    }
    /// <summary>
    /// Lets other code close the popup now on screen with a chosen result. With ClearQueue set,
    /// every request still waiting is dropped as well.
    /// </summary>
    public class ClosePopupFromOutside : Melvezo.MessageBase
    {
        public bool Accepted;
        public bool ClearQueue;
        public ClosePopupFromOutside()
        {
        }
    }
    /// <summary>
    /// Asks for the exit prompt. Its handler ignores it while the popup panel is already active.
    /// </summary>
    public class ExitGamePopup : Melvezo.MessageBase
    {
        public ExitGamePopup()
        {
        }
    }
    /// <summary>
    /// Request for the GetPopup window. SetRewardPopup reads IconName differently per RewardType: a
    /// sprite name for items and collections, or a costume name passed to BackgroundController for
    /// Nana rewards.
    /// </summary>
    public class RewardPopupMessage : PopupController.OpenPopupMessage
    {
        public WaterToss.GameData.RewardType RewardType;
        public int RewardId;
        public string IconName;
        public string Title;
        public string SubTitle;
        public RewardPopupMessage()
        {
        }
    }
    public class CollectionGuidePopupMessage : PopupController.OpenPopupMessage
    {
        public CollectionGuidePopupMessage()
        {
        }
    }
    /// <summary>
    /// Welcome carries every value SetDailyPopup needs, except the play-day count, which is read
    /// from the user profile.
    /// </summary>
    public class DailyRewardPopupMessage : PopupController.OpenPopupMessage
    {
        public DailyRewardController.ShowWelcomeMessage Welcome;
        public DailyRewardPopupMessage()
        {
        }
    }
    /// <summary>
    /// SetPopupType maps these to windows: Ok and YesNo use the modal window; AlertOk, AlertYesNo
    /// and AlertOkOpenCashShop use the popup window; Reward and CollectionGuide share the GetPopup
    /// window; Input, Daily and AskReviewEvent each have their own.
    /// </summary>
    public enum PopupType
    {
        Ok,
        YesNo,
        AlertOk,
        AlertYesNo,
        Input,
        Reward,
        Daily,
        CollectionGuide,
        AskReviewEvent,
        AlertOkOpenCashShop
    }
    private const float InnerTweenDuration = 0.5f;
    private const float OuterTweenDuration = 0.15f;
    private const string StampSpriteFormat = "Stamp_Immigration{0}";
    private const int StampCount = 4;
    /// <summary>
    /// Label colours for the voucher grades, applied by SetVoucherSpriteType together with the
    /// matching English text.
    /// </summary>
    private static readonly UnityEngine.Color PlatinumVoucherColor = Melvezo.ColorEx.FromInt(224, 222, 207);
    private static readonly UnityEngine.Color GoldVoucherColor = Melvezo.ColorEx.FromInt(222, 194, 100);
    private static readonly UnityEngine.Color SilverVoucherColor = Melvezo.ColorEx.FromInt(184, 183, 171);
    private const string SilverVoucherText = "SILVER VOUCHER";
    private const string GoldVoucherText = "GOLD VOUCHER";
    private const string PlatinumVoucherText = "PLATINUM VOUCHER";
    /// <summary>
    /// Alpha 100 out of 255 draws a costume translucent. SetRewardPopup uses it for NanaUnlock
    /// rewards and plain white for Nana rewards.
    /// </summary>
    private static readonly UnityEngine.Color LockedCostumeColor = Melvezo.ColorEx.FromInt(255, 255, 255, 100);
    private const float LayoutOffsetX = 120f;
    private const float LayoutOffsetY = -150f;
    private const int SpecialStageValue = 166;
    /// <summary>
    /// Supplies GetCostumeTexture and RemoveCachedCostumes, which the reward window uses to load
    /// costume art and then release it on close.
    /// </summary>
    [Injection]
    private BackgroundController backgroundController;
    /// <summary>
    /// Read in Update. While its state is Title, queued popups wait.
    /// </summary>
    [Injection]
    private ModeController modeController;
    /// <summary>
    /// The panel that holds every popup window. Handler_ExitGamePopup checks whether its GameObject
    /// is active.
    /// </summary>
    [SceneInjection("UIRoot", "Popup_Panel")]
    private UIPanel popupPanel;
    /// <summary>
    /// Each window object below is switched on or off by SetPopupType, and the active one becomes
    /// currentWindow, which is the object the tweens scale.
    /// </summary>
    [SceneInjection("UIRoot", "Popup_Panel", "Popup_Window")]
    private GameObject popupWindow;
    [SceneInjection("UIRoot", "Popup_Panel", "Input_Window")]
    private GameObject inputWindow;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window")]
    private GameObject getPopupWindow;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window")]
    private GameObject dailyWindow;
    [SceneInjection("UIRoot", "Popup_Panel", "Modal_Window")]
    private GameObject modalWindow;
    [SceneInjection("UIRoot", "Popup_Panel", "AskReviewEvent_Window")]
    private GameObject askReviewEventWindow;
    /// <summary>
    /// Text and button fields after this point are children of the windows above. OpenPopup and the
    /// Set methods write text into them, and ActivePopupObjects switches the buttons.
    /// </summary>
    [SceneInjection("UIRoot", "Popup_Panel", "Popup_Window", "Description_Label")]
    private UILabel popupDescriptionLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "Popup_Window", "Ok_Button")]
    private UIImageButton popupOkButton;
    [SceneInjection("UIRoot", "Popup_Panel", "Popup_Window", "Ok_OpenCashShop_Button")]
    private UIImageButton popupOkOpenCashShopButton;
    [SceneInjection("UIRoot", "Popup_Panel", "Popup_Window", "Yes_Button")]
    private UIImageButton popupYesButton;
    [SceneInjection("UIRoot", "Popup_Panel", "Popup_Window", "No_Button")]
    private UIImageButton popupNoButton;
    [SceneInjection("UIRoot", "Popup_Panel", "Input_Window", "Text_Input")]
    private UIInput textInput;
    [SceneInjection("UIRoot", "Popup_Panel", "Input_Window", "Input_Ok_Button")]
    private UIImageButton inputOkButton;
    [SceneInjection("UIRoot", "Popup_Panel", "Input_Window", "Description_Label")]
    private UILabel inputDescriptionLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "Modal_Window", "Description_Label")]
    private UILabel modalDescriptionLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "Modal_Window", "Ok_Button")]
    private UIImageButton modalOkButton;
    [SceneInjection("UIRoot", "Popup_Panel", "Modal_Window", "Yes_Button")]
    private UIImageButton modalYesButton;
    [SceneInjection("UIRoot", "Popup_Panel", "Modal_Window", "No_Button")]
    private UIImageButton modalNoButton;
    /// <summary>
    /// Elements of the GetPopup window. Reward and collection guide popups share it and switch
    /// these parts on or off per request.
    /// </summary>
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Item_Title")]
    private GameObject getItemTitle;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Item_Title_Korean_Label")]
    private UILabel getItemTitleKoreanLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Item_Title_English_Label")]
    private UILabel getItemTitleEnglishLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Description_Label")]
    private UILabel getDescriptionLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "CollectionGuide")]
    private GameObject collectionGuide;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Ok_Button_Label")]
    private UILabel getOkButtonLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Item_Sprite")]
    private UISprite getItemSprite;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Collection_Sprite")]
    private UISprite getCollectionSprite;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Costume_Texture")]
    private UITexture getCostumeTexture;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Stamp_Sprite")]
    private UISprite getStampSprite;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Collection_Desc")]
    private GameObject getCollectionDesc;
    [SceneInjection("UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Costume_Desc")]
    private GameObject getCostumeDesc;
    /// <summary>
    /// Elements of the Daily window, filled by SetDailyPopup and its helpers from a
    /// ShowWelcomeMessage.
    /// </summary>
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "Voucher")]
    private Transform voucher;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "DailyCombo")]
    private Transform dailyCombo;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "Description")]
    private Transform dailyDescription;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "Daily_Title_Label")]
    private UILabel dailyTitleLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "PlatinumIcon_Sprite")]
    private UISprite platinumIconSprite;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "GoldIcon_Sprite")]
    private UISprite goldIconSprite;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "SilverIcon_Sprite")]
    private UISprite silverIconSprite;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "Voucher_English_Label")]
    private UILabel voucherEnglishLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "Voucher_CurrentGrade_Label")]
    private UILabel voucherCurrentGradeLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "Voucher_NextGrade_Label")]
    private UILabel voucherNextGradeLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "Combo_Condition_Label")]
    private UILabel comboConditionLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "Combo_Reward_Label")]
    private UILabel comboRewardLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "Daily_Window", "Daily_NextVoucher_Label")]
    private UILabel dailyNextVoucherLabel;
    [SceneInjection("UIRoot", "Popup_Panel", "AskReviewEvent_Window", "Description_Label")]
    private UILabel askReviewEventDescriptionLabel;
    /// <summary>
    /// True from OpenPopup until the scale-out tween finishes. Handler_ClosePopupFromOutside clears
    /// it earlier, when the close starts.
    /// </summary>
    private bool isPopupOpen;
    /// <summary>
    /// The Sender of the popup on screen. Every reply reads it, and OnFinishPanelOuterTween sets it
    /// to null once Closed is sent.
    /// </summary>
    private MessageBase currentSender;
    /// <summary>
    /// The window that SetPopupType activated. Both tweens scale it, and the Escape and background
    /// handlers compare it to decide whether a tap or key may dismiss the popup.
    /// </summary>
    private GameObject currentWindow;
    /// <summary>
    /// Stored by ClosePopup so that the Closing message, sent when the tween starts, and the Closed
    /// message, sent when it ends, report the same result.
    /// </summary>
    private bool closeResult;
    /// <summary>
    /// True while the scale-in or scale-out tween runs. It keeps Update from opening the next popup
    /// and keeps Escape and background taps from closing the current one mid-tween.
    /// </summary>
    private bool isTweening;
    /// <summary>
    /// First in, first out. Handlers only add to it, Update alone removes from it, and
    /// Handler_ClosePopupFromOutside can clear it.
    /// </summary>
    private Queue<PopupController.OpenPopupMessage> popupQueue = new Queue<PopupController.OpenPopupMessage>();
    /// <summary>
    /// Runs every frame. Because it dequeues at most one request per frame and only when idle,
    /// requests that arrive together are shown one after another in arrival order.
    /// </summary>
    public override void Update()
    {
        ModeController.State state = (ModeController.State)this.modeController.CurrentState;
        if (state == ModeController.State.Title)
        {
            return;
        }
        else
        {
            // Opens at most one popup per frame, and only after the previous one has fully closed,
            // its closing tween included.
            if (!this.isPopupOpen && !this.isTweening && this.popupQueue.Count > 0)
            {
                this.OpenPopup(this.popupQueue.Dequeue());
            }
        }
    }
    public bool IsPopupOpen()
    {
        return this.isPopupOpen;
    }
    /// <summary>
    /// Fills the content of the chosen window first, then activates it, marks the popup open, shows
    /// the layer, starts the tween and notifies the sender. SetPopupType must run before
    /// BeginPanelInnerTween, because the tween scales the currentWindow it sets.
    /// </summary>
    protected void OpenPopup(PopupController.OpenPopupMessage message)
    {
        if (message.Type == PopupController.PopupType.Reward)
        {
            // The as cast yields null when a Reward-type request is not a RewardPopupMessage, and
            // SetRewardPopup reads its fields, so Reward requests must use that subclass. The same
            // holds for Daily requests and DailyRewardPopupMessage.
            PopupController.RewardPopupMessage rewardMessage = message as PopupController.RewardPopupMessage;
            this.SetRewardPopup(rewardMessage);
        }
        else
        {
            if (message.Type == PopupController.PopupType.CollectionGuide)
            {
                this.SetCollectionGuidePopup();
            }
            else
            {
                if (message.Type == PopupController.PopupType.Daily)
                {
                    PopupController.DailyRewardPopupMessage dailyMessage = message as PopupController.DailyRewardPopupMessage;
                    this.SetDailyPopup(dailyMessage);
                }
                else
                {
                    // Each plain text type writes into the label of the window SetPopupType will
                    // pick for it. The final else covers AlertOk, AlertYesNo and
                    // AlertOkOpenCashShop, which share the popup window.
                    if (message.Type == PopupController.PopupType.Ok || message.Type == PopupController.PopupType.YesNo)
                    {
                        this.modalDescriptionLabel.text = message.Description;
                    }
                    else
                    {
                        if (message.Type == PopupController.PopupType.AskReviewEvent)
                        {
                            this.askReviewEventDescriptionLabel.text = message.Description;
                        }
                        else
                        {
                            if (message.Type == PopupController.PopupType.Input)
                            {
                                this.inputDescriptionLabel.text = message.Description;
                            }
                            else
                            {
                                this.popupDescriptionLabel.text = message.Description;
                            }
                        }
                    }
                }
            }
        }
        // Stored before anything else reads it. The Opened message below and every later reply
        // route through this sender's First and Second.
        this.currentSender = message.Sender;
        this.SetPopupType(message.Type);
        this.isPopupOpen = true;
        // Makes the popup layer visible. OnFinishPanelOuterTween hides it again.
        UIELayerManager.SetVisible("Popup", true);
        this.BeginPanelInnerTween();
        // Sent as soon as the scale-in tween starts, not when it ends.
        GameSystem.syncMessageQueue.Enqueue(new OpenedPopupMessage
        {
            Message = message
        }, this.currentSender.First, this.currentSender.Second);
    }
    /// <summary>
    /// The guide shares the GetPopup window with rewards, so every reward element that an earlier
    /// reward popup may have left active is switched off here.
    /// </summary>
    private void SetCollectionGuidePopup()
    {
        this.collectionGuide.gameObject.SetActive(true);
        this.getItemTitle.SetActive(false);
        this.getDescriptionLabel.cachedGameObject.SetActive(false);
        this.getItemSprite.cachedGameObject.SetActive(false);
        this.getCollectionSprite.cachedGameObject.SetActive(false);
        this.getCostumeTexture.cachedGameObject.SetActive(false);
        this.getStampSprite.cachedGameObject.SetActive(false);
        this.getCollectionDesc.SetActive(false);
        this.getCostumeDesc.SetActive(false);
    }
    /// <summary>
    /// Prepares the GetPopup window for one reward: the guide is hidden, both titles are set, and
    /// exactly the icon and description parts matching RewardType are switched on before the switch
    /// fills them.
    /// </summary>
    private void SetRewardPopup(PopupController.RewardPopupMessage message)
    {
        this.collectionGuide.gameObject.SetActive(false);
        this.getItemTitle.SetActive(true);
        this.getItemTitleKoreanLabel.text = message.Title;
        this.getItemTitleEnglishLabel.text = message.SubTitle;
        // Places the English subtitle 4 units to the right of the printed Korean title. For
        // example, a title at x = -100 that prints 80 wide puts the subtitle at x = -16.
        Vector2 titleSize = this.getItemTitleKoreanLabel.printedSize;
        float x = this.getItemTitleKoreanLabel.cachedTransform.localPosition.x;
        Vector3 localPosition = this.getItemTitleEnglishLabel.cachedTransform.localPosition;
        localPosition.x = x + titleSize.x + 4f;
        this.getItemTitleEnglishLabel.cachedTransform.localPosition = localPosition;
        this.getDescriptionLabel.cachedGameObject.SetActive(true);
        this.getDescriptionLabel.text = message.Description;
        WaterToss.GameData.RewardType rewardType = message.RewardType;
        // The generic item sprite is shown for Item, NONE, Mileage and Cash. Mileage and Cash get
        // fixed icon names below.
        this.getItemSprite.cachedGameObject.SetActive(rewardType == WaterToss.GameData.RewardType.Item || rewardType == WaterToss.GameData.RewardType.NONE || rewardType == WaterToss.GameData.RewardType.Mileage || rewardType == WaterToss.GameData.RewardType.Cash);
        this.getCollectionSprite.cachedGameObject.SetActive(rewardType == WaterToss.GameData.RewardType.Collection);
        // Nana and NanaUnlock both show the costume texture and the costume description, and
        // differ only in the tint set below.
        this.getCostumeTexture.cachedGameObject.SetActive(rewardType == WaterToss.GameData.RewardType.Nana || rewardType == WaterToss.GameData.RewardType.NanaUnlock);
        this.getStampSprite.cachedGameObject.SetActive(rewardType == WaterToss.GameData.RewardType.Stamp);
        this.getCollectionDesc.SetActive(rewardType == WaterToss.GameData.RewardType.Collection);
        this.getCostumeDesc.SetActive(rewardType == WaterToss.GameData.RewardType.Nana || rewardType == WaterToss.GameData.RewardType.NanaUnlock);
        // RewardType NONE turns on the item sprite but sets no name in this switch, so that sprite
        // keeps whatever name it last had.
        switch (rewardType)
        {
            case WaterToss.GameData.RewardType.Item:
                this.getItemSprite.spriteName = message.IconName;
                break;
            case WaterToss.GameData.RewardType.Collection:
                this.getCollectionSprite.spriteName = message.IconName;
                // Fills the collection description object from the reward id, using the Souvenir
                // collection type.
                CollectionInfoUIController.FillCollectionDesc(CollectionInfoUIController.CollectionType.Souvenir, message.RewardId, this.getCollectionDesc);
                break;
            case WaterToss.GameData.RewardType.Nana:
            case WaterToss.GameData.RewardType.NanaUnlock:
            {
                // Loaded under the "PopupUI" key. OnFinishPanelOuterTween releases the same key
                // and clears mainTexture when this window closes.
                Texture costumeTexture = this.backgroundController.GetCostumeTexture(message.IconName, "PopupUI");
                // A Unity object tests false when it is null or destroyed. Then the texture is
                // hidden, but the costume description below is still filled.
                if (!costumeTexture)
                {
                    this.getCostumeTexture.cachedGameObject.SetActive(false);
                }
                else
                {
                    this.getCostumeTexture.mainTexture = costumeTexture;
                }
                CollectionInfoUIController.FillCollectionDesc(CollectionInfoUIController.CollectionType.Costume, message.RewardId, this.getCostumeDesc);
                if (rewardType == WaterToss.GameData.RewardType.Nana)
                {
                    this.getCostumeTexture.color = UnityEngine.Color.white;
                }
                else
                {
                    this.getCostumeTexture.color = PopupController.LockedCostumeColor;
                }
                break;
            }
            case WaterToss.GameData.RewardType.Mileage:
                this.getItemSprite.spriteName = "ItemIcon_Mileage";
                break;
            case WaterToss.GameData.RewardType.Cash:
                this.getItemSprite.spriteName = "gem1";
                break;
            case WaterToss.GameData.RewardType.Stamp:
                // Stamp rewards take no IconName; a random stamp sprite is picked instead.
                this.SetRandomStamp();
                break;
        }
    }
    /// <summary>
    /// Fills the Daily window. The title uses the profile's accPlayDay, and the rest comes from
    /// Welcome, which must not be null.
    /// </summary>
    private void SetDailyPopup(PopupController.DailyRewardPopupMessage message)
    {
        this.SetDailyTitleLabel(WaterToss.Model.userInfo.Profile.accPlayDay);
        this.SetDailyComboReward(message.Welcome);
        this.SetVoucherGrade(message.Welcome);
        this.SetNextVoucherLabel(message.Welcome);
    }
    /// <summary>
    /// All three grade icons are hidden first, so at most the one matching the acquired voucher
    /// shows. A null AcquiredVoucherReward, or a reward type other than the three voucher grades,
    /// leaves every icon hidden and the current-grade label empty.
    /// </summary>
    private void SetVoucherGrade(DailyRewardController.ShowWelcomeMessage welcome)
    {
        this.platinumIconSprite.cachedGameObject.SetActive(false);
        this.goldIconSprite.cachedGameObject.SetActive(false);
        this.silverIconSprite.cachedGameObject.SetActive(false);
        if (welcome.AcquiredVoucherReward != null)
        {
            WaterToss.GameData.DailyRewardType voucherType = welcome.AcquiredVoucherReward.rewardType;
            // The default branch with its if-chain behaves like a three-way switch over Platinum,
            // Gold and Silver. Any other DailyRewardType changes nothing.
            switch (voucherType)
            {
                case WaterToss.GameData.DailyRewardType.AccPlayDay_PlatinumVoucher:
                    this.platinumIconSprite.cachedGameObject.SetActive(true);
                    break;
                default:
                    if (voucherType == WaterToss.GameData.DailyRewardType.AccPlayDay_GoldVoucher)
                    {
                        this.goldIconSprite.cachedGameObject.SetActive(true);
                    }
                    else
                    {
                        if (voucherType == WaterToss.GameData.DailyRewardType.AccPlayDay_SilverVoucher)
                        {
                            this.silverIconSprite.cachedGameObject.SetActive(true);
                        }
                    }
                    break;
            }
        }
        // Two sets of grade strings exist, one for ToNextComboCount not zero and one for zero. The
        // voucher type picks the string within the set.
        string currentGradeText = string.Empty;
        if (welcome.AcquiredVoucherReward != null)
        {
            if (welcome.ToNextComboCount != 0)
            {
                WaterToss.GameData.DailyRewardType voucherType = welcome.AcquiredVoucherReward.rewardType;
                switch (voucherType)
                {
                    case WaterToss.GameData.DailyRewardType.AccPlayDay_PlatinumVoucher:
                        currentGradeText = WaterToss.Model.strings.Format(1113254523u, new object[0]);
                        break;
                    default:
                        if (voucherType == WaterToss.GameData.DailyRewardType.AccPlayDay_GoldVoucher)
                        {
                            currentGradeText = WaterToss.Model.strings.Format(1601678580u, new object[0]);
                        }
                        else
                        {
                            if (voucherType == WaterToss.GameData.DailyRewardType.AccPlayDay_SilverVoucher)
                            {
                                currentGradeText = WaterToss.Model.strings.Format(66526889u, new object[0]);
                            }
                        }
                        break;
                }
            }
            else
            {
                WaterToss.GameData.DailyRewardType voucherType = welcome.AcquiredVoucherReward.rewardType;
                switch (voucherType)
                {
                    case WaterToss.GameData.DailyRewardType.AccPlayDay_PlatinumVoucher:
                        currentGradeText = WaterToss.Model.strings.Format(4150240417u, new object[0]);
                        break;
                    default:
                        if (voucherType == WaterToss.GameData.DailyRewardType.AccPlayDay_GoldVoucher)
                        {
                            currentGradeText = WaterToss.Model.strings.Format(1041029225u, new object[0]);
                        }
                        else
                        {
                            if (voucherType == WaterToss.GameData.DailyRewardType.AccPlayDay_SilverVoucher)
                            {
                                currentGradeText = WaterToss.Model.strings.Format(985718000u, new object[0]);
                            }
                        }
                        break;
                }
            }
        }
        this.voucherCurrentGradeLabel.text = currentGradeText;
        string nextGradeText = string.Empty;
        // The next-grade label gets one of three values. If ToNextComboCount is zero, it gets a
        // fixed string. If it is not zero and a NextVoucherReward exists, it gets a string
        // formatted with ToNextRequireExp. Otherwise it is empty.
        if (welcome.ToNextComboCount != 0)
        {
            if (welcome.NextVoucherReward != null)
            {
                nextGradeText = WaterToss.Model.strings.Format(2512807633u, new object[]
                {
                    welcome.ToNextRequireExp
                });
            }
        }
        else
        {
            nextGradeText = WaterToss.Model.strings.Format(2513790443u, new object[0]);
        }
        this.voucherNextGradeLabel.text = nextGradeText;
    }
    /// <summary>
    /// The condition label always shows ComboCount. The reward label shows the next combo reward's
    /// mileage and is hidden when there is no next combo reward.
    /// </summary>
    private void SetDailyComboReward(DailyRewardController.ShowWelcomeMessage welcome)
    {
        this.comboConditionLabel.text = WaterToss.Model.strings.Format(2078258812u, new object[]
        {
            welcome.ComboCount
        });
        if (welcome.NextComboReward != null)
        {
            this.comboRewardLabel.text = WaterToss.Model.strings.Format(2541885136u, new object[]
            {
                welcome.NextComboReward.mileage
            });
            this.comboRewardLabel.cachedGameObject.SetActive(true);
        }
        else
        {
            this.comboRewardLabel.cachedGameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Shows only the icon whose grade equals type, then sets the English label's text and colour
    /// to match. For a type that is none of the three grades, every icon is hidden and the label
    /// keeps its previous text and colour.
    /// </summary>
    private void SetVoucherSpriteType(WaterToss.GameData.DailyRewardType type)
    {
        this.platinumIconSprite.cachedGameObject.SetActive(type == WaterToss.GameData.DailyRewardType.AccPlayDay_PlatinumVoucher);
        this.goldIconSprite.cachedGameObject.SetActive(type == WaterToss.GameData.DailyRewardType.AccPlayDay_GoldVoucher);
        this.silverIconSprite.cachedGameObject.SetActive(type == WaterToss.GameData.DailyRewardType.AccPlayDay_SilverVoucher);
        if (type == WaterToss.GameData.DailyRewardType.AccPlayDay_PlatinumVoucher)
        {
            this.voucherEnglishLabel.text = "PLATINUM VOUCHER";
            this.voucherEnglishLabel.color = PopupController.PlatinumVoucherColor;
        }
        if (type == WaterToss.GameData.DailyRewardType.AccPlayDay_GoldVoucher)
        {
            this.voucherEnglishLabel.text = "GOLD VOUCHER";
            this.voucherEnglishLabel.color = PopupController.GoldVoucherColor;
        }
        if (type == WaterToss.GameData.DailyRewardType.AccPlayDay_SilverVoucher)
        {
            this.voucherEnglishLabel.text = "SILVER VOUCHER";
            this.voucherEnglishLabel.color = PopupController.SilverVoucherColor;
        }
    }
    /// <summary>
    /// Writes one daily reward's text into label. An Item becomes "name +count", where count comes
    /// from the DailyReward field matching the item id. For an item named X with item_vortex 2, the
    /// result is "X +2". An id that exists but matches none of the four items gives "X +0", and an
    /// unknown id gives "Unknown".
    /// </summary>
    private void SetDailyRewardLabelAndSprites(WaterToss.GameData.DailyReward dailyReward, WaterToss.GameData.RewardType type, int id, UILabel label)
    {
        WaterToss.GameData.RewardType rewardType = type;
        switch (rewardType)
        {
            case WaterToss.GameData.RewardType.Item:
            {
                WaterToss.GameData.Item item;
                if (WaterToss.Model.gameData.dictItem.TryGetValue(id, out item))
                {
                    int count = 0;
                    if (id == WaterToss.Model.gameData.itemMagnet.id)
                    {
                        count = dailyReward.item_magnet;
                    }
                    else
                    {
                        if (id == WaterToss.Model.gameData.itemVortex.id)
                        {
                            count = dailyReward.item_vortex;
                        }
                        else
                        {
                            if (id == WaterToss.Model.gameData.itemTime.id)
                            {
                                count = dailyReward.item_clock;
                            }
                            else
                            {
                                if (id == WaterToss.Model.gameData.itemStarBonus.id)
                                {
                                    count = dailyReward.item_star2X;
                                }
                            }
                        }
                    }
                    label.text = string.Format("{0} +{1}", item.name, count);
                }
                else
                {
                    label.text = "Unknown";
                }
                break;
            }
            // Collections and Nana entries that are missing from the game data, and reward types
            // with no case, leave label unchanged.
            case WaterToss.GameData.RewardType.Collection:
            {
                WaterToss.GameData.Collection collection;
                if (WaterToss.Model.gameData.dictCollection.TryGetValue(id, out collection))
                {
                    label.text = string.Format("{0}", collection.name);
                }
                break;
            }
            case WaterToss.GameData.RewardType.Nana:
            case WaterToss.GameData.RewardType.NanaUnlock:
            {
                WaterToss.GameData.Nana nana;
                if (WaterToss.Model.gameData.dictPlant.TryGetValue(id, out nana))
                {
                    label.text = nana.name;
                }
                break;
            }
            case WaterToss.GameData.RewardType.Mileage:
                // Mileage uses the same format string as the combo reward label in
                // SetDailyComboReward.
                label.text = WaterToss.Model.strings.Format(2541885136u, new object[]
                {
                    dailyReward.mileage
                });
                break;
        }
    }
    private void SetDailyTitleLabel(int day)
    {
        this.dailyTitleLabel.text = WaterToss.Model.strings.Format(3170721405u, new object[]
        {
            day
        });
    }
    /// <summary>
    /// A non-zero ToNextComboCount is shown as a count. Otherwise the acquired voucher's days are
    /// shown, or an empty label if there is none.
    /// </summary>
    private void SetNextVoucherLabel(DailyRewardController.ShowWelcomeMessage welcome)
    {
        if (welcome.ToNextComboCount != 0)
        {
            this.dailyNextVoucherLabel.text = WaterToss.Model.strings.Format(501997542u, new object[]
            {
                welcome.ToNextComboCount
            });
        }
        else
        {
            if (welcome.AcquiredVoucherReward != null)
            {
                this.dailyNextVoucherLabel.text = WaterToss.Model.strings.Format(1180259482u, new object[]
                {
                    welcome.AcquiredVoucherReward.days
                });
            }
            else
            {
                this.dailyNextVoucherLabel.text = string.Empty;
            }
        }
    }
    /// <summary>
    /// The popup stays marked open here. Only the tween's finish callback clears isPopupOpen, so
    /// Update cannot open the next popup until the close animation ends.
    /// </summary>
    protected void ClosePopup(bool accepted)
    {
        this.closeResult = accepted;
        this.BeginPanelOuterTween();
    }
    /// <summary>
    /// Plays the notice sound, turns on the InputBlock layer for the length of the animation, and
    /// scales currentWindow in over 0.5 seconds.
    /// </summary>
    private void BeginPanelInnerTween()
    {
        MasterAudio.PlaySound("Notice", 1f, null, 0f, null);
        UIELayerManager.SetVisible("InputBlock", true);
        TweenScale tweenScale = TweenMaker.PopInner(this.currentWindow, 0.5f);
        // The final true adds the callback as one-shot in NGUI's EventDelegate, so it fires once
        // for this tween and is then removed.
        EventDelegate.Add(tweenScale.onFinished, new EventDelegate.Callback(this.OnFinishPanelInnerTween), true);
        this.isTweening = true;
    }
    private void OnFinishPanelInnerTween()
    {
        UIELayerManager.SetVisible("InputBlock", false);
        this.isTweening = false;
    }
    /// <summary>
    /// Closing is sent when the 0.15-second scale-out starts, so the sender hears about the result
    /// before the window has vanished. InputBlock stays up until the finish callback.
    /// </summary>
    private void BeginPanelOuterTween()
    {
        UIELayerManager.SetVisible("InputBlock", true);
        TweenScale tweenScale = TweenMaker.PopOuter(this.currentWindow, 0.15f);
        EventDelegate.Add(tweenScale.onFinished, new EventDelegate.Callback(this.OnFinishPanelOuterTween), true);
        PopupController.ClosingPopupMessage closingMessage = new PopupController.ClosingPopupMessage
        {
            Accepted = this.closeResult
        };
        GameSystem.syncMessageQueue.Enqueue(closingMessage, this.currentSender.First, this.currentSender.Second);
        this.isTweening = true;
    }
    /// <summary>
    /// Ends a close. It hides the blocker and the popup layer, sends Closed, and resets the shared
    /// state. After that, the next Update may dequeue another request.
    /// </summary>
    private void OnFinishPanelOuterTween()
    {
        UIELayerManager.SetVisible("InputBlock", false);
        UIELayerManager.SetVisible("Popup", false);
        // Only the GetPopup window can hold a costume texture from SetRewardPopup, so only then is
        // the texture cleared and the "PopupUI" costume cache released.
        if (this.currentWindow == this.getPopupWindow)
        {
            this.getCostumeTexture.mainTexture = null;
            this.backgroundController.RemoveCachedCostumes("PopupUI");
        }
        PopupController.ClosedPopupMessage closedMessage = new PopupController.ClosedPopupMessage
        {
            Accepted = this.closeResult
        };
        GameSystem.syncMessageQueue.Enqueue(closedMessage, this.currentSender.First, this.currentSender.Second);
        // Cleared only after Closed has been routed through it. Any reply that needs the sender
        // after this point finds null.
        this.currentSender = null;
        this.isPopupOpen = false;
        this.isTweening = false;
    }
    /// <summary>
    /// For each defined type, exactly one window is set active and becomes currentWindow.
    /// ActivePopupObjects then shows the buttons for that type.
    /// </summary>
    private void SetPopupType(PopupController.PopupType type)
    {
        this.inputWindow.SetActive(type == PopupController.PopupType.Input);
        this.getPopupWindow.SetActive(type == PopupController.PopupType.Reward || type == PopupController.PopupType.CollectionGuide);
        this.popupWindow.SetActive(type == PopupController.PopupType.AlertOk || type == PopupController.PopupType.AlertYesNo || type == PopupController.PopupType.AlertOkOpenCashShop);
        this.dailyWindow.SetActive(type == PopupController.PopupType.Daily);
        this.modalWindow.SetActive(type == PopupController.PopupType.Ok || type == PopupController.PopupType.YesNo);
        this.askReviewEventWindow.SetActive(type == PopupController.PopupType.AskReviewEvent);
        switch (type)
        {
            case PopupController.PopupType.Ok:
                this.currentWindow = this.modalWindow;
                break;
            case PopupController.PopupType.YesNo:
                this.currentWindow = this.modalWindow;
                break;
            case PopupController.PopupType.AlertOk:
                this.currentWindow = this.popupWindow;
                break;
            case PopupController.PopupType.AlertYesNo:
                this.currentWindow = this.popupWindow;
                break;
            case PopupController.PopupType.Input:
                this.currentWindow = this.inputWindow;
                break;
            case PopupController.PopupType.Reward:
                this.currentWindow = this.getPopupWindow;
                break;
            case PopupController.PopupType.AskReviewEvent:
                this.currentWindow = this.askReviewEventWindow;
                break;
            case PopupController.PopupType.CollectionGuide:
                this.currentWindow = this.getPopupWindow;
                break;
            case PopupController.PopupType.AlertOkOpenCashShop:
                this.currentWindow = this.popupWindow;
                break;
            case PopupController.PopupType.Daily:
                this.currentWindow = this.dailyWindow;
                break;
            // Reached only for values outside the enum. The popup window becomes currentWindow,
            // although no SetActive call above turns it on for such a value.
            default:
                this.currentWindow = this.popupWindow;
                break;
        }
        this.ActivePopupObjects(type);
    }
    /// <summary>
    /// Only the Ok, Yes, No and OpenCashShop buttons of the popup and modal windows are switched
    /// here. The Input, GetPopup, Daily and AskReviewEvent windows keep their own buttons as they
    /// are.
    /// </summary>
    private void ActivePopupObjects(PopupController.PopupType type)
    {
        this.popupOkButton.gameObject.SetActive(type == PopupController.PopupType.AlertOk);
        this.popupOkOpenCashShopButton.gameObject.SetActive(type == PopupController.PopupType.AlertOkOpenCashShop);
        this.popupYesButton.gameObject.SetActive(type == PopupController.PopupType.AlertYesNo);
        this.popupNoButton.gameObject.SetActive(type == PopupController.PopupType.AlertYesNo);
        this.modalOkButton.gameObject.SetActive(type == PopupController.PopupType.Ok);
        this.modalYesButton.gameObject.SetActive(type == PopupController.PopupType.YesNo);
        this.modalNoButton.gameObject.SetActive(type == PopupController.PopupType.YesNo);
    }
    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so it returns 0 to 3, and +1 gives
    /// 1 to 4. A roll of 2 gives "Stamp_Immigration3". The sprite then goes to RandomStampMaker,
    /// and MakePixelPerfect resizes it to the chosen sprite's native size.
    /// </summary>
    private void SetRandomStamp()
    {
        this.getStampSprite.spriteName = string.Format("Stamp_Immigration{0}", UnityEngine.Random.Range(0, 4) + 1);
        RandomStampMaker.Instance.ApplyRandomStamp(this.getStampSprite);
        this.getStampSprite.MakePixelPerfect();
    }
    /// <summary>
    /// Shared by most handlers. It only enqueues the request, so the popup appears on a later
    /// Update once any earlier popup has fully closed.
    /// </summary>
    private void EnqueueDefaultPopup(PopupController.PopupType type, string description, MessageBase sender)
    {
        PopupController.OpenPopupMessage item = new PopupController.OpenPopupMessage
        {
            Description = description,
            Type = type,
            Sender = sender
        };
        this.popupQueue.Enqueue(item);
    }
    [Handler]
    private void Handler_PopupController_Layer_Enabled(UIELayerManager.Showed showed)
    {
    }
    /// <summary>
    /// The accept buttons play ButtonPressed and close with true. The No and Exit buttons play
    /// Popup_Closed and close with false.
    /// </summary>
    [Handler("Popup_Panel/Ok_Button")]
    private void Handler_OkButton(UIEEventDispatcher.Clicked clicked)
    {
        MasterAudio.PlaySound("ButtonPressed", 1f, null, 0f, null);
        this.ClosePopup(true);
    }
    [Handler("Popup_Panel/Ok_OpenCashShop_Button")]
    private void Handler_OkOpenCashShopButton(UIEEventDispatcher.Clicked clicked)
    {
        MasterAudio.PlaySound("ButtonPressed", 1f, null, 0f, null);
        this.ClosePopup(true);
    }
    /// <summary>
    /// Submits the typed text without closing the popup. Empty input is ignored. Input made only of
    /// spaces, such as "   ", is length 0 after removing spaces, so the field is cleared. Only the
    /// space character is stripped, and any other text is sent unchanged to the current sender.
    /// </summary>
    [Handler("Popup_Panel/Input_Ok_Button")]
    private void Handler_InputOkButton(UIEEventDispatcher.Clicked clicked)
    {
        string inputText = this.textInput.value;
        if (string.IsNullOrEmpty(inputText))
        {
            return;
        }
        if (inputText.Replace(" ", string.Empty).Length == 0)
        {
            this.textInput.value = string.Empty;
            return;
        }
        PopupController.InputPopupMessage inputMessage = new PopupController.InputPopupMessage
        {
            Text = inputText
        };
        MasterAudio.PlaySound("ButtonPressed", 1f, null, 0f, null);
        GameSystem.syncMessageQueue.Enqueue(inputMessage, this.currentSender.First, this.currentSender.Second);
    }
    [Handler("Popup_Panel/Yes_Button")]
    private void Handler_YesButton(UIEEventDispatcher.Clicked clicked)
    {
        MasterAudio.PlaySound("ButtonPressed", 1f, null, 0f, null);
        this.ClosePopup(true);
    }
    [Handler("Popup_Panel/No_Button")]
    private void Handler_NoButton(UIEEventDispatcher.Clicked clicked)
    {
        MasterAudio.PlaySound("Popup_Closed", 1f, null, 0f, null);
        this.ClosePopup(false);
    }
    [Handler("Popup_Panel/Exit_Button")]
    private void Handler_ExitButton(UIEEventDispatcher.Clicked clicked)
    {
        MasterAudio.PlaySound("Popup_Closed", 1f, null, 0f, null);
        this.ClosePopup(false);
    }
    [Handler("Popup_Panel/Get_Ok_Button")]
    private void Handler_GetOkButton(UIEEventDispatcher.Clicked clicked)
    {
        MasterAudio.PlaySound("ButtonPressed", 1f, null, 0f, null);
        this.ClosePopup(true);
    }
    [Handler("Popup_Panel/Get_Exit_Button")]
    private void Handler_GetExitButton(UIEEventDispatcher.Clicked clicked)
    {
        MasterAudio.PlaySound("Popup_Closed", 1f, null, 0f, null);
        this.ClosePopup(false);
    }
    [Handler("Popup_Panel/Daily_Exit_Button")]
    private void Handler_DailyExitButton(UIEEventDispatcher.Clicked clicked)
    {
        MasterAudio.PlaySound("Popup_Closed", 1f, null, 0f, null);
        this.ClosePopup(false);
    }
    /// <summary>
    /// Plays the same Popup_Closed sound as the exit button but closes with true.
    /// </summary>
    [Handler("Popup_Panel/Daily_Ok_Button")]
    private void Handler_DailyOkButton(UIEEventDispatcher.Clicked clicked)
    {
        MasterAudio.PlaySound("Popup_Closed", 1f, null, 0f, null);
        this.ClosePopup(true);
    }
    /// <summary>
    /// Returns true whenever any popup is open, even when it does not close it, and false when none
    /// is open. Only the Input, GetPopup and Daily windows close on Escape, with a false result.
    /// Modal, alert and review windows need a button, and nothing closes mid-tween.
    /// </summary>
    [Handler(KeyCode.Escape, HandlerPriority.Early)]
    public bool Handler_KeyPressed_Down_Escape(InputModule.KeyDowned keyDowned)
    {
        if (this.IsPopupOpen())
        {
            if (!this.isTweening)
            {
                if (this.currentWindow == this.inputWindow || this.currentWindow == this.getPopupWindow || this.currentWindow == this.dailyWindow)
                {
                    this.ClosePopup(false);
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Same dismiss rule as Escape: a tap on the background closes only the Input, GetPopup and
    /// Daily windows, and only when no tween is running.
    /// </summary>
    [Handler("Popup/Background_Input")]
    public void Handler_Background_Input(UIEEventDispatcher.Clicked clicked)
    {
        if (this.IsPopupOpen() && !this.isTweening)
        {
            if (this.currentWindow == this.inputWindow || this.currentWindow == this.getPopupWindow || this.currentWindow == this.dailyWindow)
            {
                this.ClosePopup(false);
            }
        }
    }
    /// <summary>
    /// Ignored when no popup is open. isPopupOpen is cleared before the close tween starts, so a
    /// second request, Escape or background tap during the tween does nothing. Update still waits
    /// for isTweening. With ClearQueue, the queue is emptied after the close has begun, and the
    /// current popup still sends its Closing and Closed messages.
    /// </summary>
    [Handler]
    private void Handler_ClosePopupFromOutside(PopupController.ClosePopupFromOutside message)
    {
        if (!this.isPopupOpen)
        {
            return;
        }
        else
        {
            this.isPopupOpen = false;
            this.ClosePopup(message.Accepted);
            if (message.ClearQueue)
            {
                this.popupQueue.Clear();
            }
            return;
        }
    }
    /// <summary>
    /// From here on, most handlers pick a localized string from Model.strings by key, optionally
    /// formatted with message data, and enqueue it with the incoming message as Sender, so that the
    /// replies return to the controller that asked.
    /// </summary>
    [Handler]
    private void Handler_NotLoggedIn(PopupController.NotLoggedIn message)
    {
        string text = WaterToss.Model.strings.Format(3250219575u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_Network_Failed(PopupController.NetworkFailed message)
    {
        string text = WaterToss.Model.strings.Format(695984240u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_Currently_Unavailable(PopupController.CurrenlyUnavailable message)
    {
        string text = WaterToss.Model.strings.Format(726927545u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// An Input popup: text submitted from it goes back to this SetMyNamePopup message's sender as
    /// an InputPopupMessage.
    /// </summary>
    [Handler]
    private void Handler_SendTicketUIController_SetMyNamePopup(SendTicketUIController.SetMyNamePopup message)
    {
        string text = WaterToss.Model.strings.Format(2004142850u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.Input, text, message);
    }
    [Handler]
    private void Handler_MapHudController(MapHudController.NickNameReminder message)
    {
        string text = WaterToss.Model.strings.Format(3802353709u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.Ok, text, message);
    }
    /// <summary>
    /// Shows the text carried in the message itself rather than a localized key.
    /// </summary>
    [Handler]
    private void Handler_MapUIController_DisabledStageClied(MapUIController.DisabledStageClicked message)
    {
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, message.text, message);
    }
    [Handler]
    private void Handler_FriendUIController_IsNullInputMyNamePopup(FriendUIController.IsNullInputMyNamePopup message)
    {
        string text = WaterToss.Model.strings.Format(2648099520u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_FriendUIController_NoFriendNamePopup(FriendUIController.NoFriendNamePopup message)
    {
        string text = WaterToss.Model.strings.Format(714310291u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// FriendCode from the message is inserted into the localized text.
    /// </summary>
    [Handler]
    private void Handler_FriendUIController_IsExistMyFriendPopup(FriendUIController.IsExistMyFriendPopup message)
    {
        string text = WaterToss.Model.strings.Format(1221642093u, new object[]
        {
            message.FriendCode
        });
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_FriendUIController_NoTicketCountPopup(FriendUIController.IsFriendNameIsMePopup message)
    {
        string text = WaterToss.Model.strings.Format(1405782306u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_TicketUIController_NoTicketCountPopup(MailUIController.NoMessagePopup message)
    {
        string text = WaterToss.Model.strings.Format(1742773814u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// A yes/no alert whose text includes checkCount. The answer reaches the sender through the
    /// Closing and Closed messages.
    /// </summary>
    [Handler]
    private void Handler_TicketUIController_IsTakeMessagesPopup(MailUIController.IsTakeMessagesPopup message)
    {
        string text = WaterToss.Model.strings.Format(1433530136u, new object[]
        {
            message.checkCount
        });
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertYesNo, text, message);
    }
    /// <summary>
    /// Reuses the same text key as NetworkFailed.
    /// </summary>
    [Handler]
    private void Handler_MailUIController_UseMessageNetworkError(MailUIController.UseMessageNetworkError message)
    {
        string text = WaterToss.Model.strings.Format(695984240u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// leftTime from the message is inserted into the text.
    /// </summary>
    [Handler]
    private void Handler_FriendUIController_IsNotValidGiveTime(SendTicketUIController.IsNotValidGiveTimePopup message)
    {
        string text = WaterToss.Model.strings.Format(2599444562u, new object[]
        {
            message.leftTime
        });
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// No popup is queued when the item id is not in the shop list. Otherwise the item's Name goes
    /// into a yes/no question.
    /// </summary>
    [Handler]
    private void Handler_PurchaseItemUIController_PurchaseItem(PurchaseItemUIController.IsPurchaseItemPopup message)
    {
        if (!WaterToss.Model.shopInfo.items.ContainsKey(message.itemId))
        {
            return;
        }
        else
        {
            string dnm = WaterToss.Model.shopInfo.items[message.itemId].Name;
            string text = WaterToss.Model.strings.Format(3338090930u, new object[]
            {
                dnm
            });
            this.EnqueueDefaultPopup(PopupController.PopupType.AlertYesNo, text, message);
            return;
        }
    }
    /// <summary>
    /// Success and DuplicateReceipt give a modal Ok popup, and every other code gives AlertOk. The
    /// item name is looked up before the switch for every code. The purchase sound depends on
    /// message.success, not on the code.
    /// </summary>
    [Handler]
    private void Handler_PurchaseItemUIController_FinishPurchaseItem(PurchaseItemUIController.FinishPurchaseCashPopup message)
    {
        string format = string.Empty;
        PopupController.PopupType popupType = PopupController.PopupType.AlertOk;
        string dnm = WaterToss.Model.shopInfo.items[message.itemIdentifier].Name;
        switch (message.failedCode)
        {
            case WaterToss.Protocol.PurchaseCode.Success:
                format = WaterToss.Model.strings.Format(1163528349u, new object[]
                {
                    dnm
                });
                popupType = PopupController.PopupType.Ok;
                break;
            case WaterToss.Protocol.PurchaseCode.DuplicateReceipt:
                format = WaterToss.Model.strings.Format(2855073042u, new object[0]);
                popupType = PopupController.PopupType.Ok;
                break;
            case WaterToss.Protocol.PurchaseCode.PurchaseError:
                format = WaterToss.Model.strings.Format(1404971595u, new object[]
                {
                    dnm
                });
                break;
            default:
                format = WaterToss.Model.strings.Format(708414979u, new object[]
                {
                    dnm
                });
                popupType = PopupController.PopupType.AlertOk;
                break;
        }
        this.EnqueueDefaultPopup(popupType, format, message);
        if (message.success)
        {
            MasterAudio.PlaySound("Purchase_Success", 1f, null, 0f, null);
        }
    }
    /// <summary>
    /// HasSpace gives a success popup. Otherwise, with HaveAlready set, the text shows the
    /// shortfall, which is the price minus the current mileage or cash. For example, a cash price
    /// of 300 with 120 cash shows 180 and offers the cash shop button. Without HaveAlready, a
    /// generic failure popup is shown.
    /// </summary>
    [Handler]
    private void Handler_PurchaseItemUIController_FinishPurchaseItem(PurchaseItemUIController.FinishPurchaseItemPopup message)
    {
        string text;
        PopupController.PopupType popupType = PopupController.PopupType.AlertOk;
        string dnm = WaterToss.Model.shopInfo.items[message.gachaSubject].Name;
        if (message.HasSpace)
        {
            text = WaterToss.Model.strings.Format(1163528349u, new object[]
            {
                dnm
            });
            popupType = PopupController.PopupType.Ok;
        }
        else
        {
            if (message.HaveAlready)
            {
                ShopItemInfo shopItemInfo = WaterToss.Model.shopInfo.items[message.gachaSubject];
                if (shopItemInfo.Purchase == "mileage")
                {
                    text = WaterToss.Model.strings.Format(1687629945u, new object[]
                    {
                        dnm,
                        (int)shopItemInfo.Price - WaterToss.Model.gameInfo.mileage
                    });
                    popupType = PopupController.PopupType.AlertOk;
                }
                else
                {
                    text = WaterToss.Model.strings.Format(760003034u, new object[]
                    {
                        dnm,
                        (int)shopItemInfo.Price - WaterToss.Model.gameInfo.cash
                    });
                    popupType = PopupController.PopupType.AlertOkOpenCashShop;
                }
            }
            else
            {
                text = WaterToss.Model.strings.Format(708414979u, new object[]
                {
                    dnm
                });
                popupType = PopupController.PopupType.AlertOk;
            }
        }
        // A successful purchase whose gachaSubject contains "gacha" queues no popup, but still
        // plays the success sound below.
        if (!message.HasSpace || !message.gachaSubject.Contains("gacha"))
        {
            this.EnqueueDefaultPopup(popupType, text, message);
        }
        if (message.HasSpace)
        {
            MasterAudio.PlaySound("Purchase_Success", 1f, null, 0f, null);
        }
    }
    /// <summary>
    /// Same pattern as the item purchase. The shortfall uses the price of the shop entry keyed by
    /// itemLifeBonus.nameForServer against current cash, and the popup offers the cash shop.
    /// </summary>
    [Handler]
    private void Handler_PurchaseItemUIController_FinishPurchaseHeart(PurchaseItemUIController.FinishPurchaseHeartPopup message)
    {
        string text = string.Empty;
        PopupController.PopupType popupType = PopupController.PopupType.AlertOk;
        if (message.HasSpace)
        {
            text = WaterToss.Model.strings.Format(3898970900u, new object[0]);
            popupType = PopupController.PopupType.Ok;
        }
        else
        {
            if (message.HaveAlready)
            {
                ShopItemInfo shopItemInfo = WaterToss.Model.shopInfo.items[WaterToss.Model.gameData.itemLifeBonus.nameForServer];
                text = WaterToss.Model.strings.Format(1858874680u, new object[]
                {
                    (int)shopItemInfo.Price - WaterToss.Model.gameInfo.cash
                });
                popupType = PopupController.PopupType.AlertOkOpenCashShop;
            }
            else
            {
                text = WaterToss.Model.strings.Format(2543158578u, new object[0]);
                popupType = PopupController.PopupType.AlertOk;
            }
        }
        this.EnqueueDefaultPopup(popupType, text, message);
        if (message.HasSpace)
        {
            MasterAudio.PlaySound("Purchase_Success", 1f, null, 0f, null);
        }
    }
    [Handler]
    private void Handler_SelectStageUIContrller_FailedUseItem(SelectStageUIController.FailedUseItemPopup message)
    {
        string text = WaterToss.Model.strings.Format(987242212u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_MapUIController_FBLoginFailedPopup(MapHudController.FailedFBLoginPopup message)
    {
        string text = WaterToss.Model.strings.Format(3328089955u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_MapUIController_SetMyNamePopup(MapHudController.SetMyNamePopup message)
    {
        string text = WaterToss.Model.strings.Format(3947408346u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_ParseController_UnlinkFacebookInOtherDevice(ParseController.UnlinkFacebookInOtherDevicePopup message)
    {
        string text = WaterToss.Model.strings.Format(1000741447u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertYesNo, text, message);
    }
    /// <summary>
    /// Asks with a yes/no popup only while the popup panel's GameObject is inactive. Otherwise the
    /// request is dropped, not queued.
    /// </summary>
    [Handler]
    private void Handler_ExitGamePopup(PopupController.ExitGamePopup message)
    {
        if (this.popupPanel.cachedGameObject.activeSelf)
        {
            return;
        }
        else
        {
            string text = WaterToss.Model.strings.Format(136485655u, new object[0]);
            this.EnqueueDefaultPopup(PopupController.PopupType.AlertYesNo, text, message);
            return;
        }
    }
    [Handler]
    private void Handler_AccountDeleted_Popup(AccountDropUIController.AccountDroppedPopup message)
    {
        string text = WaterToss.Model.strings.Format(914394129u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_AccountNotDropped_Popup(AccountDropUIController.AccountNotDroppedPopup message)
    {
        string text = WaterToss.Model.strings.Format(2887912229u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// Shows the user id as three comma-separated groups: "123456789" becomes "123,456,789".
    /// Substring throws ArgumentOutOfRangeException for an id shorter than 9 characters, and
    /// characters after the ninth are left out.
    /// </summary>
    [Handler]
    private void Handler_AccountBlocked_Popup(LoginController.AccountBlockedPopup message)
    {
        string userId = WaterToss.Model.userInfo.UserId;
        string formattedId = userId.Substring(0, 3) + ',' + userId.Substring(3, 3) + ',' + userId.Substring(6, 3);
        string text = WaterToss.Model.strings.Format(1976641394u, new object[]
        {
            formattedId,
            message.reason
        });
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// Of all SyncResponse messages, only those with the Cheated error produce a popup.
    /// </summary>
    [Handler]
    private void Handler_AccountBlocked_Popup(SyncController.SyncResponse response)
    {
        if (response.Error == SyncController.SyncError.Cheated)
        {
            string text = WaterToss.Model.strings.Format(2261633688u, new object[0]);
            this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, response);
        }
    }
    [Handler]
    private void Handler_LowVersion_Popup(LoginController.LowVersion message)
    {
        string text = WaterToss.Model.strings.Format(4214721040u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_AccountDropUI_WrongInputtedPopup(AccountDropUIController.WrongInputtedPopup message)
    {
        string text = WaterToss.Model.strings.Format(4011245493u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// Asks a yes/no question. The answer reaches the sender through the Closing and Closed
    /// messages.
    /// </summary>
    [Handler]
    private void Handler_AccountDropUI_WrongInputtedPopup(SettingUIController.AskDropOutAccountPopup message)
    {
        string text = WaterToss.Model.strings.Format(3702389604u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertYesNo, text, message);
    }
    [Handler]
    private void Handler_WaterTossController_AskRestartPopu(WaterTossController.AskRestartPopup message)
    {
        string text = WaterToss.Model.strings.Format(3579065798u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertYesNo, text, message);
    }
    /// <summary>
    /// Despite the handler's name, it handles LoginController.ServerMaintenanced and shows a fixed
    /// AlertOk text.
    /// </summary>
    [Handler]
    private void Handler_ParseController_ServerMaintenanced(LoginController.ServerMaintenanced message)
    {
        string text = WaterToss.Model.strings.Format(3572381052u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_PurchaseItemUIController_CannotUseShopPopup(PurchaseItemUIController.CannotUseShopPopup message)
    {
        string text = WaterToss.Model.strings.Format(596766675u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_ParseController_FacebookLinkFinished(ParseController.FacebookLinkedPopup message)
    {
        string text = WaterToss.Model.strings.Format(2634413423u, new object[]
        {
            message.bonusCashAmount
        });
        this.EnqueueDefaultPopup(PopupController.PopupType.Ok, text, message);
    }
    [Handler]
    private void Handler_MapUIController_NotLoggedWhenTicketPopup(MapUIController.NotLoggedWhenTicketPopup message)
    {
        string text = WaterToss.Model.strings.Format(1391884821u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// The locale flag chooses between two keys, and the result goes to the dedicated
    /// AskReviewEvent window, which has no Escape or background dismissal.
    /// </summary>
    [Handler]
    private void Handler_ReviewEventController_AskReviewEventPopup(ReviewEventController.AskReviewEventPopup message)
    {
        string text;
        if (LocaleConfig.m_isEnglishLocale)
        {
            text = WaterToss.Model.strings.Format(2185990213u, new object[0]);
        }
        else
        {
            text = WaterToss.Model.strings.Format(1977608581u, new object[0]);
        }
        this.EnqueueDefaultPopup(PopupController.PopupType.AskReviewEvent, text, message);
    }
    [Handler]
    private void Handler_ReviewEventController_SuccessEventPopup(ReviewEventController.SuccessEventPopup message)
    {
        string text = WaterToss.Model.strings.Format(652540945u, new object[]
        {
            message.reward
        });
        this.EnqueueDefaultPopup(PopupController.PopupType.Ok, text, message);
    }
    [Handler]
    private void Handler_ReviewEventController_DuplicatedRewardPopup(ReviewEventController.DuplicatedRewardPopup message)
    {
        string text = WaterToss.Model.strings.Format(3739634967u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.Ok, text, message);
    }
    [Handler]
    private void Handler_FriendUIController_AskRemoveFriend(FriendUIController.AskRemoveFriendPopup message)
    {
        string text = WaterToss.Model.strings.Format(2754099304u, new object[]
        {
            message.person.Name
        });
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertYesNo, text, message);
    }
    /// <summary>
    /// Returns early on any success: no exception and a non-negative code. Failures map GotoSNS and
    /// AlreadyBecome to their own texts, AlreadyUseReferrerCode to no popup at all, and every other
    /// code to a generic text.
    /// </summary>
    [Handler]
    private void Handler_Cloud_AddFriend(Cloud.AddFriend.Response response)
    {
        if (!response.exception && response.code >= 0)
        {
            return;
        }
        string text = string.Empty;
        switch ((Cloud.AddFriend.Code)response.code)
        {
            case Cloud.AddFriend.Code.GotoSNS:
                text = WaterToss.Model.strings.Format(1892285977u, new object[0]);
                break;
            case Cloud.AddFriend.Code.AlreadyUseReferrerCode:
                return;
            case Cloud.AddFriend.Code.AlreadyBecome:
                text = WaterToss.Model.strings.Format(210152940u, new object[0]);
                break;
            default:
                text = WaterToss.Model.strings.Format(1820482459u, new object[0]);
                break;
        }
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, response);
    }
    /// <summary>
    /// Same success test as AddFriend. ImpossibleNickname has its own text, and any other failure
    /// or exception gets a generic one.
    /// </summary>
    [Handler]
    private void Handler_Cloud_ChangeNickname(Cloud.ChangeNickname.Response response)
    {
        if (!response.exception && response.code >= 0)
        {
            return;
        }
        string text = string.Empty;
        Cloud.ChangeNickname.Code code = (Cloud.ChangeNickname.Code)response.code;
        if (code == Cloud.ChangeNickname.Code.ImpossibleNickname)
        {
            text = WaterToss.Model.strings.Format(3063039954u, new object[0]);
        }
        else
        {
            text = WaterToss.Model.strings.Format(18384675u, new object[0]);
        }
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, response);
    }
    [Handler]
    private void Handler_ReferrerUIController_NoFriendCodePopup(ReferrerUIController.NoFriendCodePopup message)
    {
        string text = WaterToss.Model.strings.Format(714310291u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_ReferrerUIController_FriendCodeIsMePopup(ReferrerUIController.FriendCodeIsMePopup message)
    {
        string text = WaterToss.Model.strings.Format(1375209782u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_ReferrerUIController_IsDontRegisterPopup(ReferrerUIController.IsDontRegisterPopup message)
    {
        string text = WaterToss.Model.strings.Format(2234375794u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertYesNo, text, message);
    }
    /// <summary>
    /// Echoes the typed friend code back in a modal yes/no question.
    /// </summary>
    [Handler]
    private void Handler_ReferrerUIController_IsCorrectFriendCodePopup(ReferrerUIController.IsCorrectFriendCodePopup message)
    {
        string text = WaterToss.Model.strings.Format(1861029888u, new object[]
        {
            message.inputText
        });
        this.EnqueueDefaultPopup(PopupController.PopupType.YesNo, text, message);
    }
    [Handler]
    private void Handler_ReferrerUIController_SuccessPopup(ReferrerUIController.SuccessPopup message)
    {
        string text = WaterToss.Model.strings.Format(4211252677u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.Ok, text, message);
    }
    /// <summary>
    /// Code -1 and code -2 each have their own text. Any other code falls back to the same key as
    /// NetworkFailed.
    /// </summary>
    [Handler]
    private void Handler_ReferrerUIController_FailedPopup(ReferrerUIController.FailedPopup message)
    {
        string text = string.Empty;
        if (message.code == -1)
        {
            text = WaterToss.Model.strings.Format(4206394768u, new object[0]);
        }
        else
        {
            if (message.code == -2)
            {
                text = WaterToss.Model.strings.Format(3063159715u, new object[0]);
            }
            else
            {
                text = WaterToss.Model.strings.Format(695984240u, new object[0]);
            }
        }
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    [Handler]
    private void Handler_NativeCall_CannotShareOnLowiOSVersion(NativeCall.CannotShareOnLowiOSVersion message)
    {
        string text = WaterToss.Model.strings.Format(2341126946u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
    /// <summary>
    /// Builds a reward popup for an unlocked achievement. Title, subtitle, icon and description
    /// depend on the reward type, and any reward type without a case leaves all four empty. The
    /// request goes straight onto the queue with Type Reward, so SetRewardPopup shows it.
    /// </summary>
    [Handler]
    private void Handler_AchievementController(AchievementController.AchievementUnlocked unlocked)
    {
        string title = string.Empty;
        string subTitle = string.Empty;
        string iconName = string.Empty;
        string description = string.Empty;
        WaterToss.Localization.Tag tag = WaterToss.Localization.Tag.Subscript;
        switch (unlocked.rewardType)
        {
            case WaterToss.GameData.RewardType.Item:
            {
                WaterToss.GameData.Item item;
                // When the id is not found, item stays null and no branch below matches, so the
                // popup has empty text apart from its type.
                if (WaterToss.Model.gameData.dictItem.TryGetValue(unlocked.achievement.item, out item))
                {
                    iconName = item.spriteName;
                }
                // Compared by reference against the game data's own item objects, so only those
                // exact instances match. The Bomb branch sets texts, but SetRewardPopup does not
                // assign an icon for it beyond IconName.
                if (item == WaterToss.Model.gameData.itemMagnet)
                {
                    title = WaterToss.Model.gameData.itemMagnet.name;
                    subTitle = WaterToss.Model.strings.Format(tag, 1684978514u, new object[0]);
                    // One stage number chooses a different description for the magnet reward.
                    if (WaterToss.Model.gameInfo.currentStage == 166)
                    {
                        description = WaterToss.Model.strings.Format(3206481284u, new object[0]);
                    }
                    else
                    {
                        description = WaterToss.Model.strings.Format(2651668680u, new object[0]);
                    }
                }
                else
                {
                    if (item == WaterToss.Model.gameData.itemVortex)
                    {
                        title = WaterToss.Model.gameData.itemVortex.name;
                        subTitle = WaterToss.Model.strings.Format(tag, 483542251u, new object[0]);
                        description = WaterToss.Model.strings.Format(2281625573u, new object[0]);
                    }
                    else
                    {
                        if (item == WaterToss.Model.gameData.itemTime)
                        {
                            title = WaterToss.Model.gameData.itemTime.name;
                            subTitle = WaterToss.Model.strings.Format(tag, 891498137u, new object[0]);
                            description = WaterToss.Model.strings.Format(1738734615u, new object[0]);
                        }
                        else
                        {
                            if (item == WaterToss.Model.gameData.itemStarBonus)
                            {
                                title = WaterToss.Model.gameData.itemStarBonus.name;
                                subTitle = WaterToss.Model.strings.Format(tag, 1234281443u, new object[0]);
                                description = WaterToss.Model.strings.Format(1674681929u, new object[0]);
                            }
                            else
                            {
                                if (item == WaterToss.Model.gameData.itemBomb)
                                {
                                    title = WaterToss.Model.gameData.itemBomb.name;
                                    subTitle = WaterToss.Model.strings.Format(tag, 2155808379u, new object[0]);
                                    description = WaterToss.Model.strings.Format(2998675778u, new object[0]);
                                }
                            }
                        }
                    }
                }
                break;
            }
            case WaterToss.GameData.RewardType.Collection:
            {
                title = WaterToss.Model.strings.Format(2221691978u, new object[0]);
                subTitle = WaterToss.Model.strings.Format(tag, 31294603u, new object[0]);
                WaterToss.GameData.Collection collection;
                if (WaterToss.Model.gameData.dictCollection.TryGetValue(unlocked.rewardId, out collection))
                {
                    iconName = collection.spriteName;
                    description = WaterToss.Model.strings.Format(3722713247u, new object[]
                    {
                        collection.id,
                        collection.name
                    });
                    WaterToss.GameInfo.CollectionInfo collectionInfo;
                    WaterToss.Model.gameInfo.collections.TryGetValue(unlocked.rewardId, out collectionInfo);
                    // When the collection is not in the player's collection info, or its Count is
                    // below 2 (so 0 or 1), an extra localized line is appended to the description.
                    if (collectionInfo == null || collectionInfo.Count < 2)
                    {
                        description += WaterToss.Model.strings.Format(1010131111u, new object[0]);
                    }
                }
                break;
            }
            case WaterToss.GameData.RewardType.Nana:
            {
                title = WaterToss.Model.strings.Format(2176730376u, new object[0]);
                subTitle = WaterToss.Model.strings.Format(tag, 1878049902u, new object[0]);
                WaterToss.GameData.Nana nana;
                // Nana rewards look up the achievement's costume id and NanaUnlock rewards its
                // costumeUnlock id. Both put resourceName in IconName, which SetRewardPopup passes
                // to GetCostumeTexture.
                if (WaterToss.Model.gameData.dictPlant.TryGetValue(unlocked.achievement.costume, out nana))
                {
                    iconName = nana.resourceName;
                    description = WaterToss.Model.strings.Format(664399647u, new object[]
                    {
                        nana.name
                    });
                }
                break;
            }
            case WaterToss.GameData.RewardType.NanaUnlock:
            {
                title = WaterToss.Model.strings.Format(471481229u, new object[0]);
                subTitle = WaterToss.Model.strings.Format(tag, 1878049902u, new object[0]);
                WaterToss.GameData.Nana nana;
                if (WaterToss.Model.gameData.dictPlant.TryGetValue(unlocked.achievement.costumeUnlock, out nana))
                {
                    iconName = nana.resourceName;
                    description = WaterToss.Model.strings.Format(1373649722u, new object[]
                    {
                        nana.name
                    });
                }
                break;
            }
            case WaterToss.GameData.RewardType.Stamp:
            {
                title = WaterToss.Model.strings.Format(1624578130u, new object[0]);
                subTitle = WaterToss.Model.strings.Format(tag, 2751900984u, new object[0]);
                // Finds the first city whose stage equals rewardId. The description starts empty,
                // so the append leaves only the city line, or nothing when no city matches.
                WaterToss.GameData.City city = WaterToss.Model.gameData.cityList.Find((WaterToss.GameData.City candidate) => candidate.stage == unlocked.rewardId);
                if (city != null)
                {
                    description += WaterToss.Model.strings.Format(2023944923u, new object[]
                    {
                        city.name
                    });
                }
                break;
            }
        }
        PopupController.RewardPopupMessage rewardMessage = new PopupController.RewardPopupMessage
        {
            Description = description,
            Type = PopupController.PopupType.Reward,
            Sender = unlocked,
            RewardType = unlocked.rewardType,
            RewardId = unlocked.rewardId,
            Title = title,
            SubTitle = subTitle,
            IconName = iconName
        };
        this.popupQueue.Enqueue(rewardMessage);
    }
    /// <summary>
    /// Type is not set, so it keeps the default Ok. OpenPopup then writes the text into the modal
    /// label and opens the modal window with an Ok button, and the reward fields are not read.
    /// </summary>
    [Handler]
    private void Handler_AchievementController(AchievementController.CollectionSetAchieved message)
    {
        string text = WaterToss.Model.strings.Format(2738422670u, new object[]
        {
            message.collectionSet.name
        });
        // A setEffect of 0 adds nothing. Any other value appends the description of the matching
        // buff effect.
        if (message.collectionSet.setEffect != 0)
        {
            text += WaterToss.Model.strings.Format(928128977u, new object[]
            {
                WaterToss.BuffEffect.Get(message.collectionSet.setEffect).Description
            });
        }
        PopupController.RewardPopupMessage item = new PopupController.RewardPopupMessage
        {
            Description = text,
            Sender = message
        };
        this.popupQueue.Enqueue(item);
    }
    /// <summary>
    /// Wraps the welcome data in a Daily request. SetDailyPopup reads it when the request reaches
    /// the front of the queue.
    /// </summary>
    [Handler]
    private void Handler_DailyRewardController(DailyRewardController.ShowWelcomeMessage message)
    {
        PopupController.DailyRewardPopupMessage item = new PopupController.DailyRewardPopupMessage
        {
            Welcome = message,
            Type = PopupController.PopupType.Daily,
            Sender = message
        };
        this.popupQueue.Enqueue(item);
    }
    /// <summary>
    /// The description starts as message.Message. A Nana reward that is found replaces it with a
    /// costume text, while Mileage and Collection keep it. Mileage leaves IconName empty, because
    /// SetRewardPopup assigns the mileage sprite by type.
    /// </summary>
    [Handler]
    private void Handler_DailyRewardController(DailyRewardController.ShowDailyRewardPopup message)
    {
        string title = string.Empty;
        string subTitle = string.Empty;
        string iconName = string.Empty;
        string description = message.Message;
        WaterToss.Localization.Tag tag = WaterToss.Localization.Tag.Subscript;
        switch (message.Type)
        {
            case WaterToss.GameData.RewardType.Nana:
            {
                title = WaterToss.Model.strings.Format(2176730376u, new object[0]);
                subTitle = WaterToss.Model.strings.Format(tag, 572528619u, new object[0]);
                WaterToss.GameData.Nana nana;
                if (WaterToss.Model.gameData.dictPlant.TryGetValue(message.RewardId, out nana))
                {
                    iconName = nana.resourceName;
                    description = WaterToss.Model.strings.Format(664399647u, new object[]
                    {
                        nana.name
                    });
                }
                break;
            }
            case WaterToss.GameData.RewardType.Mileage:
                title = WaterToss.Model.strings.Format(2647967174u, new object[0]);
                subTitle = WaterToss.Model.strings.Format(tag, 3003121653u, new object[0]);
                break;
            case WaterToss.GameData.RewardType.Collection:
            {
                title = WaterToss.Model.strings.Format(2221691978u, new object[0]);
                subTitle = WaterToss.Model.strings.Format(tag, 31294603u, new object[0]);
                WaterToss.GameData.Collection collection;
                if (WaterToss.Model.gameData.dictCollection.TryGetValue(message.RewardId, out collection))
                {
                    iconName = collection.spriteName;
                }
                break;
            }
        }
        PopupController.RewardPopupMessage item = new PopupController.RewardPopupMessage
        {
            Description = description,
            Type = PopupController.PopupType.Reward,
            Sender = message,
            RewardType = message.Type,
            RewardId = message.RewardId,
            Title = title,
            SubTitle = subTitle,
            IconName = iconName
        };
        this.popupQueue.Enqueue(item);
    }
    /// <summary>
    /// Queues the guide view of the GetPopup window, which needs no text or reward data.
    /// </summary>
    [Handler]
    private void Handler_NeedTicketUI_Panel_ExitButton(NeedTicketUIController.CollectionGuideAfterClosed message)
    {
        PopupController.CollectionGuidePopupMessage item = new PopupController.CollectionGuidePopupMessage
        {
            Type = PopupController.PopupType.CollectionGuide,
            Sender = message
        };
        this.popupQueue.Enqueue(item);
    }
    /// <summary>
    /// A selectedCostume of 0 shows one fixed text. A non-zero id names the costume, and a non-zero
    /// id missing from the game data shows nothing.
    /// </summary>
    [Handler]
    private void Handler_AccountNotDropped_Popup(CollectionInfoUIController.CostumeSelectionChanged message)
    {
        string text;
        if (WaterToss.Model.optionInfo.selectedCostume != 0)
        {
            WaterToss.GameData.Nana nana;
            if (!WaterToss.Model.gameData.dictPlant.TryGetValue(WaterToss.Model.optionInfo.selectedCostume, out nana))
            {
                return;
            }
            else
            {
                text = WaterToss.Model.strings.Format(793877509u, new object[]
                {
                    nana.name
                });
            }
        }
        else
        {
            text = WaterToss.Model.strings.Format(2354787388u, new object[0]);
        }
        this.EnqueueDefaultPopup(PopupController.PopupType.Ok, text, message);
    }
    /// <summary>
    /// The friend flag chooses between two texts, both including name_facebook, shown as a modal
    /// yes/no question.
    /// </summary>
    [Handler]
    private void Handler_TicketUIController_AutoResponse_Popup(MailUIController.TicketAutoResponsePopup message)
    {
        string text;
        if (message.friend)
        {
            text = WaterToss.Model.strings.Format(2505986009u, new object[]
            {
                message.name_facebook
            });
        }
        else
        {
            text = WaterToss.Model.strings.Format(3814496801u, new object[]
            {
                message.name_facebook
            });
        }
        this.EnqueueDefaultPopup(PopupController.PopupType.YesNo, text, message);
    }
    [Handler]
    private void Handler_ParseController_RecommendUpdatePopup(ParseController.RecommendUpdatePopup message)
    {
        string[] array = WaterToss.Model.serverInfo.RecentAppVersion.Split(new char[]
        {
            '.'
        });
        string arg = string.Format("{0}.{1}.{2}", array[0], array[1], array[2]);
        string updateText = WaterToss.Model.strings.Format(4184638955u, new object[0]);
        string text = WaterToss.Model.strings.Format(1043189973u, new object[]
        {
            arg,
            updateText
        });
        this.EnqueueDefaultPopup(PopupController.PopupType.YesNo, text, message);
    }
    /// <summary>
    /// An AlertOk popup with a fixed text for a coupon that was not accepted.
    /// </summary>
    [Handler]
    private void Handler_SettingUIController_RegisterCoupon(SettingUIController.InvalidCoupon message)
    {
        string text = WaterToss.Model.strings.Format(2712499603u, new object[0]);
        this.EnqueueDefaultPopup(PopupController.PopupType.AlertOk, text, message);
    }
}
