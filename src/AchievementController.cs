using System;
using System.Collections.Generic;
using WaterTank;
using Melvezo;
using WaterToss.GameData;
using WaterToss.GameInfo;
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
			bool flag = AchievementController.cachedMapController == null;
			if (flag)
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
		bool flag = 0 < this.pendingChanges;
		if (flag)
		{
			Model.dsi.UpdateAchievements();
			GameSystem.Dispatch(new StorageController.RequestSave(), null, null);
			GameSystem.Dispatch(new SyncController.RequestSync(), null, null);
			this.pendingChanges = 0;
		}
	}

	[Handler("Map", HandlerPriority.VeryLate)]
	private void Handler_Map(UIELayerManager.Showed message)
	{
		bool shown = message.ahz;
		if (shown)
		{
			// The full scan runs once per controller lifetime, on the first map showing, to catch
			// goals earned elsewhere.
			bool flag = !this.checkedAll;
			if (flag)
			{
				this.CheckAll();
				this.checkedAll = true;
			}
			this.UpdateDefault();
			// At gzy 1 no stage has been cleared yet, so arrival goals are checked here in place
			// of the vehicle Arrived message.
			bool flag2 = Model.dsi.gzy == 1;
			if (flag2)
			{
				this.UpdateStageArrived();
			}
		}
	}

	[Handler(HandlerPriority.VeryLate)]
	private void Handler_WaterTossController(WaterTossController.StageFinished message)
	{
		bool finished = message.ࡑ;
		if (finished)
		{
			MapController.Stage stage = AchievementController.MapControllerInstance.GetStage(Model.ࡕ.ࡵ);
			bool flag = stage == null;
			if (!flag)
			{
				bool cleared = message.ࠍ;
				if (cleared)
				{
					Achievement achievement = new Achievement
					{
						dqe = AchievementType.StageCleared
					};
					City city = Model.dsg.dpu.Find((City candidate) => candidate.drb == Model.ࡕ.ࡵ);
					bool flag2 = city != null;
					if (flag2)
					{
						bool hasStamp = city.ࡅ;
						if (hasStamp)
						{
							AchievementController.AchievementUnlocked msg = new AchievementController.AchievementUnlocked
							{
								crl = achievement,
								ࡁ = RewardType.Stamp,
								crm = Model.ࡕ.ࡵ
							};
							IdleMessageController.Enqueue(msg, null, null);
						}
						// The stage's unlock costume is attached only when the player has no entry
						// for it, so clearing the same stage again gives no new unlock notice.
						bool flag3 = city.ࠌ != 0 && !Model.dsi.haf.ContainsKey(city.ࠌ);
						if (flag3)
						{
							achievement.dqh = city.ࠌ;
						}
					}
					// This ad hoc achievement has dqf 0, so it is never recorded as earned and can
					// fire on every clear.
					this.GainAchievements(achievement, false);
				}
				// These run even when the stage was not cleared, since finishing can still change
				// stars and region progress.
				this.UpdateStampType();
				this.UpdateStageCleared();
				this.UpdateRegionClear(stage.ࢽ);
				this.UpdateRegionStar(stage.ࢽ);
				this.UpdateStar();
			}
		}
	}

	[Handler(HandlerPriority.VeryLate)]
	private void Handler_WaterTossController(WaterTossController.StageCleanUp message)
	{
		// The shark goal only reads the score after a pinball stage, and a save is asked for even
		// if nothing new was earned.
		bool flag = Model.ࡕ.ࢼ == SimulationType.Pinball;
		if (flag)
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
			crl = new Achievement
			{
				dqe = AchievementType.CollectionAchieved
			},
			ࡁ = RewardType.Collection,
			crm = message.ࣆ.ࣉ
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
		bool flag = !Model.dsg.ࣈ.TryGetValue(key, out achievement);
		string result;
		if (flag)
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
		bool flag = achievement == null;
		if (flag)
		{
			return result;
		}
		switch (achievement.dqe)
		{
		case AchievementType.Default:
			result = Model.dsn.Format(789395487u, new object[0]);
			break;
		case AchievementType.FeedingShark:
		{
			int score = Convert.ToInt32(achievement.ࠑ[0]);
			result = Model.dsn.Format(3871992445u, new object[]
			{
				score
			});
			break;
		}
		case AchievementType.RegionClear:
		{
			string regionName = string.Empty;
			Region region;
			bool flag2 = Model.dsg.dpw.TryGetValue(Convert.ToInt32(achievement.ࠑ[0]), out region);
			if (flag2)
			{
				regionName = region.ࠇ;
			}
			int rate = Convert.ToInt32(achievement.ࠑ[1]);
			result = Model.dsn.Format(3911876834u, new object[]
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
			bool flag3 = Model.dsg.dpw.TryGetValue(Convert.ToInt32(achievement.ࠑ[0]), out region);
			if (flag3)
			{
				regionName = region.ࠇ;
			}
			int starCount = Convert.ToInt32(achievement.ࠑ[1]);
			result = Model.dsn.Format(639798273u, new object[]
			{
				regionName,
				starCount
			});
			break;
		}
		case AchievementType.StageArrived:
		{
			int stage = Convert.ToInt32(achievement.ࠑ[0]);
			string text = string.Empty;
			City city = Model.dsg.dpu.Find((City candidate) => candidate.drb == stage);
			bool flag4 = city != null;
			if (flag4)
			{
				text = city.ࢲ;
			}
			// Targets at or beyond ham get the alternative text in place of the stage and city
			// name.
			bool flag5 = Model.dsi.ham <= stage;
			if (flag5)
			{
				result = Model.dsn.Format(2362818155u, new object[0]);
			}
			else
			{
				result = Model.dsn.Format(3443989822u, new object[]
				{
					stage,
					text
				});
			}
			break;
		}
		case AchievementType.StageCleared:
		{
			int stage = Convert.ToInt32(achievement.ࠑ[0]);
			// The condition text names the stage after the cleared one, e.g. ࠑ[0] 3 shows stage 4.
			stage++;
			string cityName = string.Empty;
			City city = Model.dsg.dpu.Find((City candidate) => candidate.drb == stage);
			bool flag6 = city != null;
			if (flag6)
			{
				cityName = city.ࢲ;
			}
			bool flag7 = Model.dsi.ham <= stage;
			if (flag7)
			{
				result = Model.dsn.Format(2362818155u, new object[0]);
			}
			else
			{
				result = Model.dsn.Format(3443989822u, new object[]
				{
					stage,
					cityName
				});
			}
			break;
		}
		case AchievementType.CollectionType:
		{
			int typeCount = Convert.ToInt32(achievement.ࠑ[0]);
			result = Model.dsn.Format(1383653215u, new object[]
			{
				typeCount
			});
			break;
		}
		case AchievementType.CollectionSet:
		{
			string setNames = string.Empty;
			// Empty, zero and unknown ids are left out, and the names are joined with commas.
			for (int i = 0; i < achievement.ࠑ.Length; i++)
			{
				bool flag8 = string.IsNullOrEmpty(achievement.ࠑ[i]);
				if (!flag8)
				{
					int setId = Convert.ToInt32(achievement.ࠑ[i]);
					bool flag9 = setId == 0;
					if (!flag9)
					{
						CollectionSet collectionSet;
						bool flag10 = Model.dsg.dpt.TryGetValue(setId, out collectionSet);
						if (flag10)
						{
							bool flag11 = string.IsNullOrEmpty(setNames);
							if (flag11)
							{
								setNames = collectionSet.dqp;
							}
							else
							{
								setNames = setNames + ", " + collectionSet.dqp;
							}
						}
					}
				}
			}
			result = Model.dsn.Format(3966581665u, new object[]
			{
				setNames
			});
			break;
		}
		case AchievementType.Star:
		{
			int amount = Convert.ToInt32(achievement.ࠑ[0]);
			result = Model.dsn.Format(345250902u, new object[]
			{
				amount
			});
			break;
		}
		case AchievementType.MileageUsed:
		{
			int amount = Convert.ToInt32(achievement.ࠑ[0]);
			result = Model.dsn.Format(121280733u, new object[]
			{
				amount
			});
			break;
		}
		case AchievementType.Friend:
		{
			int amount = Convert.ToInt32(achievement.ࠑ[0]);
			result = Model.dsn.Format(1076323494u, new object[]
			{
				amount
			});
			break;
		}
		case AchievementType.StampType:
		{
			int amount = Convert.ToInt32(achievement.ࠑ[0]);
			result = Model.dsn.Format(3082489873u, new object[]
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
		bool flag = !Model.dsg.ࣈ.TryGetValue(key, out achievement);
		if (flag)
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
		bool flag = achievement == null;
		if (flag)
		{
			return;
		}
		MapController mapController = AchievementController.MapControllerInstance;
		bool flag2 = mapController == null;
		if (flag2)
		{
			return;
		}
		AchievementInfo achievementInfo;
		// A recorded achievement always reports 100 percent regardless of current counts.
		bool flag3 = Model.dsi.ࡊ.TryGetValue(achievement.dqf, out achievementInfo);
		if (flag3)
		{
			text = Model.dsn.Format(2360936772u, new object[0]);
			rate = 100;
			return;
		}
		switch (achievement.dqe)
		{
		case AchievementType.FeedingShark:
		{
			int score = Model.dsi.had;
			text = Model.dsn.Format(2011360966u, new object[]
			{
				score
			});
			break;
		}
		case AchievementType.RegionClear:
		{
			int regionId = Convert.ToInt32(achievement.ࠑ[0]);
			MapController.Region region = mapController.ࡵ.Find((MapController.Region candidate) => candidate.die == regionId);
			bool flag4 = region == null;
			if (flag4)
			{
				return;
			}
			bool flag5 = 0 < region.ࡖ;
			if (flag5)
			{
				// Integer division truncates, e.g. 7 of 9 gives 77; a zero total yields 0 instead
				// of dividing by zero.
				rate = region.dig * 100 / region.ࡖ;
			}
			else
			{
				rate = 0;
			}
			text = Model.dsn.Format(4017450361u, new object[]
			{
				rate
			});
			break;
		}
		case AchievementType.RegionStar:
		{
			int regionId = Convert.ToInt32(achievement.ࠑ[0]);
			MapController.Region region = mapController.ࡵ.Find((MapController.Region candidate) => candidate.die == regionId);
			bool flag6 = region == null;
			if (flag6)
			{
				return;
			}
			bool flag7 = 0 < region.ࡔ;
			if (flag7)
			{
				rate = region.dih * 100 / region.ࡔ;
			}
			else
			{
				rate = 0;
			}
			// The text shows the star count while rate is a percentage of ࡔ.
			text = Model.dsn.Format(3138831204u, new object[]
			{
				region.dih
			});
			break;
		}
		case AchievementType.StageArrived:
		{
			// Progress counts from the stage before gzy, clamped to at least 1, e.g. gzy 1 or 2
			// both give stage 1.
			int currentStage = UnityEngine.Mathf.Max(1, Model.dsi.gzy - 1);
			int targetStage = Convert.ToInt32(achievement.ࠑ[0]);
			City city = Model.dsg.dpu.Find((City candidate) => candidate.drb == currentStage);
			bool flag8 = city == null;
			if (flag8)
			{
				return;
			}
			// When the target is at or beyond ham, progress is measured against target-1, e.g.
			// current 4 and target 9 gives 4*100/8 = 50.
			bool flag9 = Model.dsi.ham <= targetStage;
			if (flag9)
			{
				bool flag10 = 0 < targetStage - 1;
				if (flag10)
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
				bool flag11 = 0 < targetStage;
				if (flag11)
				{
					rate = currentStage * 100 / targetStage;
				}
				else
				{
					rate = 0;
				}
			}
			text = Model.dsn.Format(982628453u, new object[]
			{
				currentStage,
				city.ࢲ
			});
			break;
		}
		case AchievementType.CollectionType:
		{
			int target = Convert.ToInt32(achievement.ࠑ[0]);
			int typeCount = Model.dsi.ࡆ.gij;
			bool flag12 = 0 < target;
			if (flag12)
			{
				rate = typeCount * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.dsn.Format(2011360966u, new object[]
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
			for (int i = 0; i < achievement.ࠑ.Length; i++)
			{
				bool flag13 = string.IsNullOrEmpty(achievement.ࠑ[i]);
				if (!flag13)
				{
					int setId = Convert.ToInt32(achievement.ࠑ[i]);
					bool flag14 = setId == 0;
					if (!flag14)
					{
						CollectionSet collectionSet;
						bool flag15 = !Model.dsg.dpt.TryGetValue(setId, out collectionSet);
						if (!flag15)
						{
							for (int j = 0; j < collectionSet.dqr.Count; j++)
							{
								list.AddIfNotExist(collectionSet.dqr[j].ࣉ);
							}
						}
					}
				}
			}
			int count = list.Count;
			int owned = 0;
			for (int k = 0; k < list.Count; k++)
			{
				bool flag16 = Model.dsi.ࡆ.ContainsKey(list[k]);
				if (flag16)
				{
					owned++;
				}
			}
			bool flag17 = 0 < count;
			if (flag17)
			{
				rate = owned * 100 / count;
			}
			else
			{
				rate = 0;
			}
			text = Model.dsn.Format(2910761863u, new object[]
			{
				rate
			});
			break;
		}
		case AchievementType.Star:
		{
			int target = Convert.ToInt32(achievement.ࠑ[0]);
			int starCount = 0;
			for (int l = 0; l < mapController.ࡵ.Count; l++)
			{
				MapController.Region region = mapController.ࡵ[l];
				starCount += region.dih;
			}
			bool flag18 = 0 < target;
			if (flag18)
			{
				// Rate is not capped and goes above 100 once the count exceeds the target, e.g.
				// 150 stars for 100 gives 150; the same holds for the other count goals.
				rate = starCount * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.dsn.Format(3138831204u, new object[]
			{
				starCount
			});
			break;
		}
		case AchievementType.MileageUsed:
		{
			int target = Convert.ToInt32(achievement.ࠑ[0]);
			int usedMileage = Model.dsi.hac;
			bool flag19 = 0 < target;
			if (flag19)
			{
				rate = usedMileage * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.dsn.Format(4160645887u, new object[]
			{
				usedMileage
			});
			break;
		}
		case AchievementType.Friend:
		{
			int target = Convert.ToInt32(achievement.ࠑ[0]);
			int friendCount = Model.dsh.hbo.Count;
			bool flag20 = 0 < target;
			if (flag20)
			{
				rate = friendCount * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.dsn.Format(3236577625u, new object[]
			{
				friendCount
			});
			break;
		}
		case AchievementType.StampType:
		{
			int target = Convert.ToInt32(achievement.ࠑ[0]);
			int stampCount = Model.dsi.ComputeStampCount();
			bool flag21 = 0 < target;
			if (flag21)
			{
				rate = stampCount * 100 / target;
			}
			else
			{
				rate = 0;
			}
			text = Model.dsn.Format(2011360966u, new object[]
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
		List<Achievement> list = Model.dsg.dpr[AchievementType.Default];
		for (int num = 0; num < list.Count; num++)
		{
			Achievement achievement = list[num];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				this.GainAchievements(achievement, true);
			}
		}
	}

	// 지역 전체 수족관 달성
	private void UpdateRegionClear()
	{
		for (int num = 0; num < AchievementController.MapControllerInstance.ࡵ.Count; num++)
		{
			MapController.Region region = AchievementController.MapControllerInstance.ࡵ[num];
			this.UpdateRegionClear(region);
		}
	}

	private void UpdateRegionClear(MapController.Region region)
	{
		bool flag = region == null;
		if (!flag)
		{
			List<Achievement> list = Model.dsg.dpr[AchievementType.RegionClear];
			// Percent is computed with 100 first to keep precision, e.g. 3 of 7 gives 42; the goal
			// fires once it reaches the threshold in ࠑ[1].
			int num = (0 >= region.ࡖ) ? 0 : (100 * region.dig / region.ࡖ);
			for (int num2 = 0; num2 < list.Count; num2++)
			{
				Achievement achievement = list[num2];
				bool flag2 = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
				if (!flag2)
				{
					bool flag3 = Convert.ToInt32(achievement.ࠑ[0]) != region.die;
					if (!flag3)
					{
						bool flag4 = num < Convert.ToInt32(achievement.ࠑ[1]);
						if (!flag4)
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
		for (int num = 0; num < AchievementController.MapControllerInstance.ࡵ.Count; num++)
		{
			MapController.Region region = AchievementController.MapControllerInstance.ࡵ[num];
			this.UpdateRegionStar(region);
		}
	}

	private void UpdateRegionStar(MapController.Region region)
	{
		bool flag = region == null;
		if (!flag)
		{
			List<Achievement> list = Model.dsg.dpr[AchievementType.RegionStar];
			int starCount = region.dih;
			for (int num = 0; num < list.Count; num++)
			{
				Achievement achievement = list[num];
				bool flag2 = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
				if (!flag2)
				{
					bool flag3 = Convert.ToInt32(achievement.ࠑ[0]) != region.die;
					if (!flag3)
					{
						bool flag4 = starCount < Convert.ToInt32(achievement.ࠑ[1]);
						if (!flag4)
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
		foreach (KeyValuePair<int, CollectionSetInfo> keyValuePair in Model.dsi.hae)
		{
			int key = keyValuePair.Key;
			CollectionSetInfo value = keyValuePair.Value;
			// Set completion is recorded under the id 1000200 plus the set key, so the notice is
			// queued once per set and needs no config entry.
			int num = 1000200 + key;
			bool flag = Model.dsi.ࡊ.ContainsKey(num);
			if (!flag)
			{
				CollectionSet collectionSet;
				bool flag2 = !Model.dsg.dpt.TryGetValue(key, out collectionSet);
				if (!flag2)
				{
					// A set counts as complete only when the owned count han equals the set's item
					// count exactly.
					bool flag3 = collectionSet.dqr.Count != value.han;
					if (!flag3)
					{
						IdleMessageController.Enqueue(new AchievementController.CollectionSetAchieved
						{
							ࡸ = collectionSet
						}, null, null);
						Model.dsi.AddOrUpdate(num, new AchievementInfo());
						this.pendingChanges++;
					}
				}
			}
		}
	}

	// 수집 종류 달성 업적 갱신
	private void UpdateCollectionType()
	{
		List<Achievement> list = Model.dsg.dpr[AchievementType.CollectionType];
		int typeCount = Model.dsi.ࡆ.gij;
		for (int num = 0; num < list.Count; num++)
		{
			Achievement achievement = list[num];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				int num2 = Convert.ToInt32(achievement.ࠑ[0]);
				bool flag3 = num2 > typeCount;
				if (!flag3)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 세트 달성 업적 갱신
	private void UpdateCollectionSet()
	{
		List<Achievement> list = Model.dsg.dpr[AchievementType.CollectionSet];
		for (int num = 0; num < list.Count; num++)
		{
			Achievement achievement = list[num];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				// Empty, zero or unknown set ids are skipped, so a goal whose entries are all
				// skipped is granted at once.
				bool flag2 = true;
				for (int i = 0; i < achievement.ࠑ.Length; i++)
				{
					bool flag3 = string.IsNullOrEmpty(achievement.ࠑ[i]);
					if (!flag3)
					{
						int key = Convert.ToInt32(achievement.ࠑ[i]);
						bool flag5 = key == 0;
						if (!flag5)
						{
							CollectionSet collectionSet;
							bool flag6 = !Model.dsg.dpt.TryGetValue(key, out collectionSet);
							if (!flag6)
							{
								CollectionSetInfo collectionSetInfo;
								bool flag7 = !Model.dsi.hae.TryGetValue(key, out collectionSetInfo) || collectionSet.dqr.Count != collectionSetInfo.han;
								if (flag7)
								{
									flag2 = false;
									break;
								}
							}
						}
					}
				}
				bool flag8 = !flag2;
				if (!flag8)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 획득 별개수 갱신
	private void UpdateStar()
	{
		List<Achievement> list = Model.dsg.dpr[AchievementType.Star];
		int num = 0;
		for (int num2 = 0; num2 < AchievementController.MapControllerInstance.ࡵ.Count; num2++)
		{
			MapController.Region region = AchievementController.MapControllerInstance.ࡵ[num2];
			num += region.dih;
		}
		for (int num3 = 0; num3 < list.Count; num3++)
		{
			Achievement achievement = list[num3];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				bool flag2 = num < Convert.ToInt32(achievement.ࠑ[0]);
				if (!flag2)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 사용 x마일 달성 업적 갱신
	private void UpdateUsedMileage()
	{
		List<Achievement> list = Model.dsg.dpr[AchievementType.MileageUsed];
		int usedMileage = Model.dsi.hac;
		for (int num = 0; num < list.Count; num++)
		{
			Achievement achievement = list[num];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				bool flag2 = usedMileage < Convert.ToInt32(achievement.ࠑ[0]);
				if (!flag2)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 친구 달성 업적 갱신
	private void UpdateFriend()
	{
		List<Achievement> list = Model.dsg.dpr[AchievementType.Friend];
		int count = Model.dsh.hbo.Count;
		for (int num = 0; num < list.Count; num++)
		{
			Achievement achievement = list[num];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				bool flag2 = count < Convert.ToInt32(achievement.ࠑ[0]);
				if (!flag2)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// 도장 X가지 달성 업적 갱신
	private void UpdateStampType()
	{
		List<Achievement> list = Model.dsg.dpr[AchievementType.StampType];
		int num = Model.dsi.ComputeStampCount();
		for (int num2 = 0; num2 < list.Count; num2++)
		{
			Achievement achievement = list[num2];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				int num3 = Convert.ToInt32(achievement.ࠑ[0]);
				bool flag3 = num3 > num;
				if (!flag3)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// X번째 마을 도착
	private void UpdateStageArrived()
	{
		List<Achievement> list = Model.dsg.dpr[AchievementType.StageArrived];
		int arrivedStage = AchievementController.MapControllerInstance.ࠋ.djm;
		for (int num = 0; num < list.Count; num++)
		{
			Achievement achievement = list[num];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				bool flag3 = arrivedStage < Convert.ToInt32(achievement.ࠑ[0]);
				if (!flag3)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// X번째 마을 통과
	private void UpdateStageCleared()
	{
		List<Achievement> list = Model.dsg.dpr[AchievementType.StageCleared];
		// Cleared stages are gzy-1, so a goal with ࠑ[0] 5 is met once gzy reaches 6.
		int num = Model.dsi.gzy - 1;
		for (int num2 = 0; num2 < list.Count; num2++)
		{
			Achievement achievement = list[num2];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				bool flag3 = num < Convert.ToInt32(achievement.ࠑ[0]);
				if (!flag3)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	// X점 이상 먹이 먹은 서클 핀볼 달성 갱신
	private void UpdateFeedingShark()
	{
		List<Achievement> list = Model.dsg.dpr[AchievementType.FeedingShark];
		int score = Model.dsi.had;
		for (int num = 0; num < list.Count; num++)
		{
			Achievement achievement = list[num];
			bool flag = Model.dsi.ࡊ.ContainsKey(achievement.dqf);
			if (!flag)
			{
				bool flag3 = score < Convert.ToInt32(achievement.ࠑ[0]);
				if (!flag3)
				{
					this.GainAchievements(achievement, false);
				}
			}
		}
	}

	/// <summary>
	/// Grants every reward an achievement carries, then records the achievement id; silent skips
	/// the unlock notices (and the dkr count) but still applies rewards and records the id.
	/// </summary>
	private void GainAchievements(Achievement achievement, bool silent = false)
	{
		bool flag = achievement.dqg != 0;
		if (flag)
		{
			CostumeInfo costumeInfo;
			bool flag2 = Model.dsi.haf.TryGetValue(achievement.dqg, out costumeInfo) && costumeInfo.hao == CostumeInfo.CostumeState.Acquired;
			if (flag2)
			{
				UnityEngine.Debug.LogError(string.Format("AchievementController.GainAchievements() : costume {0} already exists. achievement id = {1}", achievement.dqg, achievement.dqf));
			}
			// A costume already Acquired is only logged and not granted again; a missing entry or
			// one in the Known state is upgraded to Acquired.
			bool flag3 = costumeInfo == null || costumeInfo.hao == CostumeInfo.CostumeState.Known;
			if (flag3)
			{
				Model.dsi.AddOrUpdate(achievement.dqg, new CostumeInfo(CostumeInfo.CostumeState.Acquired));
				bool flag4 = !silent;
				if (flag4)
				{
					AchievementController.AchievementUnlocked msg = new AchievementController.AchievementUnlocked
					{
						crl = achievement,
						ࡁ = RewardType.Nana,
						crm = achievement.dqg
					};
					IdleMessageController.Enqueue(msg, null, null);
					Model.dsi.dkr++;
				}
			}
		}
		bool flag5 = achievement.dqh != 0;
		if (flag5)
		{
			CostumeInfo costumeInfo2;
			// An unlock costume (dqh) is added as Known only when no entry exists yet, so it never
			// downgrades a costume that is already Known or Acquired.
			bool flag6 = Model.dsi.haf.TryGetValue(achievement.dqh, out costumeInfo2);
			if (flag6)
			{
				bool flag7 = costumeInfo2.hao == CostumeInfo.CostumeState.Acquired;
				if (flag7)
				{
					UnityEngine.Debug.LogError(string.Format("AchievementController.GainAchievements() : costume {0} already exists. achievement id = {1}", achievement.dqh, achievement.dqf));
				}
			}
			else
			{
				Model.dsi.AddOrUpdate(achievement.dqh, new CostumeInfo(CostumeInfo.CostumeState.Known));
				bool flag8 = !silent;
				if (flag8)
				{
					AchievementController.AchievementUnlocked msg2 = new AchievementController.AchievementUnlocked
					{
						crl = achievement,
						ࡁ = RewardType.NanaUnlock,
						crm = achievement.dqh
					};
					IdleMessageController.Enqueue(msg2, null, null);
					Model.dsi.dkr++;
				}
			}
		}
		// Items need both a nonzero id and a positive count; the new count adds to any existing
		// one, e.g. 3 owned plus dqi 2 stores 5.
		bool flag9 = achievement.ࡌ != 0 && 0 < achievement.dqi;
		if (flag9)
		{
			ItemInfo itemInfo;
			bool flag10 = Model.dsi.ࢂ.TryGetValue(achievement.ࡌ, out itemInfo);
			if (flag10)
			{
				itemInfo = new ItemInfo(itemInfo.ࢮ + achievement.dqi);
			}
			else
			{
				itemInfo = new ItemInfo(achievement.dqi);
			}
			Model.dsi.AddOrUpdate(achievement.ࡌ, itemInfo);
			Item item;
			bool flag11 = Model.dsg.dps.TryGetValue(achievement.ࡌ, out item);
			if (flag11)
			{
				Model.dsi.UnlockItem(item);
			}
			bool flag12 = !silent;
			if (flag12)
			{
				AchievementController.AchievementUnlocked msg3 = new AchievementController.AchievementUnlocked
				{
					crl = achievement,
					crm = achievement.ࡌ
				};
				IdleMessageController.Enqueue(msg3, null, null);
			}
		}
		bool flag13 = achievement.ࣀ != 0;
		if (flag13)
		{
			Model.dsi.hab += achievement.ࣀ;
			bool flag14 = !silent;
			if (flag14)
			{
				AchievementController.AchievementUnlocked msg4 = new AchievementController.AchievementUnlocked
				{
					crl = achievement,
					ࡁ = RewardType.Mileage
				};
				IdleMessageController.Enqueue(msg4, null, null);
			}
		}
		// An id of 0 grants rewards without marking anything as earned or asking for a save, so
		// such an entry can grant again on the next check.
		bool flag15 = achievement.dqf != 0;
		if (flag15)
		{
			AchievementInfo achievementInfo;
			bool flag16 = !Model.dsi.ࡊ.TryGetValue(achievement.dqf, out achievementInfo);
			if (flag16)
			{
				Model.dsi.AddOrUpdate(achievement.dqf, new AchievementInfo());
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
		public Achievement crl;

		public RewardType ࡁ;

		public int crm;
	}
	
	public class CollectionSetAchieved : MessageBase
	{
		public CollectionSet ࡸ;
	}
}
