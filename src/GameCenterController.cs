using System;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using WaterToss;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using static WaterToss.GameData;
using static WaterToss.GameInfo;
using IAchievement = UnityEngine.SocialPlatforms.IAchievement;

/// <summary>
/// Signs in to the platform social service, reports leaderboard scores and unlocks achievements.
/// Network callbacks are turned into queued messages, so every state change happens on the message
/// handlers and in Update.
/// </summary>
public class GameCenterController : Module
{
    public class GameCenterLogged : MessageBase
    {
    }
    
    public class LoginCompleted : MessageBase
    {
        public bool success;
        public IAchievement[] achievements;
    }

    public class AchievementUploaded : MessageBase
    {
        public bool success;
        public GameCenterAchievement achievement;
    }
    
    public enum LoginState
    {
        NotYet,
        Idle,
        
        Logging,
        Logged,
        
        Failed,
    }
    
    /// <summary>
    /// NotYet holds off any login until the map layer is first shown forward. Idle means a login is
    /// wanted and Update will start it. Failed is final until a pause event sets Idle again.
    /// </summary>
    private LoginState _loginState = LoginState.NotYet;
    private readonly List<GameCenterLeaderboard> _leaderboardsTobeUploaded = new List<GameCenterLeaderboard>();
    private readonly List<GameCenterAchievement> _achievementsTobeUploaded = new List<GameCenterAchievement>();
    /// <summary>
    /// Holds achievements whose progress report is still waiting for a callback. This keeps
    /// IsAchieved from queueing them a second time.
    /// </summary>
    private readonly Dictionary<GameCenterAchievement, bool> _achievementsInUploading = new Dictionary<GameCenterAchievement, bool>();
    /// <summary>
    /// Holds achievement ids known as completed, either from the load at login or from a successful
    /// upload.
    /// </summary>
    private readonly Dictionary<string, bool> _unlockedAchievementIds = new Dictionary<string, bool>();
    private bool _isNewRecorded;

    /// <summary>
    /// Uploads only go out while Logged. Until then the pending lists keep growing, and they are
    /// flushed on the first frame after login.
    /// </summary>
    public override void Update()
    {
        if (CanLogin())
        {
            Login();
        }
        else if (_loginState == LoginState.Logged)
        {
            if (_leaderboardsTobeUploaded.Count > 0)
            {
                UploadLeaderboards();
            }

            if (_achievementsTobeUploaded.Count > 0)
            {
                UploadAchievements();
            }
        }
    }

    public override void OnRegistered()
    {
        GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
    }

    [Handler("Map")]
    private void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed a)
    {
        if (!a.Visible)
        {
            return;
        }
        
        if (_loginState != LoginState.NotYet)
        {
            return;
        }

        // Only the first forward show of the map moves the state out of NotYet. Later shows leave
        // the login state alone.
        _loginState = LoginState.Idle;
    }

    [Handler]
    private void Handler_InitialExecution_Paused(InitialExecution.Paused a)
    {
        if (!a.IsPaused)
        {
            return;
        }
        
        if (Social.localUser.authenticated == true)
        {
            return;
        }
        
        // This sets Idle again, so a failed or dropped login is retried on a later pause, but only
        // if a login was already allowed once.
        if (_loginState == LoginState.NotYet)
        {
            return;
        }
        
        _loginState = LoginState.Idle;
    }
    
    [Handler]
    private void Handler_GameCenterLogged(GameCenterLogged a)
    {
        // Login is marked complete only after the achievement list loads. This lets already
        // unlocked ids be known before any upload runs.
        Social.LoadAchievements(ach =>
        {
            var result = new LoginCompleted {success = true, achievements = ach};
            GameSystem.syncMessageQueue.Enqueue(result);
        });
    }

    [Handler]
    private void Handler_LoginCompleted(LoginCompleted e)
    {
        if (e.success)
        {
            _loginState = LoginState.Logged;
            
            // Only completed achievements count as unlocked. Partly done ones can still be queued
            // for a 100% report.
            foreach (var achievement in e.achievements)
            {
                if (!achievement.completed)
                {
                    continue;
                }

                _unlockedAchievementIds.AddIfNotExist(achievement.id, true);
            }
        }
        else
        {
            _loginState = LoginState.Failed;
        }
    }

    [Handler]
    private void Handler_WaterTossController_StageFinished(WaterTossController.StageFinished a)
    {
        // A first clear or a better time is a new record; StageClearRecord follows it.
        _isNewRecorded = a.isCurrentRecord || a.isBestRecord;
    }

    [Handler]
    private void Handler_WaterTossController_StageClearRecord(WaterTossController.StageClearRecord a)
    {
        // The leaderboards are re-reported only for a new record. Three-star achievements are
        // checked on every clear.
        if (_isNewRecorded)
        {
            CheckLeaderboards();
        }

        CheckThreeStarClear();
    }
    
    [Handler]
    private void Handler_WaterTossController_UsedItem(WaterTossController.UsedItem a)
    {
        CheckUseItem(a.item);
    }
    
    [Handler]
    private void Handler_Achievementcontroller_AchievementUnlocked(AchievementController.AchievementUnlocked a)
    {
        if (a.rewardType == RewardType.Nana)
        {
            CheckCostume();
        }
        if (a.rewardType == RewardType.Stamp)
        {
            CheckStamp();
        }
    }

    [Handler]
    private void Handler_UserInfo_ActiveFriendsChanged(UserInfo.ActiveFriendsChanged a)
    {
        if (0 < a.added.Count)
        {
            CheckAddFriend();
        }
    }

    [Handler]
    private void Handler_SendTicketUIController_Shared(SendTicketUIController.Shared a)
    {
        CheckInviteFriend();
    }

    [Handler]
    private void Handler_GameInfo_MileageChanged(GameInfo.MileageChanged a)
    {
        CheckGetMileage();
    }

    [Handler]
    private void Handler_DailyRewardController_ShowWelcomeMessage(DailyRewardController.ShowWelcomeMessage a)
    {
        // No voucher tier reached: nothing to report.
        if (a.AcquiredVoucherReward == null)
        {
            return;
        }

        switch (a.AcquiredVoucherReward.rewardType)
        {
            case DailyRewardType.AccPlayDay_PlatinumVoucher:
                CheckPlatinumVoucher();
                break;
            
            case DailyRewardType.AccPlayDay_GoldVoucher:
                CheckGoldVoucher();
                break;
            
            case DailyRewardType.AccPlayDay_SilverVoucher:
                CheckSilverVoucher();
                break;
        }
    }
    
    [Handler]
    private void Handler_AchievementUploaded(AchievementUploaded a)
    {
        // The entry is removed on failure too. The achievement then counts as not achieved again,
        // and the next matching event queues it anew.
        _achievementsInUploading.Remove(a.achievement);

        if (!a.success)
        {
            return;
        }
        
        _unlockedAchievementIds.AddIfNotExist(a.achievement.gameCenterId, true);
    }
    
    [Handler]
    private void Handler_SettingUI_PressedGCAchievement(SettingUIController.PressedGCAchievement a)
    {
        ShowAchievementsUI();
    }
    
    [Handler]
    private void Handler_SettingUI_PressedGCLeaderboard(SettingUIController.PressedGCLeaderboard a)
    {
        ShowLeaderboardUI();
    }

    private void ShowAchievementsUI()
    {
        Social.ShowAchievementsUI();
    }

    private void ShowLeaderboardUI()
    {
        Social.ShowLeaderboardUI();
    }
    
    /// <summary>
    /// If the state is already the same, nothing is written.
    /// </summary>
    private void ChangeLoginState(LoginState state)
    {
        if (_loginState == state)
        {
            return;
        }
        _loginState = state;
    }

    private bool CanLogin()
    {
        return _loginState == LoginState.Idle;
    }

    private void Login()
    {
        if (Social.localUser.authenticated == true)
        {
            ChangeLoginState(LoginState.Logged);
        }
        else
        {
            // Logging stops CanLogin from starting a second Authenticate while this one is
            // waiting.
            _loginState = LoginState.Logging;
            
            Social.localUser.Authenticate(success =>
            {
                if (success)
                {
                    var loggedMessage = new GameCenterLogged();
                    GameSystem.syncMessageQueue.Enqueue(loggedMessage);
                }
                else
                {
                    // This message keeps its default success of false, so its handler sets Failed.
                    var completedMessage = new LoginCompleted();
                    GameSystem.syncMessageQueue.Enqueue(completedMessage);
                }
            });
        }
    }
    
    /// <summary>
    /// Each score is worked out from the current records when sent. For example, three cleared
    /// stages with 3, 2 and 3 stars report TotalStars 8, TotalThreeStarClearedStages 2 and
    /// NumberOfClearedStages 3.
    /// </summary>
    private void UploadLeaderboards()
    {
        foreach (var leaderboard in _leaderboardsTobeUploaded)
        {
            var value = 0;
            switch (leaderboard.leaderboardType)
            {
                case GameCenterLeaderboardType.TotalStars:
                    value = 0;
                    foreach (var kvp in Model.gameInfo.clearRecords)
                    {
                        value += kvp.Value.Star;
                    }
                    break;
                
                case GameCenterLeaderboardType.TotalThreeStarClearedStages:
                    value = 0;
                    foreach (var kvp in Model.gameInfo.clearRecords)
                    {
                        if (kvp.Value.Star == 3)
                        {
                            value++;
                        }
                    }
                    break;
                
                case GameCenterLeaderboardType.NumberOfClearedStages:
                    value = Model.gameInfo.clearRecords.Count;
                    break;
            }
            
            // No callback is given, so a failed score report is not retried.
            Social.ReportScore(value, leaderboard.gameCenterId, null);
        }

        _leaderboardsTobeUploaded.Clear();
    }
    
    private void UploadAchievements()
    {
        foreach (var achievement in _achievementsTobeUploaded)
        {
            var target = achievement;
            // The achievement is marked in flight before reporting, so a check that runs before
            // the callback skips it.
            _achievementsInUploading.AddIfNotExist(target, true);
            // The value 100.0 reports the achievement as fully completed. No partial progress is
            // ever sent.
            Social.ReportProgress(target.gameCenterId, 100.0, (success) =>
            {
                var result = new AchievementUploaded {success = success, achievement = target};
                GameSystem.syncMessageQueue.Enqueue(result);
            });
        }
        
        _achievementsTobeUploaded.Clear();
    }

    private void CheckAllForDev()
    {
        CheckCostume();
        CheckThreeStarClear();
        CheckAddFriend();
        CheckInviteFriend();
        CheckGetMileage();
        CheckSilverVoucher();
        CheckGoldVoucher();
        CheckPlatinumVoucher();
    }
    
    private void CheckLeaderboards()
    {
        var values = Model.gameData.dictGameCenterLeaderboard;
        foreach (var kvp in values)
        {
            _leaderboardsTobeUploaded.AddIfNotExist(kvp.Value);
        }
    }
    
    private void CheckCostume()
    {
        var achievements = AchievementsOf(GameCenterAchievementType.Costume);
        var count = Model.gameInfo.costumes.Where(c => c.Value.state == CostumeInfo.CostumeState.Acquired).Count();
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }
            
            if (count >= achievement.param)
            {
                _achievementsTobeUploaded.AddIfNotExist(achievement);
            }
        }
    }
    
    private void CheckStamp()
    {
        var achievements = AchievementsOf(GameCenterAchievementType.Stamp);
        var count = 0;
        var cities = Model.gameData.cityList;
        // This counts the major cities already cleared: those before the current stage.
        for (var i = cities.Count - 1; i >= 0; i--)
        {
            var city = cities[i];
            if (!city.isMajorCity)
            {
                continue;
            }

            if (Model.gameInfo.currentStage <= city.stage)
            {
                continue;
            }

            count++;
        }
        
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }
            
            if (count >= achievement.param)
            {
                _achievementsTobeUploaded.AddIfNotExist(achievement);
            }
        }
    }
    
    private void CheckThreeStarClear()
    {
        var achievements = AchievementsOf(GameCenterAchievementType.ThreeStar);
        var count = Model.gameInfo.clearRecords.Where(a => a.Value.Star == 3).Count();
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }
            
            if (count >= achievement.param)
            {
                _achievementsTobeUploaded.AddIfNotExist(achievement);
            }
        }
    }

    private void CheckUseItem(IGameItem item)
    {
        if (item == null)
        {
            return;
        }
        
        var achievements = AchievementsOf(GameCenterAchievementType.UseItem);
        var itemId = item.ItemData.id;
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }
            // Here the value field holds an item id, not a threshold. Only the first matching
            // achievement that is not yet achieved is queued.
            if (itemId == achievement.param)
            {
                _achievementsTobeUploaded.AddIfNotExist(achievement);
                break;
            }
        }
    }
    
    private void CheckAddFriend()
    {
        var achievements = AchievementsOf(GameCenterAchievementType.AddFriend);
        var count = Model.userInfo.ActiveFriends.Count;
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }

            if (count >= achievement.param)
            {
                _achievementsTobeUploaded.AddIfNotExist(achievement);
            }
        }
    }

    /// <summary>
    /// Any share queues every InviteFriend achievement that is not yet achieved, with no count
    /// check.
    /// </summary>
    private void CheckInviteFriend()
    {
        var achievements = AchievementsOf(GameCenterAchievementType.InviteFriend);
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }

            _achievementsTobeUploaded.AddIfNotExist(achievement);
        }
    }
    
    private void CheckGetMileage()
    {
        var achievements = AchievementsOf(GameCenterAchievementType.GetMileage);
        var mileage = Model.gameInfo.mileage + Model.gameInfo.usedMileage;
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }

            if (mileage >= achievement.param)
            {
                _achievementsTobeUploaded.AddIfNotExist(achievement);
            }
        }
    }
    
    private void CheckSilverVoucher()
    {
        var achievements = AchievementsOf(GameCenterAchievementType.SilverVoucher);
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }

            // Only the first voucher achievement that is not yet achieved is queued for each
            // reward.
            _achievementsTobeUploaded.AddIfNotExist(achievement);
            break;
        }
    }
    
    private void CheckGoldVoucher()
    {
        var achievements = AchievementsOf(GameCenterAchievementType.GoldVoucher);
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }

            _achievementsTobeUploaded.AddIfNotExist(achievement);
            break;
        }
    }

    private void CheckPlatinumVoucher()
    {
        var achievements = AchievementsOf(GameCenterAchievementType.PlatinumVoucher);
        foreach (var achievement in achievements)
        {
            if (IsAchieved(achievement))
            {
                continue;
            }

            _achievementsTobeUploaded.AddIfNotExist(achievement);
            break;
        }
    }

    /// <summary>
    /// The Game Center achievements of a type. GameData loads the Game Center tables on the iPhone
    /// only; elsewhere there are none, and no check finds anything to report.
    /// </summary>
    private static List<GameCenterAchievement> AchievementsOf(GameCenterAchievementType type)
    {
        List<GameCenterAchievement> achievements;
        if (!Model.gameData.dictGameCenterAchievementByType.TryGetValue(type, out achievements))
        {
            achievements = new List<GameCenterAchievement>();
        }
        return achievements;
    }

    /// <summary>
    /// An achievement counts as done if it is unlocked, being uploaded or waiting in the queue.
    /// This stops duplicates at every stage.
    /// </summary>
    private bool IsAchieved(GameCenterAchievement achievement)
    {
        return _unlockedAchievementIds.ContainsKey(achievement.gameCenterId) ||
               _achievementsInUploading.ContainsKey(achievement) ||
               _achievementsTobeUploaded.Contains(achievement);
    }
}
