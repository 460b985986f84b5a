using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melvezo;
using WaterToss;

/// <summary>
/// Ticket ui controller.
/// </summary>
public class SendTicketUIController : SlidingPanelUIController
{
    public enum Type
    {
        Heart = 0,
        Permits,
    }

    public enum NextProcess
    {
        Close = 0,
        FriendUI,
        TicketUI,
    }

    const int SCROLL_MAX_KEEPING_CELLS = 12;
    const int SCROLL_MIN_PRELOAD_CELLS = 80;
    #region Constants

    const float posXDelta = 600f;

    #endregion
    #region Table properies

    [Injection] SystemMessageController _systemMessageController;
    [Injection] DelayedRequestController _delayedRequestController;

    #endregion

    #region Objects

    [SceneInjection("UIRoot", "SendTicketUI_Panel")]
    UIPanel _panel;
    [SceneInjection("UIRoot", "SendTicketUI_Panel", "Background_Sprite")]
    UISprite _panelBackgroundColor;
    [SceneInjection("UIRoot", "SendTicketUI_Panel", "Window")]
    GameObject _innerPanel;

    [SceneInjection("UIRoot", "SendTicketUI_Panel", "SendTicketList_ScrollView")]
    UIScrollView _sendTicketListScrollView;
    [SceneInjection("UIRoot", "SendTicketUI_Panel", "SendTicketList_ScrollView")]
    UIPanel _sendTicketListScrollViewPanel;
    [SceneInjection("UIRoot", "SendTicketUI_Panel", "SendTicketList_ScrollView")]
    Transform _sendTicketListScrollViewTransform;   
    [SceneInjection("UIRoot", "SendTicketUI_Panel", "NoHaveFriends_Label")]
    UILabel _noHaveFriendsLabel;
    [SceneInjection("UIRoot", "SendTicketUI_Panel", "MyFriendCode_Label")]
    UILabel _myFriendCodeLabel;
    [SceneInjection("UIRoot", "SendTicketUI_Panel", "SendTicketList_Grid")]
    UIGrid _sendTicketListGrid;

    [SceneInjection("UIRoot", "SendTicketUI_Panel", "ChangeNickname_Input")]
    UIInput _changeNicknameInput;
    [SceneInjection("UIRoot", "SendTicketUI_Panel", "Guide_Label")]
    UILabel _guide_Label;

    [SceneInjection("UIRoot", "SendTicketUI_Panel", "SendTicketList", "DragArea")]
    UIWidget _dragArea;
    [SceneInjection("UIRoot", "SendTicketUI_Panel", "AddFriend_Button")]
    UIEButtonForm _addFriend_Button;

    #endregion

    #region Variables
    Type mCurrentType;
    UIObjectsInitializer _objectsInitializer = new UIObjectsInitializer();
    List<string> _permitsData = new List<string>();
    NextProcess _nextProcess;
    UISendTicketScrollView _sendTicketScrollView = new UISendTicketScrollView();

    #endregion

    #region SystemMessages

    public class OpenSendTicketUI : MessageBase
    {
        public Type type;
        public List<System.Object> permitsData;
    }
    public class IsNotValidGiveTimePopup : MessageBase
    {
        public int leftTime;
    }

    public class SetMyNamePopup : MessageBase {  }
    public class Shared : MessageBase { }

    #endregion

    #region Unity functions

    /// <summary>
    /// Initialisation runs in stages while the Map layer is visible: the panel is initialised
    /// first, then the scroll view. Each stage returns, so only one runs per frame.
    /// </summary>
    public override void Update()
    {
        if (!UIELayerManager.GetVisible("Map"))
        {
            return;
        }
        else
        {
            if (!_objectsInitializer.Initialized)
            {
                _objectsInitializer.UpdatePanel(_panel.gameObject);
                return;
            }

            if (_objectsInitializer.IsInitReady(_sendTicketListScrollView))
            {
                _objectsInitializer.UpdateScrollView(_sendTicketListScrollView, _sendTicketListGrid);
                return;
            }
        }
    }

    public override void OnRegistered()
    {
        base.OnRegistered();
        InitSlidingPanel("SendTicketUI", _innerPanel, _panelBackgroundColor);

        _sendTicketScrollView.Init(_sendTicketListScrollView, _sendTicketListScrollViewPanel, _sendTicketListGrid, _dragArea);
    }

    public override void LastUpdate()
    {
        if (!UIELayerManager.GetVisible("SendTicketUI"))
        {
            return;
        }
        _sendTicketScrollView.UpdateScroll();
    }
    #endregion

    #region Panel tweens

    /// <summary>
    /// Slide-in direction mirrors the last exit. After moving on to another UI the panel comes back
    /// from the left, and after a close it comes from the right.
    /// </summary>
    void BeginPanelInnerTween_SendTicket()
    {
        float posX = posXDelta;

        if (_nextProcess != NextProcess.Close)
        {
            posX = -posXDelta;
        }

        bool isClose = (_nextProcess == NextProcess.Close);
        base.BeginPanelInnerTween(true, isClose, posX);
    }

    /// <summary>
    /// Records where the panel goes after sliding out, so OnFinishPanelOuterTween can open the next
    /// layer. Sliding toward another UI moves left (-posXDelta); closing moves right.
    /// </summary>
    void BeginPanelOuterTween_SendTicket(NextProcess nextProcess = NextProcess.Close)
    {
        _nextProcess = nextProcess;

        float posX = posXDelta;

        if (nextProcess != NextProcess.Close)
        {
            posX = -posXDelta;
        }
        else
        {
            // The queued sends for the current mode are flushed only on a real close, not when
            // moving on to FriendUI or TicketUI.
            if (mCurrentType == Type.Heart)
            {
                GameSystem.Dispatch(new DelayedRequestController.RequestRelatedFriends());
            }
            else
            {
                GameSystem.Dispatch(new DelayedRequestController.RequestPermits());
            }
        }

        bool isClose = (_nextProcess == NextProcess.Close);
        base.BeginPanelOuterTween(isClose, posX);
    }

    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();

        switch (_nextProcess)
        {
            case NextProcess.Close:
                break;

            case NextProcess.FriendUI:
                UIELayerManager.SetVisible("FriendUI", true);
                break;

            case NextProcess.TicketUI:
                UIELayerManager.SetVisible("TicketUI", true);
                break;
        }
    }
    #endregion

    #region Scroll functions
    /// <summary>
    /// The same related-friends list is passed for both modes; permit stamps come from
    /// _permitsData.
    /// </summary>
    void UpdateScrollItems(List<Person> items)
    {
        ReadOnlyCollection<string> heartsData;
        if (mCurrentType == Type.Heart)
        {
            heartsData = _delayedRequestController.PendingHearts;
        }
        else
        {
            heartsData = _delayedRequestController.PendingHearts;
        }

        _sendTicketScrollView.SetData(items, heartsData, mCurrentType, _permitsData);
        _sendTicketScrollView.RefreshScrollView();

        ShowNoHaveFriendsLabel(items.Count <= 0);
    }

    void RemoveAllCells()
    {
        _sendTicketScrollView.Clear();
        ShowNoHaveFriendsLabel(true);
    }

    void ShowNoHaveFriendsLabel(bool isActive)
    {
        _noHaveFriendsLabel.gameObject.SetActive(isActive);
    }
    #endregion

    #region Utilitys
    /// <summary>
    /// Shows the not-logged-in popup as a side effect, then returns the login state.
    /// </summary>
    bool CheckLoggedIn()
    {
        if (!Model.userInfo.IsOnline)
        {
            GameSystem.Dispatch(new PopupController.NotLoggedIn());
        }

        return Model.userInfo.IsOnline;
    }
    #endregion

    #region Sub UI functions

    /// <summary>
    /// The close can be refused by CanCloseBack. In that case no sound or tween plays.
    /// </summary>
    protected override bool ClosePanel()
    {
        if (!CanCloseBack())
        {
            return false;
        }

        MasterAudio.PlaySound("Popup_Closed");

        BeginPanelOuterTween_SendTicket(NextProcess.Close);

        return true;
    }

    void SetMyFriendCode()
    {
        if (Model.userInfo.Profile == null)
        {
            _myFriendCodeLabel.text = "---,---,---";
            return;
        }

        if (string.IsNullOrEmpty(Model.userInfo.Profile.usrId))
        {
            _myFriendCodeLabel.text = "---,---,---";
            return;
        }

        string code = Model.userInfo.Profile.usrId;
        // Commas are inserted from the right end first. Inserting at 3 first would shift the later
        // position by one. A nine-character key "123456789" becomes "123,456,789". A key shorter
        // than six characters makes Insert throw.
        code = code.Insert(6, ",");
        code = code.Insert(3, ",");
        _myFriendCodeLabel.text = code;
    }

    void SetEnableObjectsFromType()
    {
        if (mCurrentType == Type.Heart)
        {
            _guide_Label.gameObject.SetActive(true);
        }
        else
        {
            _guide_Label.gameObject.SetActive(false);
        }
    }

    void SetMyNickname()
    {
        if (Model.userInfo.Profile == null)
        {
            _changeNicknameInput.value = string.Empty;
            return;
        }

        // The nickname field is left blank only when the player is logged out and has no custom
        // name.
        if (Model.userInfo.Profile.hasNickName == false && Model.userInfo.IsOnline == false)
        {
            _changeNicknameInput.value = string.Empty;
            return;
        }
        else
        {
            _changeNicknameInput.value = Model.userInfo.Profile.nickName;
        }
    }

    private void SetFriendsList()
    {
        if (Model.userInfo.Profile == null)
        {
            return;
        }

        // Friends already queued for removal are left out, so they don't appear as cells.
        var relatedFriends = _delayedRequestController.ExcludeWillBeRemoved(Model.userInfo.ActiveFriends);

        UpdateScrollItems(relatedFriends);
        _objectsInitializer.InitReady(
            _sendTicketListScrollView
        );

        // A logged-in player without a custom name is prompted to set one. Closing that popup
        // other than with its close button also closes this panel, as handled in
        // Handler_PopupController_ClosePopupMessage.
        if(Model.userInfo.Profile.hasNickName == false && Model.userInfo.IsOnline)
        {
            var message = new SetMyNamePopup();
            GameSystem.Dispatch(message, "SetMyNamePopup", this);
        }
    }

    #endregion
    #region SendTicketUI to SendTicketUIController messages
    [Handler]
    void Handler_SendTicketUI_OpenSendTicketUI(SendTicketUIController.OpenSendTicketUI message)
    {
        mCurrentType = message.type;
        // Permit data is replaced only in Permits mode. In Heart mode the previous list is kept.
        if (mCurrentType == Type.Permits)
        {
            // Cast<string> throws if any entry is not a string.
            _permitsData = message.permitsData.Cast<string>().ToList();
        }

        UIELayerManager.SetVisible("SendTicketUI", true);
    }
    #endregion

    #region UI Layer messages
    /// <summary>
    /// TicketUI Layer visible handler
    /// </summary>
    [Handler("SendTicketUI")]
    void Handler_TicketUI_Layer_Enable(UIELayerManager.Showing message)
    {
        if (message.Visible)
        {
            BeginPanelInnerTween_SendTicket();
        }
        else
        {
            _sendTicketListScrollView.ResetPosition();
            RemoveAllCells();
            _sendTicketScrollView.UpdateScroll();
        }
    }

    /// <summary>
    /// TicketUI Layer enabled handler
    /// </summary>
    [Handler("SendTicketUI")]
    void Handler_TicketUI_Layer_Enabled(UIELayerManager.Showed message)
    {
        if (message.Visible)
        {
            SetMyNickname();
            SetFriendsList();
            SetMyFriendCode();
            SetEnableObjectsFromType();

            // A status refresh runs only when the model allows a manual refresh; this throttles
            // server queries on every open.
            if (Model.serverInfo.CanRefreshStatusManually())
            {
                var job = Cloud.QueryStatusEx.CallAsync(Model.userInfo.ActiveFriends.Select(friend => friend.Id).ToList());
                job.handler = "SendTicketUI";
            }
        }
    }


    #endregion

    #region Button click handlers

    [Handler("SendTicketUI_Panel/Share_Button")]
    void Handler_ShareButton(UIEEventDispatcher.Clicked message)
    {
        MasterAudio.PlaySound("ButtonPressed");
            
        // The share text splits friendCode into three fixed blocks of three. This needs at least
        // nine characters or Substring throws. isMe is dereferenced without the null check used
        // elsewhere.
        string str_0 = Model.userInfo.Profile.usrId.Substring(0, 3);
        string str_1 = Model.userInfo.Profile.usrId.Substring(3, 3);
        string str_2 = Model.userInfo.Profile.usrId.Substring(6, 3);
        string caption = Model.strings.Format(2390849998u, Model.userInfo.Profile.nickName, str_0, str_1, str_2, Model.userInfo.Profile.usrId);
        NativeCall.Share(Model.strings.Format(3125318454u), Model.strings.Format(2347912760u), caption);

        GameSystem.Dispatch(new Shared());
    }

    [Handler("SendTicketList_ScrollView/SendTicket_Button")]
    void Handler_SendTicketListCell_SendTicketButton(UIEEventDispatcher.Clicked message)
    {
        if (!CheckLoggedIn())
        {
            return;
        }
        MasterAudio.PlaySound("ButtonPressed");

        var trans = message.Second as UIEEventDispatcher;
        if (trans == null)
        {
            return;
        }

        var cell = trans.transform.parent.GetComponent<UISendTicketListCustomCell>();
        if (cell == null)
        {
            return;
        }

        var sentTime = Model.userInfo.GetHeartSentTime(cell.person.Id);

        if (sentTime.HasValue)
        { 
            // Cooldown check: whole minutes elapsed since the last heart to this friend are
            // compared with Model.serverInfo.HeartSendLimitMinutes. The cast truncates toward zero,
            // so 29.9 minutes counts as 29.
            var timespan = DateTime.UtcNow.Subtract(sentTime.Value);
            int leftTime = (int)timespan.TotalMinutes;

            if (leftTime < Model.serverInfo.HeartSendLimitMinutes)
            {
                // Minutes still to wait before another heart can go. Example: with HeartSendLimitMinutes 60
                // and 25 minutes elapsed, the popup reports 35.
                int delayLeftTime = Model.serverInfo.HeartSendLimitMinutes - leftTime;
                var message2 = new IsNotValidGiveTimePopup() { leftTime = delayLeftTime };
                GameSystem.Dispatch(message2);
            }
            else
            {
                MasterAudio.PlaySound("Stage_Stamp", 1.0f, null, 0.2f);
                cell.PlayStampTween();
                _delayedRequestController.AddHearts(cell.person.Id);
            }
        }
        else
        {
            MasterAudio.PlaySound("Stage_Stamp", 1.0f, null, 0.2f);
            cell.PlayStampTween();
            _delayedRequestController.AddHearts(cell.person.Id);
        }
    }

    [Handler("SendTicketList_ScrollView/RequestTicket_Button")]
    void Handler_SendTicketListCell_RequestTicketButton(UIEEventDispatcher.Clicked message)
    {
        if (!CheckLoggedIn())
        {
            return;
        }

        MasterAudio.PlaySound("ButtonPressed");

        var trans = message.Second as UIEEventDispatcher;
        if (trans == null)
        {
            return;
        }

        var cell = trans.transform.parent.GetComponent<UISendTicketListCustomCell>();
        if (cell == null || cell.person == null)
        {
            return;
        }

        // Guards against a null list, because the open message can assign a new list from the
        // message data.
        if (_permitsData == null)
        {
            _permitsData = new List<string>();
        }

        // AddIfNotExist keeps a friend from being listed twice when the request button is pressed
        // more than once.
        _permitsData.AddIfNotExist(cell.person.Id);
        _delayedRequestController.AddPermits(cell.person.Id);

        MasterAudio.PlaySound("Stage_Stamp", 1.0f, null, 0.2f);
        cell.PlayStampTween();
    }

    [Handler("SendTicketUI_Panel/AddFriend_Button")]
    void Handler_SendTicketUI_Panel_AddFriend_Button(UIEEventDispatcher.Clicked message)
    {
        MasterAudio.PlaySound("ButtonPressed");
        BeginPanelOuterTween_SendTicket(NextProcess.FriendUI);
    }


    [Handler]
    void Handler_SendTicketUI_CustomCell_DownloadImage(Person.ProfileLoaded message)
    {
        var items = _sendTicketScrollView.Items;
        for(int i = 0; i < items.Count; ++i)
        {
            var sendTicketData = items[i] as UISendTicketScrollView.ScrollItem;
            // The profile image is applied only to items that currently have a cell; recycled-out
            // items get it when a cell is bound later.
            if(sendTicketData.friend == message.Person && sendTicketData.CellCustomComponent != null)
            {
                var sendTicketCustomCell = sendTicketData.CellCustomComponent as UISendTicketListCustomCell;
                sendTicketCustomCell.UpdateLoadedImage(message.Person.GetProfileTexture());
            }
        }
    }

    [Handler]
    void Handler_ParseController_SentHeart(ParseController.HeartSent message)
    {
        var items = _sendTicketScrollView.Items;
        for (int i = 0; i < items.Count; ++i)
        {
            var sendTicketData = items[i] as UISendTicketScrollView.ScrollItem;
            // Only the first matching cell is updated, because the loop breaks after a match. On
            // failure the cell's send button comes back so the player can retry.
            if (sendTicketData.friend == message.receiver && sendTicketData.CellCustomComponent != null)
            {
                var sendTicketCustomCell = sendTicketData.CellCustomComponent as UISendTicketListCustomCell;
                if (message.isServerContactSucceeded)
                {
                    MasterAudio.PlaySound("Stage_Stamp", 1.0f, null, 0.2f);
                    sendTicketCustomCell.PlayStampTween();
                    GameSystem.Dispatch(new StorageController.RequestSave());
                }
                else
                {
                    sendTicketCustomCell.ShowState(UISendTicketListCustomCell.State.Button, true);
                }
                break;
            }
        }
    }
    #endregion

    #region Button click handlers

    [Handler("SendTicketUI_Panel/Exit_Button")]
    void Handler_SendTicketUI_Panel_ExitButton(UIEEventDispatcher.Clicked message)
    {
        ClosePanel();
    }

    [Handler("SendTicketUI_Panel/ChangeNickname_Input")]
    void Handler_SendTicketUI_Panel_ChangeNicknameButton(UIEEventDispatcher.InputSubmited message)
    {
        if (!CheckLoggedIn())
        {
            SetMyNickname();
            return;
        }

        // An empty or unchanged nickname is not sent. The field is just restored.
        if (string.IsNullOrEmpty(message.Text) || message.Text.Equals(Model.userInfo.Profile.nickName))
        {
            SetMyNickname();
            return;
        }

        var queryChangeNickname = new ParseController.RequestQueryChangeNickname()
        {
            nickname = message.Text,
        };

        GameSystem.Dispatch(queryChangeNickname);
        _systemMessageController.ShowWaitingIndicator(true);
    }

    [Handler]
    void Handler_ParseController_NicknameChanged(Cloud.ChangeNickname.Response message)
    {
        // Nickname responses that arrive while this panel is closed are ignored, so the waiting
        // indicator shown by another screen is left alone.
        if (!_panel.gameObject.activeSelf)
        {
            return;
        }

        _systemMessageController.ShowWaitingIndicator(false);
        // A success needs both a transport success and a non-negative result code. In every case
        // the input field is reset from the model.
        if (!message.exception && message.code >= 0)
        {
            GameSystem.Dispatch(new PopupController.ClosePopupFromOutside()
            {
                Accepted = true
            });
        }
        // Puts the input field back to the stored nickname, whether the change was accepted or
        // rejected.
        SetMyNickname();    
    }

    [Handler("SetMyNamePopup")]
    void Handler_PopupController_ClosePopupMessage(PopupController.ClosedPopupMessage message)
    {
        if (!message.Accepted)
        {
            ClosePanel();
        }
    }

    [Handler("SetMyNamePopup")]
    void Handler_PopupController_SetMyNamePopup(PopupController.InputPopupMessage message)
    {
        var queryChangeNickname = new ParseController.RequestQueryChangeNickname()
        {
            nickname = message.Text,
        };

        GameSystem.Dispatch(queryChangeNickname, "SendTicketUIController", this);
        _systemMessageController.ShowWaitingIndicator(true);
    }
 
    #region DelayedRequestController to SendTicketUIController messages
    /// <summary>
    /// Early priority disables Add Friend before other handlers process the flush. It is enabled
    /// again only on CompletedAll, which keeps the player from leaving mid-request.
    /// </summary>
    [Melvezo.Handler(HandlerPriority.Early)]
    void Handler_DelayedRequestController_RequestRelatedFriends(DelayedRequestController.RequestRelatedFriends message)
    {
        _addFriend_Button.enabled = false;
    }

    [Melvezo.Handler(HandlerPriority.Early)]
    void Handler_DelayedRequestController_RequestRelatedFriends(DelayedRequestController.RequestPermits message)
    {
        _addFriend_Button.enabled = false;
    }

    [Melvezo.Handler]
    void Handler_DelayedRequestController_Release(DelayedRequestController.CompletedAll message)
    {
        _addFriend_Button.enabled = true;
    }
    #endregion

    /// <summary>
    /// Runs early so that tapping the background closes the panel. The return value reports whether
    /// the close went ahead.
    /// </summary>
    [Handler("SlidingPanel/Background_Input", HandlerPriority.Early)]
    public bool Handler_Background_Input_Early(UIEEventDispatcher.Clicked message)
    {
        return ClosePanel();
    }
    #endregion
}
