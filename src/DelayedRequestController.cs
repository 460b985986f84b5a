using Melvezo;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using static WaterToss.Model;
using System.Linq;

/// <summary>
/// Holds friend changes and sends them to the server in chains. Hearts: ignore, then remove, then
/// send hearts. Permits: remove, then request permits. Each step is skipped when its list is empty.
/// </summary>
public class DelayedRequestController : Module
{
    ReadOnlyCollection<string> pendingHearts;
    ReadOnlyCollection<string> heartPermits;

    bool needRelatedFriends = false;
    bool needPermit = false;

    List<string> noShowFbIds = new List<string>();
    List<string> removeFbIds = new List<string>();
    List<string> sendHearts = new List<string>();
    List<string> requestPermits = new List<string>();

    public enum NextType
    { 
        Hearts,
        Permits,
    }

    public class RequestRelatedFriends : MessageBase
    {}
    public class RelatedFriendsResponsed : MessageBase
    {
        public bool SendHearts;
    }

    public class RequestPermits : MessageBase
    {}
    public class PermitsResponsed : MessageBase
    {
        public bool Success;
        public List<string> Permits;
    }

    public class CompletedAll : MessageBase
    { }

    public ReadOnlyCollection<string> PendingHearts { get { return pendingHearts; } }
    public ReadOnlyCollection<string> HeartPermits { get { return heartPermits; } }

    public override void OnRegistered()
    {
        base.OnRegistered();
        // The read-only views wrap the live lists, so they reflect later adds and clears.
        pendingHearts = sendHearts.AsReadOnly();
        heartPermits = requestPermits.AsReadOnly();
    }

    [Handler]
    void Handler_RequestRelatedFriends(RequestRelatedFriends message)
    {
        needRelatedFriends = true;
        // A failure at any step of the chain ends it with RelatedFriendsResponsed, which has
        // SendHearts false.
        CloudIgnoreFriends(NextType.Hearts);
    }

    [Handler("DelayedRequest")]
    void Handler_SendHearts_Response(Cloud.SendHearts.Response message)
    {
        if (!!message.exception)
        {
            GameSystem.Dispatch(new RelatedFriendsResponsed());
            return;
        }

        List<string> ids = new List<string>();
        ids.AddRange(message.SuccessIds);
        ids.AddRange(message.NotReceivedYetIds);
        ids.AddRange(message.NotEnoughTimeIds);
        // Every returned id group gets the same send time, whether the heart was sent, accepted or
        // duplicated.
        UpdateSendHearts(ids, message.Time);

        GameSystem.Dispatch(new RelatedFriendsResponsed { SendHearts = true });
    }

    [Handler(HandlerPriority.Early)]
    void Handler_RelatedFriendsResponsed(RelatedFriendsResponsed message)
    {
        needRelatedFriends = false;
        if (IsCompleted())
            GameSystem.ReserveDispatch(0f, new CompletedAll());
    }

    [Handler]
    void Handler_RequestPermits(RequestPermits message)
    {
        needPermit = true;
        // The permits chain starts at removal and skips the ignore step.
        CloudRemoveFriends(NextType.Permits);
    }

    [Handler]
    void Handler_RequestPermits_Response(Cloud.RequestPermits.Response message)
    {
        if (!!message.exception)
        {
            GameSystem.Dispatch(new PermitsResponsed());
            return;
        }

        UpdatePermits();

        PermitsResponsed permit = new PermitsResponsed();
        permit.Success = true;
        permit.Permits = message.SuccessIds;
        GameSystem.Dispatch(permit);
    }

    [Handler(HandlerPriority.Early)]
    void Handler_PermitsResponsed(PermitsResponsed message)
    {
        needPermit = false;
        if (IsCompleted())
            GameSystem.ReserveDispatch(0f, new CompletedAll());
    }

    [Handler("Hearts", HandlerPriority.Late)]
    void Handler_AddIgnoredFriends_Response_Hearts(Cloud.AddIgnoredFriends.Response message)
    {
        if (!!message.exception)
        {
            GameSystem.Dispatch(new RelatedFriendsResponsed());
            return;
        }

        UpdateIgnoreIds(message.ignoredFriends);
        CloudRemoveFriends(NextType.Hearts);
    }

    [Handler("Permits", HandlerPriority.Late)]
    void Handler_AddIgnoredFriends_Response_Permits(Cloud.AddIgnoredFriends.Response message)
    {
        if (!!message.exception)
        {
            GameSystem.Dispatch(new PermitsResponsed());
            return;
        }

        UpdateIgnoreIds(message.ignoredFriends);
        CloudRemoveFriends(NextType.Permits);
    }

    [Handler("Hearts")]
    void Handler_RemoveFriends_Response_Hearts(Cloud.RemoveFriends.Response message)
    {
        if (!!message.exception)
        {
            GameSystem.Dispatch(new RelatedFriendsResponsed());
            return;
        }

        UpdateRemoveIds(message.friendIds, message.invalidIds);
        CloudSendHearts();
    }

    [Handler("Permits")]
    void Handler_RemoveFriends_Response_Permits(Cloud.RemoveFriends.Response message)
    {
        if (!!message.exception)
        {
            GameSystem.Dispatch(new PermitsResponsed());
            return;
        }

        UpdateRemoveIds(message.friendIds, message.invalidIds);
        CloudRequestPermits();
    }

    public void AddFriend(string fbId)
    {
        if (userInfo.Persons.ContainsKey(fbId) && userInfo.IsFacebookFriend(userInfo.Persons[fbId].FacebookId))
            noShowFbIds.AddIfNotExist(fbId);
        else
            removeFbIds.AddIfNotExist(fbId);
    }

    public void RemoveFriend(string fbId)
    {
        removeFbIds.Remove(fbId);
    }

    public bool ContainsFriend(string fbId)
    {
        return removeFbIds.Contains(fbId);
    }

    public List<Person> ExcludeWillBeRemoved(List<Person> personList)
    {
        return personList.Where(p => !removeFbIds.Contains(p.Id) && !noShowFbIds.Contains(p.Id)).ToList();
    }

    public void AddHearts(string fbId)
    {
        sendHearts.AddIfNotExist(fbId);
    }

    public void AddPermits(string fbId)
    {
        requestPermits.AddIfNotExist(fbId);
    }

    void CloudIgnoreFriends(NextType next)
    {
        if (noShowFbIds.Count == 0)
        {
            CloudRemoveFriends(next);
            return;
        }

        // The handler tag routes the response to either the Hearts or the Permits handler, which
        // decides the next step.
        Cloud.AddIgnoredFriends.CallAsync(noShowFbIds).handler = next == NextType.Hearts ? "Hearts" : "Permits";
    }

    void CloudRemoveFriends(NextType next)
    {
        if (removeFbIds.Count == 0)
        {
            if (next == NextType.Hearts)
                CloudSendHearts();
            else
                CloudRequestPermits();
            return;
        }

        Cloud.RemoveFriends.CallAsync(removeFbIds).handler = next == NextType.Hearts ? "Hearts" : "Permits";
    }

    void CloudSendHearts()
    {
        if (sendHearts.Count == 0)
        {
            GameSystem.Dispatch(new RelatedFriendsResponsed { SendHearts = true });
            return;
        }

        Cloud.SendHearts.CallAsync(sendHearts).handler = "DelayedRequest";
    }

    void CloudRequestPermits()
    {
        if (requestPermits.Count == 0)
        {
            // An empty permit list counts as success, with an empty list rather than null.
            GameSystem.Dispatch(new PermitsResponsed { Success = true, Permits = new List<string>() });
            return;
        }

        // The value sent is one less than the stored stage field.
        Cloud.RequestPermits.CallAsync(requestPermits, gameInfo.currentStage - 1);
    }

    bool IsCompleted()
    {
        return !needPermit && !needRelatedFriends;
    }

    void UpdateIgnoreIds(List<object> deletableIds)
    {
        userInfo.Profile.ignoredFriendList = deletableIds;
        userInfo.RefreshActiveFriends(true);
        // The ignore list is cleared only after a successful response, so failed requests keep
        // their ids for the next run.
        noShowFbIds.Clear();
        GameSystem.Dispatch(new StorageController.RequestSave());
    }

    void UpdateRemoveIds(List<object> friendIds, List<object> removeFailIds)
    {
        for (int i = 0; i < removeFailIds.Count; ++i)
        {
            string failId = removeFailIds[i] as string;
            // Non-string entries are skipped.
            if (failId != null)
                userInfo.Persons.Remove(failId);
        }
        userInfo.Profile.friendList = friendIds;
        userInfo.RefreshActiveFriends(true);

        removeFbIds.Clear();
        GameSystem.Dispatch(new StorageController.RequestSave());
    }

    void UpdateSendHearts(List<string> userList, System.DateTime sendTime)
    {
        var sendHeartInfos = userInfo.Profile.heartSentTimes;
        foreach (var userId in userList)
            sendHeartInfos.AddOrUpdate(userId, sendTime);
        userInfo.Profile.heartSentTimes = sendHeartInfos;

        sendHearts.Clear();
        GameSystem.Dispatch(new StorageController.RequestSave());
    }

    void UpdatePermits()
    {
        requestPermits.Clear();
    }
}
