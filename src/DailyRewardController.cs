using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;

using static WaterToss.GameData;
using static WaterToss.Model;
using static WaterToss.GameInfo;

/// <summary>
/// Grants daily combo and voucher-tier rewards after login and queues the welcome popup ahead of
/// the per-reward popups.
/// </summary>
public class DailyRewardController : Melvezo.Module
{
    [Injection]
    AdFrescaController adFresca;

    public DailyRewardController()
        : base()
    {
    }

    public override void Update()
    {
    }

    [Handler]
    void Handler_ParseController_LoginFinished(LoginController.LoginFinished message)
    {
        // The force flag only takes effect when the build is not marked retail, so retail logins
        // always go through the normal checks.
        bool forceReward = GameSystem.config.GetBool("ForceDailyReward") && !GameSystem.config.GetBool("Retail");

        if (!message.Succeeded && !forceReward)
            return;

        // Without forcing, rewards are granted only when this flag is set, so a login that does
        // not set it grants nothing.
        if (!userInfo.IsNewDay && !forceReward)
            return;

        if (userInfo.Profile == null)
            return;

        // Both values are read before any reward is granted, so the welcome popup shows the state
        // from before this login's gains.
        int prevExpLevel = userInfo.Profile.accPlayDay;
        int prevComboCount = userInfo.Profile.dailyCombo;
        List<MessageBase> messageQueue = new List<MessageBase>();

        // A null result (no combo rows configured) skips the mileage grant but still lets voucher
        // rewards and the welcome popup run.
        DailyReward nextComboReward = CalculateDailyComboReward(prevComboCount);
        if (nextComboReward != null)
            GainDailyComboReward(nextComboReward, prevComboCount, messageQueue);

        DailyReward acquiredVoucherReward;
        DailyReward nextVoucherReward;
        int toNextRequireExp;
        int toNextComboCount;
        CalculateVoucherReward(prevExpLevel, out acquiredVoucherReward, out nextVoucherReward, out toNextRequireExp, out toNextComboCount);

        if (acquiredVoucherReward != null)
        {
            // A voucher is granted only on the exact day of its threshold; on other days the tier
            // is reported in the welcome popup but nothing is added.
            if (toNextComboCount == 0)
                GainVoucherReward(acquiredVoucherReward, messageQueue);
        }

        // Saves once after all grants, so mileage, costume and collection changes are stored
        // together.
        GameSystem.Dispatch(new StorageController.RequestSave());

        ShowWelcomeMessage welcomeMessage = new ShowWelcomeMessage();
        welcomeMessage.ComboCount = prevComboCount;                         // 접속일수
        welcomeMessage.PrevExpLevel = prevExpLevel;                         // 이전 경험치
        welcomeMessage.NextComboReward = nextComboReward;                   // 다음에 받을 매일 보상
        welcomeMessage.AcquiredVoucherReward = acquiredVoucherReward;       // 방금 획득한 경품쿠폰
        welcomeMessage.NextVoucherReward = nextVoucherReward;               // 다음에 받을 경품쿠폰
        welcomeMessage.ToNextRequireExp = toNextRequireExp;                 // 다음 경품쿠폰까지 남은 경험치
        welcomeMessage.ToNextComboCount = toNextComboCount;                 // 다음 경품쿠폰까지 남은 접속일수
        // The welcome popup is enqueued first so it shows before the individual reward popups
        // collected above.
        IdleMessageController.Enqueue(welcomeMessage, "DailyReward");

        foreach (MessageBase queued in messageQueue)
            IdleMessageController.Enqueue(queued);
    }

    [Handler("Popup_Panel/Daily_Mileage_Button")]
    void Handler_UIEEventDispatcher_Clicked(UIEEventDispatcher.Clicked message)
    {
        // The loading indicator is hidden and the page shown after a fixed 5 seconds, whether or
        // not the page load has finished.
        GameSystem.coroutineProcessor.StartCoroutine(WaitMileageVoucherHelpLoading(5f));

        AdFrescaController.RequestPageLoad requestLoad = new AdFrescaController.RequestPageLoad();
        requestLoad.showOnLoad = false;
        requestLoad.page = AdFrescaController.Page.MileageVoucherHelp;
        GameSystem.Dispatch(requestLoad);

        GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator { IsBlocking = true });
    }

    IEnumerator WaitMileageVoucherHelpLoading(float sec)
    {
        yield return new UnityEngine.WaitForSeconds(sec);

        SystemMessageController.ShowLoadingIndicator hideMessage = new SystemMessageController.ShowLoadingIndicator();
        hideMessage.IsBlocking = false;
        GameSystem.Dispatch(hideMessage);

        AdFrescaController.RequestPageShow showAdFresca = new AdFrescaController.RequestPageShow();
        GameSystem.Dispatch(showAdFresca);
    }

    /// <summary>
    /// Reports the current voucher tier and remaining exp without granting anything; both outputs
    /// stay null and 0 when there is no profile.
    /// </summary>
    public void GetCurrentVoucherState(out DailyReward acquiredVoucherReward, out int toNextRequireExp)
    {
        acquiredVoucherReward = null;
        toNextRequireExp = 0;
        if (userInfo.Profile == null)
            return;

        int prevExpLevel = userInfo.Profile.accPlayDay;

        DailyReward acquiredReward;
        DailyReward nextReward;
        int requireExp;
        int toNextComboCount;
        CalculateVoucherReward(prevExpLevel, out acquiredReward, out nextReward, out requireExp, out toNextComboCount);
        acquiredVoucherReward = acquiredReward;
        toNextRequireExp = requireExp;
    }

    /// <summary>
    /// Returns the row whose day equals the combo count, clamped to the last row once the count
    /// passes it. Within range, a missing day returns null from Find.
    /// </summary>
    DailyReward CalculateDailyComboReward(int prevComboCount)
    {
        int prev = prevComboCount;

        var dailyCombo = gameData.dictDailyRewardByType[DailyRewardType.DailyCombo];
        if (0 < dailyCombo.Count)
        {
            DailyReward last = dailyCombo[dailyCombo.Count - 1];
            if (prev <= last.days)
                return dailyCombo.Find(r => r.days == prev);
            else
                return last;
        }

        return null;
    }

    /// <summary>
    /// Picks the first platinum row whose day is at or past the level, then the gold and silver
    /// rows at the same index. All three lists must be the same length and in the same order, or
    /// the index lookup will be out of range or mismatched.
    /// </summary>
    void CalculateVoucherReward(int prevExpLevel, out DailyReward acquiredReward, out DailyReward nextReward, out int toNextRequireExp, out int toNextComboCount)
    {
        acquiredReward = null;
        nextReward = null;
        toNextRequireExp = 0;
        toNextComboCount = 0;

        var platinumRewards = gameData.dictDailyRewardByType[DailyRewardType.AccPlayDay_PlatinumVoucher];
        var goldRewards     = gameData.dictDailyRewardByType[DailyRewardType.AccPlayDay_GoldVoucher];
        var silverRewards   = gameData.dictDailyRewardByType[DailyRewardType.AccPlayDay_SilverVoucher];

        DailyReward prevPlatinumVoucher = null;
        DailyReward prevGoldVoucher = null;
        DailyReward prevSilverVoucher = null;

        for (int i = 0; i < platinumRewards.Count; ++i)
        {
            DailyReward r = platinumRewards[i];
            if (prevExpLevel <= r.days)
            {
                // Days left to that threshold; 0 means today is the threshold day, which is the
                // only case where the caller grants the voucher.
                toNextComboCount = r.days - prevExpLevel;
                prevPlatinumVoucher = r;
                prevGoldVoucher = goldRewards[i];
                prevSilverVoucher = silverRewards[i];
                break;
            }
        }

        if (prevPlatinumVoucher != null)
        {
            // The score compared with each tier's requirement is the sum of these fields, with the
            // second field counted twice.
            int curExpLevel = 0;
            curExpLevel += (int)gameInfo.mileage;
            curExpLevel += (int)gameInfo.usedMileage;
            curExpLevel += (int)gameInfo.usedMileage;
            // Tiers are checked from highest to lowest so only the best reached tier is chosen.
            // Example: requirements 30/20/10 and a score of 25 give gold acquired, platinum next,
            // and 5 remaining.
            if (prevPlatinumVoucher.rewardCondition <= curExpLevel)
            {
                acquiredReward = prevPlatinumVoucher;
                nextReward = null;
            }
            else if (prevGoldVoucher.rewardCondition <= curExpLevel)
            {
                acquiredReward = prevGoldVoucher;
                nextReward = prevPlatinumVoucher;
            }
            else if (prevSilverVoucher.rewardCondition <= curExpLevel)
            {
                acquiredReward = prevSilverVoucher;
                nextReward = prevGoldVoucher;
            }

            // Stays 0 when platinum is reached or when no tier is reached, because nextReward is
            // null in both cases.
            if (nextReward != null)
                toNextRequireExp = nextReward.rewardCondition - curExpLevel;
        }
    }

    void GainDailyComboReward(DailyReward reward, int comboDay, List<MessageBase> messageQueue)
    {
        // Only combo rows are accepted here; voucher rows go through GainVoucherReward.
        if (reward == null || reward.rewardType != DailyRewardType.DailyCombo)
            return;

        if (reward.mileage != 0)
        {
            gameInfo.mileage += reward.mileage;

            messageQueue.Add(new ShowDailyRewardPopup
            {
                Message = strings.Format("DailyReward_ComboMessage", (int)comboDay, (int)reward.mileage),
                Type = RewardType.Mileage,
            });
        }
    }

    void GainVoucherReward(DailyReward reward, List<MessageBase> messageQueue)
    {
        // The guard mirrors GainDailyComboReward, so combo rows are never granted as vouchers.
        if (reward == null || reward.rewardType == DailyRewardType.DailyCombo)
            return;

        string voucher = string.Empty;
        switch (reward.rewardType)
        {
            case DailyRewardType.AccPlayDay_PlatinumVoucher: voucher = strings.Format("Global_PlatinumCoupon"); break;
            case DailyRewardType.AccPlayDay_GoldVoucher: voucher = strings.Format("Global_GoldCoupon"); break;
            case DailyRewardType.AccPlayDay_SilverVoucher: voucher = strings.Format("Global_SilverCoupon"); break;
        }

        if (reward.mileage != 0)
        {
            gameInfo.mileage += reward.mileage;

            messageQueue.Add(new ShowDailyRewardPopup
            {
                Message = strings.Format("DailyReward_VoucherMileageMessage", voucher, (int)reward.mileage),
                Type = RewardType.Mileage,
            });
        }

        // A costume is granted only when it is missing or only Known; one already Acquired gets no
        // popup and is not counted again.
        if (reward.costume != 0)
        {
            CostumeInfo costumeInfo;
            gameInfo.costumes.TryGetValue((int)reward.costume, out costumeInfo);

            // 원래 획득한 상태였으면 새로 획득하지 않음 (수량은 늘어나지 않음)
            if (costumeInfo == null || costumeInfo.state == CostumeInfo.CostumeState.Known)
            {
                gameInfo.AddOrUpdate(reward.costume, new CostumeInfo(CostumeInfo.CostumeState.Acquired));
                messageQueue.Add(new ShowDailyRewardPopup
                {
                    Message = strings.Format("DailyReward_VoucherCollectionMessage", voucher),
                    Type = RewardType.Nana,
                    RewardId = (int)reward.costume,
                });
            }
        }

        int collectionRate;
        // Silver vouchers pass rate 2 to the random collection pick, and every other tier passes
        // 3.
        switch (reward.rewardType)
        { 
            case DailyRewardType.AccPlayDay_SilverVoucher:
                {
                    collectionRate = 2;
                }
                break;
            default:
                {
                    collectionRate = 3;
                }
                break;
        }

        Collection collection = CollectionPicker.GetRandomVoucherCollection(collectionRate);
        if (collection != null)
        {
            CollectionInfo prev;
            // An existing collection gets its count raised by one; a new one starts at 1.
            if (gameInfo.collections.TryGetValue((int)collection.id, out prev))
                prev = new CollectionInfo(prev.Count + 1);
            else
                prev = new CollectionInfo(1);
            gameInfo.AddOrUpdate(collection.id, prev);

            messageQueue.Add(new ShowDailyRewardPopup
            {
                Message = strings.Format("DailyReward_VoucherMessage", voucher, collection.name),
                Type = RewardType.Collection,
                RewardId = collection.id,
            });
        }
    }

    /// <summary>
    /// Payload for the welcome popup; fields keep their values from before this login's rewards.
    /// </summary>
    public class ShowWelcomeMessage : MessageBase
    {
        public int ComboCount;                          // 접속 일수
        public int PrevExpLevel;                        // 이전 접속 경험치
        public DailyReward NextComboReward;             // 다음에 받을 매일 보상
        public DailyReward AcquiredVoucherReward;       // 방금 획득한 경품 쿠폰
        public DailyReward NextVoucherReward;           // 다음에 받을 경품 쿠폰
        public int ToNextRequireExp;                    // 다음 경품 쿠폰까지 남은 경험치
        public int ToNextComboCount;                    // 다음 경품 쿠폰까지 접속 일수
    }

    public class ShowDailyRewardPopup : MessageBase
    {
        public string Message;
        public RewardType Type;
        public int RewardId;
    }
}
