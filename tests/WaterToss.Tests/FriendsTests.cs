/*
 * Plays friends, hearts, permit requests, mail, nickname changes, Facebook linking and the
 * referrer code through the game's UI messages against GameServer. A single test can act as
 * several players. Start boots on a folder named after the device and logs in, which makes that
 * device's player the current one, while the server keeps every player's record. A static Witness
 * is replaced at each Start and records the popups and responses the tests wait on. Click and
 * ClosePopup dispatch the same messages a UI click and PopupController would. Dispose unregisters
 * the witness, clears the Facebook id variable and deletes every folder used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
	/// <summary>
	/// Friends, hearts, mail, Facebook and referrer, played against the GameServer stand-in with
	/// players of their own.
	/// </summary>
	public class FriendsTests : IDisposable
	{
		/// <summary>
		/// Every handler is VeryEarly, so a message is recorded before later-priority handlers run,
		/// including any handler that stops the dispatch.
		/// </summary>
		class Witness
		{
			public List<MessageBase> seen = new List<MessageBase>();
			[Handler(HandlerPriority.VeryEarly)] public void OnLogin(LoginController.LoginFinished m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnLinked(ParseController.FacebookLinkFinished m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnElsewhere(ParseController.UnlinkFacebookInOtherDevicePopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnEmpty(FriendUIController.NoFriendNamePopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnMe(FriendUIController.IsFriendNameIsMePopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnExists(FriendUIController.IsExistMyFriendPopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnAsk(FriendUIController.AskRemoveFriendPopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnName(Cloud.ChangeNickname.Response m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnDone(DelayedRequestController.CompletedAll m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnUsed(ParseController.MessagesUsed m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnTake(MailUIController.IsTakeMessagesPopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnAutoReply(MailUIController.TicketAutoResponsePopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnReferer(Cloud.RegisterReferer.Response m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnCode(ReferrerUIController.IsCorrectFriendCodePopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnCodeIsMe(ReferrerUIController.FriendCodeIsMePopup m) { seen.Add(m); }

			public T Last<T>() where T : MessageBase
			{
				// Returns the most recent message of that type, or null if none has been seen.
				return (T)seen.FindLast(m => m is T);
			}
		}

		static Witness witness;
		/// <summary>
		/// Every device folder a test used, collected so Dispose can delete them all.
		/// </summary>
		readonly List<string> folders = new List<string>();

		public void Dispose()
		{
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			witness = null;
			// Cleared so that a later test does not start with this test's Facebook id.
			Environment.SetEnvironmentVariable("WATERTOSS_FACEBOOK_ID", null);
			foreach (string folder in folders)
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
		}

		/// <summary>Starts the game as the device given, with that device's saved data, and logs
		/// it in; the player's id.</summary>
		string Start(string deviceId)
		{
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			// The folder is named after the device, so starting the same device again reuses its
			// saved data.
			string folder = Path.Combine(Path.GetTempPath(), "FriendsTests_" + deviceId);
			folders.Add(folder);
			Game.Boot(folder);
			// The device id is set after the boot and before the login request, which uses it.
			GameSystem.config["DeviceId"] = deviceId;
			witness = new Witness();
			GameSystem.RegisterObject(witness);
			GameSystem.Dispatch(new LoginController.RequestLogin());
			// A fresh witness is made at each Start, so the finish awaited here belongs to this
			// login, and it must have succeeded.
			Game.WaitFor(() => witness.Last<LoginController.LoginFinished>() != null);
			Assert.True(witness.Last<LoginController.LoginFinished>().Succeeded);
			return Model.userInfo.UserId;
		}

		static string NewDevice()
		{
			// A new id on each call keeps players from different tests apart on the shared server.
			return "device-" + Guid.NewGuid().ToString("N");
		}

		static void Click(string button, object sender = null)
		{
			// The button path is the routing name. The sender, when given, is the cell's
			// dispatcher, which tells the controller which row was clicked.
			GameSystem.Dispatch(new UIEEventDispatcher.Clicked(), button, sender);
			Program.Wait(0.2f);
		}

		/// <summary>Closes the popup the request opened, as PopupController does: the answer goes
		/// back under the request's own routing pair.</summary>
		static void ClosePopup(MessageBase request, bool accepted)
		{
			Assert.NotNull(request);
			// The answer travels under the request's First and Second, the pair its popup was
			// opened with.
			GameSystem.Dispatch(new PopupController.ClosedPopupMessage { Accepted = accepted }, request.First, request.Second);
			Program.Wait(0.2f);
		}

		static T Widget<T>(params string[] path) where T : Component
		{
			return GameObjectEx.Find(false, path).GetComponent<T>();
		}

		static void Open(string layer)
		{
			UIELayerManager.SetVisible(layer, true);
			Program.Wait(1f);
		}

		/// <summary>The device starts, its status is due a refresh, and its mail box opens with one mail.</summary>
		void OpenMailBox(string device)
		{
			Start(device);
			// Setting the last refresh to DateTime.MinValue makes a status refresh due, which
			// brings the new mail in.
			Model.serverInfo.RecentRefreshStatusTime = DateTime.MinValue;
			Open("TicketUI");
			// Waits until exactly one mail has arrived.
			Game.WaitFor(() => Model.userInfo.Mails.Count == 1);
		}

		static List<string> Friends(string id)
		{
			// The server stores friends as a List<object> of player ids.
			return ((List<object>)GameServer.FindUser(id)["Friends"]).ConvertAll(o => (string)o);
		}

		/// <summary>The button of the open list's cell for the friend, as the UIEEventDispatcher
		/// under that cell the click comes from.</summary>
		static UIEEventDispatcher CellButton<TCell>(Func<TCell, Person> person, string friendId, string button) where TCell : Component
		{
			foreach (TCell cell in UnityEngine.Object.FindObjectsOfType<TCell>())
			{
				// Skips cells with no person, cells for another friend and inactive cells.
				if (person(cell) == null || person(cell).Id != friendId || !cell.gameObject.activeInHierarchy)
					continue;
				// The button is searched by name anywhere below the cell.
				return cell.transform.FindChildByName(button).GetComponent<UIEEventDispatcher>();
			}
			// Throws if the open list has no active row for that friend.
			throw new InvalidOperationException("no cell for " + friendId);
		}

		/// <summary>Two players; the first adds the second by its code from the friend list.</summary>
		string StartWithFriend(out string other, out string otherDevice)
		{
			otherDevice = NewDevice();
			// The other device starts first, so its player exists on the server before it is
			// added. Starting the second device then makes that player current.
			string friend = other = Start(otherDevice);
			string me = Start(NewDevice());
			Open("FriendUI");
			// The friend code typed in is the other player's id.
			Widget<UIInput>("UIRoot", "FriendUI_Panel", "SearchFriend_Input").value = other;
			Click("FriendUI_Panel/AddFriend_Button");
			Game.WaitFor(() => Model.userInfo.FindFriend(friend) != null);
			// The friend list is closed so the calling test opens it fresh.
			UIELayerManager.SetVisible("FriendUI", false);
			return me;
		}

		[Fact]
		public void LinkFacebook_LinksTheAccountOnTheServer()
		{
			// Each test uses a random Facebook id, so links made on the shared server do not
			// clash.
			string facebookId = "fb" + Guid.NewGuid().ToString("N").Substring(0, 10);
			Environment.SetEnvironmentVariable("WATERTOSS_FACEBOOK_ID", facebookId);
			// Logs out first so the link starts from a logged-out state.
			FB.Logout();
			string me = Start(NewDevice());
			// Facebook is set up once billing is (ParseController.InitFacebook).
			GameSystem.Dispatch(new IAPController.Initialized());

			Click("Map_Panel/Facebook_Button");
			// Waits for the finish that reports the server was reached.
			Game.WaitFor(() => witness.seen.Exists(m => m is ParseController.FacebookLinkFinished && ((ParseController.FacebookLinkFinished)m).isServerContactSucceeded));

			Assert.Equal(facebookId, GameServer.FindUser(me)["FacebookId"]);
			Assert.Equal(facebookId, Model.userInfo.Profile.facebookId);
			Assert.True(GameSystem.FindModule<FBController>().IsLinked);
		}

		[Fact]
		public void LinkFacebook_OfAnAccountLinkedElsewhere_AsksAndForcesTheLink()
		{
			string facebookId = "fb" + Guid.NewGuid().ToString("N").Substring(0, 10);
			Environment.SetEnvironmentVariable("WATERTOSS_FACEBOOK_ID", facebookId);
			FB.Logout();
			string other = Start(NewDevice());
			// The other player is linked to the same Facebook id directly on the server before
			// this device starts.
			GameServer.SetUserField(other, "FacebookId", facebookId);
			string me = Start(NewDevice());
			GameSystem.Dispatch(new IAPController.Initialized());

			Click("Map_Panel/Facebook_Button");
			Game.WaitFor(() => witness.Last<ParseController.UnlinkFacebookInOtherDevicePopup>() != null);
			// Accepting the popup forces the link: this player takes the id, and the other's field
			// is emptied.
			ClosePopup(witness.Last<ParseController.UnlinkFacebookInOtherDevicePopup>(), true);
			Game.WaitFor(() => witness.Last<ParseController.FacebookLinkFinished>() != null);

			Assert.Equal(facebookId, GameServer.FindUser(me)["FacebookId"]);
			Assert.Equal("", GameServer.FindUser(other)["FacebookId"]);
		}

		[Fact]
		public void AddFriend_ByCode_MakesThemFriends_AndWrongCodesGetTheirPopups()
		{
			string other = Start(NewDevice());
			string me = Start(NewDevice());
			Open("FriendUI");
			UIInput input = Widget<UIInput>("UIRoot", "FriendUI_Panel", "SearchFriend_Input");

			// An empty code gets the no-name popup.
			input.value = "";
			Click("FriendUI_Panel/AddFriend_Button");
			Assert.NotNull(witness.Last<FriendUIController.NoFriendNamePopup>());

			// The player's own id gets the popup for adding oneself.
			input.value = me;
			Click("FriendUI_Panel/AddFriend_Button");
			Assert.Equal(me, witness.Last<FriendUIController.IsFriendNameIsMePopup>().FriendCode);

			input.value = other;
			Click("FriendUI_Panel/AddFriend_Button");
			Game.WaitFor(() => Model.userInfo.FindFriend(other) != null);
			Assert.Contains(other, Friends(me));
			// After a successful add, the input is cleared.
			Assert.Equal("", input.value);

			// Adding a friend already on the list gets the already-exists popup.
			input.value = other;
			Click("FriendUI_Panel/AddFriend_Button");
			Assert.Equal(other, witness.Last<FriendUIController.IsExistMyFriendPopup>().FriendCode);
		}

		[Fact]
		public void RemoveFriend_IsQueued_AndSentWhenThePanelsClose()
		{
			string other, otherDevice;
			string me = StartWithFriend(out other, out otherDevice);
			Open("FriendUI");

			var button = CellButton<UIFriendListCustomCell>(c => c.person, other, "RemoveFriend_Button");
			Click("FriendList_ScrollView/RemoveFriend_Button", button);
			Assert.Equal(other, witness.Last<FriendUIController.AskRemoveFriendPopup>().person.Id);
			// The removal is accepted, yet the server still lists the friend: the removal is only
			// queued.
			ClosePopup(witness.Last<FriendUIController.AskRemoveFriendPopup>(), true);
			Assert.Contains(other, Friends(me));

			// Closing the friend list hands over to the send-ticket list, whose close sends the queue.
			Click("FriendUI_Panel/Exit_Button");
			// Two seconds let the send-ticket list open before its exit is clicked.
			Program.Wait(2f);
			Click("SendTicketUI_Panel/Exit_Button");
			Game.WaitFor(() => !Friends(me).Contains(other));
		}

		[Fact]
		public void ChangeNickname_SendsTheName_AndAnEmptyOneIsRefused()
		{
			string me = Start(NewDevice());
			Open("FriendUI");

			// The submitted text is routed under the input's panel path.
			GameSystem.Dispatch(new UIEEventDispatcher.InputSubmited { Text = "Marine" }, "FriendUI_Panel/ChangeNickname_Input");
			Game.WaitFor(() => witness.Last<Cloud.ChangeNickname.Response>() != null);
			Assert.Equal("Marine", GameServer.FindUser(me)["Name"]);
			Assert.Equal("Marine", Widget<UIInput>("UIRoot", "FriendUI_Panel", "ChangeNickname_Input").value);

			// Cleared so that Last finds the response to the next submission, not the previous
			// one.
			witness.seen.Clear();
			// A name of only spaces is answered with ImpossibleNickname, and the server keeps
			// "Marine".
			GameSystem.Dispatch(new UIEEventDispatcher.InputSubmited { Text = "  " }, "FriendUI_Panel/ChangeNickname_Input");
			Game.WaitFor(() => witness.Last<Cloud.ChangeNickname.Response>() != null);
			Assert.Equal((int)Cloud.ChangeNickname.Code.ImpossibleNickname, witness.Last<Cloud.ChangeNickname.Response>().code);
			Assert.Equal("Marine", GameServer.FindUser(me)["Name"]);
		}

		[Fact]
		public void SendHeart_ToAFriend_PutsAHeartMailInItsMailBox()
		{
			string other, otherDevice;
			string me = StartWithFriend(out other, out otherDevice);
			// Opens the send-ticket list in heart mode.
			GameSystem.Dispatch(new SendTicketUIController.OpenSendTicketUI { type = SendTicketUIController.Type.Heart });
			Program.Wait(1f);

			var button = CellButton<UISendTicketListCustomCell>(c => c.person, other, "SendTicket_Button");
			Click("SendTicketList_ScrollView/SendTicket_Button", button);
			Click("SendTicketUI_Panel/Exit_Button");
			// Closing the list flushes the queued requests, and CompletedAll reports that all of
			// them were done.
			Game.WaitFor(() => witness.Last<DelayedRequestController.CompletedAll>() != null);
			// A sent time is recorded for the friend who got the heart.
			Assert.NotNull(Model.userInfo.GetHeartSentTime(other));

			// Switches to the friend's device to read its mail box.
			OpenMailBox(otherDevice);
			Assert.True(Model.userInfo.Mails[0] is HeartMail);
			Assert.Equal(me, Model.userInfo.Mails[0].Sender.Id);
		}

		[Fact]
		public void RequestPermit_OfAFriend_PutsAPermitRequestInItsMailBox()
		{
			string other, otherDevice;
			string me = StartWithFriend(out other, out otherDevice);

			// Permit mode is opened with an empty permitsData list.
			GameSystem.Dispatch(new SendTicketUIController.OpenSendTicketUI { type = SendTicketUIController.Type.Permits, permitsData = new List<object>() });
			Program.Wait(1f);
			var button = CellButton<UISendTicketListCustomCell>(c => c.person, other, "RequestTicket_Button");
			Click("SendTicketList_ScrollView/RequestTicket_Button", button);
			Click("SendTicketUI_Panel/Exit_Button");
			// Waits until the controller's queue of permit requests is empty.
			Game.WaitFor(() => GameSystem.FindModule<DelayedRequestController>().HeartPermits.Count == 0);

			OpenMailBox(otherDevice);
			Assert.True(Model.userInfo.Mails[0] is PermitRequestMail);
			Assert.Equal(me, Model.userInfo.Mails[0].Sender.Id);
		}

		[Fact]
		public void MailBox_ListsAHeart_AndAcceptingItAddsAHeart_AfterTheAutoReplyPrompt()
		{
			string myDevice = NewDevice();
			string me = Start(myDevice);
			string otherDevice = NewDevice();
			string other = Start(otherDevice);
			// The call is made while the other player is current. The heart reaches me with that
			// player as its sender, as the cell lookup below expects.
			GameServer.Call("SendHearts", new Dictionary<string, object> { { "ReceiverIds", new List<object> { me } } });
			OpenMailBox(myDevice);
			// The heart count is taken after the mail box has opened, so only the accepted heart
			// can change it.
			int hearts = Model.gameInfo.heartAmount;
			Program.Wait(0.5f);
			Assert.True(Model.userInfo.Mails[0] is HeartMail);

			// The heart's cell is ticked.
			Assert.True(UICamera.Click(CellButton<WaterToss.UITicketListCustomCell>(c => c.mail.Sender, other, "Select_Toggle").gameObject));
			Program.Wait(0.2f);
			Click("TicketUI_Panel/Accept_Button");
			// One mail is ticked, so the confirm popup counts 1.
			Assert.Equal(1, witness.Last<MailUIController.IsTakeMessagesPopup>().checkCount);
			ClosePopup(witness.Last<MailUIController.IsTakeMessagesPopup>(), true);
			// The sender is no friend yet: the auto-reply prompt asks to befriend it.
			Assert.False(witness.Last<MailUIController.TicketAutoResponsePopup>().friend);
			ClosePopup(witness.Last<MailUIController.TicketAutoResponsePopup>(), true);
			Game.WaitFor(() => witness.Last<ParseController.MessagesUsed>() != null);

			Assert.True(witness.Last<ParseController.MessagesUsed>().isServerContactSucceeded);
			Assert.Equal(hearts + 1, Model.gameInfo.heartAmount);
			Assert.Empty(Model.userInfo.Mails);
			// Accepting the befriend prompt made the sender a friend on the server.
			Assert.Contains(other, Friends(me));

			// A heart from a friend: the prompt offers a heart back, and accepting sends it.
			Start(otherDevice);
			GameServer.Call("SendHearts", new Dictionary<string, object> { { "ReceiverIds", new List<object> { me } } });
			OpenMailBox(myDevice);
			Program.Wait(0.5f);
			Assert.True(UICamera.Click(CellButton<WaterToss.UITicketListCustomCell>(c => c.mail.Sender, other, "Select_Toggle").gameObject));
			Program.Wait(0.2f);
			Click("TicketUI_Panel/Accept_Button");
			ClosePopup(witness.Last<MailUIController.IsTakeMessagesPopup>(), true);
			// This time the prompt is the heart-back offer.
			Assert.True(witness.Last<MailUIController.TicketAutoResponsePopup>().friend);
			ClosePopup(witness.Last<MailUIController.TicketAutoResponsePopup>(), true);
			Game.WaitFor(() => witness.Last<ParseController.MessagesUsed>() != null);
			OpenMailBox(otherDevice);
			// The heart sent back sits in the other player's mail box with me as its sender.
			Assert.Equal(me, Model.userInfo.Mails[0].Sender.Id);
		}

		[Fact]
		public void MailBox_ListsUnreadMail_BeforeReadMessages()
		{
			// The heart is unread and expires sooner. The message is read and expires later.
			var read = new UIMailScrollView.ScrollItem { Mail = new MessageMail { HasRead = true, ExpireTime = DateTime.UtcNow.AddDays(2) } };
			var heart = new UIMailScrollView.ScrollItem { Mail = new HeartMail { ExpireTime = DateTime.UtcNow.AddDays(1) } };
			var items = new List<UIBaseScrollView.BaseScrollItem> { read, heart };
			items.Sort(new UIMailScrollView.Comparer());
			// The comparer puts the heart first.
			Assert.Same(heart, items[0]);
		}

		[Fact]
		public void RegisterReferrer_SendsTheCode_AndItsOwnCodeGetsItsPopup()
		{
			string other = Start(NewDevice());
			string me = Start(NewDevice());
			Open("ReferrerUI");
			UIInput input = Widget<UIInput>("UIRoot", "ReferrerUI_Panel", "Text_Input");

			// The player's own code gets its own popup, and no confirm popup opens.
			input.value = me;
			Click("ReferrerUI_Panel/AddFriend_Button");
			Assert.NotNull(witness.Last<ReferrerUIController.FriendCodeIsMePopup>());
			Assert.Null(witness.Last<ReferrerUIController.IsCorrectFriendCodePopup>());

			input.value = other;
			Click("ReferrerUI_Panel/AddFriend_Button");
			// A valid code asks for confirmation first, and only accepting sends it.
			ClosePopup(witness.Last<ReferrerUIController.IsCorrectFriendCodePopup>(), true);
			Game.WaitFor(() => witness.Last<Cloud.RegisterReferer.Response>() != null);

			// Code 0 is the success answer, and the server stores the code in the player's Referer
			// field.
			Assert.Equal(0, witness.Last<Cloud.RegisterReferer.Response>().code);
			Assert.Equal(other, GameServer.FindUser(me)["Referer"]);
		}
	}
}
