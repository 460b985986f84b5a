using Melvezo;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UserInfo = WaterToss.UserInfo;

/// <summary>
/// Keeps one star marker and one friend marker per stage ID, placed under the Stars and Friends
/// roots and positioned from the map's stage transforms.
/// </summary>
public class MapInfoController
    : Melvezo.Module
{
    [Melvezo.Injection]
    private MapController mapController;

    [Melvezo.SceneInjection("MapRoot", "Friends")]
    private Transform      friendsRoot;

    [Melvezo.SceneInjection("MapRoot", "Stars")]
    private Transform      starsRoot;

    /// <summary>
    /// Set once the first full build has run. Friend-list change events are ignored until then,
    /// because there are no markers yet to add to or remove from.
    /// </summary>
    private bool dirty = false;

    private Dictionary<int, UIMapStarInfoObject>   myStarsInfo   = new Dictionary<int, UIMapStarInfoObject>();
    private Dictionary<int, UIMapFriendInfoObject> friendsInfo   = new Dictionary<int, UIMapFriendInfoObject>();
    public  Dictionary<int, UIMapFriendInfoObject> FriendsInfo   { get { return friendsInfo;
                                                                        } }

    /// <summary>
    /// Vertical offsets in the roots' local space. A star sits offset_star above the stage. A
    /// friend on a cleared stage sits offset_stage higher again, so at stage y = 1.0 the star is at
    /// 1.061 and the friend at 1.091.
    /// </summary>
    private const float offset_star   = 0.061f;
    private const float offset_stage  = 0.03f;
    private const float offset_pinball = 0.0675f;


    public override void OnRegistered()
    {
        base.OnRegistered();

        InitializeFriendObjects();

        WaterToss.Model.serverInfo.UpdateRefreshStatusTime();
    }

    [Melvezo.Handler("Map")]
    public void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed arg)
    {
        this.friendsRoot.gameObject.SetActive(arg.Visible);
        this.starsRoot.gameObject.SetActive(arg.Visible);
    }

    [Melvezo.Handler]
    void Handler_MapController_CustomCell_DownloadImage(Person.ProfileLoaded arg)
    {
        // Only the first friend marker with this profile is updated, since markers are keyed by
        // stage.
        foreach (KeyValuePair<int, UIMapFriendInfoObject> item in friendsInfo)
        {
            if (item.Value.friend == arg.Person)
            {
                item.Value.UpdateLoadedImage(arg.Person.GetProfileTexture());
                break;
            }
        }
    }

    [Melvezo.Handler("Refresh")]
    void Handler_QueryStatus(Cloud.QueryStatusEx.Response arg)
    {
        if (arg.exception) return;

        // Passing clearAll rebuilds every friend marker from the reported list rather than merging
        // into the existing ones.
        AddFriendObjects(WaterToss.Model.userInfo.ActiveFriends, true);
    }

    [Melvezo.Handler]
    public void Handler_ParseController_DidFinishLogin(LoginController.LoginFinished arg)
    {
        if (arg.Succeeded == false) return;

        AddMyStarsObjects(true);
    }

    [Melvezo.Handler]
    void Handler_ActiveFriendsChanged(UserInfo.ActiveFriendsChanged arg)
    {
        // Events that arrive before InitializeFriendObjects are dropped. The full build reads the
        // reported friend list directly, so they are not needed.
        if (dirty == false) return;

        if (arg.added != null && 0 < arg.added.Count)
        {
            AddFriendObjects(arg.added);
        }
        if (arg.removed != null && 0 < arg.removed.Count)
        {
            RemoveFriendObjects(arg.removed);
        }
    }

    /// <summary>
    /// Runs late so the clear record for this stage has already been written by the time it is
    /// read.
    /// </summary>
    [Melvezo.Handler(Melvezo.HandlerPriority.Late)]
    void Handler_StageCleared(WaterTossController.StageFinished arg)
    {
        if (arg.isStageCleared == false) return;

        int stageId = WaterToss.Model.stageInfo.Id;
        StageRecord stageRecord;
        if (WaterToss.Model.gameInfo.clearRecords.TryGetValue(stageId, out stageRecord) == false)
        {
            Debug.LogWarning("MapController.Handler_StageCleared() : clear record not found : stage " +  stageId);
            return;
        }

        // A first clear has no star marker yet, so one is created before the star update below.
        if (myStarsInfo.ContainsKey(stageId) == false)
        {
            AddMyStarObject(stageId, stageRecord);
        }

        // The stars only ever rise. A replay with fewer stars keeps the best shown.
        UpdateMyStarObject(stageId, stageRecord);
    }



    private void InitializeFriendObjects()
    {
        // Guards against a second OnRegistered, which would duplicate every pooled marker.
        if(dirty) return;

        AddMyStarsObjects(true);
        AddFriendObjects(WaterToss.Model.userInfo.ActiveFriends);

        dirty = true;
    }

    private void AddMyStarObject(int i_stageID, StageRecord clearRecord)
    {
        MapController.Stage stage = mapController.GetStage(i_stageID);
        if (stage == null) return;
        // Pinball stages never get a star marker.
        if (stage.stageSetup.stageKind == MapStageSetup.StageKind.Pinball)
        {
            return;
        }

        GameObject myStarInfoObject = Helper.SpawnPooledPrefabObject("UI", "MapStarInfo_Prefab", "MapController.AddMyStarObject()");
        myStarInfoObject.transform.parent = this.starsRoot;

        bool isActiveSelf = stage.stageObjectTransform.gameObject.activeSelf;
        Vector3 pos = stage.stageObjectTransform.localPosition;
        pos.y += offset_star;
        myStarInfoObject.transform.localPosition = pos;
        myStarInfoObject.SetActive(isActiveSelf);

        UIMapStarInfoObject script = myStarInfoObject.GetComponent<UIMapStarInfoObject>();
        script.Count = clearRecord.Star;

        // The stage already has an entry if a first-play clear follows a login rebuild.
        // AddOrUpdate replaces that entry, but the earlier pooled object is not despawned here.
        myStarsInfo.AddOrUpdate(i_stageID, script);

        // Any friend already on this stage was placed for an uncleared stage, so it is moved up
        // above the new star.
        if (friendsInfo.ContainsKey(i_stageID))
        {
            UIMapFriendInfoObject friend = friendsInfo[i_stageID];

            pos.y += offset_stage;
            friend.transform.localPosition = pos;
        }
    }

    private void UpdateMyStarObject(int i_stageID, StageRecord stageRecord)
    {
        if (myStarsInfo.ContainsKey(i_stageID) == false) return;
        myStarsInfo[i_stageID].SetStarCountIfNewCountIsBig(stageRecord.Star);
    }

    private void AddMyStarsObjects(bool clearAll = false)
    {
        if (clearAll)
        {
            foreach (KeyValuePair<int, UIMapStarInfoObject> v in myStarsInfo)
            {
                Helper.DespawnPooledPrefabObject("UI", v.Value.gameObject);
            }
            myStarsInfo.Clear();
        }

        Dictionary<int, StageRecord> dict = new Dictionary<int, StageRecord>();
        foreach (KeyValuePair<int, StageRecord> record in WaterToss.Model.gameInfo.clearRecords)
        {
            if (myStarsInfo.ContainsKey(record.Key)) continue;
            // Stage IDs of zero or below are skipped and never get a marker.
            if (record.Key <= 0) continue;

            dict.Add(record.Key, record.Value);
        }

        foreach (KeyValuePair<int, StageRecord> record in dict)
        {
            // The object is spawned before the stage lookup. When the stage is missing, it stays
            // parented under Stars but is not tracked in myStarsInfo.
            GameObject myStarInfoObject = Helper.SpawnPooledPrefabObject("UI", "MapStarInfo_Prefab", "MapController.AddMyStarObject()");
            myStarInfoObject.transform.parent = this.starsRoot;

            MapController.Stage stage = mapController.GetStage(record.Key);
            if (stage == null) continue;
            bool isActiveSelf = stage.stageObjectTransform.gameObject.activeSelf;
            Vector3 pos = stage.stageObjectTransform.localPosition;
            pos.y += offset_star;
            myStarInfoObject.transform.localPosition = pos;
            myStarInfoObject.SetActive(isActiveSelf);

            UIMapStarInfoObject script = myStarInfoObject.GetComponent<UIMapStarInfoObject>();
            script.Count = record.Value.Star;
            myStarsInfo.Add(record.Key, script);
        }
    }

    private void AddFriendObjects(List<Person> arg, bool clearAll = false)
    {
        if (clearAll)
        {
            foreach (KeyValuePair<int, UIMapFriendInfoObject> item in friendsInfo)
            {
                Helper.DespawnPooledPrefabObject("UI", item.Value.gameObject);
                // Stages beyond the player's own progress are reset by UpdateStage(false) once
                // their friend marker goes away. If the stage lookup fails, the whole method
                // returns here, before the dictionary is cleared and before the rebuild.
                if(item.Key > WaterToss.Model.gameInfo.currentStage)
                {
                    var stage = mapController.GetStage(item.Key);
                    if(stage == null)
                    {
                        return;
                    }
                    stage.stageSetup.UpdateStage(false);
                }
            }
            friendsInfo.Clear();
        }

        var Dict = new Dictionary<int, Person>();
        foreach (var item in arg)
        {
            if (item == null) continue;
            if (item.MaxStage <= 0) continue;

            // Only the first friend per stage gets a marker. Later friends on the same stage, and
            // stages already marked, are skipped.
            if(friendsInfo.ContainsKey(item.MaxStage) || Dict.ContainsKey(item.MaxStage)) continue;

            Dict.AddIfNotExist(item.MaxStage, item);
        }

        foreach (var item in Dict)
        {
            GameObject friendInfoObject = Helper.SpawnPooledPrefabObject("UI", "MapFriendInfo_Prefab", "MapController.AddFriendsObjects()");
            friendInfoObject.transform.parent = this.friendsRoot;

            Transform trans = mapController.GetStageTransform(item.Key);
            // As with stars, a marker spawned for a missing stage is left under Friends and not
            // tracked.
            if (trans == null) continue;

            Vector3 pos = trans.localPosition;
            pos.y += offset_star;

            MapController.Stage stage = mapController.GetStage(item.Key);
            if (stage == null)
            {
                continue;
            }
            if (stage.stageSetup.stageKind == MapStageSetup.StageKind.Pinball)
            {
                // The pinball offset replaces the cleared-stage offset. Pinball stages have no
                // star marker to clear.
                pos.y += offset_pinball;
            }
            else if (WaterToss.Model.gameInfo.clearRecords.ContainsKey(item.Key))
            {
                pos.y += offset_stage;
            }
            friendInfoObject.transform.localPosition = pos;

            UIMapFriendInfoObject script = friendInfoObject.GetComponent<UIMapFriendInfoObject>();
            script.friend = item.Value;
            friendsInfo.Add(item.Key, script);

            // Refreshes the stage's state now that a friend is shown on it.
            mapController.UpdateStageState(item.Key, false, true);
        }
    }
    
    private void RemoveFriendObjects(List<Person> arg)
    {
        foreach (var removedPerson in arg)
        {
            // ToList takes a snapshot so that Remove below does not break the enumeration.
            foreach (var item in friendsInfo.ToList())
            {
                if (item.Value.friend.Id == removedPerson.Id)
                {
                    Helper.DespawnPooledPrefabObject("UI", item.Value.gameObject);
                    friendsInfo.Remove(item.Key);
                    if (item.Key > WaterToss.Model.gameInfo.currentStage)
                    {
                        var stage = mapController.GetStage(item.Key);
                        stage.stageSetup.UpdateStage(false);
                    }
                    // Rebuilding from the full reported list lets another friend on the freed
                    // stage take its place. The break stops the snapshot loop, because friendsInfo
                    // has just changed.
                    AddFriendObjects(WaterToss.Model.userInfo.ActiveFriends);
                    break;
                }
            }
        }
    }
}
