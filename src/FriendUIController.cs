using UnityEngine;
using System;
using System.Collections.Generic;
using Melvezo;
using LitJson;
using WaterToss;

/// <summary>
/// Friend list panel: shows the player's code and nickname, adds friends by code and removes them
/// through a delayed request queue.
/// </summary>
public class FriendUIController : SlidingPanelUIController
{
    public class NoFriendNamePopup : MessageBase { }
    public class IsExistMyFriendPopup : MessageBase { public string FriendCode; }
    public class IsFriendNameIsMePopup : MessageBase { public string FriendCode; }
    public class IsNullInputMyNamePopup : MessageBase { }
    public class AskRemoveFriendPopup : MessageBase { public Person person; }

    [Injection]
    SystemMessageController m_SystemMessageController;
	[Injection]
	FBController fbController;
	[Injection]
	DelayedRequestController m_DelayedRequestController;

    [SceneInjection("UIRoot", "FriendUI_Panel")]
    UIPanel FriendUI_Panel;
    [SceneInjection("UIRoot", "FriendUI_Panel", "Window")]
    GameObject FriendUIPanel_WindowObject;
    [SceneInjection("UIRoot", "FriendUI_Panel", "FriendList_ScrollView")]
    UIScrollView FriendUIPanel_FriendListScrollView;
    [SceneInjection("UIRoot", "FriendUI_Panel", "FriendList_ScrollView")]
    UIPanel FriendUIPanel_FriendListScrollViewPanel;
    [SceneInjection("UIRoot", "FriendUI_Panel", "FriendList_ScrollView")]
    Transform FriendUIPanel_FriendListScrollViewTransform;
    [SceneInjection("UIRoot", "FriendUI_Panel", "FriendList_Grid")]
    UIGrid FriendUIPanel_FriendListGrid;
    [SceneInjection("UIRoot", "FriendUI_Panel", "NoHaveFriends_Label")]
    UILabel FriendUI_Panel_NoFriendsLabel;
    [SceneInjection("UIRoot", "FriendUI_Panel", "ChangeNickname_Input")]
    UIInput FriendUI_Panel_ChangeNickname_Input;
    [SceneInjection("UIRoot", "FriendUI_Panel", "MyFriendCode_Label")]
    UILabel FriendUIPanel_SearchMyFriendCodeLabel;
    [SceneInjection("UIRoot", "FriendUI_Panel","SearchFriend_Input")]
    UIInput FriendUI_Panel_AddFriend_Input;

    [SceneInjection("UIRoot", "FriendUI_Panel", "FriendList", "DragArea")]
    UIWidget DragAreaWidget;

    public enum NextProcess { Close, SendTicketUI, TicketUI };

    private UIObjectsInitializer panelInitializer = new UIObjectsInitializer();
    private UIFriendScrollView scrollView = new UIFriendScrollView();

    public override void Update()
    {
        base.Update();

		// The panel is first brought up to date; only after InitReady is called does the scroll
		// view get its one-time layout pass.
		if (!panelInitializer.Initialized)
        {
            panelInitializer.UpdatePanel(FriendUI_Panel.cachedGameObject);
        }
        else if (panelInitializer.IsInitReady(FriendUIPanel_FriendListScrollView))
        {
            panelInitializer.UpdateScrollView(FriendUIPanel_FriendListScrollView, FriendUIPanel_FriendListGrid);
        }
    }

    public override void LastUpdate()
    {
        if (UIELayerManager.GetVisible("FriendUI") == false)
        {
            return;
        }

        // Scrolling is driven only while the layer is visible, to avoid work on a hidden list.
        scrollView.UpdateScroll();
    }

    public override void OnRegistered()
    {
        base.OnRegistered();
        InitSlidingPanel("FriendUI", FriendUIPanel_WindowObject, null, true);
        scrollView.Init(FriendUIPanel_FriendListScrollView,
                        FriendUIPanel_FriendListScrollViewPanel,
                        FriendUIPanel_FriendListGrid,
                        DragAreaWidget);

        FriendUIPanel_FriendListGrid.onReposition += Callback;
    }

    private void Callback()
    {
        // After the grid repositions, a press release is simulated so the scroll view drops any
        // drag in progress.
        FriendUIPanel_FriendListScrollView.Press(false);
    }

    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();
        
        // Closing this panel always hands over to the send-ticket layer.
        UIELayerManager.SetVisible("SendTicketUI", true);
    }

    protected void InitFriendsResources()
    {
        this.FriendUI_Panel_AddFriend_Input.value = string.Empty;
        UpdateMyNickname();
        UpdateMyFriendCode();
        SetFriendsList();
        scrollView.RepositionScrollItems();
        // Marks the list ready only after items are set and repositioned, so the deferred scroll
        // update sees final positions.
        this.panelInitializer.InitReady(this.FriendUIPanel_FriendListScrollView);
    }

    protected void ClearAllResources()
    {
        RemoveAllCells();
    }

    private void ShowNoHaveFriendsLabel(bool isShow)
    {
        FriendUI_Panel_NoFriendsLabel.cachedGameObject.SetActive(isShow);
    }

    void RemoveAllCells()
    {
        scrollView.Clear();
        ShowNoHaveFriendsLabel(true);
    }

    void UpdateMyNickname()
    {
        if (Model.userInfo.Profile == null)
        {
            this.FriendUI_Panel_ChangeNickname_Input.value = string.Empty;
        }
        else if (Model.userInfo.Profile.hasNickName == false && Model.userInfo.IsOnline == false)
        {
            this.FriendUI_Panel_ChangeNickname_Input.value = string.Empty;
        }
        else
        {
            this.FriendUI_Panel_ChangeNickname_Input.value = Model.userInfo.Profile.nickName;
        }
        UpdateControllerStates();
    }

    void UpdateMyFriendCode()
    {
        if (Model.userInfo.Profile == null)
        {
            FriendUIPanel_SearchMyFriendCodeLabel.text = "---,---,---";
        }
        else if (string.IsNullOrEmpty(Model.userInfo.Profile.usrId) == true)
        {
            FriendUIPanel_SearchMyFriendCodeLabel.text = "---,---,---";
        }
        else
        {
            string FCode = Model.userInfo.Profile.usrId;
            // Commas are inserted from the right so the first index stays valid: "123456789"
            // becomes "123,456,789". The code must be at least six characters or Insert throws.
            FCode = FCode.Insert(6, ",");
            FCode = FCode.Insert(3, ",");
            FriendUIPanel_SearchMyFriendCodeLabel.text = FCode;
        }
    }

    void SetFriendsList()
    {
		// Friends queued for removal are hidden at once, before the server confirms.
		List<Person> friends = this.m_DelayedRequestController.ExcludeWillBeRemoved(Model.userInfo.ActiveFriends);

        UpdateScrollItems(friends);
    }

    void UpdateControllerStates()
    {
        bool active = false;

        if (Model.userInfo.Profile == null)
        {
            active = false;
        }
        else if (Model.userInfo.Profile.hasNickName == false && Model.userInfo.IsOnline == false)
        {
            active = false;
        }
        else
        {
            active = Model.userInfo.Profile.hasNickName;
        }

        // The search input's collider gates typing, so disabling it blocks adding friends.
        this.FriendUI_Panel_AddFriend_Input.collider.enabled = active;
    }

    bool CheckLoggedIn()
    {
        if (Model.userInfo.IsOnline == false)
        {
            GameSystem.Dispatch(new PopupController.NotLoggedIn());
        }

        return Model.userInfo.IsOnline;
    }

    private void RefreshScrollView()
    {
        this.scrollView.UpdateScroll();
        SetFriendsList();
        scrollView.RepositionScrollItems();
        this.FriendUIPanel_FriendListGrid.repositionNow = true;
        // Toggling the panel off and on forces NGUI to rebuild the clipped list after the data
        // changes.
        this.FriendUIPanel_FriendListScrollViewPanel.cachedGameObject.SetActive(false);
        this.FriendUIPanel_FriendListScrollViewPanel.cachedGameObject.SetActive(true);
    }

    [Handler("FriendUI")]
    void Handler_FriendUI_Layer_Enable(UIELayerManager.Showing message)
    {
        if (message.Visible)
        {
            BeginPanelInnerTween(FriendUIPanel_WindowObject != null, true);
        }
        else
        {
            // On hide, cells are cleared and the scroll position reset so the next open starts at
            // the top.
            RemoveAllCells();
            this.FriendUIPanel_FriendListScrollView.ResetPosition();
            this.scrollView.UpdateScroll();
        }
    }

    [Handler("FriendUI")]
    void Handler_FriendUI_Layer_Enabled(UIELayerManager.Showed message)
    {
        if (message.Visible)
        {
            InitFriendsResources();
        }
    }

    [Handler("FriendUI_Panel/Exit_Button")]
    void Handler_FriendUI_Panel_ExitButton(UIEEventDispatcher.Clicked obj)
    {
        ClosePanel();
    }

    [Handler("FriendUI_Panel/ChangeNickname_Input")]
    void Handler_FriendUI_Panel_ChangeNicknameButton(UIEEventDispatcher.InputSubmited obj)
    {
        if (!CheckLoggedIn())
        {
            UpdateMyNickname();
            return;
        }

        // An empty or unchanged nickname only restores the displayed name; no request is sent.
        if (string.IsNullOrEmpty(obj.Text) || obj.Text.Equals(Model.userInfo.Profile.nickName))
        {
            UpdateMyNickname();
            return;
        }

        ParseController.RequestQueryChangeNickname request
            = new ParseController.RequestQueryChangeNickname();
        request.nickname = obj.Text;
        GameSystem.Dispatch(request);
        this.m_SystemMessageController.ShowWaitingIndicator(true, false);
    }

    [Handler("FriendUI_Panel/SearchFriend_Input")]
    public void Handler_FriendUI_Panel_AddFriend_Button(UIEEventDispatcher.InputChanged obj)
    {
        string friendCode = obj.Value;
        if (friendCode.IsNullOrEmpty() == false && 
            friendCode[0] == '-')
        {
            // A leading minus sign is stripped on every change, so a code cannot begin with '-'.
            this.FriendUI_Panel_AddFriend_Input.value = friendCode.Substring(1);
        }
    }

    [Handler("FriendUI_Panel/AddFriend_Button")]
    void Handler_FriendUI_Panel_AddFriend_Button_Clicked(UIEEventDispatcher.Clicked obj)
    {
        if (!CheckLoggedIn())
        {
            return;
        }

        string friendCode = this.FriendUI_Panel_AddFriend_Input.value;
        if (string.IsNullOrEmpty(friendCode))
        {
            NoFriendNamePopup popup = new NoFriendNamePopup();
            GameSystem.Dispatch(popup);
            return;
        }
        else if (friendCode == Model.userInfo.Profile.usrId)
        {
            IsFriendNameIsMePopup popup = new IsFriendNameIsMePopup();
            popup.FriendCode = this.FriendUI_Panel_AddFriend_Input.value;
            GameSystem.Dispatch(popup);
            return;
        }
		else if (this.m_DelayedRequestController.ContainsFriend(friendCode) == true)
		{
			this.m_DelayedRequestController.RemoveFriend(friendCode);
			RefreshScrollView();
			return;
		}
		else if (Model.userInfo.FindFriend(friendCode) != null)
        {
            IsExistMyFriendPopup popup = new IsExistMyFriendPopup();
            popup.FriendCode = this.FriendUI_Panel_AddFriend_Input.value;
            GameSystem.Dispatch(popup);
            return;
        }

        // The waiting indicator stays up until the add-friend response handler hides it.
        Cloud.AddFriend.CallAsync(this.FriendUI_Panel_AddFriend_Input.value);
        this.m_SystemMessageController.ShowWaitingIndicator(true, false);
    }

    [Handler("FriendUI_Panel/TicketCount_Button")]
    void Handler_FriendUI_Panel_TicketCountButton(UIEEventDispatcher.Clicked obj)
    {
        MasterAudio.PlaySound("ButtonPressed");
        BeginPanelOuterTween(true);
    }

    [Handler("FriendList_ScrollView/RemoveFriend_Button")]
    void Handler_FriendListScrollView_RemoveFriendButton_Clicked(UIEEventDispatcher.Clicked obj)
    {
        if (!CheckLoggedIn())
        {
            return;
        }

		UIEEventDispatcher uiController = obj.Second as UIEEventDispatcher;
        // The remove button must sit directly under the cell that owns the person.
        UIFriendListCustomCell item = uiController.transform.parent.GetComponent<UIFriendListCustomCell> ();

        if(item.person == null)
        {
            return;
        }

        AskRemoveFriendPopup popup = new AskRemoveFriendPopup();
        popup.person = item.person;

        // The popup is passed as context so the close handler can recover which person to remove.
        GameSystem.Dispatch(popup, "FriendUI/AskRemoveFriend", popup);
    }

    [Handler("FriendUI/AskRemoveFriend")]
    void Handler_PopupController_AskRemoveFriend(PopupController.ClosedPopupMessage msg)
    {
        if (!msg.Accepted)
        {
            return;
        }

        AskRemoveFriendPopup askRemoveFriendPopup = msg.Second as AskRemoveFriendPopup;
        if (askRemoveFriendPopup == null)
        {
            return;
        }

		Person person = askRemoveFriendPopup.person;
		// Removal is only queued; RefreshScrollView then hides that friend through
		// ExcludeWillBeRemoved.
		this.m_DelayedRequestController.AddFriend(person.Id);

		RefreshScrollView();
    }

    [Handler]
    void Handler_FriendUI_CustomCell_DownloadImage(Person.ProfileLoaded obj)
    {
        List<UIBaseScrollView.BaseScrollItem> items = scrollView.Items;
        for (int i = 0; i < items.Count; i++)
        {
            UIFriendScrollView.ScrollItem scrollItem = items[i] as UIFriendScrollView.ScrollItem;
            // Each item for that person gets its image updated; items whose cell is not currently
            // shown are skipped.
            if (scrollItem.Person == obj.Person)
            {
                if(scrollItem.CellCustomComponent != null)
                {
                    UIFriendListCustomCell uiItem = scrollItem.CellCustomComponent as UIFriendListCustomCell;
                    uiItem.UpdateLoadedImage(obj.Person.GetProfileTexture());
                }
            }
        }
    }

    [Handler]
    void Handler_ParseController_NicknameChanged(Cloud.ChangeNickname.Response obj)
    {
        // Ignored while the panel is hidden, so a response arriving then leaves the waiting
        // indicator as it is.
        if (FriendUI_Panel.cachedGameObject.activeSelf == false)
            return;

        this.m_SystemMessageController.ShowWaitingIndicator(false, false);
        UpdateMyNickname();
    }

    [Handler]
    void Handler_ParseController_FriendAdded(Cloud.AddFriend.Response obj)
    {
		this.m_SystemMessageController.ShowWaitingIndicator(false, false);
        // The input is cleared only on success with a non-negative result, keeping the code for a
        // retry otherwise.
        if (!obj.exception && obj.code >= 0)
        {
            FriendUI_Panel_AddFriend_Input.value = string.Empty;
        }
    }

    [Handler("FriendUI_SetMyNamePopup")]
    void Handler_PopupController_SetMyNamePopup(PopupController.InputPopupMessage msg)
    {
        if (string.IsNullOrEmpty(msg.Text))
            return;

        ParseController.RequestQueryChangeNickname request
            = new ParseController.RequestQueryChangeNickname();
        request.nickname = msg.Text;
        GameSystem.Dispatch(request, "FriendUIController", this);
        this.m_SystemMessageController.ShowWaitingIndicator(true, false);
    }

    [Handler]
    void Handler_UserInfo(UserInfo.ActiveFriendsChanged msg)
    {
        if (FriendUI_Panel.cachedGameObject.activeSelf == false)
            return;

        RefreshScrollView();    

        // Readiness is re-marked only once the shown items match the new friend count.
        if(msg.friends.Count == this.scrollView.Items.Count)
        {
            this.panelInitializer.InitReady(this.FriendUIPanel_FriendListScrollView);
        }
    }

    private void UpdateScrollItems(List<Person> friends)
    {
        this.scrollView.SetData(friends);
        scrollView.RefreshScrollView();
        ShowNoHaveFriendsLabel(friends.Count <= 0);
    }
}
