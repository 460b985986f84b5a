using System;
using System.Collections.Generic;
using static WaterTank;
using Melvezo;
using static WaterToss.GameData;
using static WaterToss.GameInfo;
using WaterToss;

// 업적 처리 관련 코드
public class AchievementController : Module
{
	/// <summary>
	/// Found lazily and cached for the whole process; a null result is looked up again on the next
	/// access.
	/// </summary>
	private static MapController MapControllerInstance
	{
		get
		{
			if (AchievementController.cachedMapController == null)
			{
				AchievementController.cachedMapController = GameSystem.FindModule<MapController>();
			}
			return AchievementController.cachedMapController;
		}
	}

	public AchievementController()
	{
	}

	public override void OnRegistered()
	{
	}

	public override void Update()
	{
		// Many grants in one frame are merged into a single achievement update, save and sync
		// request.
		if (0 < this.pendingChanges)
		{
			Model.gameInfo.UpdateAchievements();
			GameSystem.Dispatch(new StorageController.RequestSave(), null, null);
			GameSystem.Dispatch(new SyncController.RequestSync(), null, null);
			this.pendingChanges = 0;
		}
	}

	[Handler("Map", HandlerPriority.VeryLate)]
	private void Handler_Map(UIELayerManager.Showed message)
	{
		if (message.Visible)
		{
			// The full scan runs once per controller lifetime, on the first map showing, to catch
			// goals earned elsewhere.
			if (!this.checkedAll)
			{
				this.CheckAll();
				this.checkedAll = true;
			}
			this.UpdateDefault();
			// At currentStage 1 no stage has been cleared yet, so arrival goals are checked here in place
			// of the vehicle Arrived message.
			if (Model.gameInfo.currentStage == 1)
			{
				this.UpdateStageArrived();
			}
		}
	}

	[Handler(HandlerPriority.VeryLate)]
	private void Handler_WaterTossController(WaterTossController.StageFinished message)
	{
		if (message.isStageCleared)
		{
			MapController.Stage stage = AchievementController.MapControllerInstance.GetStage(Model.stageInfo.Id);
			if (stage != null)
			{
				if (message.isCurrentRecord)
				{
					Achievement achievement = new Achievement
					{
						achievement = AchievementType.StageCleared
					};
					City city = Model.gameData.cityList.Find((City candidate) => candidate.stage == Model.stageInfo.Id);
					if (city != null)
					{
						if (city.isMajorCity)
						{
							AchievementController.AchievementUnlocked msg = new AchievementController.AchievementUnlocked
							{
								achievement = achievement,
								rewardType = RewardType.Stamp,
								rewardId = Model.stageInfo.Id
							};
							IdleMessageController.Enqueue(msg, null, null);
						}
						// The stage's unlock costume is attached only when the player has no entry
						// for it, so clearing the same stage again gives no new unlock notice.
						if (city.costumeId != 0 && !Model.gameInfo.costumes.ContainsKey(city.costumeId))
						{
							achievement.costumeUnlock = city.costumeId;
						}
					}
					// This ad hoc achievement has id 0, so it is never recorded as earned and can
					// fire on every clear.
					this.GainAchievements(achievement, false);
				}
				// These run even when the stage was not cleared, since finishing can still change
				// stars and region progress.
				this.UpdateStampType();
				this.UpdateStageCleared();
				this.UpdateRegionClear(stage.region);
				this.UpdateRegionStar(stage.region);
				this.UpdateStar();
			}
		}
	}

	[Handler(HandlerPriority.VeryLate)]
	private void Handler_WaterTossController(WaterTossController.StageCleanUp message)
	{
		// The shark goal only reads the score after a pinball stage, and a save is asked for even
		// if nothing new was earned.
		if (Model.stageInfo.Type == SimulationType.Pinball)
		{
			this.UpdateFeedingShark();
			this.pendingChanges++;
		}
	}

	[Handler(HandlerPriority.VeryLate)]
	private void Handler_WaterTank(CollectionAchieved message)
	{
		IdleMessageController.Enqueue(new AchievementController.AchievementUnlocked
		{
			achievement = new Achievement
			{
				achievement = AchievementType.CollectionAchieved
			},
			rewardType = RewardType.Collection,
			rewardId = message.collection.id
		}, null, null);
		this.pendingChanges++;
		this.UpdateCollectionRelated();
	}

	[Handler(HandlerPriority.VeryLate)]
	private void Handler_MapVehicle(MapVehicle.Arrived message)
	{
		this.UpdateStageArrived();
	}

	[Handler(HandlerPriority.VeryLate)]
	private void Handler_GameInfo(WaterToss.GameInfo.UsedMileageChanged message)
	{
		this.UpdateUsedMileage();
	}

	[Handler(HandlerPriority.VeryLate)]
	private void Handler_UserInfo(UserInfo.ActiveFriendsChanged message)
	{
		this.UpdateFriend();
	}

	public static string GetConditionText(int key)
	{
		Achievement achievement;
		string result;
		if (!Model.gameData.dictAchievement.TryGetValue(key, out achievement))
		{
			result = string.Empty;
		}
		else
		{
			result = AchievementController.GetConditionText(achievement);
		}
		return result;
	}

	public static string GetConditionText(Achievement achievement)
	{
		string result = string.Empty;
		if (achievement == null)
		{
			return result;
		}
		switch (achievement.achievement)
		{
		case AchievementType.Default:
			result = Model.strings.Format(789395487u, new object[0]);
			break;
		case AchievementType.FeedingShark:
		{
			int score = Convert.ToInt32(achievement.param[0]);
			result = Model.strings.Format(3871992445u, new object[]
			{
				score
			});
			break;
		}
		case AchievementType.RegionClear:
		{
			string regionName = string.Empty;
			Region region;
			if (Model.gameData.dictRegion.TryGetValue(Convert.ToInt32(achievement.param[0]), out region))
			{
				regionName = region.name;
			}
			int rate = Convert.ToInt32(achievement.param[1]);
			result = Model.strings.Format(3911876834u, new object[]
			{
				regionName,
				rate
			});
			break;
		}
		case AchievementType.RegionStar:
		{
			string regionName = string.Empty;
			Region region;
			if (Model.gameData.dictRegion.TryGetValue(Convert.ToInt32(achievement.param[0]), out region))
			{
				regionName = region.name;
			}
			int starCount = Convert.ToInt32(achievement.param[1]);
			result = Model.strings.Format(639798273u, new object[]
			{
				regionName,
				starCount
			});
			break;
		}
		case AchievementType.StageArrived:
		{
			int stage = Convert.ToInt32(achievement.param[0]);
			string text = string.Empty;
			City city = Model.gameData.cityList.Find((City candidate) => candidate.stage == stage);
			if (city != null)
			{
				text = city.name;
			}
			// Targets at or beyond maxStage get the alternative text in place of the stage and city
			// name.
			if (Model.gameInfo.maxStage <= stage)
			{
				result = Model.strings.Format(2362818155u, new object[0]);
			}
			else
			{
				result = Model.strings.Format(3443989822u, new object[]
				{
					stage,
					text
				});
			}
			break;
		}
		case AchievementType.StageCleared:
		{
			int stage = Convert.ToInt32(achievement.param[0]);
			// The condition text names the stage after the cleared one, e.g. param[0] 3 shows stage 4.
			stage++;
			string cityName = string.Empty;
			City city = Model.gameData.cityList.Find((City candidate) => candidate.stage == stage);
			if (city != null)
			{
				cityName = city.name;
			}
			if (Model.gameInfo.maxStage <= stage)
			{
				result = Model.strings.Format(2362818155u, new object[0]);
			}
			else
			{
				result = Model.strings.Format(3443989822u, new object[]
				{
					stage,
					cityName
				});
			}
			break;
		}
		case AchievementType.CollectionType:
		{
			int typeCount = Convert.ToInt32(achievement.param[0]);
			result = Model.strings.Format(1383653215u, new object[]
			{
				typeCount
			});
			break;
		}
		case AchievementType.CollectionSet:
		{
			string setNames = string.Empty;
			// Empty, zero and unknown ids are left out, and the names are joined with commas.
			for (int i = 0; i < achievement.param.Length; i++)
			{
				if (!string.IsNullOrEmpty(achievement.param[i]))
				{
					int setId = Convert.ToInt32(achievement.param[i]);
					if (setId != 0)
					{
						CollectionSet collectionSet;
						if (Model.gameData.dictCollectionSet.TryGetValue(setId, out collectionSet))
						{
							if (string.IsNullOrEmpty(setNames))
							{
								setNames = collectionSet.name;
							}
							else
							{
								setNames = setNames + ", " + collectionSet.name;
							}
						}
					}
				}
			}
			result = Model.strings.Format(3966581665u, new object[]
			{
				setNames
			});
			break;
		}
		case AchievementType.Star:
		{
			int amount = Convert.ToInt32(achievement.param[0]);
			result = Model.strings.Format(345250902u, new object[]
			{
				amount
			});
			break;
		}
		case AchievementType.MileageUsed:
		{
			int amount = Convert.ToInt32(achievement.param[0]);
			result = Model.strings.Format(121280733u, new object[]
			{
				amount
			});
			break;
		}
		case AchievementType.Friend:
		{
			int amount = Convert.ToInt32(achievement.param[0]);
			result = Model.strings.Format(1076323494u, new object[]
			{
				amount
			});
			break;
		}
		case AchievementType.StampType:
		{
			int amount = Convert.ToInt32(achievement.param[0]);
			result = Model.strings.Format(3082489873u, new object[]
			{
				amount
			});
			break;
		}
		}
		return result;
	}

	// 미션의 달성도를 %로 돌려줌
	public static void GetAchievementRate(int key, out string text, out int rate)
	{
		Achievement achievement;
		if (!Model.gameData.dictAchievement.TryGetValue(key, out achievement))
		{
			text = string.Empty;
			rate = 0;
		}
		else
		{
			AchievementController.GetAchievementRate(achievement, out text, out rate);
		}
	}

	public static void GetAchievementRate(Achievement achievement, out string text, out int rate)
	{
		text = string.Empty;
		rate = 0;
		if (achievement == null)
		{
			return;
		}
		MapController mapController = AchievementController.MapControllerInstance;
		if (mapController == null)
		{
			return;
		}
		AchievementInfo achievementInfo;
		// A recorded achievement always reports 100 percent regardless of current counts.
		if (Model.gameInfo.achievements.TryGetValue(achievement.id, out achievementInfo))
		{
			text = Model.strings.Format(2360936772u, new object[0]);
			rate = 100;
			return;
		}
		switch (achievement.achievement)
		{
		case AchievementType.FeedingShark:
		{
			int score = Model.gameInfo.bestPinballScore;
			text = Model.strings.Format(2011360966u, new object[]
			{
				score
			});
			break;
		}
		case AchievementType.RegionClear:
		{
			int regionId = Convert.ToInt32(achievement.param[0]);
			MapController.Region region = mapController.regions.Find((MapController.Region candidate) => candidate.id == regionId);
			if (region == null)
			{
				return;
			}
			if (0 < region.stageCount)
			{
				// Integer division truncates, e.g. 7 of 9 gives 77; a zero total yields 0 instead
				// of dividing by zero.
				rate = region.clearedStageCount * 100 / region.stageCount;
			}
			else
			{
				rate = 0;
			}
			text = Model.strings.Format(4017450361u, new object[]
			{
				rate
			});
			break;
		}
		case AchievementType.RegionStar:
		{
			int regionId = Convert.ToInt32(achievement.param[0]);
			MapController.Region region = mapController.regions.Find((MapController.Region candidate) => candidate.id == regionId);
			if (region == null)
			{
				return;
			}
			if (0 < region.maxStars)
			{
				rate = region.stars * 100 / region.maxStars;
			}
			else
			{
				rate = 0;
			}
			// The text shows the star count while rate is a percentage of maxStars.
			text = Model.strings.Format(3138831204u, new object[]
			{
				region.stars
			});
			break;
		}
		case AchievementType.StageArrived:
		{
			// Progress counts from the stage before currentStage, clamped to at least 1, e.g. currentStage 1 or 2
			// both give stage 1.
			int currentStage = UnityEngine.Mathf.Max(1, Model.gameInfo.currentStage - 1);
			int targetStage = Convert.ToInt32(achievement.param[0]);
			City city = Model.gameData.cityList.Find((City candidate) => candidate.stage == currentStage);
			if (city == null)
			{
				return;
			}
			// When the target is at or beyond maxStage, progress is measured against target-1, e.g.
			// current 4 and target 9 gives 4*100/8 = 50.
			if (Model.gameInfo.maxStage <= targetStage)
			{
				if (0 < targetStage - 1)
				{
					rate = currentStage * 100 / (targetStage - 1);
				}
				else
				{
					rate = 0;
				}
			}
			else
			{
				if (0 < targetStage)
				{
					rate = currentStage * 100 / targetStage;
				}
				else
				{
					rate = 0;
				}
			}
			text = Model.strings.Format(982628453u, new object[]
			{
				currentStage,
				city.name
			});
			break;
		}
		case AchievementType.CollectionType:
		{
			int target = Convert.ToInt32(achievement.param[0]);
			int typeCount = Model.gameInfo.collections.Count;
			if (0 < target)
			{
				rate = typeCount * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.strings.Format(2011360966u, new object[]
			{
				typeCount
			});
			break;
		}
		case AchievementType.CollectionSet:
		{
			// Item ids across all listed sets are gathered without duplicates, so an item shared
			// by two sets counts once, e.g. 5 of 8 unique items gives 62.
			List<int> list = new List<int>();
			for (int i = 0; i < achievement.param.Length; i++)
			{
				if (!string.IsNullOrEmpty(achievement.param[i]))
				{
					int setId = Convert.ToInt32(achievement.param[i]);
					if (setId != 0)
					{
						CollectionSet collectionSet;
						if (Model.gameData.dictCollectionSet.TryGetValue(setId, out collectionSet))
						{
							for (int j = 0; j < collectionSet.collectionList.Count; j++)
							{
								list.AddIfNotExist(collectionSet.collectionList[j].id);
							}
						}
					}
				}
			}
			int count = list.Count;
			int owned = 0;
			for (int k = 0; k < list.Count; k++)
			{
				if (Model.gameInfo.collections.ContainsKey(list[k]))
				{
					owned++;
				}
			}
			if (0 < count)
			{
				rate = owned * 100 / count;
			}
			else
			{
				rate = 0;
			}
			text = Model.strings.Format(2910761863u, new object[]
			{
				rate
			});
			break;
		}
		case AchievementType.Star:
		{
			int target = Convert.ToInt32(achievement.param[0]);
			int starCount = 0;
			for (int l = 0; l < mapController.regions.Count; l++)
			{
				MapController.Region region = mapController.regions[l];
				starCount += region.stars;
			}
			if (0 < target)
			{
				// Rate is not capped and goes above 100 once the count exceeds the target, e.g.
				// 150 stars for 100 gives 150; the same holds for the other count goals.
				rate = starCount * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.strings.Format(3138831204u, new object[]
			{
				starCount
			});
			break;
		}
		case AchievementType.MileageUsed:
		{
			int target = Convert.ToInt32(achievement.param[0]);
			int usedMileage = Model.gameInfo.usedMileage;
			if (0 < target)
			{
				rate = usedMileage * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.strings.Format(4160645887u, new object[]
			{
				usedMileage
			});
			break;
		}
		case AchievementType.Friend:
		{
			int target = Convert.ToInt32(achievement.param[0]);
			int friendCount = Model.userInfo.ActiveFriends.Count;
			if (0 < target)
			{
				rate = friendCount * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.strings.Format(3236577625u, new object[]
			{
				friendCount
			});
			break;
		}
		case AchievementType.StampType:
		{
			int target = Convert.ToInt32(achievement.param[0]);
			int stampCount = Model.gameInfo.ComputeStampCount();
			if (0 < target)
			{
				rate = stampCount * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.strings.Format(2011360966u, new object[]
			{
				stampCount
			});
			break;
		}
		}
	}

	// 컨텐츠 등에서 업적을 받을 수 있으니 업데이트 모두 수행
	public void CheckAll()
	{
		// Default goals are granted silently in the scan, so rewards given at start come with no
		// notices.
		this.UpdateDefault();
		this.UpdateRegionClear();
		this.UpdateRegionStar();
		// Set completion is checked before set goals, so its notice is queued first.
		this.UpdateCollectionRelated();
		this.UpdateStar();
		this.UpdateUsedMileage();
		this.UpdateFriend();
		this.UpdateStampType();
		this.UpdateStageArrived();
		this.UpdateStageCleared();
	}

	// Default
	private void UpdateDefault()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.Default];
		for (int i = 0; i < list.Count; i++)
		{
			Achievement achievement = list[i];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				this.GainAchievements(achievement, true);
			}
		}
	}

	// 지역 전체 수족관 달성
	private void UpdateRegionClear()
	{
		for (int i = 0; i < AchievementController.MapControllerInstance.regions.Count; i++)
		{
			MapController.Region region = AchievementController.MapControllerInstance.regions[i];
			this.UpdateRegionClear(region);
		}
	}

	private void UpdateRegionClear(MapController.Region region)
	{
		if (region != null)
		{
			List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.RegionClear];
			// Percent is computed with 100 first to keep precision, e.g. 3 of 7 gives 42; the goal
			// fires once it reaches the threshold in param[1].
			int clearedPercent = (0 >= region.stageCount) ? 0 : (100 * region.clearedStageCount / region.stageCount);
			for (int i = 0; i < list.Count; i++)
			{
				Achievement achievement = list[i];
				if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
				{
					if (Convert.ToInt32(achievement.param[0]) == region.id)
					{
						if (clearedPercent >= Convert.ToInt32(achievement.param[1]))
						{
							this.GainAchievements(achievement, false);
						}
					}
				}
			}
		}
	}

	// 지역 내 별 획득 달성
	private void UpdateRegionStar()
	{
		for (int i = 0; i < AchievementController.MapControllerInstance.regions.Count; i++)
		{
			MapController.Region region = AchievementController.MapControllerInstance.regions[i];
			this.UpdateRegionStar(region);
		}
	}

	private void UpdateRegionStar(MapController.Region region)
	{
		if (region != null)
		{
			List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.RegionStar];
			int starCount = region.stars;
			for (int i = 0; i < list.Count; i++)
			{
				Achievement achievement = list[i];
				if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
				{
					if (Convert.ToInt32(achievement.param[0]) == region.id)
					{
						if (starCount >= Convert.ToInt32(achievement.param[1]))
						{
							this.GainAchievements(achievement, false);
						}
					}
				}
			}
		}
	}

	// 수집 관련
	private void UpdateCollectionRelated()
	{
		this.UpdateCollectionSetAchieved();
		this.UpdateCollectionType();
		this.UpdateCollectionSet();
	}

	// 세트 획득 달성 업적 갱신
	private void UpdateCollectionSetAchieved()
	{
		foreach (KeyValuePair<int, CollectionSetInfo> keyValuePair in Model.gameInfo.collectionSets)
		{
			int key = keyValuePair.Key;
			CollectionSetInfo value = keyValuePair.Value;
			// Set completion is recorded under the id 1000200 plus the set key, so the notice is
			// queued once per set and needs no config entry.
			int achievementId = 1000200 + key;
			if (!Model.gameInfo.achievements.ContainsKey(achievementId))
			{
				CollectionSet collectionSet;
				if (Model.gameData.dictCollectionSet.TryGetValue(key, out collectionSet))
				{
					// A set counts as complete only when the owned count unlockCollectionCount equals the set's item
					// count exactly.
					if (collectionSet.collectionList.Count == value.unlockCollectionCount)
					{
						IdleMessageController.Enqueue(new AchievementController.CollectionSetAchieved
						{
							collectionSet = collectionSet
						}, null, null);
						Model.gameInfo.AddOrUpdate(achievementId, new AchievementInfo());
						this.pendingChanges++;
					}
				}
			}
		}
	}

	// 수집 종류 달성 업적 갱신
	private void UpdateCollectionType()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.CollectionType];
		int typeCount = Model.gameInfo.collections.Count;
		for (int i = 0; i < list.Count; i++)
		{
			Achievement achievement = list[i];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				int requiredTypes = Convert.ToInt32(achievement.param[0]);
				if (requiredTypes <= typeCount)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 세트 달성 업적 갱신
	private void UpdateCollectionSet()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.CollectionSet];
		for (int index = 0; index < list.Count; index++)
		{
			Achievement achievement = list[index];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				// Empty, zero or unknown set ids are skipped, so a goal whose entries are all
				// skipped is granted at once.
				bool allSetsComplete = true;
				for (int i = 0; i < achievement.param.Length; i++)
				{
					if (!string.IsNullOrEmpty(achievement.param[i]))
					{
						int key = Convert.ToInt32(achievement.param[i]);
						if (key != 0)
						{
							CollectionSet collectionSet;
							if (Model.gameData.dictCollectionSet.TryGetValue(key, out collectionSet))
							{
								CollectionSetInfo collectionSetInfo;
								if (!Model.gameInfo.collectionSets.TryGetValue(key, out collectionSetInfo) || collectionSet.collectionList.Count != collectionSetInfo.unlockCollectionCount)
								{
									allSetsComplete = false;
									break;
								}
							}
						}
					}
				}
				if (allSetsComplete)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 획득 별개수 갱신
	private void UpdateStar()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.Star];
		int starCount = 0;
		for (int i = 0; i < AchievementController.MapControllerInstance.regions.Count; i++)
		{
			MapController.Region region = AchievementController.MapControllerInstance.regions[i];
			starCount += region.stars;
		}
		for (int i = 0; i < list.Count; i++)
		{
			Achievement achievement = list[i];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				if (starCount >= Convert.ToInt32(achievement.param[0]))
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 사용 x마일 달성 업적 갱신
	private void UpdateUsedMileage()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.MileageUsed];
		int usedMileage = Model.gameInfo.usedMileage;
		for (int i = 0; i < list.Count; i++)
		{
			Achievement achievement = list[i];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				if (usedMileage >= Convert.ToInt32(achievement.param[0]))
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 친구 달성 업적 갱신
	private void UpdateFriend()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.Friend];
		int count = Model.userInfo.ActiveFriends.Count;
		for (int i = 0; i < list.Count; i++)
		{
			Achievement achievement = list[i];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				if (count >= Convert.ToInt32(achievement.param[0]))
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 도장 X가지 달성 업적 갱신
	private void UpdateStampType()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.StampType];
		int stampCount = Model.gameInfo.ComputeStampCount();
		for (int i = 0; i < list.Count; i++)
		{
			Achievement achievement = list[i];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				int requiredStamps = Convert.ToInt32(achievement.param[0]);
				if (requiredStamps <= stampCount)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// X번째 마을 도착
	private void UpdateStageArrived()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.StageArrived];
		int arrivedStage = AchievementController.MapControllerInstance.vehicle.destinationLocate.stageIndex;
		for (int i = 0; i < list.Count; i++)
		{
			Achievement achievement = list[i];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				if (arrivedStage >= Convert.ToInt32(achievement.param[0]))
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// X번째 마을 통과
	private void UpdateStageCleared()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.StageCleared];
		// Cleared stages are currentStage-1, so a goal with param[0] 5 is met once currentStage reaches 6.
		int clearedStages = Model.gameInfo.currentStage - 1;
		for (int i = 0; i < list.Count; i++)
		{
			Achievement achievement = list[i];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				if (clearedStages >= Convert.ToInt32(achievement.param[0]))
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// X점 이상 먹이 먹은 서클 핀볼 달성 갱신
	private void UpdateFeedingShark()
	{
		List<Achievement> list = Model.gameData.dictAchievementByType[AchievementType.FeedingShark];
		int score = Model.gameInfo.bestPinballScore;
		for (int i = 0; i < list.Count; i++)
		{
			Achievement achievement = list[i];
			if (!Model.gameInfo.achievements.ContainsKey(achievement.id))
			{
				if (score >= Convert.ToInt32(achievement.param[0]))
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	/// <summary>
	/// Grants every reward an achievement carries, then records the achievement id; silent skips
	/// the unlock notices (and the newUnlockCount count) but still applies rewards and records the id.
	/// </summary>
	private void GainAchievements(Achievement achievement, bool silent = false)
	{
		if (achievement.costume != 0)
		{
			CostumeInfo costumeInfo;
			if (Model.gameInfo.costumes.TryGetValue(achievement.costume, out costumeInfo) && costumeInfo.state == CostumeInfo.CostumeState.Acquired)
			{
				UnityEngine.Debug.LogError(string.Format("AchievementController.GainAchievements() : costume {0} already exists. achievement id = {1}", achievement.costume, achievement.id));
			}
			// A costume already Acquired is only logged and not granted again; a missing entry or
			// one in the Known state is upgraded to Acquired.
			if (costumeInfo == null || costumeInfo.state == CostumeInfo.CostumeState.Known)
			{
				Model.gameInfo.AddOrUpdate(achievement.costume, new CostumeInfo(CostumeInfo.CostumeState.Acquired));
				if (!silent)
				{
					AchievementController.AchievementUnlocked msg = new AchievementController.AchievementUnlocked
					{
						achievement = achievement,
						rewardType = RewardType.Nana,
						rewardId = achievement.costume
					};
					IdleMessageController.Enqueue(msg, null, null);
					Model.gameInfo.newUnlockCount++;
				}
			}
		}
		if (achievement.costumeUnlock != 0)
		{
			CostumeInfo costumeInfo2;
			// An unlock costume (costumeUnlock) is added as Known only when no entry exists yet, so it never
			// downgrades a costume that is already Known or Acquired.
			if (Model.gameInfo.costumes.TryGetValue(achievement.costumeUnlock, out costumeInfo2))
			{
				if (costumeInfo2.state == CostumeInfo.CostumeState.Acquired)
				{
					UnityEngine.Debug.LogError(string.Format("AchievementController.GainAchievements() : costume {0} already exists. achievement id = {1}", achievement.costumeUnlock, achievement.id));
				}
			}
			else
			{
				Model.gameInfo.AddOrUpdate(achievement.costumeUnlock, new CostumeInfo(CostumeInfo.CostumeState.Known));
				if (!silent)
				{
					AchievementController.AchievementUnlocked msg2 = new AchievementController.AchievementUnlocked
					{
						achievement = achievement,
						rewardType = RewardType.NanaUnlock,
						rewardId = achievement.costumeUnlock
					};
					IdleMessageController.Enqueue(msg2, null, null);
					Model.gameInfo.newUnlockCount++;
				}
			}
		}
		// Items need both a nonzero id and a positive count; the new count adds to any existing
		// one, e.g. 3 owned plus itemNum 2 stores 5.
		if (achievement.item != 0 && 0 < achievement.itemNum)
		{
			ItemInfo itemInfo;
			if (Model.gameInfo.items.TryGetValue(achievement.item, out itemInfo))
			{
				itemInfo = new ItemInfo(itemInfo.Count + achievement.itemNum);
			}
			else
			{
				itemInfo = new ItemInfo(achievement.itemNum);
			}
			Model.gameInfo.AddOrUpdate(achievement.item, itemInfo);
			Item item;
			if (Model.gameData.dictItem.TryGetValue(achievement.item, out item))
			{
				Model.gameInfo.UnlockItem(item);
			}
			if (!silent)
			{
				AchievementController.AchievementUnlocked msg3 = new AchievementController.AchievementUnlocked
				{
					achievement = achievement,
					rewardId = achievement.item
				};
				IdleMessageController.Enqueue(msg3, null, null);
			}
		}
		if (achievement.mileage != 0)
		{
			Model.gameInfo.mileage += achievement.mileage;
			if (!silent)
			{
				AchievementController.AchievementUnlocked msg4 = new AchievementController.AchievementUnlocked
				{
					achievement = achievement,
					rewardType = RewardType.Mileage
				};
				IdleMessageController.Enqueue(msg4, null, null);
			}
		}
		// An id of 0 grants rewards without marking anything as earned or asking for a save, so
		// such an entry can grant again on the next check.
		if (achievement.id != 0)
		{
			AchievementInfo achievementInfo;
			if (!Model.gameInfo.achievements.TryGetValue(achievement.id, out achievementInfo))
			{
				Model.gameInfo.AddOrUpdate(achievement.id, new AchievementInfo());
			}
			// The counter is raised even when the id was already recorded; Update() resets it
			// after one save and sync.
			this.pendingChanges++;
		}
	}
	private bool checkedAll;

	private int pendingChanges;

	private static MapController cachedMapController;

	public class AchievementUnlocked : MessageBase
	{
		public Achievement achievement;

		public RewardType rewardType;

		public int rewardId;
	}
	
	public class CollectionSetAchieved : MessageBase
	{
		public CollectionSet collectionSet;
	}
}
