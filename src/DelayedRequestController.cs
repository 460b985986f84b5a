using Melvezo;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using WaterToss.Model;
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
        if (!message.IsOK)
        {
            GameSystem.Dispatch(new RelatedFriendsResponsed());
            return;
        }

        List<string> ids = new List<string>();
        ids.AddRange(message.送信);
        ids.AddRange(message.受容);
        ids.AddRange(message.重複);
        // Every returned id group gets the same send time, whether the heart was sent, accepted or
        // duplicated.
        UpdateSendHearts(ids, message.送信時);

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
        if (!message.IsOK)
        {
            GameSystem.Dispatch(new PermitsResponsed());
            return;
        }

        UpdatePermits();

        PermitsResponsed permit = new PermitsResponsed();
        permit.Success = true;
        permit.Permits = message.承諾;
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
        if (!message.IsOK)
        {
            GameSystem.Dispatch(new RelatedFriendsResponsed());
            return;
        }

        UpdateIgnoreIds(message.削除対象外IDS);
        CloudRemoveFriends(NextType.Hearts);
    }

    [Handler("Permits", HandlerPriority.Late)]
    void Handler_AddIgnoredFriends_Response_Permits(Cloud.AddIgnoredFriends.Response message)
    {
        if (!message.IsOK)
        {
            GameSystem.Dispatch(new PermitsResponsed());
            return;
        }

        UpdateIgnoreIds(message.削除対象外IDS);
        CloudRemoveFriends(NextType.Permits);
    }

    [Handler("Hearts")]
    void Handler_RemoveFriends_Response_Hearts(Cloud.RemoveFriends.Response message)
    {
        if (!message.IsOK)
        {
            GameSystem.Dispatch(new RelatedFriendsResponsed());
            return;
        }

        UpdateRemoveIds(message.削除成功IDS, message.削除失敗IDS);
        CloudSendHearts();
    }

    [Handler("Permits")]
    void Handler_RemoveFriends_Response_Permits(Cloud.RemoveFriends.Response message)
    {
        if (!message.IsOK)
        {
            GameSystem.Dispatch(new PermitsResponsed());
            return;
        }

        UpdateRemoveIds(message.削除成功IDS, message.削除失敗IDS);
        CloudRequestPermits();
    }

    public void AddFriend(string fbId)
    {
        if (dsh.IsFacebookFriend(fbId))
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
        return personList.Where(p => !removeFbIds.Contains(p.fbId) && !noShowFbIds.Contains(p.fbId)).ToList();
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
        Cloud.AddIgnoredFriends.CallAsync(noShowFbIds).ctp.TypeName = next == NextType.Hearts ? "Hearts" : "Permits";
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

        Cloud.RemoveFriends.CallAsync(removeFbIds).ctp.TypeName = next == NextType.Hearts ? "Hearts" : "Permits";
    }

    void CloudSendHearts()
    {
        if (sendHearts.Count == 0)
        {
            GameSystem.Dispatch(new RelatedFriendsResponsed { SendHearts = true });
            return;
        }

        Cloud.SendHearts.CallAsync(sendHearts).ctp.TypeName = "DelayedRequest";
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
        Cloud.RequestPermits.CallAsync(requestPermits, (int)dsi.gzy - 1);
    }

    bool IsCompleted()
    {
        return !needPermit && !needRelatedFriends;
    }

    void UpdateIgnoreIds(List<object> deletableIds)
    {
        dsh.hbn.ࢳ = deletableIds;
        dsh.RefreshActiveFriends(true);
        // The ignore list is cleared only after a successful response, so failed requests keep
        // their ids for the next run.
        noShowFbIds.Clear();
        GameSystem.Dispatch(new StorageController.RequestSave());
    }

    void UpdateRemoveIds(List<object> removedIds, List<object> removeFailIds)
    {
        for (int i = 0; i < removeFailIds.Count; ++i)
        {
            string failId = removeFailIds[i] as string;
            // Non-string entries are skipped.
            if (failId != null)
                dsh.dpb.Remove(failId);
        }
        dsh.hbn.ࡺ = removedIds;
        dsh.RefreshActiveFriends(true);

        removeFbIds.Clear();
        GameSystem.Dispatch(new StorageController.RequestSave());
    }

    void UpdateSendHearts(List<string> userList, System.DateTime sendTime)
    {
        var sendHeartInfos = dsh.hbn.hav;
        foreach (var userId in userList)
            sendHeartInfos.AddOrUpdate(userId, sendTime);
        dsh.hbn.hav = sendHeartInfos;

        sendHearts.Clear();
        GameSystem.Dispatch(new StorageController.RequestSave());
    }

    void UpdatePermits()
    {
        requestPermits.Clear();
    }
}
