using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
	/// <summary>
	/// After a stage: the clear banner and result screen, the pinball result, the failed screen, the
	/// store-review reward and the friend introduction call. Stages are small templates placed by
	/// the test (StageNNN under 3DRoot/StageRoot), played by the game's own rules.
	/// </summary>
	public class AfterStageTests : IDisposable
	{
		/// <summary>
		/// Records each message of these kinds in the order it was handled, so a test can check
		/// what was dispatched. VeryEarly lets it record a message before the game's own handlers
		/// react to it.
		/// </summary>
		class Witness
		{
			public List<MessageBase> seen = new List<MessageBase>();
			[Handler(HandlerPriority.VeryEarly)] public void OnLogin(LoginController.LoginFinished m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnFinished(WaterTossController.StageFinished m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnSelect(SelectStageUIController.SelectStage m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnIntroduce(Cloud.IntroduceFriends.Response m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnAsk(ReviewEventController.AskReviewEventPopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnReward(ReviewEventController.SuccessEventPopup m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnDuplicated(ReviewEventController.DuplicatedRewardPopup m) { seen.Add(m); }

			public T Last<T>() where T : MessageBase
			{
				// FindLast gives null when no message of type T was seen, so Last returns null
				// rather than throwing.
				return (T)seen.FindLast(m => m is T);
			}
		}

		/// <summary>
		/// Static so that Boot can unregister the witness of an earlier boot. Dispose runs after
		/// each test and unregisters it, so later dispatches never reach a stale list.
		/// </summary>
		static Witness witness;

		public void Dispose()
		{
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			witness = null;
		}

		static void Boot()
		{
			// Unregister before rebooting; otherwise the old witness would keep recording beside
			// the new one.
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			Game.Boot();
			witness = new Witness();
			GameSystem.RegisterObject(witness);
		}

		/// <summary>Boots as a new device and logs it in (on the map, where popups open, with the
		/// log-in's own popups closed); the player's id.</summary>
		static string BootOnline(bool onMap = false)
		{
			if (onMap)
			{
				if (witness != null)
					GameSystem.UnregisterObject(witness);
				Game.BootOnMap(System.IO.Directory.CreateTempSubdirectory("watertoss").FullName);
				witness = new Witness();
				GameSystem.RegisterObject(witness);
			}
			else
				Boot();
			// A fresh id per boot makes the log-in create a new player, so nothing carries over
			// from another test.
			GameSystem.config["DeviceId"] = "device-" + Guid.NewGuid().ToString("N");
			GameSystem.Dispatch(new LoginController.RequestLogin());
			Game.WaitFor(() => witness.Last<LoginController.LoginFinished>() != null);
			Assert.True(witness.Last<LoginController.LoginFinished>().Succeeded);
			// Up to four rounds, half a second apart, close the popups the log-in opens, including
			// ones queued to open later. ClearQueue drops those still waiting.
			for (int i = 0; onMap && i < 4; i++)
			{
				Program.Wait(0.5f);
				GameSystem.Dispatch(new PopupController.ClosePopupFromOutside { ClearQueue = true });
			}
			return Model.userInfo.UserId;
		}

		static void Click(string button)
		{
			// The short wait lets the click's handlers run before the test reads the result.
			GameSystem.Dispatch(new UIEEventDispatcher.Clicked(), button, null);
			Program.Wait(0.1f);
		}

		static string Label(params string[] path)
		{
			return GameObjectEx.Find(false, path).GetComponent<UILabel>().text;
		}

		static string Commas(int value)
		{
			// Thousands separators of the current culture, e.g. 12345 gives "12,345" under en-US.
			return string.Format("{0:n0}", value);
		}

		static ModeController.State Mode()
		{
			return (ModeController.State)GameSystem.FindModule<ModeController>().CurrentState;
		}

		static void Play(int stage)
		{
			// An empty item list starts the stage with no items in use. The wait lets the stage
			// finish starting.
			GameSystem.Dispatch(new SelectStageUIController.StartStage() { m_Stage = stage, m_CheckedItems = new List<GameItemType>() });
			Program.Wait(0.5f);
		}

		static int ActiveStars()
		{
			int count = 0;
			foreach (string star in new[] { "Star1", "Star2", "Star3" })
				if (GameObjectEx.Find(false, "UIRoot", "StageClear_Panel", star).activeSelf)
					count++;
			return count;
		}

		[Fact]
		public void ClearedStage_ShowsTheBanner_ThenTheResultOfThisPlay_AndSendsTheRecord()
		{
			string me = BootOnline();
			int mileage = Model.gameInfo.mileage;
			Game.MakeClearableStage(2);

			Play(2);
			// Waiting for the banner first checks that it shows before the result screen.
			Game.WaitFor(() => UIELayerManager.GetVisible("InGameClearUI"));
			Game.WaitFor(() => UIELayerManager.GetVisible("StageClearUI"));
			Program.Wait(1f);

			StageRecord record = Model.gameInfo.clearRecords[2];
			// Score is in seconds, e.g. 125.7 gives "02m 05s".
			int min = (int)(record.Score / 60);
			Assert.Equal(string.Format("{0:00}m {1:00}s", min, (int)(record.Score - min * 60)), Label("UIRoot", "StageClear_Panel", "Record_Label"));
			Assert.Equal(record.Star, ActiveStars());
			Assert.Equal("+" + Commas(Model.gameInfo.mileage - mileage), Label("UIRoot", "StageClear_Panel", "Mileage_Label"));
			Assert.Equal(Commas(Model.gameInfo.mileage), Label("UIRoot", "StageClear_Panel", "Mileage_Accumulated_Label"));
			// Without a Facebook session the record goes up with the next log-in's sync.
			GameSystem.Dispatch(new LoginController.RequestLogin());
			Game.WaitFor(() => GameServer.FindStageClears(me).Exists(c => (int)c["Stage"] == 2));
			Assert.Equal(record.Star, GameServer.FindStageClears(me).Find(c => (int)c["Stage"] == 2)["Star"]);

			// Cleared so the SelectStage found below comes from the retry click and not from
			// starting the stage.
			witness.seen.Clear();
			Click("StageClear_Panel/Retry_Button");
			Game.WaitFor(() => witness.Last<SelectStageUIController.SelectStage>() != null);
			Assert.Equal(2, witness.Last<SelectStageUIController.SelectStage>().m_Stage);
		}

		[Fact]
		public void ClearResult_NextStage_GoesBackToTheMap()
		{
			Boot();
			Game.MakeClearableStage(2);
			Play(2);
			Game.WaitFor(() => UIELayerManager.GetVisible("StageClearUI"));

			Click("StageClear_Panel/NextStage_Button");
			Game.WaitFor(() => Mode() == ModeController.State.Map);
			Assert.Null(witness.Last<SelectStageUIController.SelectStage>());
		}

		[Fact]
		public void PinballStage_ShowsThePinballResult_WithTheMileageTotal()
		{
			Boot();
			Game.MakeStage(6);
			Play(6);
			Assert.Equal(WaterTank.SimulationType.Pinball, Model.stageInfo.Type);

			// Running the time out to zero ends the pinball stage at once.
			Model.stageInfo.RemainTime = 0f;
			Game.WaitFor(() => UIELayerManager.GetVisible("PinballClearUI"));
			Program.Wait(0.5f);

			Assert.Equal(Commas(Model.stageInfo.PreviousHarvestedPoint), Label("UIRoot", "PinballClearUI_Panel", "MyGold_Label"));
			Assert.Equal("+" + Model.stageInfo.ConvertPointToMileage(Model.stageInfo.PreviousHarvestedPoint), Label("UIRoot", "PinballClearUI_Panel", "GainedMileage_Label"));
			Assert.Equal(Commas(Model.gameInfo.mileage), Label("UIRoot", "PinballClearUI_Panel", "TotalMileage_Label"));

			Click("PinballClearUI_Panel/NextStage_Button");
			Game.WaitFor(() => Mode() == ModeController.State.Map);
		}

		[Fact]
		public void StageOutOfTime_ShowsTheFailedScreen_AndRetryPlaysItAgainWithMoreTime()
		{
			Boot();
			Game.MakeStage(2);
			Play(2);

			// Half a second left, so the stage runs out almost at once; the label is checked
			// against the time actually used.
			Model.stageInfo.RemainTime = 0.5f;
			Game.WaitFor(() => UIELayerManager.GetVisible("StageFailedUI"));
			int min = (int)(Model.stageInfo.TimeUsed / 60);
			Assert.Equal(string.Format("{0:00}m {1:00}s", min, (int)(Model.stageInfo.TimeUsed - min * 60)), Label("UIRoot", "StageFailed_Panel", "LimitedTime_Label"));
			Assert.False(witness.Last<WaterTossController.StageFinished>().isStageCleared);

			Click("StageFailed_Panel/Retry_Button");
			Game.WaitFor(() => witness.Last<SelectStageUIController.SelectStage>() != null);
			Assert.Equal(2, witness.Last<SelectStageUIController.SelectStage>().m_Stage);
			Assert.True(witness.Last<SelectStageUIController.SelectStage>().m_bPlus5SecondIsOn);
		}

		[Fact]
		public void FailedScreen_GoToMap_GoesBackToTheMap()
		{
			Boot();
			Game.MakeStage(2);
			Play(2);
			Model.stageInfo.RemainTime = 0.5f;
			Game.WaitFor(() => UIELayerManager.GetVisible("StageFailedUI"));

			Click("StageFailed_Panel/GoToMap_Button");
			Game.WaitFor(() => Mode() == ModeController.State.Map);
		}

		[Fact]
		public void ReviewEvent_Accepted_GivesTheRewardOnce()
		{
			// The server's event list outlives a single test, so the Review event is added only if
			// it is missing.
			if (!GameServer.Events.Exists(e => (string)e["Id"] == "Review"))
				GameServer.Events.Add(new Dictionary<string, object> { { "Id", "Review" }, { "RewardGem", 50 } });
			string me = BootOnline(true);
			int cash = Model.gameInfo.cash;

			GameSystem.Dispatch(new ReviewEventController.RequestReviewEvent());
			// Checked right after Dispatch, so the ask popup must be requested within that call.
			Assert.NotNull(witness.Last<ReviewEventController.AskReviewEventPopup>());
			// Gives the popup time to open before its Yes button is clicked.
			Program.Wait(1f);
			Program.Execute("click Popup_Panel/AskReviewEvent_Window/Yes_Button");
			Game.WaitFor(() => witness.Last<ReviewEventController.SuccessEventPopup>() != null);

			Assert.Equal(50, witness.Last<ReviewEventController.SuccessEventPopup>().reward);
			Assert.Equal(cash + 50, Model.gameInfo.cash);
			Assert.Equal(cash + 50, (int)GameServer.FindUser(me)["Cash"]);
			Assert.Contains("Review", (List<object>)GameServer.FindUser(me)["Events"]);

			// Asked once only.
			witness.seen.Clear();
			GameSystem.Dispatch(new ReviewEventController.RequestReviewEvent());
			Assert.Null(witness.Last<ReviewEventController.AskReviewEventPopup>());
		}

		[Fact]
		public void ClearingTheReviewStage_AsksForAReview_BackOnTheMap()
		{
			BootOnline();
			Game.MakeClearableStage(GameData.ReviewPopupStage);
			Play(GameData.ReviewPopupStage);
			Game.WaitFor(() => UIELayerManager.GetVisible("StageClearUI"));

			Click("StageClear_Panel/NextStage_Button");
			// The clear's achievement notices come first, each closed in turn.
			Game.WaitFor(() =>
			{
				GameSystem.Dispatch(new PopupController.ClosePopupFromOutside());
				return witness.Last<ReviewEventController.AskReviewEventPopup>() != null;
			});
		}

		[Fact]
		public void ReviewEvent_AlreadyRewardedOnTheServer_ShowsTheDuplicatePopup()
		{
			string me = BootOnline();
			// Answers the ask popup directly as accepted, without opening it. The first answer
			// earns the reward on the server, so the second one meets it there already.
			GameSystem.Dispatch(new PopupController.ClosedPopupMessage { Accepted = true }, "ReviewEventController/AskReviewEventPopup");
			Game.WaitFor(() => witness.Last<ReviewEventController.SuccessEventPopup>() != null);
			int cash = Model.gameInfo.cash;

			GameSystem.Dispatch(new PopupController.ClosedPopupMessage { Accepted = true }, "ReviewEventController/AskReviewEventPopup");
			Game.WaitFor(() => witness.Last<ReviewEventController.DuplicatedRewardPopup>() != null);
			Assert.Equal(cash, Model.gameInfo.cash);
		}

		[Fact]
		public void ClearingAFriendIntroductionStage_CallsIntroduceFriends()
		{
			BootOnline();
			Assert.True(Model.gameData.IsIntroducingFriendStage(4));
			Game.MakeClearableStage(4);

			Play(4);
			Game.WaitFor(() => witness.Last<Cloud.IntroduceFriends.Response>() != null);
			// false means the introduction call came back without an error.
			Assert.False(witness.Last<Cloud.IntroduceFriends.Response>().exception);
		}
	}
}
