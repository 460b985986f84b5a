using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
	/// <summary>
	/// The world map's jobs: the HUD and its buttons, stage markers and stars, the vehicle flying on
	/// after a clear, hearts, and the ticket-point gate.
	/// </summary>
	public class MapTests
	{
		/// <summary>Sees each message before the modules do, so a fault in a later handler hides nothing.</summary>
		class Witness
		{
			/// <summary>
			/// Filled in when the witness is registered; Boot returns it.
			/// </summary>
			[Injection] public MapController map = null;
			public List<MessageBase> seen = new List<MessageBase>();
			[Handler(HandlerPriority.VeryEarly)] public void OnArrived(MapVehicle.Arrived m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnQuery(ParseController.QueryStagePermit m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnOpen(NeedTicketUIController.OpenNeedTicketUI m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnSelect(SelectStageUIController.SelectStage m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnDisabled(MapUIController.DisabledStageClicked m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnPinball(SelectPinballUIController.SelectStage m) { seen.Add(m); }
			[Handler(HandlerPriority.VeryEarly)] public void OnNotLogged(MapUIController.NotLoggedWhenTicketPopup m) { seen.Add(m); }
			// The server's own answer is held back; the test feeds the one it needs.
			public bool feeding;
			/// <summary>
			/// Returning true stops the message before the modules see it; once feeding is set,
			/// messages go through.
			/// </summary>
			[Handler(HandlerPriority.VeryEarly)] public bool OnPermitted(ParseController.StagePermitted m) { seen.Add(m); return !feeding; }
		}

		static Witness witness;

		/// <summary>Boots with a fresh player (no saved file).</summary>
		static MapController Boot()
		{
			Game.Boot();
			witness = new Witness();
			GameSystem.RegisterObject(witness);
			return witness.map;
		}

		/// <summary>Gives the player clears up to a stage and shows the map again.</summary>
		static void ShowMap(int currentStage, params int[] clearedStages)
		{
			foreach (int stage in clearedStages)
				Model.gameInfo.AddOrUpdate(stage, new StageRecord { Stage = stage, Star = 2 });
			Model.gameInfo.currentStage = currentStage;

			// Hidden and shown again so the map is built anew from the model.
			UIELayerManager.SetVisible("Map", false);
			UIELayerManager.SetVisible("Map", true);
			Program.Wait(0.1f);
		}

		static void End()
		{
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			witness = null;
		}

		static string Label(string name)
		{
			// Program.Show lists lines as "name: text"; the text after that prefix is returned, or
			// null when no line matches.
			foreach (string line in Program.Show("UIRoot/Map_Panel"))
				if (line.StartsWith(name + ": "))
					return line.Substring(name.Length + 2);
			return null;
		}

		[Fact]
		public void Hud_ShowsHeartsMileageAndCash_AndEachButtonOpensItsScreen()
		{
			try
			{
				Boot();
				Model.gameInfo.cash = 1234;
				Model.gameInfo.mileage = 56;
				ShowMap(1);

				// Cash is shown with a thousands separator.
				Assert.Equal("1,234", Label("Gem_Label"));
				Assert.Equal("56", Label("Mileage_Label"));
				// Heart5_Enable is on with full hearts and goes off once one is spent (see
				// SpentHeart).
				Assert.True(Program.Find("UIRoot/Map_Panel/Heart5_Enable").activeSelf);

				Program.Execute("click Map_Panel/Shop_Button");
				Assert.True(UIELayerManager.GetVisible("ShopUI"));
				Program.Execute("click Map_Panel/Setting_Button");
				Assert.True(UIELayerManager.GetVisible("SettingUI"));
				Program.Execute("click Map_Panel/Collection_Button");
				Assert.True(UIELayerManager.GetVisible("CollectionUI"));
			}
			finally { End(); }
		}

		[Fact]
		public void ClearedStage_ChangesItsMarkerAndTheStarTotal_AndTheVehicleFliesToTheNextStage()
		{
			try
			{
				MapController map = Boot();
				ShowMap(2, 1);

				Assert.True(map.GetStage(1).stageSetup.isCleared);
				Assert.False(map.GetStage(2).stageSetup.isCleared);
				Assert.False(map.GetStage(3).stageSetup.isOpened);
				// One cleared stage at 2 stars.
				Assert.Equal(2, map.GetTotalGainedStarCount());
				Assert.Equal("2", Label("Star_Label"));

				// After log-in the cleared stage carries a star marker with its stars.
				GameSystem.Dispatch(new LoginController.LoginFinished { Succeeded = true });
				UIMapStarInfoObject[] markers = Program.Find("MapRoot/Stars").GetComponentsInChildren<UIMapStarInfoObject>(true);
				Assert.Single(markers);
				Assert.Equal(2, markers[0].Count);

				Assert.True(map.vehicle.isMove);
				// Eight seconds is allowed for the flight from stage 1 to stage 2.
				Program.Wait(8f);
				Assert.False(map.vehicle.isMove);
				MapVehicle.Arrived arrived = (MapVehicle.Arrived)witness.seen.Find(m => m is MapVehicle.Arrived);
				Assert.Equal(1, arrived.from);
				Assert.Equal(2, arrived.to);

				// An opened stage opens its selection window; a locked one tells why.
				Program.Execute("click MapRoot/Stage002");
				Assert.Contains(witness.seen, m => m is SelectStageUIController.SelectStage && ((SelectStageUIController.SelectStage)m).m_Stage == 2);
				Program.Execute("click MapRoot/Stage003");
				Assert.Contains(witness.seen, m => m is MapUIController.DisabledStageClicked);
			}
			finally { End(); }
		}

		[Fact]
		public void SpentHeart_ShowsTheRefillTimer_AndComesBackAfterTheChargeTime()
		{
			try
			{
				Boot();
				ShowMap(1);
				Assert.True(Model.gameInfo.SpendHeart());
				Program.Wait(0.1f);

				Assert.Equal(GameInfo.MaxHeart - 1, Model.gameInfo.heartAmount);
				Assert.False(Program.Find("UIRoot/Map_Panel/Heart5_Enable").activeSelf);
				// Only the leading minutes are checked, so a second or two of run time cannot
				// change the result.
				Assert.StartsWith("19:", Label("RemainTime_Label"));

				// Moves the charge start back by one full charge period, so the next update finds
				// one heart due.
				Model.gameInfo.heartChargeStartTime -= GameInfo.HeartChargeTime;
				Program.Wait(0.1f);
				Assert.Equal(GameInfo.MaxHeart, Model.gameInfo.heartAmount);
				Assert.True(Program.Find("UIRoot/Map_Panel/Heart5_Enable").activeSelf);
			}
			finally { End(); }
		}

		[Fact]
		public void TicketPoint_StopsTheVehicle_QueriesPermits_AndOpensTheGate_UntilPermitted()
		{
			try
			{
				MapController map = Boot();
				// FindIndex counts from zero and stages from one, hence the +1; a miss (-1)
				// becomes 0, which the assert rejects.
				int gate = Model.gameData.cityList.FindIndex(c => c.hasTicketPoint) + 1;
				Assert.True(gate > 0);
				var cleared = new List<int>();
				for (int i = 1; i <= gate; ++i)
					cleared.Add(i);
				Model.userInfo.IsOnline = true;
				// The stage after the gate is made current, so the vehicle flies to the ticket
				// point.
				ShowMap(gate + 1, cleared.ToArray());

				Program.Wait(8f);
				Assert.True(map.vehicle.destinationLocate.ticketPoint);
				Assert.False(map.IsStageOpened(gate + 1));
				Assert.Contains(witness.seen, m => m is ParseController.QueryStagePermit && ((ParseController.QueryStagePermit)m).startingStage == gate);

				// The server's own answer (no permit) comes first, from its thread, and is held back.
				Game.WaitFor(() => witness.seen.Exists(m => m is ParseController.StagePermitted));
				// The extra second lets the held-back answer finish before the test's own answer
				// is sent.
				Program.Wait(1f);

				// The answer ParseController gives for the QueryStagePermitted reply opens the gate
				// window; with the permit bought for this stage, Continue lets the player through.
				witness.feeding = true;
				GameSystem.Dispatch(new ParseController.StagePermitted
				{
					isServerContactSucceeded = true,
					stage = gate,
					nextPermitDateTime = DateTime.UtcNow,
					nextPermitTermCloseDateTime = DateTime.UtcNow,
					permittedUserIds = new List<object>(),
					permitPurchasedStage = gate,
				});
				Program.Wait(1f);	// the window slides in; it cannot be closed before that
				NeedTicketUIController.OpenNeedTicketUI open = (NeedTicketUIController.OpenNeedTicketUI)witness.seen.Find(m => m is NeedTicketUIController.OpenNeedTicketUI);
				Assert.NotNull(open);
				Assert.Equal(gate, open.m_currentStage);
				Assert.True(UIELayerManager.GetVisible("NeedTicketUI"));

				// Once permitted, the vehicle flies on and the next stage opens.
				Program.Execute("click NeedTicketUI_Panel/Continue_Button");
				Program.Wait(8f);
				Assert.True(map.IsStageOpened(gate + 1));
				Assert.Equal(gate + 1, map.vehicle.destinationLocate.stageIndex);
				Assert.Equal(gate, Model.gameInfo.permittedStage);
				Program.Execute(string.Format("click MapRoot/Stage{0:D3}", gate + 1));
				Assert.Contains(witness.seen, m => m is SelectStageUIController.SelectStage && ((SelectStageUIController.SelectStage)m).m_Stage == gate + 1);
			}
			finally { End(); }
		}

		[Fact]
		public void PinballStage_OpensThePinballWindow_AndPaysByTheStarsOfItsRegion()
		{
			try
			{
				MapController map = Boot();
				int pinball = Model.gameData.cityList.FindIndex(c => c.simulationType == WaterTank.SimulationType.Pinball) + 1;
				// The pinball stage needs at least one stage before it to clear.
				Assert.True(pinball > 1);
				var cleared = new List<int>();
				for (int i = 1; i < pinball; ++i)
					cleared.Add(i);
				Model.gameInfo.permittedStage = pinball;
				ShowMap(pinball, cleared.ToArray());
				Program.Wait(8f);

				Program.Execute(string.Format("click MapRoot/Stage{0:D3}", pinball));
				Assert.Contains(witness.seen, m => m is SelectPinballUIController.SelectStage && ((SelectPinballUIController.SelectStage)m).stageNo == pinball);

				int maxStars, gainedStars;
				float multiplier;
				map.GetPinballBonusMultiplier(pinball, out maxStars, out gainedStars, out multiplier);
				MapController.Region region = map.GetStage(pinball).region;
				Assert.Equal(region.maxStars, maxStars);
				Assert.Equal(region.stars, gainedStars);
				// Some stars of the region gained but not all, so the multiplier is a true
				// fraction: 3 of 6 gives 0.5.
				Assert.True(gainedStars > 0 && gainedStars < maxStars);
				Assert.Equal((float)gainedStars / maxStars, multiplier);
			}
			finally { End(); }
		}

		[Fact]
		public void TicketPoint_WhileOffline_AsksToLogIn_AndKeepsTheGateClosed()
		{
			try
			{
				MapController map = Boot();
				int gate = Model.gameData.cityList.FindIndex(c => c.hasTicketPoint) + 1;
				var cleared = new List<int>();
				for (int i = 1; i <= gate; ++i)
					cleared.Add(i);
				// While offline, the permit query must never be sent.
				Model.userInfo.IsOnline = false;
				ShowMap(gate + 1, cleared.ToArray());
				Program.Wait(8f);

				Assert.Contains(witness.seen, m => m is MapUIController.NotLoggedWhenTicketPopup);
				Assert.DoesNotContain(witness.seen, m => m is ParseController.QueryStagePermit);
				Assert.False(map.IsStageOpened(gate + 1));
			}
			finally { End(); }
		}

		[Fact]
		public void MajorCityStage_Selected_NanaWalksInAndWaits()
		{
			try
			{
				Boot();
				// Beijing, a major city with its costume.
				const int city = 4;
				Model.gameInfo.permittedStage = city;
				ShowMap(city, 1, 2, 3);
				Program.Wait(8f);

				// Output is captured so that an exception which is only logged, not thrown, still
				// fails the test.
				string log = Game.Output(() => { Program.Execute(string.Format("click MapRoot/Stage{0:D3}", city)); Program.Wait(8f); });
				Assert.DoesNotContain("Exception", log);
				Animation nana = Program.Find("NanaRoot/NanaLocation/PersistModel").GetComponent<Animation>();
				// The Start0 clip exists and Idle0 is playing: the walk-in has ended and Nana
				// waits.
				Assert.True(nana["Start0"] != null && nana["Idle0"].enabled);
				// Dressed in the city's costume.
				Assert.NotNull(Program.Find("NanaRoot/NanaLocation/Nana_Pilot(Clone)"));
			}
			finally { End(); }
		}
	}
}
