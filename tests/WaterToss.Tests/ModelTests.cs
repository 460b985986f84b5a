using System;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;
using static WaterToss.GameData;
using static WaterToss.GameInfo;

namespace WaterToss.Tests
{
	/// <summary>
	/// The model's jobs: the local save and load, the data table's cell rules, the string table and
	/// the progress rules the save keeps.
	/// </summary>
	public class ModelTests
	{
		static string NewDataFolder()
		{
			// Each test gets its own folder, so it never reads another test's saves.
			string dir = Path.Combine(Path.GetTempPath(), "watertoss-model-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>Runs body with the save folder set to dir, then puts the setting back.</summary>
		static void WithData(string dir, Action body)
		{
			string previous = Environment.GetEnvironmentVariable("WATERTOSS_DATA");
			// The previous value comes back even when body throws; a null previous removes the
			// variable.
			Environment.SetEnvironmentVariable("WATERTOSS_DATA", dir);
			try { body(); }
			finally { Environment.SetEnvironmentVariable("WATERTOSS_DATA", previous); }
		}

		/// <summary>The static fields of a new process's Model (strings stays null until Initialize).</summary>
		static void NewModel()
		{
			// Every public static field of Model gets a new instance of its type, which needs a
			// parameterless constructor; the Localization field stays null.
			foreach (var field in typeof(Model).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
				field.SetValue(null, field.FieldType == typeof(Localization) ? null : Activator.CreateInstance(field.FieldType));
		}

		/// <summary>A new process's model, initialized as the start does.</summary>
		static void InitializeModel()
		{
			// The config is replaced before loading, so a key set by an earlier test, such as
			// DeviceId, does not carry over.
			GameSystem.config = new Config();
			GameSystem.LoadXMLConfig(WaterTossInitialExecution.ConfigPath);
			NewModel();
			Model.Initialize();
		}

		[Fact]
		public void RequestSave_WritesTheStorageFiles_AndTheNextStartLoadsThem()
		{
			Game.Boot();
			string dir = Game.DataFolder;
			// The data table holds 18 cities.
			Assert.Equal(18, Model.gameData.cityList.Count);
			Model.gameInfo.mileage = 1234;
			Model.gameInfo.AddOrUpdate(2, new CollectionInfo(1));
			Model.optionInfo.vibration = false;
			Model.iapInfo.AddIAPRecord("cash_100", "{\"orderId\":\"1\"}", "signature");

			GameSystem.Dispatch(new StorageController.RequestSave());
			GameSystem.Dispatch(new StorageController.RequestIAPSave());
			// Gives both save requests time to finish before the files are checked.
			Program.Wait(1.5f);
			Assert.True(File.Exists(Path.Combine(dir, "WaterTossStorage.xml")));
			Assert.True(File.Exists(Path.Combine(dir, "WaterTossIAPStorage.xml")));

			// Booting again on the same folder loads what was saved.
			Game.Boot(dir);
			Assert.Equal(1234, Model.gameInfo.mileage);
			Assert.Equal(1, Model.gameInfo.collections[2].Count);
			Assert.False(Model.optionInfo.vibration);
			Assert.Equal("signature", Model.iapInfo.records["cash_100"].signature);
		}

		[Fact]
		public void DataTable_LoadsEveryTable_WithCitiesByStageAndNamesFromTheStringTable()
		{
			WithData(NewDataFolder(), () =>
			{
				InitializeModel();
				var data = Model.gameData;

				// The cities come in stage order, 1 to 18.
				Assert.Equal(System.Linq.Enumerable.Range(1, 18), data.cityList.ConvertAll(c => c.stage));
				Assert.Equal("Tokyo", data.FindCity(3).name);
				Assert.Null(data.FindCity(0));
				// A stage number out of range gives null rather than an exception.
				Assert.Null(data.FindCity(19));
				Assert.Equal(1, data.GetTicketPointCount(8));
				Assert.Equal(3, data.itemMagnet.id);
				Assert.Equal("Magnet", data.itemMagnet.name);
				Assert.Equal(4, data.dictRegion.Count);
				Assert.Equal(3, data.dictDailyRewardByType[DailyRewardType.DailyCombo].Count);
				// The side stage setting is off, so the sideCity rows stay unread.
				Assert.Empty(data.sideCityList);
				Assert.Null(data.FindCity(5001));
			});
		}

		[Fact]
		public void DataTable_CellRules_DefaultsLocaleFilterAndRewardLinks()
		{
			WithData(NewDataFolder(), () =>
			{
				InitializeModel();
				var data = Model.gameData;

				// Empty cells: default base and water level, pinball defaults, a kept level.
				Assert.Equal(WaterTank.SimulationType.Default, data.FindCity(1).simulationType);
				Assert.Equal("StageBase001", data.FindCity(1).simulationBase);
				Assert.Equal(0.96f, data.FindCity(1).waterLevel);
				Assert.Equal(WaterTank.SimulationType.Pinball, data.FindCity(6).simulationType);
				Assert.Equal("PinballStageBase001", data.FindCity(6).simulationBase);
				Assert.Equal(1f, data.FindCity(6).waterLevel);
				Assert.Equal(0.9f, data.FindCity(7).waterLevel);
				Assert.Equal(new Vector2(360f, 640f), data.FindCity(1).tutorialFocusPoint);
				Assert.False(data.FindCity(1).hasCostume);
				Assert.True(data.FindCity(4).hasCostume);

				// "EN" filters as "US": the row excluded for US is left out.
				Assert.False(data.dictAchievement.ContainsKey(12));
				Assert.Single(data.dictAchievementByType[AchievementType.Friend]);

				Assert.Equal(CostumeClassType.General, data.dictPlant[1].costumeClass);
				Assert.Equal(CostumeClassType.Premium, data.dictPlant[3].costumeClass);
				Assert.Equal(BuffEffectType.VortexDuration, data.dictPlant[3].effect[0]);
				Assert.Equal(BuffEffectType.None, data.dictPlant[3].effect[2]);
				Assert.Equal(BuffEffectType.AirplaneSpeed, data.dictCollectionSet[1].setEffect);
				Assert.Equal(new[] { 1, 2 }, data.dictCollectionSet[1].collectionList.ConvertAll(c => c.id).ToArray());

				Assert.Equal(2, data.dictPlant[2].achievement.id);
				Assert.Equal(6, data.dictPlant[4].daillyReward.id);
				Assert.Equal(1, data.dictPlant[3].shopSale.id);
			});
		}

		[Fact]
		public void DataTable_UnderACommaDecimalLocale_ReadsItsDotDecimals()
		{
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			// de-DE uses a comma as its decimal separator, so a parse done in the current culture
			// would misread the table's 0.9.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				WithData(NewDataFolder(), () =>
				{
					InitializeModel();
					Assert.Equal(0.9f, Model.gameData.FindCity(7).waterLevel);
				});
			}
			finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
		}

		[Fact]
		public void Localization_NamedAndHashedKeys_AKeyWithoutEntryFormatsAsItself()
		{
			WithData(NewDataFolder(), () =>
			{
				InitializeModel();

				Assert.Equal("Level 3", Model.strings.Format("Common/Level_C", 3));
				Assert.Equal("Platinum Coupon", Model.strings.Get("Global_PlatinumCoupon"));
				Assert.Equal("Seoul", Model.strings.Format(Localization.Tag.Table, "City_Seoul"));
				// A key with no entry formats as the key itself, and the argument is dropped.
				Assert.Equal("No_Such_Key", Model.strings.Format("No_Such_Key", 1));
				// A numeric key with no entry formats as its decimal digits.
				Assert.Equal("1163528349", Model.strings.Format(1163528349u));
			});
		}

		[Fact]
		public void Storage_RoundTrip_KeepsProgressInventoriesAndPersons_AndADeviceIdStopsSaving()
		{
			string dir = NewDataFolder();
			WithData(dir, () =>
			{
				InitializeModel();
				var game = Model.gameInfo;
				game.currentStage = 4;
				game.heartAmount = 2;
				// A fixed time, so it can be compared exactly after the reload.
				game.heartChargeStartTime = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
				game.AddOrUpdate(2, new CostumeInfo(CostumeInfo.CostumeState.Acquired));
				game.AddOrUpdate(4, new CostumeInfo(CostumeInfo.CostumeState.Known));
				game.AddOrUpdate(3, new ItemInfo(5));
				game.UnlockItem(Model.gameData.itemMagnet);
				game.AddOrUpdate(7, new AchievementInfo());
				bool first, best;
				game.SetStageClear(3, 12.5f, 3, out first, out best);
				game.openGuideStages.Add(3);
				Model.userInfo.UserId = "123456789";
				var friend = new Parse.ParseObject();
				friend["Id"] = "200000002";
				friend["Name"] = "Ann";
				friend["MaxStage"] = new System.Collections.Generic.Dictionary<string, object> { { "Stage", 3 } };
				Model.userInfo.AddOrUpdatePerson(friend);
				Model.userInfo.EulaAcceptTime = new DateTime(2026, 5, 6, 0, 0, 0, DateTimeKind.Utc);
				Model.optionInfo.selectedCostume = 2;
				Model.shopInfo.items.Add("gem_10", new ShopItemInfo { Id = "gem_10", ImageKey = "Gem_Icon" });
				Assert.True(Model.storage.Save());
				// An older version's save: its shop item has an image key and no sale times.
				File.WriteAllText(Model.storage.FullPath, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(Model.storage.FullPath), " Sale(Begin|End)=\"[^\"]*\"", ""));

				// A new model, so only what the file holds can survive.
				InitializeModel();
				game = Model.gameInfo;
				Assert.Equal(4, game.currentStage);
				Assert.Equal(2, game.heartAmount);
				Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), game.heartChargeStartTime);
				Assert.Equal(CostumeInfo.CostumeState.Acquired, game.costumes[2].state);
				Assert.Equal(CostumeInfo.CostumeState.Known, game.costumes[4].state);
				Assert.Equal(5, game.GetItemCount(Model.gameData.itemMagnet));
				Assert.True(game.IsItemUnlocked(Model.gameData.itemMagnet));
				Assert.False(game.IsItemUnlocked(Model.gameData.itemVortex));
				Assert.True(game.achievements.ContainsKey(7));
				Assert.Equal(12.5f, game.clearRecords[3].Score);
				Assert.Equal(3, game.clearRecords[3].Star);
				Assert.Equal(new[] { 3 }, game.openGuideStages.ToArray());
				Assert.Equal("123456789", Model.userInfo.UserId);
				Assert.True(Model.userInfo.HasAcceptedEula);
				Assert.Equal("Ann", Model.userInfo.Persons["200000002"].Name);
				Assert.Equal(3, Model.userInfo.Persons["200000002"].MaxStage);
				Assert.Equal(2, Model.optionInfo.selectedCostume);
				Assert.Equal("Gem_Icon", Model.shopInfo.items["gem_10"].ImageKey);
				Assert.False(Model.shopInfo.items["gem_10"].HasSalePeriod);

				File.Delete(Model.storage.FullPath);
				// With a DeviceId set, Save returns false and writes no file.
				GameSystem.config["DeviceId"] = "device-1";
				Assert.False(Model.storage.Save());
				Assert.False(File.Exists(Model.storage.FullPath));
			});
		}

		[Fact]
		public void GameInfo_ClearOpensTheNextStage_ACompleteSetGivesItsBuff_AndHeartsRecharge()
		{
			WithData(NewDataFolder(), () =>
			{
				InitializeModel();
				var game = Model.gameInfo;
				bool first, best;

				game.SetStageClear(1, 30f, 2, out first, out best);
				Assert.True(first);
				Assert.Equal(2, game.currentStage);
				// A later clear with a higher score and more stars: first and best are both false,
				// the score stays 30 while the stars go up to 3.
				game.SetStageClear(1, 40f, 3, out first, out best);
				Assert.False(first);
				Assert.False(best);
				Assert.Equal(30f, game.clearRecords[1].Score);
				Assert.Equal(3, game.clearRecords[1].Star);
				Assert.Equal(2, game.currentStage);

				game.AddOrUpdate(1, new CollectionInfo(1));
				Assert.Equal(1, game.collectionSets[1].unlockCollectionCount);
				// The buff waits for the whole set; collections 1 and 2 complete set 1.
				Assert.Equal(0f, BuffEffectBuffer.Instance.AirplaneSpeed);
				game.AddOrUpdate(2, new CollectionInfo(1));
				Assert.Equal(BuffEffect.AIRPLANE_SPEED, BuffEffectBuffer.Instance.AirplaneSpeed);

				Assert.True(game.SpendHeart());
				Assert.Equal(GameInfo.MaxHeart - 1, game.heartAmount);
				// Moves the charge start back by one full period, so UpdateHeartCount gives the
				// spent heart back.
				game.heartChargeStartTime -= GameInfo.HeartChargeTime;
				game.UpdateHeartCount();
				Assert.Equal(GameInfo.MaxHeart, game.heartAmount);
			});
		}
	}
}
