using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parse;
using Melvezo;
using Cloud;
using WaterToss;
using static WaterToss.GameInfo;

public class ParseController : Module
{
    public class RequestFacebookLink : MessageBase
    {
    }

    public class UnlinkFacebookInOtherDevicePopup : MessageBase
    {
    }

    public class MarketOpened_ExitClient : MessageBase
    {
    }

    public class ParseResponseMessage : MessageBase
    {
        private bool isSucceeded;
        public bool isServerContactSucceeded
        {
            get
            {
                return isSucceeded;
            }
            set
            {
                isSucceeded = value;
            }
        }

        private int errCode;
        public int parseErrorCode
        {
            get
            {
                return errCode;
            }
            set
            {
                errCode = value;
            }
        }

        public ParseResponseMessage()
        {
            isServerContactSucceeded = false;
        }
    }

    public class RequestQueryChangeNickname : MessageBase
    {
        public string nickname;
    }

    public class FacebookLinkFinished : ParseResponseMessage
    {
    }

    [Injection]
    FBController m_facebookController;

    public class RecommendUpdatePopup : ParseResponseMessage
    {
    }

    public class HeartSent : ParseResponseMessage
    {
        public Person receiver;
    }

    public class MessagesUsed : ParseResponseMessage
    {
        public List<Mail> usedMessages;
    }

    public class TicketAutoResponsed : ParseResponseMessage
    {
    }

    public class GetStageRecords : ParseResponseMessage
    {
        public int stage;
    }

    public class CashPurchased : ParseResponseMessage
    {
        public string productId;
        public string receipt;
        public int changedCash;
        public int changedHeart;
        public int bonusHeart;
        public Dictionary<string, object> cashItems;
    }

    public class ItemPurchased : ParseResponseMessage
    {
        public string productId;
        public bool isHeartItem;
        public bool isPermitItem;
        public int changedCash;
        public int changedHeart;
        public int bonusHeart;
    }

    public class QueryStagePermit : ParseResponseMessage
    {
        public int startingStage;
    }

    public class StagePermitted : ParseResponseMessage
    {
        public int stage;
        public List<ParseUser> permittedUsers;
        public DateTime nextPermitDateTime;
        public DateTime nextPermitTermCloseDateTime;
        public List<object> permittedUserIds;
        public int resultCode;
        public int permitPurchasedStage;
    }

    public class FacebookLinked : ParseResponseMessage
    {
        public int bonusCashAmount;
        public int bonusHeartAmount;
    }

    public class FacebookLinkedPopup : MessageBase
    {
        public int bonusCashAmount;
    }

    public class QueryChangeNameFromFacebook : ParseResponseMessage
    {
        public string nickname;
    }

    public class QueryTicketAutoResponseState : MessageBase
    {
        public MailUIController.QueryTicketAutoResponse query;
        public Step step;
        public bool isStepSucceeded;
        public List<object> newIgnoredFriendIds;
        public List<object> newFriendIds;

        public enum Step
        {
            Initial = 0,
            IgnoredFriendIds = 1,
            FriendIds = 2,
        }
    }

    public override void Update()
    {
        RefreshStatus();
    }
    public override void OnRegistered()
    {
        InitializeParseComponent();
    }
    /// <summary>
    /// Polls friend and mail status only while the map layer is shown, the client is online and the
    /// refresh timer allows it; the refresh time is stamped at request time, so a slow reply does
    /// not cause a second request.
    /// </summary>
    void RefreshStatus()
    {
        if (!UIELayerManager.GetVisible("Map"))
        {
            return;
        }

        if (!Model.userInfo.IsOnline)
            return;

        if (!Model.serverInfo.CanRefreshStatus())
            return;

        var ret = Cloud.QueryStatusEx.CallAsync(Model.userInfo.ActiveFriends.Select(friend => friend.Id).ToList());
        // The "Refresh" handler name routes the reply to Handler_Refresh_QueryStatus.
        ret.handler = "Refresh";

        Model.serverInfo.UpdateRefreshStatusTime();
    }

    public static void InitializeParseComponent()
    {
        var parse = GameObject.FindObjectOfType<Parse.ParseInitializeBehaviour>();
        if (parse == null)
        {
            Debug.LogError("ParseController.OnRegistered(): Can't find the ParseInitializeBehavior");
            return;
        }
        // The app id and key are filled in from locale config and Awake is called again only when
        // no key was set on the component, so a configured key is left untouched.
        if (parse.dotnetKey.IsNullOrEmpty())
        {
            parse.applicationID = LocaleConfig.parseAppID;
            parse.dotnetKey = LocaleConfig.parseDotnetKey;
            parse.Awake();
        }
    }

    [Handler("ParseController/LowVersion")]
    void Handler_ParseController_LowVersion_Popup(PopupController.ClosedPopupMessage msg)
    {
        Application.OpenURL(LocaleConfig.clientStoreURL);
        // Quitting is deferred through a reserved dispatch so the store URL can open before the
        // app exits.
        GameSystem.ReserveDispatch(0.0f, new MarketOpened_ExitClient());
    }

    [Handler]
    void Handler_LowVersion_MarketOpened(MarketOpened_ExitClient msg)
    {
        Application.Quit();
    }

    [Handler("ParseController/AccountBlockedPopup")]
    void Handler_ParseController_AccountBlockedPopup_Popup(PopupController.ClosedPopupMessage msg)
    {
        Application.Quit();
    }

    [Handler("ParseController/RecommendUpdatePopup")]
    void Handler_RecommendUpdatePopup(PopupController.ClosedPopupMessage msg)
    {
        if (!msg.Accepted)
        {
            return;
        }

        Application.OpenURL(LocaleConfig.clientStoreURL);
        GameSystem.ReserveDispatch(0.0f, new MarketOpened_ExitClient());
    }

    [Handler]
    void Handler_IAPController_Initialized(IAPController.Initialized msg)
    {
        InitFacebook();
    }
    /// <summary>
    /// In the editor Facebook is never initialised. On a device, a first launch with no linked
    /// Facebook id initialises without a token and clears the first-launch flag; every other case
    /// initialises with the token.
    /// </summary>
    void InitFacebook()
    {
        bool hasAccessToken = true;

        if (Application.isEditor)
        {
            hasAccessToken = false;
        }
        else
        {
            if ((Model.userInfo.Profile == null || string.IsNullOrEmpty(Model.userInfo.Profile.facebookId))
                && Model.userInfo.IsFirstLaunch)
            {
                m_facebookController.Init(false);
                hasAccessToken = false;

                Model.userInfo.IsFirstLaunch = false;
                Model.userInfo.FacebookUserName = "";
            }
        }

        if (hasAccessToken)
        {
            m_facebookController.Init(true);
        }
    }

    [Handler]
    public void Handler_WaterTossController_StageFinished(WaterTossController.StageFinished msg)
    {
        if (!Model.userInfo.IsOnline)
            return;
        
        if (msg.isStageCleared)
        {
            // On a friend-introduction stage the review popup branch is not checked.
            if (Model.gameData.IsIntroducingFriendStage(Model.gameInfo.playingStage))
            {
                Cloud.IntroduceFriends.CallAsync();
            }
            else if (Model.gameData.IsReviewPopupStage(Model.gameInfo.playingStage))
            {
                IdleMessageController.Enqueue(new ReviewEventController.RequestReviewEvent());
            }
        }
    }

    [Handler("ParseController/Cheated")]
    void Handler_ParseController_Cheated_Popup(PopupController.ClosedPopupMessage msg)
    {
        Application.Quit();
    }

    [Handler]
    void Handler_FacebookLoginRequest(RequestFacebookLink message)
    {
        m_facebookController.Login();
    }

    [Handler]
    void Handler_FBController_UserInformationFetched(FBController.UsersFetched message)
    {
        if (!message.Succeeded)
        {
            GameSystem.Dispatch(new FacebookLinkFinished());
            return;
        }

        // The same Facebook account as the one already stored needs no server link, only the
        // friend import.
        if (Model.userInfo.Profile.facebookId == m_facebookController.User.id)
        {
            Model.userInfo.FacebookUserName = m_facebookController.User.name;

            FindAllFacebookFriends();
        }
        else
        {
            Cloud.LinkFacebook.CallAsync(m_facebookController.User.id);
        }
    }

    [Handler]
    public void Handler_LinkFacebook_Response(Cloud.LinkFacebook.Response response)
    {
        if (response.exception)
        {
            GameSystem.Dispatch(new FacebookLinkFinished());
        }
        else if (response.code >= 0)
        {
            var msg = new FacebookLinked
            {
                isServerContactSucceeded = true,
                bonusCashAmount = response.rewardMileage,
            };

            GameSystem.Dispatch(msg);
        }
        else if (response.code == -1)
        {
            GameSystem.Dispatch(new UnlinkFacebookInOtherDevicePopup(), "ParseController_UnlinkFacebookInOtherDevicePopup", this);
        }
        else
        {
            GameSystem.Dispatch(new FacebookLinkFinished());
        }
    }

    [Handler]
    void Handler_FacebookLinked(FacebookLinked message)
    {
        if (!message.isServerContactSucceeded)
        {
            return;
        }

        // Cash and hearts are resent unchanged; only the bonus hearts from linking are new.
        SyncToServer(Model.gameInfo.cash, Model.gameInfo.heartAmount, message.bonusHeartAmount);
        GameSystem.Dispatch(new FacebookLinkedPopup { bonusCashAmount = message.bonusCashAmount });

        // isFirstLaunch is set back to true after a successful link.
        Model.userInfo.IsFirstLaunch = true;
        Model.userInfo.FacebookUserName = m_facebookController.User.name;

        Model.userInfo.Profile.facebookId = m_facebookController.User.id;

        // A player who never chose a nickname takes the Facebook name, and the friend import then
        // runs from the "Facebook" nickname reply; otherwise friends are imported straight away.
        if (Model.userInfo.Profile.hasNickName == false)
        {
            var changeNameMsg = new QueryChangeNameFromFacebook();
            changeNameMsg.nickname = Model.userInfo.FacebookUserName;

            GameSystem.Dispatch(changeNameMsg);
        }
        else
        {
            FindAllFacebookFriends();
        }
    }

    [Handler]
    void Handler_ChangeNameFromFacebook(QueryChangeNameFromFacebook message)
    {
        var ret = Cloud.ChangeNickname.CallAsync(message.nickname,
            true);
        // The "Facebook" handler name makes the reply continue the link flow by importing friends.
        ret.handler = "Facebook";
    }

    [Handler]
    public void Handler_ForceLinkFacebook_Response(Cloud.ForceLinkFacebook.Response response)
    {
        if (!response.exception && response.code >= 0)
        {
            Model.userInfo.IsFirstLaunch = true;
            Model.userInfo.FacebookUserName = m_facebookController.User.name;

            Model.userInfo.Profile.facebookId = m_facebookController.User.id;

            if (Model.userInfo.Profile.hasNickName == false)
            {
                var changeNameMsg = new QueryChangeNameFromFacebook();
                changeNameMsg.nickname = Model.userInfo.FacebookUserName;

                GameSystem.Dispatch(changeNameMsg);
            }
            else
            {
                FindAllFacebookFriends();
            }
        }
        else
        {
            GameSystem.Dispatch(new FacebookLinkFinished());
        }
    }

    [Handler("ParseController_UnlinkFacebookInOtherDevicePopup")]
    void Handler_PopupController_UnlinkFacebookInOtherDevicePopup(PopupController.ClosedPopupMessage message)
    {
        if (message.Accepted)
        {
            Cloud.ForceLinkFacebook.CallAsync(m_facebookController.User.id);
        }
        else
        {
            FB.Logout();
            GameSystem.Dispatch(new FacebookLinkFinished());
        }
    }

    void FindAllFacebookFriends()
    {
        // The player's own entry is left out so the query asks only for friends.
        var friendShipList = new List<string>(m_facebookController.FriendshipList.Count);

        foreach (var friendship in m_facebookController.FriendshipList)
        {
            if (friendship.Value != m_facebookController.User)
            {
                friendShipList.Add(friendship.Key);
            }
        }

        Cloud.QueryFacebookUsersEx.CallAsync(friendShipList);
    }

    [Handler]
    public void Handler_QueryFacebookUsers_Response(Cloud.QueryFacebookUsersEx.Response response)
    {
        if (response.exception)
        {
            GameSystem.Dispatch(new FacebookLinkFinished());
            return;
        }

        for (int i = 0; i < response.users.Count; ++i)
        {
            var person = Model.userInfo.AddOrUpdatePerson(response.users[i]);

            // Users already in a relationship with the player are not added again as plain
            // friends.
            if (false == Model.userInfo.Profile.friendList.Contains(person.Id))
            {
                Model.userInfo.Profile.friendList.AddIfNotExist(person.Id);
            }
        }

        Model.userInfo.RefreshActiveFriends(true);

        GameSystem.Dispatch(new StorageController.RequestSave());

        var msg = new FacebookLinkFinished
        {
            isServerContactSucceeded = true
        };

        GameSystem.Dispatch(msg);
    }

    [Handler]
    public void Handler_RemoveFriend_Response(Cloud.RemoveFriends.Response response)
    {
        if (!response.exception &&
            response.code >= 0)
        {
            for (int i = 0; i < response.removedIds.Count; i++)
            {
                var friendUserId = response.removedIds[i] as string;

                if (friendUserId != null)
                {
                    Model.userInfo.Persons.Remove(friendUserId);
                }
            }

            Model.userInfo.Profile.friendList = response.friendIds;
            Model.userInfo.RefreshActiveFriends(true);
        }
    }

    [Handler]
    void Handler_QueryChangeNickname(RequestQueryChangeNickname message)
    {
        // With no current user, a failed response is built locally so waiting listeners still get
        // a reply with the requested name.
        if(Model.userInfo.Profile == null)
        {
            ChangeNickname.Response fakeResponse = new ChangeNickname.Response
            {
                exception = true,
                name = message.nickname,
            };

            GameSystem.Dispatch(fakeResponse);

            return;
        }

        QueryChangeNickname(message);
    }

    void QueryChangeNickname(RequestQueryChangeNickname message)
    {
        string nickName = message.nickname;

        //앞뒤의 공백을 제거한다.
        nickName = nickName.Trim();

        //변경할 닉네임이 여려줄일 때 첫줄만 취한다.
        string[] tempHelpArray = nickName.Split(
            new[] { '\r', '\n' },
            StringSplitOptions.RemoveEmptyEntries);

        // A name that is empty or only line breaks after trimming becomes an empty string, and it
        // is still sent to the server.
        nickName = tempHelpArray.Length > 0 ? tempHelpArray[0] : string.Empty;

        ChangeNickname.CallAsync(nickName, false);
    }

    /// <summary>
    /// Early priority updates the stored nickname before other listeners of the same reply read it.
    /// </summary>
    [Handler(HandlerPriority.Early)]
    public void Handler_ChangeNickname_Response(Cloud.ChangeNickname.Response response)
    {
        if (response.exception || response.code < 0)
        {
            return;
        }

        Model.userInfo.Profile.nickName = response.name;
        Model.userInfo.AddOrUpdatePerson(Model.userInfo.Profile.parseUser);

        GameSystem.Dispatch(new StorageController.RequestSave());
    }

    [Handler("Facebook", HandlerPriority.Early)]
    public void Handler_ChangeNickname_Response_FromFacebook(Cloud.ChangeNickname.Response response)
    {
        if (response.exception || response.code < 0)
        {
            return;
        }

        FindAllFacebookFriends();
    }

    [Handler]
    public void Handler_AddFriend_Response(Cloud.AddFriend.Response response)
    {
        if (!response.exception &&
            response.code >= 0)
        {
            Model.userInfo.Profile.friendList = response.result;
            Model.userInfo.AddOrUpdatePerson(response.friend);
            Model.userInfo.RefreshActiveFriends(true);
        }
    }

    [Handler]
    void Handler_QueryUseTickets(MailUIController.QueryUseMessages msg)
    {
        var messageIds = new List<string>(); 
        
        for (int i = 0, icount = msg.mails.Count;
            i < icount; ++i)
        {
            messageIds.Add(msg.mails[i].objectId);
        }

        var result = Cloud.UseMessages.CallAsync(messageIds);
        result.ut = msg;
    }

    [Handler]
    public void Handler_UseMessages_Response(Cloud.UseMessages.Response response)
    {
        var msg = response.ut as MailUIController.QueryUseMessages;

        if (!response.exception &&
            response.code >= 0)
        {
            // Each heart mail adds one heart locally before the sync, so three heart mails raise
            // the count by three.
            int heartCount = 0;
            for (int i = 0; i < msg.mails.Count; i++)
            {
                var heartMail = msg.mails[i] as HeartMail;
                if (heartMail != null)
                {
                    heartCount++;
                }
            }
            Model.gameInfo.heartAmount += heartCount;

            for (int i = 0; i < msg.mails.Count; ++i)
            {
                Model.userInfo.Mails.Remove(msg.mails[i]);
            }
            Model.userInfo.MessageCount = Model.userInfo.Mails.Count;

            SyncToServer(response.TotalCash,
                Model.gameInfo.heartAmount,
                0);
            if (response.TotalItems != null)
            {
                Model.gameInfo.SetItemsFromParse(response.TotalItems.dictionary);
            }

            GameSystem.Dispatch(new StorageController.RequestSave());

            var parseMsg = new MessagesUsed
            {
                isServerContactSucceeded = true,
                usedMessages = msg.mails,
            };
            GameSystem.Dispatch(parseMsg);
        }
        else
        {
            GameSystem.Dispatch(new MessagesUsed());
        }
    }

    [Handler]
    void Handler_QueryTicketAutoResponses(MailUIController.QueryTicketAutoResponse msg)
    {
        QueryTicketAutoResponseState state = new QueryTicketAutoResponseState();
        state.query = msg;

        Handler_QueryTicketAutoResponseState(state);
    }

    /// <summary>
    /// Runs the ticket auto-response as a chain of steps: Initial sends hearts and ignores,
    /// IgnoredFriendIds adds friends, FriendIds applies the result. A step that waits on the server
    /// returns, and the response handler advances the step and redispatches this same state.
    /// </summary>
    [Handler]
    void Handler_QueryTicketAutoResponseState(QueryTicketAutoResponseState state)
    {
        bool goNextStep = false;

        if (state.step == QueryTicketAutoResponseState.Step.Initial)
        {
            goNextStep = false;

            // Sending hearts carries no ut and is not awaited, so its result never blocks or
            // fails the chain.
            if (state.query.revisits.Count > 0)
            {
                var personIds = new List<string>();

                foreach (var person in state.query.revisits)
                {
                    personIds.Add(person.Id);
                }

                Cloud.SendHearts.CallAsync(personIds);
            }

            if (state.query.refuses.IsEmpty() == false)
            {
                var ret = Cloud.AddIgnoredFriends.CallAsync(state.query.refuses);
                ret.ut = state;
            }
            else
            {
                state.step = (QueryTicketAutoResponseState.Step)(state.step + 1);
                goNextStep = true;
            }
        }

        if (state.step == QueryTicketAutoResponseState.Step.IgnoredFriendIds)
        {
            // Reaching this step from a server reply with isStepSucceeded false ends the chain
            // with an empty, unsuccessful MessagesUsed.
            if (state.isStepSucceeded == false && goNextStep == false)
            {
                state = null;

                GameSystem.Dispatch(new MessagesUsed());
                return;
            }

            // Reset so the FriendIds block judges only whether the add-friends step itself was
            // skipped.
            goNextStep = false;

            if (state.newIgnoredFriendIds != null)
            {
                Model.userInfo.Profile.ignoredFriendList = state.newIgnoredFriendIds;
            }

            if (state.query.accepts.IsEmpty() == false)
            {
                var ret = Cloud.AddFriends.CallAsync(state.query.accepts);
                ret.ut = state;
            }
            else
            {
                state.step = (QueryTicketAutoResponseState.Step)(state.step + 1);
                goNextStep = true;
            }
        }

        if (state.step == QueryTicketAutoResponseState.Step.FriendIds)
        {
            if (state.isStepSucceeded == false && goNextStep == false)
            {
                state = null;

                GameSystem.Dispatch(new MessagesUsed());
                return;
            }

            if (state.newFriendIds != null)
            {
                foreach (var objectId in state.newFriendIds)
                {
                    var findedPerson = state.query.people.Find(
                        person =>
                        {
                            return person.Id.Equals(objectId);
                        });
                    if (findedPerson == null)
                    {
                        continue;
                    }

                    Model.userInfo.Persons.AddOrUpdate(findedPerson.Id, findedPerson);
                }

                Model.userInfo.Profile.friendList = state.newFriendIds;
                Model.userInfo.RefreshActiveFriends(true);
            }

            // Ignoring alone still changes who counts as an active friend, so refresh when no
            // friend list came back to trigger it above.
            if ((null != state.newIgnoredFriendIds) &&
                (null == state.newFriendIds))
            {
                Model.userInfo.RefreshActiveFriends(true);
            }

            GameSystem.Dispatch(new TicketAutoResponsed());
        }
    }

    [Handler]
    public void Handler_AddFriends_Response(Cloud.AddFriends.Response response)
    {
        var state = response.ut as QueryTicketAutoResponseState;
        // The step is advanced before the success check, so a failure still moves to FriendIds,
        // where the false isStepSucceeded ends the chain.
        state.step = (QueryTicketAutoResponseState.Step)(state.step + 1);

        if (!response.exception &&
            response.code >= 0)
        {
            state.isStepSucceeded = true;
            state.newFriendIds = response.deletedFriendSlots;

            GameSystem.Dispatch(state);
        }
        else
        {
            state.isStepSucceeded = false;
            GameSystem.Dispatch(state);
        }
    }

    [Handler]
    public void Handler_AddIgnoredFriends_Response(Cloud.AddIgnoredFriends.Response response)
    {
        var state = response.ut as QueryTicketAutoResponseState;

        // A null tag means the ignore call was not part of a ticket auto-response chain, so the
        // ignored list is applied directly.
        if (state != null)
        {
            state.step = (QueryTicketAutoResponseState.Step)(state.step + 1);

            if (!response.exception &&
                response.code >= 0)
            {
                state.isStepSucceeded = true;
                state.newIgnoredFriendIds = response.ignoredFriends;
                GameSystem.Dispatch(state);
            }
            else
            {
                state.isStepSucceeded = false;
                GameSystem.Dispatch(state);
            }
        }
        else
        {
            if (response.exception)
            {
                return;
            }

            Model.userInfo.Profile.ignoredFriendList = response.ignoredFriends;
            Model.userInfo.RefreshActiveFriends(true);
        }
    }

    [Handler]
    public void Handler_QueryFriendsStageClear_Response(Cloud.QueryFriendsStageClear.Response response)
    {
        if (!response.exception &&
            response.code >= 0)
        {
            var friendsInfo = new List<StageConciseRecord>();

            for (int i = 0; i < response.friendStageClears.Count; ++i)
            {
                StageConciseRecord record = StageConciseRecord.From(response.friendStageClears[i]);

                friendsInfo.Add(record);
            }

            Model.userInfo.friendsStageClear.AddOrUpdate(response.Request.stage, friendsInfo);
            GameSystem.Dispatch(new StorageController.RequestSave());

            var msg = new GetStageRecords
            {
                isServerContactSucceeded = true,
                stage = response.Request.stage,
            };

            GameSystem.Dispatch(msg);
        }
        else
        {
            GameSystem.Dispatch(new GetStageRecords());
        }
    }

    [Handler]
    void Handler_QueryPurchaseCash(PurchaseItemUIController.QueryPurchaseCash msg)
    {
        // Every device purchase is reported as coming from "google"; editor purchases are marked
        // "Editor".
        string store = "google";

        if (Application.isEditor)
        {
            store = "Editor";
        }

        var ret = Cloud.PurchaseCash.CallAsync(msg.itemId, msg.signature, msg.signedData, store);
        ret.ut = msg;
    }

    [Handler]
    public void Handler_PurchaseCash_Response(Cloud.PurchaseCash.Response response)
    {
        var msg = response.ut as PurchaseItemUIController.QueryPurchaseCash;
        if (response.exception)
        {
            // A request that never reached the server uses error code 0 with
            // isServerContactSucceeded false; callers must check the flag, not the code.
            var responseMsg = new CashPurchased
            {
                isServerContactSucceeded = false,
                parseErrorCode = 0,
                productId = msg.itemId,
                receipt = msg.request_id,
            };
            GameSystem.Dispatch(responseMsg);
        }
        else if (response.code >= 0)
        {
            SyncToServer(response.cash, Model.gameInfo.heartAmount, 0);
            Model.gameInfo.SetItemsFromParse(response.items.dictionary);

            var responseMsg = new CashPurchased
            {
                isServerContactSucceeded = true,
                parseErrorCode = response.code,
                productId = msg.itemId,
                receipt = msg.request_id,
                changedCash = response.cash,
                changedHeart = Model.gameInfo.heartAmount,
                cashItems = response.items.dictionary,
            };
            GameSystem.Dispatch(responseMsg);
        }
        else
        {
            var responseMsg = new CashPurchased
            {
                isServerContactSucceeded = false,
                parseErrorCode = response.code,
                productId = msg.itemId,
                receipt = msg.request_id,
            };
            GameSystem.Dispatch(responseMsg);
        }
    }

    [Handler]
    public void Handler_PurchaseItem_Response(Cloud.PurchaseItem.Response response)
    {
        // The item id tells heart and permit purchases apart for the UI message.
        bool bPurchasedHeartItem = response.Request.itemId == "heart";
        bool bPurchasedPermitItem = response.Request.itemId == "permit";
        if (!response.exception &&
            response.code >= 0)
        {
            Model.gameInfo.SetItemsFromParse(response.result);
            if (bPurchasedHeartItem)
            {
                // Buying hearts tops the count up to at least 5 without lowering a larger amount,
                // then resets the recharge timers.
                if (Model.gameInfo.heartAmount < 5)
                {
                    Model.gameInfo.heartAmount = 5;
                }

                Model.gameInfo.ResetHeartChargeTimes_Dangerous();
            }
            // 코스튬이라면
            if (Model.shopInfo.items.ContainsKey(response.Request.itemId))
            {
                var shopItemInfo = Model.shopInfo.items[response.Request.itemId];
                if (shopItemInfo.Type == "costume")
                {
                    // A costume's shop ImageKey holds its numeric costume id, and the costume is
                    // marked acquired locally.
                    int costumeID = Convert.ToInt32(shopItemInfo.ImageKey);
                    var costumeInfo = new CostumeInfo(CostumeInfo.CostumeState.Acquired);
                    Model.gameInfo.AddOrUpdate(costumeID, costumeInfo);
                }
            }

            SyncToServer(response.cash,
                Model.gameInfo.heartAmount,
                0);
            Model.gameInfo.SpendMileage(response.Request.itemId);

            GameSystem.Dispatch(new StorageController.RequestSave());

            var msg = new ItemPurchased
            {
                isServerContactSucceeded = true,
                productId = response.Request.itemId,
                parseErrorCode = response.code,
                isHeartItem = bPurchasedHeartItem,
                isPermitItem = bPurchasedPermitItem,
                changedCash = response.cash,
                changedHeart = Model.gameInfo.heartAmount,
            };
            GameSystem.Dispatch(msg);
        }
        else
        {
            var msg = new ItemPurchased
            {
                isServerContactSucceeded = false,
                parseErrorCode = response.code,
                productId = response.Request.itemId,
                isHeartItem = bPurchasedHeartItem,
                isPermitItem = bPurchasedPermitItem,
            };
            GameSystem.Dispatch(msg);
        }
    }

    [Handler]
    void Handler_DropOutAccount(AccountDropUIController.QueryDropOutAccount msg)
    {
        Cloud.DropOutAccount.CallAsync();
    }

    /// <summary>
    /// These named handlers and the unbound one below all see QueryStatusEx replies; Early
    /// priority stores friends and mails before other listeners read them.
    /// </summary>
    [Handler("TicketUI/RefreshMessages", HandlerPriority.Early)]
    public void Handler_TicketUI_QueryMessages_Response(Cloud.QueryStatusEx.Response response)
    {
        Handle_QueryStatusEx(response);
    }

    [Handler("SendTicketUI", HandlerPriority.Early)]
    public void Handler_SendTicketUI_QueryMessages_Response(Cloud.QueryStatusEx.Response response)
    {
        Handle_QueryStatusEx(response);
    }

    [Handler("Refresh", HandlerPriority.Early)]
    public void Handler_Refresh_QueryStatus(Cloud.QueryStatusEx.Response response)
    {
        Handle_QueryStatusEx(response);
    }

    void Handle_QueryStatusEx(Cloud.QueryStatusEx.Response response)
    {
        if(!response.exception && response.code >= 0)
        {
            foreach (var user in response.RelatedUsers)
            {
                Model.userInfo.AddOrUpdatePerson(user);
            }
            Model.userInfo.RefreshActiveFriends(true);
            Model.userInfo.Mails = response.Mails.Select(mail => Mail.From(mail)).ToList();
            Model.userInfo.MessageCount = Model.userInfo.Mails.Count;
        }
    }

    [Handler]
    void Handler_QueryStagePermit(QueryStagePermit msg)
    {
        var ret = Cloud.QueryStagePermitted.CallAsync();
        ret.ut = msg;
    }

    [Handler]
    public void Handler_QueryStagePermitted_Response(Cloud.QueryStagePermitted.Response response)
    {
        var msg = response.ut as QueryStagePermit;
        if (response.exception)
        {
            var responseMsg = new StagePermitted
            {
                isServerContactSucceeded = false,
                stage = msg.startingStage,
            };
            GameSystem.Dispatch(responseMsg);
        }
        else if (response.code >= 0)
        {
            // Snapshot the table into a list first, because removing entries from the dictionary
            // while enumerating it directly would invalidate the enumerator.
            List<KeyValuePair<Person, int>> additiveList = Model.userInfo.stagePermitTable.ToList();
            foreach (var pair in additiveList)
            {
                // Only entries still at the fresh value (play count minus one) are dropped, so
                // they are replaced by this response's users; entries already counted down by play
                // are kept.
                if (pair.Value == GameData.StagePermitPlayCount - 1)
                {
                    Model.userInfo.stagePermitTable.Remove(pair.Key);
                }
            }

            foreach (var user in response.Permitters)
            {
                Person person = Model.userInfo.AddOrUpdatePerson(user);
                // A newly permitted user starts at one less than the configured play count; with a
                // play count of 3, the stored value is 2.
                Model.userInfo.stagePermitTable.AddOrUpdate(person, GameData.StagePermitPlayCount - 1);
                // The ids are appended to the response's own list, which is then handed on in the
                // message, so the message lists the server's ids plus these.
                response.AlreadyRequesteds.Add(person.Id);
            }

            var responseMsg = new StagePermitted
            {
                isServerContactSucceeded = true,
                stage = msg.startingStage,
                permittedUsers = response.Permitters,
                nextPermitDateTime = response.ClearTime,
                nextPermitTermCloseDateTime = response.NowTime,
                permittedUserIds = response.AlreadyRequesteds,
                permitPurchasedStage = response.PermitPurchasedStage,
                parseErrorCode = response.code
            };
            GameSystem.Dispatch(responseMsg);
        }
        else if(response.code == -1)
        {
            var responseMsg = new StagePermitted
            {
                isServerContactSucceeded = false,
                stage = msg.startingStage,
            };
            GameSystem.Dispatch(responseMsg);
        }
    }

    [Handler]
    void Handler_QueryStatusEx(Cloud.QueryStatusEx.Response response)
    {
        // Any reply that reached the server pushes back the next automatic refresh, whatever its
        // error code.
        if(!response.exception)
        {
            Model.serverInfo.UpdateRefreshStatusTime();
        }
    }

    [Handler]
    void Handler_Cloud_RegisterReferrer(Cloud.RegisterReferer.Response response)
    {
        if (response.exception ||
            response.code < 0)
        {
            return;
        }

        SyncToServer(Model.gameInfo.cash,
            Model.gameInfo.heartAmount, 0);

        Model.userInfo.Profile.parseUser["Referer"] = response.Request.referer;
        GameSystem.Dispatch(new StorageController.RequestSave());
    }

    [Handler]
    void Handler_SelectStageUIController_PrepareStartStage(SelectStageUIController.PrepareStartStage msg)
    {
        if (Model.userInfo.IsOnline == false)
            return;

        IsOnline.CallAsync();
    }

    [Handler(HandlerPriority.Early)]
    void Handler_IsOnline(IsOnline.Response response)
    {
        // A failed online check resets the login type to NotYet.
        if (response.exception)
        {
            Model.userInfo.LoginState = UserInfo.Login.NotYet;
        }
    }

    /// <summary>
    /// Takes the server's cash and hearts, plus hearts the reply granted.
    /// </summary>
    static void SyncToServer(int cash, int heart, int bonusHeart)
    {
        Model.gameInfo.cash = cash;
        Model.gameInfo.heartAmount = heart + bonusHeart;
    }
}
