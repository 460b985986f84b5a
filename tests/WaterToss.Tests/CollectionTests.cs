/*
 * Tests the collection screen, item info and costume wearing, achievements gained from a stage
 * clear, and what the Social API receives. Each test boots the game on a save folder of its own,
 * then drives it through Program commands and GameSystem dispatches. It asserts on the model, on
 * panel labels and on the messages a Witness records. Boot can be called again inside a test: it
 * reboots on the same folder and registers a fresh Witness, so the assertions after it check what
 * survived through the save. Dispose unregisters the last witness and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;
using static WaterToss.GameData;
using static WaterToss.GameInfo;

namespace WaterToss.Tests
{
	/// <summary>
	/// Collections and costumes, achievements and Game Center: the collection screen, an item's info
	/// and wearing a costume, achievements gained from a clear, and what reaches the Game Center
	/// stand-in with its two screens.
	/// </summary>
	public class CollectionTests : IDisposable
	{
		/// <summary>
		/// Records the three message types its handlers take, in arrival order. Tests search seen
		/// for one particular message, for example a popup whose Message.Sender is an unlock.
		/// </summary>
		class Witness
		{
			public List<MessageBase> seen = new List<MessageBase>();
			[Handler] public void OnUnlocked(AchievementController.AchievementUnlocked m) { seen.Add(m); }
			[Handler] public void OnPopup(PopupController.OpenedPopupMessage m) { seen.Add(m); }
			[Handler] public void OnUploaded(Cloud.UploadAchievement.Response m) { seen.Add(m); }
		}

		/// <summary>
		/// xUnit builds one instance per test, so each test starts with an empty save folder of its
		/// own. Every Boot in that test reuses the folder, so a reboot reads what the earlier run
		/// saved.
		/// </summary>
		readonly string dataDir = Path.Combine(Path.GetTempPath(), "CollectionTests_" + Guid.NewGuid().ToString("N"));
		Witness witness;

		public void Dispose()
		{
			// The witness is registered with the static GameSystem. It must be unregistered here,
			// or it keeps receiving messages during later tests.
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			if (Directory.Exists(dataDir))
				Directory.Delete(dataDir, true);
		}

		/// <summary>
		/// The old witness is removed before the game reboots, and the new one is registered only
		/// after BootOnMap returns. It therefore sees only messages dispatched from that point on.
		/// </summary>
		void Boot()
		{
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			Game.BootOnMap(dataDir);
			witness = new Witness();
			GameSystem.RegisterObject(witness);
		}

		[Fact]
		public void CollectionScreen_ListsTheSets_WithTheEffectOfTheCompleteOne()
		{
			Boot();
			Model.gameInfo.AddOrUpdate(1, new CollectionInfo(1));
			Model.gameInfo.AddOrUpdate(2, new CollectionInfo(1));
			// The model is edited directly here, so achievements are recomputed before the screen
			// opens.
			Model.gameInfo.UpdateAchievements();

			UIELayerManager.SetVisible("CollectionUI", true);
			Program.Wait(1f);

			// Show returns one "Name: text" line for each label under the panel, as the asserts
			// below match.
			List<string> labels = Program.Show("UIRoot/CollectionUI_Panel");
			Assert.Contains("Page_Label: 1/1", labels);
			// Set 1 (collections 1 and 2) is complete, set 2 is not.
			Assert.Contains(labels, l => l.EndsWith(BuffEffect.Get(BuffEffectType.AirplaneSpeed).Description + " [on]"));
			// The incomplete set still lists its effect, marked [off] instead of [on].
			Assert.Contains(labels, l => l.EndsWith(BuffEffect.Get(BuffEffectType.MagnetDuration).Description + " [off]"));
		}

		// The shown cell of the collection screen, clicked.
		static void ClickCell<T>(Func<T, bool> match) where T : Component
		{
			// Only a matching cell that is active in the hierarchy is taken, so inactive copies of
			// the same data are skipped. If no cell matches, Array.Find returns null and the next
			// line throws.
			T shown = Array.Find(UnityEngine.Object.FindObjectsOfType<T>(), c => match(c) && c.gameObject.activeInHierarchy);
			// UICamera.Click returns whether the click went through, and the test requires that it
			// did.
			Assert.True(UICamera.Click(shown.gameObject));
			Program.Wait(1f);
		}

		[Fact]
		public void ItemInfo_ShowsTheCount_AndAWornCostume_IsStillWornAfterARestart()
		{
			Boot();
			// Collection 2 is held three times, so its info panel must read x3.
			Model.gameInfo.AddOrUpdate(2, new CollectionInfo(3));
			Model.gameInfo.AddOrUpdate(3, new CostumeInfo(CostumeInfo.CostumeState.Acquired));
			Model.gameInfo.AddOrUpdate(4, new CostumeInfo(CostumeInfo.CostumeState.Known));

			UIELayerManager.SetVisible("CollectionUI", true);
			Program.Wait(1f);
			ClickCell<UICollectionCell>(c => c.col == Model.gameData.dictCollection[2]);
			Assert.Contains("Collection_Count_Label: x3", Program.Show("UIRoot/CollectionInfoUI_Panel"));
			Program.Execute("click CollectionInfoUI_Panel/Collection_Close_Button");
			Program.Wait(1f);

			// Plant 3 is the costume marked Acquired above, because the plant and the costume
			// share the id 3.
			Nana diver = Model.gameData.dictPlant[3];
			Program.Execute("click CollectionUI_Panel/Toggle2_Nana");
			Program.Wait(1f);
			// A costume only known is not worn: its button takes no click.
			ClickCell<UINanaCell>(c => c.nana == Model.gameData.dictPlant[4]);
			Program.Execute("click CollectionInfoUI_Panel/Nana_Costume_Button");
			// The assert only says the known costume was not selected. No starting value of
			// selectedCostume is set in this test.
			Assert.NotEqual(4, Model.optionInfo.selectedCostume);
			Program.Execute("click CollectionInfoUI_Panel/Nana_Ok_Button");
			Program.Wait(1f);
			ClickCell<UINanaCell>(c => c.nana == diver);
			Assert.Contains("Nana_Name_Label: " + diver.name, Program.Show("UIRoot/CollectionInfoUI_Panel"));

			Program.Execute("click CollectionInfoUI_Panel/Nana_Costume_Button");
			// Clicking the costume button of an acquired costume sets the selection at once, with
			// no wait.
			Assert.Equal(3, Model.optionInfo.selectedCostume);
			// Two seconds of game time pass before the reboot. The assert after Boot shows that
			// the choice reached the save folder.
			Program.Wait(2f);

			Boot();
			Assert.Equal(3, Model.optionInfo.selectedCostume);
		}

		[Fact]
		public void FirstClear_GainsTheStageClearedAchievement_ShowsItsReward_SavesIt_AndTheLoginUploadsIt()
		{
			Boot();
			// Picks the StageCleared achievement whose first parameter is "1", which matches the
			// stage cleared below.
			Achievement goal = Model.gameData.dictAchievementByType[AchievementType.StageCleared].Find(a => a.param[0] == "1");
			int mileage = Model.gameInfo.mileage;
			Model.stageInfo.Id = 1;
			bool first, best;
			// SetStageClear records stage 1 with 20 and 3 stars and reports whether this is the
			// first and the best record. The StageFinished message below carries those same flags.
			Model.gameInfo.SetStageClear(1, 20f, 3, out first, out best);
			GameSystem.Dispatch(new WaterTossController.StageFinished { isStageCleared = true, isCurrentRecord = first, isBestRecord = best });
			Program.Wait(0.5f);

			Assert.True(Model.gameInfo.achievements.ContainsKey(goal.id));
			// Mileage grows by exactly the achievement's mileage. For example, 100 before and a
			// goal worth 50 must give 150.
			Assert.Equal(mileage + goal.mileage, Model.gameInfo.mileage);
			Game.WaitFor(() => witness.seen.Exists(m => m is PopupController.OpenedPopupMessage && ((PopupController.OpenedPopupMessage)m).Message.Sender is AchievementController.AchievementUnlocked));
			// An item reward shows the item's icon.
			GameSystem.Dispatch(new PopupController.ClosePopupFromOutside { ClearQueue = true });
			Program.Wait(1f);
			// A hand-built unlock whose reward is the magnet item. The wait below matches it by
			// reference.
			var magnet = new AchievementController.AchievementUnlocked { achievement = new Achievement { item = Model.gameData.itemMagnet.id }, rewardId = Model.gameData.itemMagnet.id };
			GameSystem.Dispatch(magnet);
			Game.WaitFor(() => witness.seen.Exists(m => m is PopupController.OpenedPopupMessage && ((PopupController.OpenedPopupMessage)m).Message.Sender == magnet));
			UISprite icon = GameObjectEx.Find(false, "UIRoot", "Popup_Panel", "GetPopup_Window", "Get_Item_Sprite").GetComponent<UISprite>();
			Assert.True(icon.gameObject.activeSelf);
			Assert.Equal(Model.gameData.itemMagnet.spriteName, icon.spriteName);

			// Without Facebook the progress goes up with the login's sync.
			GameSystem.Dispatch(new LoginController.RequestLogin());
			Game.WaitFor(() => witness.seen.Exists(m => m is Cloud.UploadAchievement.Response));
			// The server keeps the user's achievements as a dictionary keyed by the achievement id
			// as a string.
			var uploaded = (Dictionary<string, object>)GameServer.FindUser(Model.userInfo.UserId)["Achievement"];
			Assert.True(uploaded.ContainsKey(goal.id.ToString()));
			// The server credits the achievement's mileage as the device did.
			Assert.Equal(Model.gameInfo.mileage, (int)GameServer.FindUser(Model.userInfo.UserId)["Mileage"]);

			// Reboots on the same folder: the achievement must still be there, loaded from the
			// save.
			Boot();
			Assert.True(Model.gameInfo.achievements.ContainsKey(goal.id));
		}

		[Fact]
		public void GameCenter_GetsTheLeaderboardsOfANewRecord_AndACostumeAchievement_AndOpensItsScreens()
		{
			// The Game Center tables load on the iPhone only.
			Application.platform = RuntimePlatform.IPhonePlayer;
			// Application.platform is static, so the finally block restores it even when an assert
			// fails.
			try
			{
				Boot();
				Program.Wait(0.5f);
				// After booting on the iPhone platform, the local Social user must already be
				// authenticated.
				Assert.True(Social.localUser.authenticated);

				// Stage 1 with 3 stars, together with a clear record for level 1, is expected to
				// report 1 to the cleared board and 3 to the total stars board.
				Model.gameInfo.AddOrUpdate(1, new StageRecord { Stage = 1, Star = 3 });
				GameSystem.Dispatch(new WaterTossController.StageFinished { isStageCleared = true, isCurrentRecord = true });
				GameSystem.Dispatch(new WaterTossController.StageClearRecord { levelOfStage = 1 });
				Model.gameInfo.AddOrUpdate(2, new CostumeInfo(CostumeInfo.CostumeState.Acquired));
				// An unlock with a Nana reward of id 2 refers to costume 2, which was just marked
				// Acquired.
				GameSystem.Dispatch(new AchievementController.AchievementUnlocked { achievement = new Achievement(), rewardType = RewardType.Nana, rewardId = 2 });
				Program.Wait(0.5f);

				Assert.Contains(Social.ReportedScores, s => s.leaderboardID == "local.ringtoss.cleared" && s.value == 1);
				Assert.Contains(Social.ReportedScores, s => s.leaderboardID == "local.ringtoss.totalstars" && s.value == 3);
				Assert.Contains(Social.ReportedAchievements, a => a.id == "local.ringtoss.costume1" && a.completed);

				UIELayerManager.SetVisible("SettingUI", true);
				Program.Wait(1f);
				// Game.Output captures what is logged during the clicks. The two Social screens
				// are checked by their log lines.
				string log = Game.Output(() =>
				{
					Program.Execute("click SettingUI_Panel/EN_Achievements_Button");
					Program.Execute("click SettingUI_Panel/EN_Leaderboards_Button");
				});
				Assert.Contains("Social.ShowAchievementsUI", log);
				Assert.Contains("Social.ShowLeaderboardUI", log);
			}
			finally
			{
				Application.platform = RuntimePlatform.WindowsPlayer;
			}
		}
	}
}
