/*
 * Runs the mail (ticket) inbox panel. It builds a checkable scroll list from userInfo.Mails, keeps
 * the count label and the two buttons in step with what is checked, and turns the checked mails
 * into a QueryUseMessages request. When the user confirms, each distinct sender may be prompted
 * first, one popup at a time. _ticketAutoResponseState carries that prompt sequence across the
 * popup-closed handlers, and the stored request is dispatched only once ParseController reports
 * the auto responses as handled. ParseController.MessagesUsed then refreshes the list or reports a
 * network error.
 */
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using WaterToss;
using static WaterToss.Model;

public class MailUIController : SlidingPanelUIController {
	#region Messages

	public class OpenTicketUI : Melvezo.MessageBase {
	}
	/// <summary>
	/// Dispatched with the checked mails, either directly after confirmation or later from the
	/// TicketAutoResponsed handler.
	/// </summary>
	public class QueryUseMessages : Melvezo.MessageBase {
		public List<Mail> mails;
	}
	/// <summary>
	/// Carries every sender considered plus the answers collected: accepted and refused non-friends
	/// by id, accepted friends as Person.
	/// </summary>
	public class QueryTicketAutoResponse : Melvezo.MessageBase {
		public List<Person> people;
		public List<string> accepts;
		public List<string> refuses;
		public List<Person> revisits;
	}

	public class NoMessagePopup: Melvezo.MessageBase  {
	}

	/// <summary>
	/// Holds the number of cells checked when Accept was clicked.
	/// </summary>
	public class IsTakeMessagesPopup: Melvezo.MessageBase  {
		public int checkCount;
	}

	public class TicketAutoResponsePopup: Melvezo.MessageBase  {
		public string name_facebook;
		public bool friend;
	}

	public class UseMessageNetworkError: Melvezo.MessageBase  {
	}

	#endregion

	#region Injections

	[Melvezo.Injection]
	private SystemMessageController systemMessageController_;
	[Melvezo.Injection]
	private MapController mapController_;
	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel")]
	private UIPanel ticketUIPanel_;
	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "Window")]
	private GameObject window_;
	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "Background_Sprite")]
	private UISprite backgroundSprite_;

	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "TicketList_ScrollView")]
	private UIScrollView ticketListScrollView_;
	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "TicketList_ScrollView")]
	private UIPanel ticketListPanel_;
	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "TicketList_Grid")]
	private UIGrid ticketListGrid_;
	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "TicketList_Grid")]
	private Transform ticketListGridTransform_;

	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "NoHaveTickets_Label")]
	private UILabel noHaveTicketsLabel_;
	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "MyTicketCount_Label")]
	private UILabel myTicketCountLabel_;
	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "TakeAll_Button")]
	private UIEButtonForm takeAllButton_;
	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "Accept_Button")]
	private UIEButtonForm acceptButton_;

	[Melvezo.SceneInjection("UIRoot", "TicketUI_Panel", "TicketList", "DragArea")]
	private UIWidget ticketList_Dragarea_;

	#endregion

	#region TempValues

	/// <summary>
	/// Non-null only while a sender prompt sequence is running or awaiting the auto-response reply;
	/// setting it to null stops the popup and TicketAutoResponsed handlers from acting.
	/// </summary>
	private TicketAutoResponseState _ticketAutoResponseState;
	private UIObjectsInitializer _ui_objects_initializer = new UIObjectsInitializer();
	private UIMailScrollView _scrollView = new UIMailScrollView();

	#endregion

	public MailUIController()  {
    }

	public override void Update()  {
		base.Update();

		// Until the initializer reports Initialized it is fed the panel each frame; after that the
		// scroll view is updated only once InitReady has been called for it by
		// InitTicketsResources.
		if (!_ui_objects_initializer.Initialized) {
			_ui_objects_initializer.UpdatePanel(ticketUIPanel_.gameObject);
		} else if (_ui_objects_initializer.IsInitReady(ticketListScrollView_)) {
			_ui_objects_initializer.UpdateScrollView(ticketListScrollView_, ticketListGrid_, ticketUIPanel_, false);
		}
	}

	public override void LastUpdate()  {
		base.LastUpdate();

		// 메일 UI 가 열려 있지 않아도 Grid에 RepositionScrollItems 을 적용하고 있는 경우에 처리
		if (!UIELayerManager.GetVisible("TicketUI")) {
			return;
		}
		_scrollView.UpdateScroll();
	}

	public override void OnRegistered()  {
		base.OnRegistered();

		InitSlidingPanel("TicketUI", window_, backgroundSprite_, true);
		_scrollView.Init(ticketListScrollView_, ticketListPanel_, ticketListGrid_, ticketList_Dragarea_, mapController_);
	}

	/// <summary>
	/// Runs RefreshScrollView before UpdateButtonState because the refresh unchecks every cell, so
	/// the button state is computed from zero checked mails.
	/// </summary>
	protected void InitTicketsResources()  {
		UpdateMyTicketCount();
		RefreshScrollView();
		_ui_objects_initializer.InitReady(ticketListScrollView_);
		UpdateButtonState();
	}

	private void RefreshScrollView()  {
		_scrollView.UncheckAll();
		_scrollView.RefreshScrollView();
		_scrollView.RepositionScrollItems();
		// The empty label shows when the rebuilt list has no items, e.g. after the last mail was
		// used.
		ShowNoHaveTicketsLabel(_scrollView.Items.Count <= 0);
	}

	private void ShowNoHaveTicketsLabel(bool show)  {
		noHaveTicketsLabel_.gameObject.SetActive(show);
	}

	private void RemoveAllCells()  {
		_scrollView.Clear();
		ShowNoHaveTicketsLabel(true);
	}

	private void UpdateMyTicketCount()  {
		myTicketCountLabel_.text = strings.Format("TicketUI_Panel/MyTicketCount_Label", userInfo.Mails.Count, 99);
	}

	/// <summary>
	/// When offline it shows the not-logged-in popup and returns false, so callers can simply bail
	/// out.
	/// </summary>
	private bool CheckLoggedIn()  {
		if (!userInfo.IsOnline) {
			Dispatch(new PopupController.NotLoggedIn());
		}
		return userInfo.IsOnline;
	}

	/// <summary>
	/// Compares the checked count with userInfo.Mails.Count, not with the list items. With 3 mails:
	/// 0 checked gives TakeAll on and Accept off, 1 checked gives both on, 3 checked gives TakeAll
	/// off and Accept on; with 0 mails both are off.
	/// </summary>
	private void UpdateButtonState()  {
		int checked_mails = GetCheckedCellCount();
		int mails = userInfo.Mails.Count;
		if (mails == 0) {
			takeAllButton_.enabled = false;
			acceptButton_.enabled = false;
		} else if (checked_mails == 0) {
			takeAllButton_.enabled = true;
			acceptButton_.enabled = false;
		} else if (checked_mails == mails) {
			takeAllButton_.enabled = false;
			acceptButton_.enabled = true;
		} else {
			takeAllButton_.enabled = true;
			acceptButton_.enabled = true;
		}
	}

	private void CheckAllCells(bool check)  {
		if (check) {
			_scrollView.CheckAll();
		} else {
			_scrollView.UncheckAll();
		}
	}

	private int GetCheckedCellCount()  {
		return CheckedMails().Count;
	}

	private List<Mail> CheckedMails()  {
		return _scrollView.CheckedMails();
	}

	#region Handlers

	[Melvezo.Handler]
	private void Handler_OpenTicketUI(OpenTicketUI msg)  {
		UIELayerManager.SetVisible("TicketUI", true);
	}

	[Melvezo.Handler("TicketUI")]
	private void Handler_TicketUI_Layer_Enable(UIELayerManager.Showing msg)  {
		if(msg.Visible) {
			BeginPanelInnerTween(true, true);
		} else {
			// Closing resets the scroll position and drops every cell, so the next open rebuilds
			// from the model.
			ticketListScrollView_.ResetPosition();
			RemoveAllCells();

			// 메일 UI가 닫혀 있어도 Grid에 RepositionScrollItems 가 적용되도록 처리
			_scrollView.UpdateScroll();
		}
	}

	[Melvezo.Handler("TicketUI")]
	private void Handler_TicketUI_Layer_Enabled(UIELayerManager.Showed msg)  {
		if(msg.Visible) {
			InitTicketsResources();

			// Only when the server allows a manual refresh does it ask for the status of the
			// active friends' ids. The reply is routed by handler name to Handler_RefreshMessages,
			// which hides the indicator and rebuilds the list.
			if (serverInfo.CanRefreshStatusManually()) {
				systemMessageController_.ShowWaitingIndicator(true);
				var call = Cloud.QueryStatusEx.CallAsync(userInfo.ActiveFriends.Select(friend => friend.Id).ToList());
				call.handler = "TicketUI/RefreshMessages";
			}
		}
	}

	/// <summary>
	/// When a profile image finishes loading, every cell whose mail sender is that person and whose
	/// custom component exists gets the new texture.
	/// </summary>
	[Melvezo.Handler]
	private void Handler_TicketUI_CustomCell_DownloadImage(Person.ProfileLoaded msg) {
		List<UIBaseScrollView.BaseScrollItem> item_list = _scrollView.Items;
		for (int i = 0; i < item_list.Count; i++) {
			UIMailScrollView.ScrollItem scroll_item = item_list[i] as UIMailScrollView.ScrollItem;
			if (scroll_item.Mail.Sender != null 
				&& scroll_item.Mail.Sender == msg.Person && scroll_item.CellCustomComponent != null) {
				UITicketListCustomCell ticket_list_cell = scroll_item.CellCustomComponent as UITicketListCustomCell;
				ticket_list_cell.UpdateLoadedImage(msg.Person.GetProfileTexture());
			}
		}
	}

	#region Server Communication

	[Melvezo.Handler("TicketUI/RefreshMessages")]
	private void Handler_RefreshMessages(Cloud.QueryStatusEx.Response msg) {
		systemMessageController_.ShowWaitingIndicator(false);

		// On a failed query the list built when the panel opened stays as it is.
		if (msg.exception) {
			return;
		}
		InitTicketsResources();
	}

	#endregion

	#endregion

	#region Click Event

	[Melvezo.Handler("TicketUI_Panel/Exit_Button")]
	private void Handler_TicketUI_Panel_ExitButton(UIEEventDispatcher.Clicked msg) {
		ClosePanel();
	}

	[Melvezo.Handler("TicketUI_Panel/TakeAll_Button")]
	private void Handler_TicketUI_Panel_TakeAllButton(UIEEventDispatcher.Clicked msg)  {
		MasterAudio.PlaySound("ButtonPressed");
		CheckAllCells(true);
		UpdateButtonState();
	}

	[Melvezo.Handler("TicketUI_Panel/Accept_Button")]
	private void Handler_TicketUI_Panel_AcceptButton(UIEEventDispatcher.Clicked msg)  {
		MasterAudio.PlaySound("ButtonPressed");

		if (!CheckLoggedIn()) {
			return;
		}

		if (userInfo.Mails.Count <= 0) {
			Dispatch(new NoMessagePopup());
			return;
		}

		int checked_mails = GetCheckedCellCount();
		IsTakeMessagesPopup popup = new IsTakeMessagesPopup(){
			checkCount = checked_mails, 
		};

		Dispatch(popup, "IsTakeTicketsPopup", this);
	}
	
	[Melvezo.Handler("TicketList_ScrollView/Select_Toggle")]
	private void Handler_TicketListScrollView_SelectToggle(UIEEventDispatcher.StateChanged msg)  {
		// The toggle's parent holds the cell component, and the cell's mail is checked or
		// unchecked to match the toggle value.
		UIEEventDispatcher button = msg.Second as UIEEventDispatcher;
		UITicketListCustomCell cell = button.transform.parent.GetComponent<UITicketListCustomCell>();
		if(cell) {
			_scrollView.Check(cell.mail, msg.Value);
			UpdateButtonState();
		}
	}

	#endregion

	[Melvezo.Handler]
	private void Handler_ParseController_MessageUsed(ParseController.MessagesUsed msg)  {
		systemMessageController_.ShowWaitingIndicator(false);

		if(!msg.isServerContactSucceeded) {
			Dispatch(new UseMessageNetworkError());
			return;
		}

		RefreshScrollView();
		UpdateMyTicketCount();
		UpdateButtonState();

		if (userInfo.Mails.Count == 0) {
			ClosePanel();
		}
	}

	[Melvezo.Handler]
	private void Handler_ParseController_TicketAutoResponsed(ParseController.TicketAutoResponsed _)  {
		if (_ticketAutoResponseState != null) {
			QueryUseMessages msg = _ticketAutoResponseState.queryUseMessages;
			_ticketAutoResponseState = null;
			Dispatch(msg);
		}
	}

	#region user events

    [Melvezo.Handler("IsTakeTicketsPopup")]
    private void Handler_PopupController_IsTakeTickets(PopupController.ClosedPopupMessage msg) {
        if (msg.Accepted) {
			// 메일에 대해 자동 답례를 해줄지 결정하는 사용자 선택 팝업
			// 사용자 답변을 모두 받은 다음 메일 수령 절차를 밟음
			List<Mail> mails = CheckedMails();

			var queryUseMessages = new QueryUseMessages() {
				mails = mails, 
			};

			_ticketAutoResponseState = null;
			if (0 < mails.Count) {
				_ticketAutoResponseState = new TicketAutoResponseState();
				_ticketAutoResponseState.people = new List<Person>();
				for (int i = 0; i < mails.Count; i++) {
					Person person = mails[i].Sender;
					if (person == null || person.Id == Person.NANA_ID) {
						continue;
					}
					_ticketAutoResponseState.people.AddIfNotExist(person);
				}
				_ticketAutoResponseState.queryUseMessages = queryUseMessages;
				if (_ticketAutoResponseState.Advance()) {
					SendTicketAutoResponsePopup();
				} else {
					_ticketAutoResponseState = null;
				}
			} 
			
			if (_ticketAutoResponseState == null) {
				systemMessageController_.ShowWaitingIndicator(true);
				Dispatch(queryUseMessages);
			}
		}
    }

	[Melvezo.Handler("TicketUIController/AutoResponsePopup")]
	private void Handler_PopupController_AutoResponsePopup(PopupController.ClosedPopupMessage msg) {
		if (_ticketAutoResponseState != null) {
			string uid = _ticketAutoResponseState.person.Id;
			if (msg.Accepted) {
				if (_ticketAutoResponseState.friend) {
					_ticketAutoResponseState.revisits.Add(_ticketAutoResponseState.person);
				} else {
					_ticketAutoResponseState.accepts.Add(uid);
				}
			} else {
				if (!_ticketAutoResponseState.friend) {
					_ticketAutoResponseState.refuses.Add(uid);
				}
			}

			if (_ticketAutoResponseState.Advance()) {
				SendTicketAutoResponsePopup();
			} else {
				// The state is kept after this dispatch, so the later TicketAutoResponsed notice
				// can send the stored QueryUseMessages.
				systemMessageController_.ShowWaitingIndicator(true);
				Dispatch(new QueryTicketAutoResponse() {
					people = _ticketAutoResponseState.people,
					accepts = _ticketAutoResponseState.accepts,
					refuses = _ticketAutoResponseState.refuses,
					revisits = _ticketAutoResponseState.revisits,
				});
			}
		}
	}

	#endregion

	private void SendTicketAutoResponsePopup() {
		Dispatch(new TicketAutoResponsePopup(){
			name_facebook = _ticketAutoResponseState.person.Name,
			friend = _ticketAutoResponseState.friend,
		}, "TicketUIController/AutoResponsePopup");
	}

	/// <summary>
	/// Walks people with cursor i starting at -1, so the first Advance examines index 0 and each
	/// later call resumes after the last prompted person.
	/// </summary>
	private class TicketAutoResponseState {
		public List<Person> people;
		public Person person;
		public bool friend;
		public List<string> accepts = new List<string>();
		public List<string> refuses = new List<string>();
		public List<Person> revisits = new List<Person>();
		public QueryUseMessages queryUseMessages;

		private int i = -1;

		/// <summary>
		/// Moves the cursor to the next person who still needs a prompt. It returns true with
		/// person and friend set, or false when the list is done, the user is not loaded, or the
		/// relation cap is reached. Non-friends already ignored (refused before) are skipped
		/// without a prompt.
		/// </summary>
		public bool Advance() {
			if (people == null || userInfo.Profile == null) return false;

			i++;
			// The cap counts current active friends plus non-friends accepted so far. Once the cap
			// is reached no further prompts are shown, not even for friends, and i has already
			// moved past the last prompted person.
			if (userInfo.ActiveFriends.Count + accepts.Count >= GameData.MaxRelationCount) {
				return false;
			}

			person = null;
			// Stops at the first non-null person who is a friend or is not on the profile's
			// ignored list. Every skipped entry moves i forward, and running off the end leaves
			// person null.
			while (i < people.Count) {
				person = people[i];
				if (person != null) {
					friend = userInfo.FindFriend(person.Id) != null;
					if (friend || !userInfo.Profile.ignoredFriendList.Contains(person.Id)) {
						break;
					}
				}
				i++;
				person = null;
			} 

			return person != null;
		}
	}
}
