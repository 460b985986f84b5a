using UnityEngine;
using System;
using System.Collections.Generic;
using Melvezo;

namespace WaterToss
{
    /// <summary>
    /// The player's progress and inventories: stages, hearts, cash, mileage, costumes,
    /// collections, achievements, items and clear records. Inventories are read through read-only
    /// views and changed with AddOrUpdate. Saved with the storage file.
    /// </summary>
    public class GameInfo
    {
        /// <summary>
        /// Saved by enum member name, so renaming a member stops older save files from loading.
        /// </summary>
        public class CostumeInfo
        {
            public enum CostumeState
            {
                Known,
                Acquired,
            }

            public CostumeState state;

            public CostumeInfo(CostumeState state)
            {
                this.state = state;
            }
        }

        public class CollectionInfo
        {
            public int Count;

            public CollectionInfo(int count)
            {
                Count = count;
            }
        }

        public class ItemInfo
        {
            public int Count;

            public ItemInfo(int count)
            {
                Count = count;
            }
        }

        /// <summary>
        /// How many different collections of the set the player owns.
        /// </summary>
        public class CollectionSetInfo
        {
            /// <summary>
            /// Rebuilt by UpdateAchievements; a set counts as complete when this equals the length
            /// of its collection list.
            /// </summary>
            public int unlockCollectionCount;
        }

        /// <summary>
        /// Present in achievements once the achievement is earned.
        /// </summary>
        public class AchievementInfo
        {
        }

        public class MileageChanged : MessageBase
        {
        }

        public class UsedMileageChanged : MessageBase
        {
        }

        public class HeartCreated : MessageBase
        {
        }

        /// <summary>
        /// With a charge time of 20 minutes, refilling from 0 to 5 hearts takes 100 minutes.
        /// </summary>
        public const int MaxHeart = 5;
        public static readonly TimeSpan HeartChargeTime = TimeSpan.FromMinutes(20);

        // The furthest stage the player may play; 1 = nothing cleared yet.
        public int currentStage = 1;
        // The last ticket-point stage whose gate was passed.
        public int permittedStage;
        public int heartAmount = MaxHeart;
        public int cash;
        public int bestPinballScore;
        // Unlocks not yet looked at (the Collection badge).
        public int newUnlockCount;
        // Set when the server found a cheated record.
        public bool cheated;
        // The stage being played.
        public int playingStage;
        // When the heart being charged started charging.
        public DateTime heartChargeStartTime = DateTime.UtcNow;
        // Stages whose collection guide was shown.
        public List<int> openGuideStages = new List<int>();

        /// <summary>
        /// Serialize and Deserialize use these backing fields directly, so loading a file
        /// dispatches no mileage messages.
        /// </summary>
        int _mileage;
        int _usedMileage;

        Dictionary<int, CostumeInfo> _costumes = new Dictionary<int, CostumeInfo>();
        Dictionary<int, CollectionInfo> _collections = new Dictionary<int, CollectionInfo>();
        Dictionary<int, CollectionSetInfo> _collectionSets = new Dictionary<int, CollectionSetInfo>();
        Dictionary<int, AchievementInfo> _achievements = new Dictionary<int, AchievementInfo>();
        Dictionary<int, ItemInfo> _items = new Dictionary<int, ItemInfo>();
        Dictionary<int, StageRecord> _clearRecords = new Dictionary<int, StageRecord>();
        List<int> unlockedItems = new List<int>();

        public readonly ReadOnlyDictionary<int, CostumeInfo> costumes;
        public readonly ReadOnlyDictionary<int, CollectionInfo> collections;
        public readonly ReadOnlyDictionary<int, CollectionSetInfo> collectionSets;
        public readonly ReadOnlyDictionary<int, AchievementInfo> achievements;
        public readonly ReadOnlyDictionary<int, ItemInfo> items;
        public readonly ReadOnlyDictionary<int, StageRecord> clearRecords;

        public GameInfo()
        {
            costumes = new ReadOnlyDictionary<int, CostumeInfo>(_costumes);
            collections = new ReadOnlyDictionary<int, CollectionInfo>(_collections);
            collectionSets = new ReadOnlyDictionary<int, CollectionSetInfo>(_collectionSets);
            achievements = new ReadOnlyDictionary<int, AchievementInfo>(_achievements);
            items = new ReadOnlyDictionary<int, ItemInfo>(_items);
            clearRecords = new ReadOnlyDictionary<int, StageRecord>(_clearRecords);
        }

        public int mileage
        {
            get { return _mileage; }
            set
            {
                // Assigning the current value dispatches nothing; only a real change notifies
                // listeners.
                if (_mileage != value)
                {
                    _mileage = value;
                    GameSystem.Dispatch(new MileageChanged());
                }
            }
        }

        public int usedMileage
        {
            get { return _usedMileage; }
            set
            {
                if (_usedMileage != value)
                {
                    _usedMileage = value;
                    GameSystem.Dispatch(new UsedMileageChanged());
                }
            }
        }

        /// <summary>
        /// A draw or purchase paid in mileage: the mileage falls by the shop entry's price, which
        /// counts as used. The device keeps its own count, achievements' mileage included.
        /// </summary>
        public void SpendMileage(string itemId)
        {
            ShopItemInfo item;
            // Unknown ids and items not bought with mileage change nothing. Nothing here keeps
            // mileage from going below zero.
            if (Model.shopInfo.items.TryGetValue(itemId, out item) && item.Purchase == "mileage")
            {
                // The same amount moves from mileage to usedMileage, so their sum is unchanged:
                // price 300 turns 1000/0 into 700/300.
                mileage -= (int)item.Price;
                usedMileage += (int)item.Price;
            }
        }

        /// <summary>
        /// The last main stage of the data table.
        /// </summary>
        public int maxStage
        {
            // Main stages are taken as numbered 1 to the city count.
            get { return Model.gameData.cityList.Count; }
        }

        #region - Hearts -
        /// <summary>
        /// Time until the next heart; zero while hearts are full.
        /// </summary>
        public TimeSpan HeartRemainTime
        {
            get
            {
                if (heartAmount >= MaxHeart)
                {
                    return TimeSpan.Zero;
                }
                // A charge started at 12:00 and read at 12:05 leaves 15 minutes. The clamp covers
                // a charge that is overdue because UpdateHeartCount has not run yet.
                TimeSpan remain = heartChargeStartTime + HeartChargeTime - DateTime.UtcNow;
                return remain < TimeSpan.Zero ? TimeSpan.Zero : remain;
            }
        }

        /// <summary>
        /// Adds one heart for every charge time passed while below the maximum.
        /// </summary>
        public void UpdateHeartCount()
        {
            DateTime now = DateTime.UtcNow;
            // While hearts are full, the start time keeps following the clock, so time spent full
            // never turns into an extra heart.
            if (heartAmount >= MaxHeart)
            {
                heartChargeStartTime = now;
                return;
            }

            // Catches up after a long absence and advances the start by whole steps, so partial
            // progress is kept. For example, 2 hearts and a charge started 50 minutes ago give 4
            // hearts, with 10 minutes toward the next.
            while (heartAmount < MaxHeart && heartChargeStartTime + HeartChargeTime <= now)
            {
                heartAmount++;
                heartChargeStartTime += HeartChargeTime;
                // One message is dispatched for each heart added.
                GameSystem.Dispatch(new HeartCreated());
            }
        }

        public bool SpendHeart()
        {
            // Hearts earned while away are counted before the zero check.
            UpdateHeartCount();
            if (heartAmount <= 0)
            {
                return false;
            }

            // Charging starts when the first heart below the maximum is spent.
            if (heartAmount == MaxHeart)
            {
                heartChargeStartTime = DateTime.UtcNow;
            }
            // Never drops below zero, because an empty count returns false above.
            heartAmount--;
            return true;
        }

        public void ResetHeartChargeTimes_Dangerous()
        {
            // Restarts the current charge, so any progress toward the next heart is lost.
            heartChargeStartTime = DateTime.UtcNow;
        }
        #endregion

        #region - Inventories -
        public void AddOrUpdate(int costumeId, CostumeInfo info)
        {
            _costumes.AddOrUpdate(costumeId, info);
        }

        public void AddOrUpdate(int collectionId, CollectionInfo info)
        {
            _collections.AddOrUpdate(collectionId, info);
            // Only collections change set counts and buffs, so only this overload recounts them.
            UpdateAchievements();
        }

        /// <summary>
        /// Raises the collection's count by count; a collection not held yet starts at count.
        /// </summary>
        public void AddCollection(int collectionId, int count)
        {
            CollectionInfo prev;
            _collections.TryGetValue(collectionId, out prev);
            // Holding 2 and adding 3 gives 5. A negative count lowers the total; at zero or below
            // the collection no longer counts toward sets.
            AddOrUpdate(collectionId, new CollectionInfo((prev != null ? prev.Count : 0) + count));
        }

        public void AddOrUpdate(int achievementId, AchievementInfo info)
        {
            _achievements.AddOrUpdate(achievementId, info);
        }

        public void AddOrUpdate(int itemId, ItemInfo info)
        {
            _items.AddOrUpdate(itemId, info);
        }

        public void AddOrUpdate(int stage, StageRecord record)
        {
            _clearRecords.AddOrUpdate(stage, record);
        }

        /// <summary>
        /// The server's item counts (by server name) replace the local ones.
        /// </summary>
        public void SetItemsFromParse(Dictionary<string, object> serverItems)
        {
            if (serverItems == null)
            {
                return;
            }
            foreach (var pair in serverItems)
            {
                // Negative ids are names the game data does not know, and they are skipped. Local
                // items absent from serverItems are kept.
                int id = Model.gameData.ItemServerNameToId(pair.Key);
                if (id >= 0)
                {
                    // Convert.ToInt32 throws for values that are not numeric or that do not fit in
                    // an int.
                    _items.AddOrUpdate(id, new ItemInfo(Convert.ToInt32(pair.Value)));
                }
            }
        }

        public void UnlockItem(GameData.Item item)
        {
            // Adds no duplicates, so unlocking twice has no effect.
            unlockedItems.AddIfNotExist(item.id);
        }

        public bool IsItemUnlocked(GameData.Item item)
        {
            return unlockedItems.Contains(item.id);
        }

        public int GetItemCount(GameData.Item item)
        {
            ItemInfo info;
            return _items.TryGetValue(item.id, out info) ? info.Count : 0;
        }

        public void DecreaseItemCount(GameData.Item item)
        {
            int count = GetItemCount(item);
            // Stops at zero. The entry is replaced with a new ItemInfo and stays in the dictionary
            // at 0.
            if (count > 0)
            {
                _items[item.id] = new ItemInfo(count - 1);
            }
        }

        /// <summary>
        /// The owned unlimited version of the item (its server name contains the item's and
        /// "unlimit"), or null.
        /// </summary>
        public GameData.Item GetUnlimitedItem(int itemId)
        {
            GameData.Item item;
            return Model.gameData.dictItem.TryGetValue(itemId, out item) ? GetUnlimitedItem(item) : null;
        }

        public GameData.Item GetUnlimitedItem(GameData.Item item)
        {
            foreach (var pair in Model.gameData.dictItem)
            {
                var candidate = pair.Value;
                // Matching is a case-sensitive substring test, so any infinite item whose server
                // name contains this item's name qualifies. The first owned match found is
                // returned.
                if (candidate == item || !candidate.hasInfinity || !candidate.nameForServer.Contains(item.nameForServer))
                {
                    continue;
                }
                if (GetItemCount(candidate) > 0)
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Cleared major cities give a stamp each.
        /// </summary>
        public int ComputeStampCount()
        {
            int count = 0;
            foreach (var pair in _clearRecords)
            {
                // Records for stages that have no city, or a city that is not major, add nothing.
                var city = Model.gameData.FindCity(pair.Key);
                if (city != null && city.isMajorCity)
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Recounts the owned collections of every set and the buffs of the complete sets.
        /// </summary>
        public void UpdateAchievements()
        {
            // Rebuilt from scratch on every call, so collections that were removed or dropped to
            // zero also drop out of their sets.
            _collectionSets.Clear();
            foreach (var pair in _collections)
            {
                GameData.Collection collection;
                if (pair.Value.Count <= 0 || !Model.gameData.dictCollection.TryGetValue(pair.Key, out collection))
                {
                    continue;
                }
                // A collection can belong to several sets. Set id 0 is skipped.
                foreach (int setId in collection.setId)
                {
                    if (setId == 0)
                    {
                        continue;
                    }
                    CollectionSetInfo setInfo;
                    if (!_collectionSets.TryGetValue(setId, out setInfo))
                    {
                        setInfo = new CollectionSetInfo();
                        _collectionSets.Add(setId, setInfo);
                    }
                    setInfo.unlockCollectionCount++;
                }
            }

            // The shared buffer is cleared first, so buffs of sets that are no longer complete
            // disappear.
            BuffEffectBuffer.Instance.Clear();
            foreach (var pair in _collectionSets)
            {
                GameData.CollectionSet set;
                if (Model.gameData.dictCollectionSet.TryGetValue(pair.Key, out set)
                    && set.setEffect != BuffEffectType.None
                    && set.collectionList.Count == pair.Value.unlockCollectionCount)
                {
                    BuffEffectBuffer.Instance.Add(set.setEffect);
                }
            }
        }
        #endregion

        #region - Stage -
        public void SetupStage(int stage)
        {
            // Only records the stage; SetStageClear takes its stage as an argument.
            playingStage = stage;
        }

        /// <summary>
        /// Keeps the best clear of the stage (shortest time, most stars). A first clear of the
        /// main stage at currentStage opens the next one.
        /// </summary>
        public void SetStageClear(int stage, float clearTime, int stars, out bool isFirstClear, out bool isHighScore)
        {
            StageRecord record;
            isFirstClear = !_clearRecords.TryGetValue(stage, out record);
            if (isFirstClear)
            {
                // Score holds the clear time, so a lower score is better.
                record = new StageRecord { Id = Model.userInfo.UserId, Stage = stage, Score = clearTime, Star = stars, ClearedTime = DateTime.UtcNow };
                _clearRecords.Add(stage, record);
                isHighScore = true;

                // Replays of earlier stages and side stages never advance progress. A first clear
                // of stage 7 with currentStage at 7 opens stage 8.
                if (stage == currentStage && !Model.gameData.IsSideStageNumber(stage))
                {
                    currentStage = stage + 1;
                }
                return;
            }

            // An equal time is not a high score. Stars are kept apart from the time: a 30.5 s,
            // 2-star record with a new 32 s, 3-star clear keeps 30.5 s and becomes 3 stars.
            isHighScore = clearTime < record.Score;
            if (isHighScore)
            {
                record.Score = clearTime;
            }
            record.Star = Mathf.Max(record.Star, stars);
        }

        /// <summary>
        /// The stage's points are its mileage; the best pinball score is kept.
        /// </summary>
        public void UpdatePointStats(WaterTank.SimulationType type, int point, bool isCurrentRecord)
        {
            // Every point also adds to mileage and dispatches MileageChanged when nonzero.
            mileage += point;
            if (type == WaterTank.SimulationType.Pinball && bestPinballScore < point)
            {
                bestPinballScore = point;
            }
        }
        #endregion

        #region - Debug -
        public void ForceSetNextStage(int stage)
        {
            // Held at 1 or more; no upper limit is applied against maxStage.
            currentStage = Mathf.Max(1, stage);
        }

        /// <summary>
        /// Gives every stage before currentStage a one-star record where it has none.
        /// </summary>
        public void ForceGenerateClearRecord()
        {
            for (int stage = 1; stage < currentStage; ++stage)
            {
                if (_clearRecords.ContainsKey(stage))
                {
                    continue;
                }
                // Score is left at its default. Existing records are not touched.
                _clearRecords.Add(stage, new StageRecord { Id = Model.userInfo.UserId, Stage = stage, Star = 1, ClearedTime = DateTime.UtcNow });
            }
        }
        #endregion

        #region - Serialize/Deserialize -
        public void Serialize(XMLOutStream xmlOut)
        {
            xmlOut.Start("Game");
            xmlOut.Attribute("CurrentStage", currentStage);
            xmlOut.Attribute("PermittedStage", permittedStage);
            xmlOut.Attribute("Heart", heartAmount);
            // ToBinary keeps the DateTimeKind, so the UTC time comes back as UTC through ReadTime.
            xmlOut.Attribute("HeartChargeStartTime", heartChargeStartTime.ToBinary().ToString());
            xmlOut.Attribute("Cash", cash);
            xmlOut.Attribute("Mileage", _mileage);
            xmlOut.Attribute("UsedMileage", _usedMileage);
            xmlOut.Attribute("BestPinballScore", bestPinballScore);
            xmlOut.Attribute("NewUnlockCount", newUnlockCount);
            xmlOut.Attribute("Cheated", cheated);

            xmlOut.Start("Costumes");
            foreach (var pair in _costumes)
            {
                xmlOut.Start("Costume");
                xmlOut.Attribute("Id", pair.Key);
                // Written as the member name, which Deserialize parses back.
                xmlOut.Attribute("State", pair.Value.state.ToString());
                xmlOut.End();
            }
            xmlOut.End();

            xmlOut.Start("Collections");
            foreach (var pair in _collections)
            {
                xmlOut.Start("Collection");
                xmlOut.Attribute("Id", pair.Key);
                xmlOut.Attribute("Count", pair.Value.Count);
                xmlOut.End();
            }
            xmlOut.End();

            xmlOut.Start("Achievements");
            foreach (var pair in _achievements)
            {
                xmlOut.Start("Achievement");
                // Only ids are written, since AchievementInfo has no fields.
                xmlOut.Attribute("Id", pair.Key);
                xmlOut.End();
            }
            xmlOut.End();

            xmlOut.Start("Items");
            foreach (var pair in _items)
            {
                xmlOut.Start("Item");
                xmlOut.Attribute("Id", pair.Key);
                xmlOut.Attribute("Count", pair.Value.Count);
                xmlOut.End();
            }
            xmlOut.End();

            xmlOut.Start("UnlockedItems");
            foreach (int id in unlockedItems)
            {
                xmlOut.Start("Item");
                xmlOut.Attribute("Id", id);
                xmlOut.End();
            }
            xmlOut.End();

            xmlOut.Start("OpenGuideStages");
            foreach (int stage in openGuideStages)
            {
                xmlOut.Start("Stage");
                xmlOut.Attribute("Id", stage);
                xmlOut.End();
            }
            xmlOut.End();

            xmlOut.Start("ClearRecords");
            foreach (var pair in _clearRecords)
            {
                xmlOut.Start("Record");
                xmlOut.Attribute("Stage", pair.Key);
                xmlOut.Attribute("Star", pair.Value.Star);
                xmlOut.Attribute("Score", pair.Value.Score);
                xmlOut.Attribute("ClearedTime", pair.Value.ClearedTime.ToBinary().ToString());
                xmlOut.End();
            }
            xmlOut.End();

            xmlOut.End();
        }

        public void Deserialize(XMLInStream xmlIn)
        {
            // A file without a Game element leaves every field as it was.
            if (!xmlIn.Has("Game"))
            {
                return;
            }

            xmlIn.Start("Game");
            xmlIn.AttributeOptional("CurrentStage", ref currentStage);
            xmlIn.AttributeOptional("PermittedStage", ref permittedStage);
            xmlIn.AttributeOptional("Heart", ref heartAmount);
            // A missing or unreadable time restarts the charge from load time.
            heartChargeStartTime = ReadTime(xmlIn, "HeartChargeStartTime", DateTime.UtcNow);
            xmlIn.AttributeOptional("Cash", ref cash);
            xmlIn.AttributeOptional("Mileage", ref _mileage);
            xmlIn.AttributeOptional("UsedMileage", ref _usedMileage);
            xmlIn.AttributeOptional("BestPinballScore", ref bestPinballScore);
            xmlIn.AttributeOptional("NewUnlockCount", ref newUnlockCount);
            xmlIn.AttributeOptional("Cheated", ref cheated);

            // Each inventory is cleared first, so the file replaces the in-memory state instead of
            // merging into it. With duplicate ids, the later element wins.
            _costumes.Clear();
            foreach (var child in Children(xmlIn, "Costumes"))
            {
                string state = CostumeInfo.CostumeState.Known.ToString();
                child.AttributeOptional("State", ref state);
                // A missing State reads as Known. Enum.Parse is case-sensitive and throws on an
                // unknown name.
                _costumes.AddOrUpdate(ReadId(child), new CostumeInfo((CostumeInfo.CostumeState)Enum.Parse(typeof(CostumeInfo.CostumeState), state)));
            }

            _collections.Clear();
            foreach (var child in Children(xmlIn, "Collections"))
            {
                _collections.AddOrUpdate(ReadId(child), new CollectionInfo(ReadCount(child)));
            }

            _achievements.Clear();
            foreach (var child in Children(xmlIn, "Achievements"))
            {
                _achievements.AddOrUpdate(ReadId(child), new AchievementInfo());
            }

            _items.Clear();
            foreach (var child in Children(xmlIn, "Items"))
            {
                _items.AddOrUpdate(ReadId(child), new ItemInfo(ReadCount(child)));
            }

            unlockedItems.Clear();
            foreach (var child in Children(xmlIn, "UnlockedItems"))
            {
                unlockedItems.AddIfNotExist(ReadId(child));
            }

            openGuideStages.Clear();
            foreach (var child in Children(xmlIn, "OpenGuideStages"))
            {
                openGuideStages.AddIfNotExist(ReadId(child));
            }

            _clearRecords.Clear();
            foreach (var child in Children(xmlIn, "ClearRecords"))
            {
                // The owner id comes from the current user, not from the file.
                var record = new StageRecord { Id = Model.userInfo.UserId };
                child.AttributeOptional("Stage", ref record.Stage);
                child.AttributeOptional("Star", ref record.Star);
                child.AttributeOptional("Score", ref record.Score);
                record.ClearedTime = ReadTime(child, "ClearedTime", DateTime.UtcNow);
                _clearRecords.AddOrUpdate(record.Stage, record);
            }

            xmlIn.End();

            // Set counts and buffs are not saved, so they are rebuilt from the loaded collections.
            UpdateAchievements();
        }

        static List<XMLInStream> Children(XMLInStream xmlIn, string name)
        {
            // An absent element yields an empty list, so the caller's loop runs zero times.
            if (!xmlIn.Has(name))
            {
                return new List<XMLInStream>();
            }
            xmlIn.Start(name);
            var list = xmlIn.SubStreamList;
            // Ends before returning, so the caller stays positioned in the parent element.
            xmlIn.End();
            return list;
        }

        /// <summary>
        /// A missing Id reads as 0.
        /// </summary>
        static int ReadId(XMLInStream xmlIn)
        {
            int id = 0;
            xmlIn.AttributeOptional("Id", ref id);
            return id;
        }

        static int ReadCount(XMLInStream xmlIn)
        {
            int count = 0;
            xmlIn.AttributeOptional("Count", ref count);
            return count;
        }

        internal static DateTime ReadTime(XMLInStream xmlIn, string name, DateTime defaultValue)
        {
            string text = string.Empty;
            xmlIn.AttributeOptional(name, ref text);
            long binary;
            // Text that is missing or not a whole number yields defaultValue.
            return long.TryParse(text, out binary) ? DateTime.FromBinary(binary) : defaultValue;
        }
        #endregion
    }
}
