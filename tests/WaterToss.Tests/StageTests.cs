using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
	/// <summary>
	/// Selecting, starting and playing a stage. Stage templates are scene art, so each test places
	/// a small one (StageNNN under 3DRoot/StageRoot) with the tokens it needs.
	/// </summary>
	public class StageTests
	{
		class Witness
		{
			public List<WaterTossController.StageFinished> finished = new List<WaterTossController.StageFinished>();
			[Handler] public void OnFinished(WaterTossController.StageFinished m) { finished.Add(m); }
		}

		/// <summary>
		/// Static because xUnit makes a new instance per test; Boot unregisters the previous test's
		/// witness before booting again.
		/// </summary>
		static Witness witness;

		static Witness Boot()
		{
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			Game.Boot();
			witness = new Witness();
			GameSystem.RegisterObject(witness);
			return witness;
		}

		static void Click(string button)
		{
			// Dispatches the click straight to the named button; the short wait lets the handlers
			// run.
			GameSystem.Dispatch(new UIEEventDispatcher.Clicked(), button, null);
			Program.Wait(0.1f);
		}

		static void Start(int stage)
		{
			// Starts the stage with no items chosen, without the select screen or its heart check.
			GameSystem.Dispatch(new SelectStageUIController.StartStage() { m_Stage = stage, m_CheckedItems = new List<GameItemType>() });
			Program.Wait(0.5f);
		}

		// The token in the played copy of the stage (the template keeps its own).
		static Transform PlayedToken(int stage, string name)
		{
			Transform root = GameObjectEx.Find(false, "3DRoot", "StageRoot").transform;
			// Stage 2 gives "Stage002(Clone)": the clone is the played copy, the template keeps
			// its own tokens.
			return root.FindChildByName(string.Format("Stage{0:D03}(Clone)", stage)).FindChildByName(name);
		}

		[Fact]
		public void SelectStage_ThenStart_SpendsAHeart_AndLoadsTheStage()
		{
			Boot();
			Game.MakeStage(2);
			int hearts = Model.gameInfo.heartAmount;
			Model.gameInfo.AddOrUpdate(2, new StageRecord() { Id = "me", Stage = 2, Score = 40f, Star = 2 });
			Model.userInfo.friendsStageClear[2] = new List<StageConciseRecord>() { new StageConciseRecord() { Id = "friend", Stage = 2, Score = 30f } };

			GameSystem.Dispatch(new SelectStageUIController.SelectStage() { m_Stage = 2 });
			Program.Wait(2f);
			Assert.Equal(MapController.GetStageName(2), GameObjectEx.Find(false, "UIRoot", "SelectStageUI_Panel", "StageTitle_Label").GetComponent<UILabel>().text);
			// Two stars, from my record of Star = 2.
			Assert.True(GameObjectEx.Find(false, "UIRoot", "SelectStageUI_Panel", "Star2").activeSelf);
			Assert.False(GameObjectEx.Find(false, "UIRoot", "SelectStageUI_Panel", "Star3").activeSelf);
			// The friend's faster time ranks first, then mine.
			Transform grid = GameObjectEx.Find(false, "UIRoot", "SelectStageUI_Panel", "StageRecordList_Grid").transform;
			Assert.Equal(2, grid.childCount);
			Assert.Equal("friend", grid.GetChild(0).GetComponent<UISelectStageRecordCustomCell>().record.Id);

			Click("SelectStageUI_Panel/Start_Button");
			Program.Wait(4f);

			Assert.Equal(hearts - 1, Model.gameInfo.heartAmount);
			Assert.Equal(2, Model.stageInfo.Id);
			Assert.True(UIELayerManager.GetVisible("UI"));
		}

		[Fact]
		public void WithoutAHeart_StartDoesNothing()
		{
			Boot();
			Game.MakeStage(2);
			while (Model.gameInfo.heartAmount > 0)
				Model.gameInfo.SpendHeart();

			GameSystem.Dispatch(new SelectStageUIController.SelectStage() { m_Stage = 2 });
			Program.Wait(2f);
			Click("SelectStageUI_Panel/Start_Button");
			Program.Wait(4f);

			Assert.Equal(0, Model.gameInfo.heartAmount);
			Assert.True(UIELayerManager.GetVisible("SelectStageUI"));
			// No clone under StageRoot means the stage never loaded.
			Assert.Null(GameObjectEx.Find(false, "3DRoot", "StageRoot", "Stage002(Clone)"));
		}

		[Fact]
		public void SelectPinballStage_StartsAPinballRound_ThatEndsCleared()
		{
			Boot();
			Game.MakeStage(6);

			GameSystem.Dispatch(new SelectPinballUIController.SelectStage() { stageNo = 6 });
			Program.Wait(2f);
			Click("SelectPinballUI_Panel/Start_Button");
			Program.Wait(4f);

			Assert.Equal(WaterTank.SimulationType.Pinball, Model.waterTank.CurrentSimulationType);
			Assert.Equal(6, Model.stageInfo.Id);

			Program.Wait(52f);
			Assert.True(witness.finished.Exists(f => f.isStageCleared));
		}

		[Fact]
		public void TouchOnThePump_PushesTheWater_AndTheRingRises()
		{
			Boot();
			Transform stage = Game.MakeStage(2);
			Game.AddToken(stage, "Ring", new Vector3(0f, 0.5f, 0f), WaterToken.FluidAffected.Torrus, true);
			Start(2);
			Transform ring = PlayedToken(2, "Ring");
			Program.Wait(1f);
			float resting = ring.position.y;

			// The touch needs a position before the press; the screen centre is used.
			UICamera.currentTouch = new UICamera.MouseOrTouch() { pos = new Vector2(Screen.width / 2f, Screen.height / 2f) };
			GameSystem.Dispatch(new UIEEventDispatcher.Pressed() { Enabled = true }, "UI_Panel/ScreenInput", null);
			Program.Wait(1f);
			Assert.True(Model.pumpButton.isPressing);
			GameSystem.Dispatch(new UIEEventDispatcher.Pressed() { Enabled = false }, "UI_Panel/ScreenInput", null);

			Assert.False(Model.pumpButton.isPressing);
			// Released after a second of pumping: the ring must have risen more than 0.3 above its
			// rest.
			Assert.True(ring.position.y > resting + 0.3f, "the ring rose from " + resting + " to " + ring.position.y);
		}

		[Fact]
		public void TimeOver_FailsTheStage()
		{
			Boot();
			Game.MakeStage(2);
			Start(2);
			float remain = Model.stageInfo.RemainTime;

			Program.Wait(1f);
			Assert.True(Model.stageInfo.RemainTime < remain);

			// Half a second left, so the one-second wait runs the clock out; Single requires
			// exactly one finish.
			Model.stageInfo.RemainTime = 0.5f;
			Program.Wait(1f);

			Assert.Single(witness.finished);
			Assert.False(witness.finished[0].isStageCleared);
		}

		[Fact]
		public void RingStayingOnItsPole_ClearsTheStage_AndRecordsIt()
		{
			Boot();
			Game.MakeClearableStage(2);

			Start(2);
			Program.Wait(4f);

			Assert.True(Model.stageInfo.StageClear);
			Assert.True(witness.finished.Exists(f => f.isStageCleared));
			Assert.True(Model.gameInfo.clearRecords.ContainsKey(2));

			// The next stage starts afresh: its clock runs and it clears too.
			Game.MakeClearableStage(3);
			Start(3);
			// Stage 3's clock is already running after Start, so the previous clear did not leave
			// it stopped.
			Assert.True(Model.stageInfo.RemainTime < Model.stageInfo.MaxTime);
			Program.Wait(4f);
			Assert.True(Model.gameInfo.clearRecords.ContainsKey(3));
		}

		[Fact]
		public void ACollectionTokenFallingIntoAHole_IsStored_AndCompletesTheCollectionAchievement()
		{
			Boot();
			// Holding collection 1 makes the collection 2 token a second kind.
			Model.gameInfo.AddOrUpdate(1, new GameInfo.CollectionInfo(1));
			Transform stage = Game.MakeStage(2);
			WaterToken token = Game.AddToken(stage, "Collection", new Vector3(0f, 0.5f, 0f), WaterToken.FluidAffected.Torrus, true);
			token.effectType = WaterToken.EffectType.Collection;
			token.collectionID = 2;
			GameObject hole = new GameObject("Hole");
			hole.transform.SetParent(stage, false);
			// The hole is a trigger under the stage, so the token placed above falls into it.
			hole.AddComponent<BoxCollider>().isTrigger = true;
			hole.AddComponent<WaterTankHole>();

			Start(2);
			Program.Wait(2f);

			string save = System.IO.File.ReadAllText(System.IO.Path.Combine(Game.DataFolder, "WaterTossStorage.xml"));
			Assert.Contains("<Collection Id=\"2\" Count=\"1\" />", save);
			// Two kinds of collections held.
			Assert.Contains("<Achievement Id=\"4\" />", save);
		}

		[Fact]
		public void Pause_FreezesTheTank_AndContinueResumesIt()
		{
			Boot();
			Transform stage = Game.MakeStage(2);
			Game.AddToken(stage, "Ring", new Vector3(0f, 4f, 0f), WaterToken.FluidAffected.Torrus, true);
			// Gravity points down, so the ring falls as soon as the tank runs again.
			Input.acceleration = new Vector3(0f, -1f, 0f);
			Start(2);
			Transform ring = PlayedToken(2, "Ring");

			Click("UI_Panel/Pause_Button");
			// Read after the pause click; both must stay the same over the next second.
			float remain = Model.stageInfo.RemainTime;
			float height = ring.position.y;
			Program.Wait(1f);
			Assert.Equal(remain, Model.stageInfo.RemainTime);
			Assert.Equal(height, ring.position.y);

			Click("UI_Panel/Continue_Button");
			Program.Wait(2f);
			Assert.True(Model.stageInfo.RemainTime < remain);
			Assert.True(ring.position.y < height);
		}

		[Fact]
		public void PauseWindow_Retry_ReopensTheStage_AndBackToMap_LeavesThePlay()
		{
			Boot();
			Game.MakeStage(2);
			Start(2);

			Click("UI_Panel/Pause_Button");
			Program.Wait(1f);
			Click("UI_Panel/Retry_Button");
			Program.Wait(2f);
			Assert.True(UIELayerManager.GetVisible("SelectStageUI"));
			Assert.Null(GameObjectEx.Find(false, "3DRoot", "StageRoot", "Stage002(Clone)"));

			Click("SelectStageUI_Panel/Start_Button");
			Program.Wait(4f);
			Assert.NotNull(GameObjectEx.Find(false, "3DRoot", "StageRoot", "Stage002(Clone)"));

			Click("UI_Panel/Pause_Button");
			Program.Wait(1f);
			Click("UI_Panel/BackToMap_Button");
			Program.Wait(2f);
			Assert.True(UIELayerManager.GetVisible("Map"));
			Assert.False(UIELayerManager.GetVisible("UI"));
		}

		[Fact]
		public void BlueStaff_MovesTheBlueWalls_AndSpendsTheItem()
		{
			Boot();
			Transform stage = Game.MakeStage(2);
			WaterToken wall = Game.AddToken(stage, "BlueWall", new Vector3(-1f, 2f, 0f), WaterToken.FluidAffected.None, false);
			wall.color = WaterToken.ColorType.Blue;
			// The blue wall is offset by 1 on x when the staff is used; the assert allows 0.9.
			wall.pumpOffset = new Vector3(1f, 0f, 0f);
			GameData.Item staff = Model.gameData.itemBomb;
			Model.gameInfo.UnlockItem(staff);
			// Two staffs held; one use leaves 1.
			Model.gameInfo.AddOrUpdate(staff.id, new GameInfo.ItemInfo(2));
			Start(2);
			Transform played = PlayedToken(2, "BlueWall");
			float before = played.localPosition.x;

			GameSystem.Dispatch(new UIEEventDispatcher.Pressed() { Enabled = true }, "UI_Panel/Item_BlueStaff_Button", null);
			Program.Wait(1.5f);

			Assert.Equal(1, Model.gameInfo.GetItemCount(staff));
			Assert.True(played.localPosition.x > before + 0.9f);
		}

		[Fact]
		public void TimeBonus_StopsTheClock_OnceAStage()
		{
			Boot();
			Game.MakeStage(2);
			GameData.Item clock = Model.gameData.itemTime;
			Model.gameInfo.UnlockItem(clock);
			Model.gameInfo.AddOrUpdate(clock.id, new GameInfo.ItemInfo(2));
			Start(2);
			// Three seconds so the clock has been running before the bonus.
			Program.Wait(3f);

			Program.Execute("click UI_Panel/Item_TimeBonus_Button");
			// Read after the click: the clock must not move for two seconds.
			float remain = Model.stageInfo.RemainTime;
			Program.Wait(2f);
			Assert.Equal(remain, Model.stageInfo.RemainTime);
			Assert.Equal(1, Model.gameInfo.GetItemCount(clock));

			// Once its gauge has run out the clock goes on, and the bonus is not taken again.
			Program.Wait(15f);
			Assert.True(Model.stageInfo.RemainTime < remain);
			Program.Execute("click UI_Panel/Item_TimeBonus_Button");
			// A second click must not spend another clock.
			Assert.Equal(1, Model.gameInfo.GetItemCount(clock));
		}

		[Fact]
		public void TheFirstPointToken_ShowsThePumpHoleHint()
		{
			Boot();
			Transform stage = Game.MakeStage(2);
			WaterToken token = Game.AddToken(stage, "Point", new Vector3(0f, 4f, 0f), WaterToken.FluidAffected.Torrus, true);
			token.effectType = WaterToken.EffectType.Point;
			// Long enough that the token stays for the check.
			token.lifeTime = 60f;
			// The hint is scene art, as the stage is.
			GameObject hint = new GameObject("Tutorial_PumpHole");
			hint.transform.SetParent(GameObjectEx.Find(false, "UIRoot").transform, false);
			// Hidden at first, so an active hint after Start shows the stage turned it on.
			hint.SetActive(false);
			Start(2);

			Assert.True(hint.activeSelf);
		}

		[Fact]
		public void FirstStage_ShowsItsTutorialHint()
		{
			Boot();
			Game.MakeStage(1);
			Start(1);

			GameData.City city = Model.gameData.FindCity(1);
			GameObject marker = GameObjectEx.Find(false, "UIRoot", "UI_Panel", "Tutorial2_Marker");
			Assert.True(marker.activeSelf);
			Assert.Contains("Desc_Label: " + city.tutorialDesc, Program.Show("UIRoot/UI_Panel/Tutorial2_Marker"));
		}
	}
}
