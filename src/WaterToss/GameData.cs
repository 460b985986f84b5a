using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using MiniJSON;
using Melvezo;


namespace WaterToss
{
	public class GameData
	{
		public enum RewardType
		{
			Item,			// 아이템
			Collection,		// 컬렉션
			Nana,			// 나나
			NanaUnlock,		// 재등장
			Stamp,			// 스탬프
			Mileage,		// 적립금
			Cash,			// 캐쉬 보상
			NONE,			// no reward
		}

		public enum ShopSaleType
		{
			None,
			Mileage,
			PremiumPeriod,
		}
		public enum AchievementType
		{
			Default,			// 미지정
			RegionClear,		// 지역
			RegionStar,			// 지역 별
			CollectionType,		// 컬렉션 종류
			CollectionSet,		// 컬렉션 세트
			Star,				// 스타 달성
			MileageUsed,		// 적립금 사용 금액
			Friend,				// 친구
			StampType,			// 스탬프 구입
			StageArrived,		// 특정 스테이지에 도달
			FeedingShark,		// 상어에게 모이 4알보다 많이 먹임
			StageCleared,		// 스테이지 클리어
			CollectionAchieved,		// 아이템 수집
			CollectionSetAchieved,		// 컬렉션 달성
		}

		public enum CostumeClassType
		{
			General,			// 일반
			Rare,				// 레어
			Premium,			// 프리미엄
		}

		public enum DailyRewardType
		{
			DailyCombo,				// 날짜 누적 콤보 보상
			AccPlayDay_PlatinumVoucher,	// 플레티넘 상품권
			AccPlayDay_GoldVoucher,		// 골드 상품권
			AccPlayDay_SilverVoucher,	// 실버 상품권
		}

		public enum GameCenterLeaderboardType
		{
			TotalStars,					// 총 획득한 스타 (중복 불가)
			TotalThreeStarClearedStages,// 스테이지에서 3개의 스타를 획득한 스테이지의 합 (중복 불가)
			NumberOfClearedStages,		// 클리어한 스테이지 합 (중복 불가)
		}

		public enum GameCenterAchievementType
		{
			Costume,
			Stamp,
			ThreeStar,
			UseItem,
			AddFriend,
			InviteFriend,
			GetMileage,
			SilverVoucher,
			GoldVoucher,
			PlatinumVoucher,
		}

		public class Achievement
		{
			public AchievementType achievement;
			public int id;
			public string[] param = new string[6];
			public int costume;
			public int costumeUnlock;
			public int item;
			public int itemNum;
			public int mileage;
			public string exceptionLocale;
			public Achievement()
			{
			}

			public Achievement(Dictionary<string, object> dict)
			{
				achievement = (AchievementType)System.Enum.Parse(typeof(AchievementType), (string)dict["achievement"]);
				id = ToInt32(dict["id"]);
				for (int i = 0; i < param.Length; i++)
				{
					// Reads the columns param1 through param6 in order. Each column must exist, or
					// the indexer throws.
					param[i] = (string)dict["param" + (i + 1)];
				}
				costume = ToInt32(dict["costume"]);
				costumeUnlock = ToInt32(dict["costume_unlock"]);
				item = ToInt32(dict["item"]);
				itemNum = ToInt32(dict["item_num"]);
				mileage = ToInt32(dict["mileage"]);
				exceptionLocale = (string)dict["exception_locale"];
			}
		}

		public class Item
		{
			public int id;
			public string name;
			public string nameForServer;
			public string spriteName;

			public Item(Dictionary<string, object> dict)
			{
				id = ToInt32(dict["id"]);
				name = Model.strings.Format(Localization.Tag.Table, (string)dict["name"]);
				nameForServer = (string)dict["name_for_server"];
				spriteName = (string)dict["sprite_name"];
			}

			public bool hasInfinity
			{
				// Infinity is inferred from the server name containing "unlimit", so renaming
				// server names changes this flag.
				get { return nameForServer.Contains("unlimit"); }
			}
		}

		public class Collection
		{
			public int id;
			public string name;
			public string spriteName;
			public string description;
			public int dropBegin;
			public int dropEnd;
			public int dropLevel;
			public int[] setId = new int[4];

			public Collection(Dictionary<string, object> dict)
			{
				id = ToInt32(dict["id"]);
				name = Model.strings.Format(Localization.Tag.Table, (string)dict["name"]);
				spriteName = (string)dict["sprite_name"];
				description = (string)dict["description"];
				dropBegin = ToInt32(dict["drop_begin"]);
				dropEnd = ToInt32(dict["drop_end"]);
				dropLevel = ToInt32(dict["drop_level"]);
				setId[0] = ToInt32(dict["set_id1"]);
				setId[1] = ToInt32(dict["set_id2"]);
				setId[2] = ToInt32(dict["set_id3"]);
				setId[3] = ToInt32(dict["set_id4"]);
			}
		}

		public class CollectionSet
		{
			public int id;
			public string name;
			public int difficulty;
			public int sorting;
			public BuffEffectType setEffect;
			public List<Collection> collectionList = new List<Collection>();
			public CollectionSet(Dictionary<string, object> dict)
			{
				id = ToInt32(dict["id"]);
				name = Model.strings.Format(Localization.Tag.Table, (string)dict["name"]);
				difficulty = ToInt32(dict["difficulty"]);
				sorting = ToInt32(dict["sort_index"]);
				string strSetEffect = (string)dict["set_effect"];
				// An empty set_effect leaves setEffect at the enum's default value.
				if (!string.IsNullOrEmpty(strSetEffect))
				{
					setEffect = (BuffEffectType)System.Enum.Parse(typeof(BuffEffectType), strSetEffect);
				}
			}
		}

		public class Nana
		{
			public int id;
			public string name;
			public string resourceName;
			public int sorting;
			public string exceptionLocale;
			public CostumeClassType costumeClass;
			public BuffEffectType[] effect = new BuffEffectType[6];
			public Achievement achievement;
			public DailyReward daillyReward;
			public ShopSale shopSale;

			public Nana(Dictionary<string, object> dict)
			{
				id = ToInt32(dict["id"]);
				name = Model.strings.Format(Localization.Tag.Table, (string)dict["name"]);
				resourceName = (string)dict["resource_name"];
				sorting = ToInt32(dict["sort_index"]);
				exceptionLocale = (string)dict["exception_locale"];
				string rarity = (string)dict["class"];

				// An empty class column means General. Any other text must match an enum name
				// exactly, or Parse throws.
				if (rarity.IsNullOrEmpty())
					costumeClass = CostumeClassType.General;
				else
				costumeClass = (CostumeClassType)System.Enum.Parse(typeof(CostumeClassType), (string)dict["class"]);

				for (int i=0;i<effect.Length;i++)
				{
					string strEffect = (string)dict["effect_" + (i+1)];
					if (strEffect.IsNullOrEmpty())
					{
						effect[i] = BuffEffectType.None;
					}
					else
					{
						effect[i] = (BuffEffectType)System.Enum.Parse(typeof(BuffEffectType), strEffect);
					}
				}
			}
		}

		public class City
		{
			public int stage;
			public int costumeId;
			public string name;
			public bool isMajorCity;
			public bool hasTicketPoint;
			public int sideStageNumber;
			public bool introduceFriend;
			public string simulationBase = "StageBase001";
			public float waterLevel = 0.96f;
			public string country;
			public string trivia;
			public string tutorialDesc;
			public int tutorialImage;
			public string glassScratchImageName;
			public int rank3Limit;
			public int timeLimit;
			public int unlimitedItemId;
			public Vector2 tutorialFocusPoint;
			public float tutorialFocusPointTime;
			public WaterTank.SimulationType simulationType;

			public City(Dictionary<string, object> dict)
			{
				stage = ToInt32(dict["stageNum"]);
				costumeId = ToInt32(dict["costumeId"]);
				name = Model.strings.Format(Localization.Tag.Table, (string)dict["name"]);
				isMajorCity = !string.IsNullOrEmpty((string)dict["majorCity"]);
				hasTicketPoint = !string.IsNullOrEmpty((string)dict["ticketPoint"]);
				sideStageNumber = ToInt32(dict["sideStageNumber"]);
				introduceFriend = !string.IsNullOrEmpty((string)dict["introduceFriend"]);
				country = Model.strings.Format(Localization.Tag.Table, (string)dict["countryName"]);
				trivia = Model.strings.Format(Localization.Tag.Table, (string)dict["trivia"]);
				tutorialDesc = Model.strings.Format(Localization.Tag.Table, (string)dict["tutorialDesc"]);
				tutorialImage = ToInt32(dict["tutorialImage"]);
				glassScratchImageName = (string)dict["glassScratchImageName"];
				rank3Limit = ToInt32(dict["rank3Limit"]);
				timeLimit = ToInt32(dict["timeLimit"]);
				unlimitedItemId = ToInt32(dict["unlimitedItemId"]);
				tutorialFocusPoint = ParseVector2((string)dict["tutorialFocusPoint"]);
				tutorialFocusPointTime = ToSingle(dict["tutorialFocusPointTime"]);

				if ((string)dict["simulationType"] == "Pinball")
				{
					SetPinball(dict);
				}
				else
				{
					SetDefault(dict);
				}
			}

			public bool hasCostume
			{
				// Stage 1 never counts as having a costume, even when its row names one.
				get { return stage > 1 && costumeId != 0 && isMajorCity; }
			}

			void SetDefault(Dictionary<string, object> dict)
			{
				simulationType = WaterTank.SimulationType.Default;
				string baseName = (string)dict["baseName"];
				float level = ToSingle(dict["waterLevel"]);

				// Only an exactly empty string falls back to the default base. A null from a
				// missing cell is kept.
				if (baseName == string.Empty)
				{
					baseName = "StageBase001";
				}
				simulationBase = baseName;

				// A water level of 0 cannot be set from the table. It always becomes 0.96.
				if (level == 0)
				{
					level = 0.96f;
				}
				waterLevel = level;
			}

			void SetPinball(Dictionary<string, object> dict)
			{
				simulationType = WaterTank.SimulationType.Pinball;
				string baseName = (string)dict["baseName"];
				float level = ToSingle(dict["waterLevel"]);

				if (baseName == string.Empty)
				{
					baseName = "PinballStageBase001";
				}
				simulationBase = baseName;

				if (level == 0)
				{
					// Pinball stages default to a level of 1 instead of 0.96.
					level = 1f;
				}
				waterLevel = level;
			}

			Vector2 ParseVector2(string str)
			{
				if (string.IsNullOrEmpty(str))
					return new Vector2();

				// Expects "x,y", for example "0.5,1.2" gives (0.5, 1.2). A value with no comma
				// throws IndexOutOfRange.
				var entries = str.Split(',');
				float x = ToSingle(entries[0]);
				float y = ToSingle(entries[1]);
				return new Vector2(x, y);
			}
		}

		public class SideCity : City
		{
			public bool isSideStart;
			public bool isSideEnd;
			public string stageLabel; // 01-9(X)
			public SideCity(Dictionary<string, object> dict) : base(dict)
			{
				isSideStart = !string.IsNullOrEmpty((string)dict["isSideStart"]);
				isSideEnd = !string.IsNullOrEmpty((string)dict["isSideEnd"]);
				stageLabel = (string)dict["stageLabel"];
			}
		}

		public class Region
		{
			public int id;
			public string name;
			public int stageFrom;
			public int stageTo;
			public Region(Dictionary<string, object> dict)
			{
				id = ToInt32(dict["id"]);
				name = Model.strings.Format(Localization.Tag.Table, (string)dict["name"]);
				stageFrom = ToInt32(dict["stageFrom"]);
				stageTo = ToInt32(dict["stageTo"]);
			}
		}

		public class DailyReward
		{
			public DailyRewardType rewardType;
			public int id;
			public int days;
			public int rewardCondition;
			public int mileage;
			public int costume;
			public int item_magnet;
			public int item_vortex;
			public int item_clock;
			public int item_star2X;

			public DailyReward(Dictionary<string, object> dict)
			{
				rewardType = (DailyRewardType)System.Enum.Parse(typeof(DailyRewardType), (string)dict["type"]);
				id = ToInt32(dict["id"]);
				days = ToInt32(dict["days"]);
				rewardCondition = ToInt32(dict["reward_condition"]);
				mileage = ToInt32(dict["mileage"]);
				costume = ToInt32(dict["costume"]);
				item_magnet = ToInt32(dict["item_magnet"]);
				item_vortex = ToInt32(dict["item_vortex"]);
				item_clock = ToInt32(dict["item_clock"]);
				item_star2X = ToInt32(dict["item_star2x"]);
			}
		}

		public class ShopSale
		{
			public ShopSaleType saleType;
			public int id;
			public int costume;
			public string exceptionLocale;
			public ShopSale(Dictionary<string, object> dict)
			{
				saleType = (ShopSaleType)System.Enum.Parse(typeof(ShopSaleType), (string)dict["type"]);
				id = ToInt32(dict["id"]);
				costume = ToInt32(dict["costume"]);
				exceptionLocale = (string)dict["exception_locale"];
			}
		}

		public class GameCenterLeaderboard
		{
			public GameCenterLeaderboardType leaderboardType;
			public int id;
			public string gameCenterId;
			public GameCenterLeaderboard(Dictionary<string, object> dict)
			{
				leaderboardType = (GameCenterLeaderboardType)System.Enum.Parse(typeof(GameCenterLeaderboardType), (string)dict["leaderboard"]);
				id = ToInt32(dict["id"]);
				// The "as" cast yields null rather than throwing when the cell is not a string.
				gameCenterId = dict["game_center_id"] as string;
			}
		}

		public class GameCenterAchievement
		{
			public GameCenterAchievementType achievementType;
			public int id;
			public string gameCenterId;
			public int param;
			public GameCenterAchievement(Dictionary<string, object> dict)
			{
				achievementType = (GameCenterAchievementType)System.Enum.Parse(typeof(GameCenterAchievementType), (string)dict["achievement"]);
				id = ToInt32(dict["id"]);
				gameCenterId = dict["game_center_id"] as string;
				param = ToInt32(dict["param"]);
			}
		}
		
		private const string DefaultBase = "StageBase001";
		private const string PinballBase = "PinballStageBase001";
		private const float DefaultWaterLevel = 0.96f;
		private const float PinballWaterLevel = 1f;
		public const int RandomItemMaxStage = 3;
		public const int SideStageStart = 5000;
		public const int MaxRelationCount = 50;	// friend cap
		public const int StagePermitPlayCount = 3;	// plays a friend's stage permit allows
		public const int ReviewPopupStage = 18;    // 평점 팝업을 표시하는 스테이지 번호.

		private const int BaseItemid = 1000000;
		public const int TicketId = 1000100;
		public const int LifeItemId = 1000200;
		private const int RentalItemId = 1000300;

		public Item itemBomb;
		public Item itemTime;
		public Item itemMagnet;
		public Item itemVortex;
		public Item itemLifeBonus;
		public Item itemStarBonus;

		public Dictionary<int, Achievement> dictAchievement = new Dictionary<int, Achievement>();
		public Dictionary<AchievementType, List<Achievement>> dictAchievementByType = new Dictionary<AchievementType, List<Achievement>>();
		public Dictionary<int, Item> dictItem = new Dictionary<int, Item>();
		public Dictionary<int, Collection> dictCollection = new Dictionary<int, Collection>();
		public Dictionary<int, CollectionSet> dictCollectionSet = new Dictionary<int, CollectionSet>();
		public Dictionary<int, Nana> dictPlant = new Dictionary<int, Nana>();		// Nana
		public List<City> cityList = new List<City>();
		List<City> hasSideStageCities = new List<City>();
		public List<SideCity> sideCityList = new List<SideCity>();
		public List<int[]> sideStageSetList = new List<int[]>();
		public Dictionary<int, Region> dictRegion = new Dictionary<int, Region>();
		public Dictionary<int, DailyReward> dictDailyReward = new Dictionary<int, DailyReward>();
		public Dictionary<DailyRewardType, List<DailyReward>> dictDailyRewardByType = new Dictionary<DailyRewardType, List<DailyReward>>();
		public Dictionary<int, ShopSale> dictShopSale = new Dictionary<int, ShopSale>();
		public Dictionary<int, GameCenterLeaderboard> dictGameCenterLeaderboard = new Dictionary<int, GameCenterLeaderboard>();
		public Dictionary<int, GameCenterAchievement> dictGameCenterAchievement = new Dictionary<int, GameCenterAchievement>();
		public Dictionary<GameCenterAchievementType, List<GameCenterAchievement>> dictGameCenterAchievementByType = new Dictionary<GameCenterAchievementType, List<GameCenterAchievement>>();

		public void Load()
		{
			string locale = GameSystem.config["Locale"];
			// "EN" is mapped to "US" here only for the exception_locale filters. The Game Center
			// block below reads the raw setting again and still compares it against "EN".
			if (locale == "EN")
			{
				locale = "US";
			}

			var raw = Resources.Load("WaterTossTable_retail") as TextAsset;
			if (!IsLoaded(raw))
			{
				Debug.Log("Data Load Failed. Please Check Game Data Table.");
				return;
			}

			string text = raw.text;

			// Only these three tables are cleared. The others are filled with Add, and the by-type
			// dictionaries also use Add, so calling Load a second time throws on duplicate keys.
			dictAchievement.Clear();

			dictCollection.Clear();
			dictPlant.Clear();
			var dict = Json.Deserialize(text) as Dictionary<string, object>;

			var achievements = dict["achievements"] as List<object>;
			foreach (Dictionary<string, object> row in achievements)
			{
				var a = new Achievement(row);

				// Filtered rows never enter dictAchievement. Their costume links and by-type lists
				// therefore also leave them out.
				if (IsExceptionLocale(locale, a.exceptionLocale))
					continue;

				dictAchievement.Add(a.id, a);
			}
			var achievementValues = dictAchievement.Values.ToList<Achievement>();

			// Every enum value gets an entry, even with an empty list, so lookups by type never
			// miss a key.
			foreach (AchievementType type in System.Enum.GetValues(typeof(AchievementType)))
			{
				// The loop variable is copied before the lambda captures it, so each FindAll sees
				// its own type.
				var t = type;
				dictAchievementByType.Add(t, achievementValues.FindAll(a=> a.achievement == t));
			}

			var items = dict["item"] as List<object>;
			foreach (Dictionary<string, object> row in items)
			{
				var r = new Item(row);
				dictItem.Add(r.id, r);
			}

			var collections = dict["collection"] as List<object>;
			foreach (Dictionary<string, object> row in collections)
			{
				var c = new Collection(row);
				dictCollection.Add(c.id, c);
			}

			var colsets = dict["collectionSet"] as List<object>;
			foreach (Dictionary<string, object> row in colsets)
			{
				var c = new CollectionSet(row);
				dictCollectionSet.Add(c.id, c);
			}

			var nanas = dict["nana"] as List<object>;
			foreach (Dictionary<string, object> row in nanas)
			{
				var r = new Nana(row);

				if (IsExceptionLocale(locale, r.exceptionLocale))
					continue;

				dictPlant.Add(r.id, r);
			}

			var cities = dict["city"] as List<object>;
			foreach (Dictionary<string, object> row in cities)
			{
				var c = new City(row);
				cityList.Add(c);
				if (c.sideStageNumber != 0)
				{
					hasSideStageCities.Add(c);
				}
			}

			// When the SideStage setting is off, sideCityList and sideStageSetList stay empty.
			// Side stage lookups then return null.
			if (GameSystem.config.GetBool("SideStage"))
			{
				var sideCities = dict["sideCity"] as List<object>;
				foreach (Dictionary<string, object> row in sideCities)
				{
					var c = new SideCity(row);
					sideCityList.Add(c);
					if (c.isSideStart)
					{
						// se[1] stays 0 until a matching end row arrives. An open set with no end
						// then matches no stage in GetStartAndEndIndices, because stageNum <= 0
						// never holds for side stage numbers.
						int[] se = new int[2];
						se[0] = c.stage;
						sideStageSetList.Add(se);
					}
					else if (c.isSideEnd)
					{
						// An end row is paired with the most recently opened start row, so side
						// stages must appear in start-then-end order in the table. An end row
						// before any start throws, because Last() on an empty list has no element.
						var se = sideStageSetList.Last<int[]>();
						se[1] = c.stage;
					}
				}
			}

			var regions = dict["region"] as List<object>;
			foreach (Dictionary<string, object> row in regions)
			{
				var r = new Region(row);
				dictRegion.Add(r.id, r);
			}

			var dailyRewards = dict["voucher"] as List<object>;
			foreach (Dictionary<string, object> row in dailyRewards)
			{
				var r = new DailyReward(row);
				dictDailyReward.Add(r.id, r);
			}
			var dailyRewardValues = dictDailyReward.Values.ToList<DailyReward>();
			foreach (DailyRewardType type in System.Enum.GetValues(typeof(DailyRewardType)))
			{
				var t = type;
				dictDailyRewardByType.Add(t, dailyRewardValues.FindAll(a => a.rewardType == t));
			}

			var shopSales = dict["shopSale"] as List<object>;
			foreach (Dictionary<string, object> row in shopSales)
			{
				var r = new ShopSale(row);
				
				if (IsExceptionLocale(locale, r.exceptionLocale))
					continue;

				dictShopSale.Add(r.id, r);
			}

			// Game Center tables load only on iPhone with locale "EN". Elsewhere their
			// dictionaries stay empty, including the by-type map.
			if (GameSystem.config["Locale"] == "EN" && Application.platform == RuntimePlatform.IPhonePlayer)
			{
				var gameCenterLeaderboards = dict["gameCenterLeaderboards"] as List<object>;
				foreach (Dictionary<string, object> row in gameCenterLeaderboards)
				{
					var r = new GameCenterLeaderboard(row);
					dictGameCenterLeaderboard.Add(r.id, r);
				}

				var gameCenterAchievements = dict["gameCenterAchievements"] as List<object>;
				foreach (Dictionary<string, object> row in gameCenterAchievements)
				{
					var r = new GameCenterAchievement(row);
					dictGameCenterAchievement.Add(r.id, r);
				}

				var gameCenterAchievementValues = dictGameCenterAchievement.Values.ToList();
				foreach (GameCenterAchievementType type in System.Enum.GetValues(typeof(GameCenterAchievementType)))
				{
					var t = type;
					dictGameCenterAchievementByType.Add(t, gameCenterAchievementValues.FindAll(a => a.achievementType == t));
				}
			}

			PostLoad();

			Debug.Log(string.Format("GameData.Load() : {0} achievements, {1} items, {2} collections, {3} collection sets, {4} costumes, {5} cities, {6} side cities, {7} regions, {8} daily rewards, {9} shop sales, {10} game center achievements",
				dictAchievement.Count, dictItem.Count, dictCollection.Count, dictCollectionSet.Count, dictPlant.Count, cityList.Count, sideCityList.Count, dictRegion.Count, dictDailyReward.Count, dictShopSale.Count, dictGameCenterAchievement.Count));
		}
		/// <summary>
		/// Side numbers (5000 and up) are searched by stage field. Main numbers index straight into
		/// the sorted list, so 0, negatives and values past the end return null.
		/// </summary>
		public City FindCity(int number)
		{
			var wantedStage = number;

			if (IsSideStageNumber(wantedStage))
				return sideCityList.Find(city => city.stage == wantedStage);
			else if (wantedStage > 0 && wantedStage <= cityList.Count)
				return cityList[wantedStage - 1];

			return null;
		}

		public int GetTicketPointCount(int maxStage)
		{
			// The count is clamped to the list size, so a maxStage past the last stage counts
			// every stage once. A maxStage of 0 or less returns 0.
			maxStage = Mathf.Min(maxStage, cityList.Count);

			int sum = 0;
			for (int i = 1; i <= maxStage; ++i)
			{
				if (cityList[i - 1].hasTicketPoint)
					++sum;
			}

			return sum;
		}

		public bool IsIntroducingFriendStage(int stageNumber)
		{
			var city = FindCity(stageNumber);
			if (city == null)
				return false;
			return city.introduceFriend;
		}

        public bool IsReviewPopupStage( int stageNumber )
        {
            return stageNumber == GameData.ReviewPopupStage;
        }

		public List<City> GetHasSideStageCities()
		{
			return hasSideStageCities;
		}

		public string ItemIdToServerName(int itemId)
		{
			Item item;
			if (dictItem.TryGetValue(itemId, out item))
				return item.nameForServer;
			return string.Empty;
		}

		/// <summary>
		/// This is a linear scan that returns the first match. It returns -1 when no item has that
		/// server name.
		/// </summary>
		public int ItemServerNameToId(string serverName)
		{
			foreach (var pair in dictItem)
			{
				if (pair.Value.nameForServer == serverName)
					return pair.Key;
			}
			return -1;
		}

		public bool IsSideStageNumber(int stageNum)
		{
			return stageNum >= SideStageStart;
		}

		/// <summary>
		/// This returns the shared array stored in sideStageSetList, so writing to it changes the
		/// loaded data.
		/// </summary>
		public int[] GetStartAndEndIndices(int stageNum)
		{
			if (!IsSideStageNumber(stageNum))
				return null;
			for (int i = 0; i < sideStageSetList.Count; ++i)
			{
				int[] se = sideStageSetList[i];
				if (stageNum >= se[0] && stageNum <= se[1])
				{
					return se;
				}
			}
			return null;
		}

		public string GetStageLabel(int stageNum)
		{
			var city = FindCity(stageNum); // 01-9X
			if (city == null)
				return string.Empty;

			if (IsSideStageNumber(stageNum))
			{
				var sideCity = city as SideCity;
				if (sideCity != null)
					return sideCity.stageLabel;
			}
			return city.stage.ToString();
		}

		public bool HasEffect(int nanaId)
		{
			if (!dictPlant.ContainsKey(nanaId))
			{
				return false;
			}
			// Only the first effect slot is checked. Effects in slots 2 to 6 do not count when
			// slot 1 is None.
			return dictPlant[nanaId].effect[0] != BuffEffectType.None;
		}

		#region private methods
		bool IsLoaded(TextAsset asset)
		{
			if (asset == null)
				return false;

			if (asset.text == null)
				return false;

			if (asset.text.Length <= 0)
				return false;

			return true;
		}

		/// <summary>
		/// A missing or empty cell reads as 0. Text that is not a number is logged and rethrown,
		/// which aborts Load. The cast expects a string, so MiniJSON numbers cast here would throw.
		/// </summary>
		static int ToInt32(object obj)
		{
			var str = (string)obj;
			
			if (string.IsNullOrEmpty(str))
				return 0;
			
			try
			{
				return System.Convert.ToInt32(str);
			}
			catch
			{
				Debug.LogError(string.Format("WaterTossData.GameData.ToInt32() : parse exception : str '{0}'", str));
				throw;
			}
		}

		/// <summary>
		/// Conversion uses the invariant culture. Empty input yields 0, which SetDefault and
		/// SetPinball treat as unset and replace with a default.
		/// </summary>
		static float ToSingle(object obj)
		{

			var str = (string)obj;

			if (string.IsNullOrEmpty(str))
				return 0;

			try
			{
				return System.Convert.ToSingle(str, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				Debug.LogError(string.Format("WaterTossData.GameData.ToSingle() : parse exception : str '{0}'", str));
				throw;
			}
		}

		void PostLoad()
		{

			// Items 1 to 6 must exist in the table, or the indexer throws KeyNotFoundException and
			// loading stops after the tables are already filled.
			itemBomb = dictItem[1];
			itemTime = dictItem[2];
			itemMagnet = dictItem[3];
			itemVortex = dictItem[4];
			itemLifeBonus = dictItem[5];
			itemStarBonus = dictItem[6];

			foreach (var col in dictCollection)
			{
				for (int i = 0; i < col.Value.setId.Length; ++i)
				{
					var setId = col.Value.setId[i];
					if (setId == 0)
						continue;

					CollectionSet cs;
					if (dictCollectionSet.TryGetValue(setId, out cs))
					{
						cs.collectionList.Add(col.Value);
					}
					else
					{
						Debug.LogError(string.Format("WaterToss.GameData.PostLoad() : invalid collection set id : collection {0}({1}), set id {2}", col.Key, col.Value.name, setId));
					}
				}
			}

			// Sorting by stage makes FindCity's index arithmetic hold: main stage N sits at
			// cityList[N-1] only when the table numbers main stages 1, 2, 3 with no gaps. The
			// subtraction comparer assumes stage numbers small enough not to overflow.
			cityList.Sort((a, b) => a.stage - b.stage);
			sideCityList.Sort((a, b) => a.stage - b.stage);

			// Reward linking runs in a fixed order: achievements, then daily rewards, then shop
			// sales. A costume keeps the first reward that claims it, and later claims are only
			// logged. Reordering these loops changes which reward wins.
			foreach (var pair in dictAchievement)
			{
				var ac = pair.Value;
				if (ac.costume == 0)
					continue;

				Nana nana;
				if (!dictPlant.TryGetValue(ac.costume, out nana))
				{
					Debug.LogError(string.Format("GameData.PostLoad() : invalid reward costume id {0}. achievement id = {1}", ac.costume, ac.id));
					continue;
				}

				if (nana.achievement != null)
				{
					Debug.LogError(string.Format("GameData.PostLoad() : multiple costume reward detected: achievement id = {0}, {1}", ac.id, nana.achievement.id));
					continue;
				}

				nana.achievement = ac;
			}

			foreach (var pair in dictDailyReward)
			{
				var dr = pair.Value;
				if (dr.costume == 0)
					continue;

				Nana nana;
				if (!dictPlant.TryGetValue(dr.costume, out nana))
				{
					Debug.LogError(string.Format("GameData.PostLoad() : invalid reward costume id {0}. dailyReward id = {1}", dr.costume, dr.id));
					continue;
				}

				if (nana.daillyReward != null)
				{
					Debug.LogError(string.Format("GameData.PostLoad() : multiple costume reward detected: dailyReward id = {0}, {1}", dr.id, nana.daillyReward.id));
					continue;
				}

				if (nana.achievement != null)
				{
					Debug.LogError(string.Format("GameData.PostLoad() : multiple costume reward detected: dailyReward id = {0}, achievement id = {1}", dr.id, nana.achievement.id));
					continue;
				}

				nana.daillyReward = dr;
			}

			// Unlike the two loops above, there is no costume == 0 skip here. Every shop sale must
			// name a costume present in dictPlant, otherwise it is logged as invalid.
			foreach (var pair in dictShopSale)
			{
				var shopSale = pair.Value;
				
				Nana nana;
				if (!dictPlant.TryGetValue(shopSale.costume, out nana))
				{
					Debug.LogError(string.Format("GameData.PostLoad() : invalid reward costume id {0}. shopSale id = {1}", shopSale.costume, shopSale.id));
					continue;
				}

				if (nana.shopSale != null)
				{
					Debug.LogError(string.Format("GameData.PostLoad() : multiple costume reward detected: shopSale id = {0}, {1}", shopSale.id, nana.shopSale.id));
					continue;
				}

				if (nana.daillyReward != null)
				{
					Debug.LogError(string.Format("GameData.PostLoad() : multiple costume reward detected: shopSale id = {0}, {1}", shopSale.id, nana.daillyReward.id));
					continue;
				}

				if (nana.achievement != null)
				{
					Debug.LogError(string.Format("GameData.PostLoad() : multiple costume reward detected: dailyReward id = {0}, achievement id = {1}", shopSale.id, nana.achievement.id));
					continue;
				}

				nana.shopSale = shopSale;
			}
		}

		/// <summary>
		/// This is a substring test, not an exact match. With locale "US", an exceptionLocale of
		/// "US,JP" excludes the row. A null exceptionLocale throws here, so every filtered table
		/// needs the column present.
		/// </summary>
		bool IsExceptionLocale(string locale, string exceptionLocale)
		{
			return exceptionLocale.Contains(locale);
		}
		#endregion
	}
}
