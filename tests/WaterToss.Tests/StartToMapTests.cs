/*
 * Drives the start from the title through EULA consent to the map, and checks the UI machinery
 * around it: the popup queue and how a closed answer is routed, the idle message queue, fades,
 * Escape to exit, the debug FPS label and a main menu button. Every boot in a test uses the same
 * temporary save folder, so a later boot reads what an earlier one saved, such as the EULA accept
 * date. Mode reads ModeController's state, and BootAndWait polls it in half-second steps. Tests
 * register a Witness that records closed popups' routing names, probes, fade reports and exit
 * popups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
	/// <summary>
	/// From the start to the map: title and loading, EULA consent, popups and the idle queue, fades,
	/// exit on Escape, the debug menu and the FPS label.
	/// </summary>
	public class StartToMapTests : IDisposable
	{
		// One save folder for every start of a test.
		readonly string dataDir = Directory.CreateTempSubdirectory("watertoss").FullName;

		public void Dispose()
		{
			Directory.Delete(dataDir, true);
		}

		static T Module<T>() where T : class
		{
			// Returns the registered instance of the type. On a start that skips the EULA it is
			// null for EULAController, as one test asserts.
			return GameSystem.typeRegister.Find<T>();
		}

		static ModeController.State Mode()
		{
			return (ModeController.State)Module<ModeController>().CurrentState;
		}

		/// <summary>Boots on the test's save folder and runs until the map is reached or the time is up.</summary>
		void BootAndWait(float seconds)
		{
			Game.Boot(dataDir);
			// Polls every 0.5 s of game time and stops at the map or at the limit. With 3 s that
			// is at most six waits.
			for (float t = 0; t < seconds && Mode() != ModeController.State.Map; t += 0.5f)
				Program.Wait(0.5f);
		}

		static void AcceptEula()
		{
			// Both agree buttons are needed: after the privacy one alone, the title stays and no
			// date is set.
			Program.Execute("click EULA_Panel/PrivacyPolicyAgree_Button");
			Program.Execute("click EULA_Panel/TermsPolicyAgree_Button");
			Program.Wait(1f);
		}

		/// <summary>A first start that accepts the EULA, then a second start that reaches the map.</summary>
		void StartOnMap()
		{
			// The first boot stops at the title, where the EULA is waiting.
			BootAndWait(3f);
			AcceptEula();
			// The reboot on the same folder, now holding an accept date, has 15 s to reach the
			// map.
			BootAndWait(15f);
			Assert.Equal(ModeController.State.Map, Mode());
			// The log-in answers from the server's thread, whatever the game time; its own popups
			// (welcome, daily reward) are closed.
			Game.WaitFor(() => Model.userInfo.LoginState == UserInfo.Login.Success);
			// Four rounds, half a second apart, close any popup along with its queue.
			for (int i = 0; i < 4; i++)
			{
				Program.Wait(0.5f);
				GameSystem.Dispatch(new PopupController.ClosePopupFromOutside { ClearQueue = true });
			}
			Program.Wait(1f);
		}

		[Fact]
		public void FirstStart_ShowsTheEula_BothAgreeButtons_GoOnToTheMap_AndTheDateIsSaved()
		{
			BootAndWait(3f);
			Assert.Equal(ModeController.State.Title, Mode());
			Assert.True(UIELayerManager.GetVisible("EULA"));
			// The loading label on the title panel shows a percentage.
			Assert.EndsWith("%", GameObjectEx.Find(false, "UIRoot", "GameStartUI_Panel", "Percent_Label").GetComponent<UILabel>().text);

			Program.Execute("click EULA_Panel/PrivacyPolicyAgree_Button");
			Program.Wait(1f);
			Assert.Equal(ModeController.State.Title, Mode());
			Assert.Equal(DateTime.MinValue, Model.userInfo.EulaAcceptTime);

			Program.Execute("click EULA_Panel/TermsPolicyAgree_Button");
			for (float t = 0; t < 15f && Mode() != ModeController.State.Map; t += 0.5f)
				Program.Wait(0.5f);

			Assert.Equal(ModeController.State.Map, Mode());
			Assert.NotEqual(DateTime.MinValue, Model.userInfo.EulaAcceptTime);
			Assert.False(UIELayerManager.GetVisible("EULA"));
			Assert.True(UIELayerManager.GetVisible("Map"));
			// Reaching the map leaves a DLC list file under the save folder.
			Assert.True(File.Exists(Path.Combine(dataDir, "DLC", "Common", "List.txt")));
		}

		[Fact]
		public void SecondStart_SkipsTheEula_AndAResetAsksAgain()
		{
			StartOnMap();
			// With an accept date saved, no EULAController is registered.
			Assert.Null(Module<EULAController>());

			// A reset player has no accept date: the EULA is asked again.
			Model.userInfo.EulaAcceptTime = DateTime.MinValue;
			// A forced save writes the cleared date, so the reboot reads it.
			GameSystem.Dispatch(new StorageController.RequestSave { force = true });
			Program.Wait(0.5f);
			BootAndWait(3f);
			Assert.Equal(ModeController.State.Title, Mode());
			Assert.True(UIELayerManager.GetVisible("EULA"));
		}

		[Fact]
		public void EscapeOnTheMap_OpensTheExitPopup_AndItsYesQuits()
		{
			// No daily gift to offer (another test may have stocked the server): Escape then means exit.
			GameServer.ShopItems.Clear();
			StartOnMap();
			// Only the map is open: the panels the idle queue shows meanwhile (intro notice) are closed.
			foreach (UIELayer layer in UIELayerManager.Instance.LayerList.ToArray())
				if (layer.gameObject.activeSelf && layer.Name != "Map" && layer.Name != "DebugUI" && layer.Name != "SystemMessage" && layer.Name != "Transition")
					UIELayerManager.SetVisible(layer.Name, false);
			Program.Wait(1f);
			var witness = new Witness();
			GameSystem.RegisterObject(witness);
			try
			{
				Program.Execute("key Escape");
				Program.Wait(1f);
				// Escape opens exactly one exit popup. Quitting waits for the Yes button.
				Assert.Single(witness.exits);
				Assert.True(UIELayerManager.GetVisible("Popup"));
				Assert.False(Engine.QuitRequested);

				Program.Execute("click Popup_Panel/Yes_Button");
				Program.Wait(1f);
				Assert.True(Engine.QuitRequested);
			}
			finally
			{
				GameSystem.UnregisterObject(witness);
			}
		}

		[Fact]
		public void PopupsWaitInTheQueue_OneAtATime_AndTheClosedAnswerGoesBackUnderTheSendersName()
		{
			StartOnMap();
			var witness = new Witness();
			GameSystem.RegisterObject(witness);
			try
			{
				// Two popups are queued under the routing names First and Second. Only one is
				// shown at a time.
				GameSystem.Dispatch(new PopupController.NetworkFailed(), "First", null);
				GameSystem.Dispatch(new PopupController.NotLoggedIn(), "Second", null);
				Program.Wait(1f);
				var popups = Module<PopupController>();
				Assert.True(popups.IsPopupOpen());

				Program.Execute("click Popup_Panel/Ok_Button");
				Program.Wait(1f);
				// Ok closes the first, and its answer carries "First". The second then opens.
				Assert.Equal(new object[] { "First" }, witness.closed.ToArray());
				Assert.True(popups.IsPopupOpen());

				// Escape does not close this popup: the closed list gains nothing until Ok is
				// clicked.
				Program.Execute("key Escape");
				Program.Wait(0.5f);
				Assert.True(popups.IsPopupOpen());
				Program.Execute("click Popup_Panel/Ok_Button");
				Program.Wait(1f);
				Assert.Equal(new object[] { "First", "Second" }, witness.closed.ToArray());

				// Closed from outside with another waiting: the next opens once the first has closed.
				GameSystem.Dispatch(new PopupController.NetworkFailed(), "Third", null);
				GameSystem.Dispatch(new PopupController.NotLoggedIn(), "Fourth", null);
				Program.Wait(1f);
				// Closing from outside without ClearQueue closes Third only, so Fourth opens next.
				GameSystem.Dispatch(new PopupController.ClosePopupFromOutside());
				Program.Wait(1f);
				Assert.Equal(new object[] { "First", "Second", "Third" }, witness.closed.ToArray());
				Assert.True(popups.IsPopupOpen());
			}
			finally
			{
				GameSystem.UnregisterObject(witness);
			}
		}

		[Fact]
		public void IdleMessagesAndTheIntroNotice_WaitForTheMap_AndTheWaitingIndicatorSwallowsEscape()
		{
			BootAndWait(3f);
			var witness = new Witness();
			GameSystem.RegisterObject(witness);
			try
			{
				// Queued while the title is showing, the probe is not delivered yet.
				IdleMessageController.Enqueue(new Probe(), "Probe", null);
				Program.Wait(1f);
				Assert.Empty(witness.probes);

				AcceptEula();
				for (float t = 0; t < 15f && !UIELayerManager.GetVisible("IntroduceUI"); t += 0.5f)
					Program.Wait(0.5f);
				Assert.Equal(ModeController.State.Map, Mode());
				Program.Execute("click IntroduceUI_Panel/Ok_Button");
				Program.Wait(1f);
				Assert.False(UIELayerManager.GetVisible("IntroduceUI"));
				// The probe arrives once the map is up and the intro notice is closed.
				Assert.Single(witness.probes);

				var system = Module<SystemMessageController>();
				// While the blocking indicator shows, Escape brings no exit popup.
				GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator { IsBlocking = true });
				Assert.True(system.IsIndicating());
				Program.Execute("key Escape");
				Program.Wait(1f);
				Assert.Empty(witness.exits);
			}
			finally
			{
				GameSystem.UnregisterObject(witness);
			}
		}

		[Fact]
		public void AFade_GoesToBlackAndBack_AndReportsBothHalves()
		{
			BootAndWait(1f);
			var witness = new Witness();
			GameSystem.RegisterObject(witness);
			try
			{
				GameSystem.Dispatch(new TransitionController.FadeInOutRequest { FadeTime = 1f });
				// Of a 1 s fade, only the fade-out has reported after 0.7 s. By 1.4 s both halves
				// have, and the fade sprite is off.
				Program.Wait(0.7f);
				Assert.Equal(new[] { "FadeOutDone" }, witness.fades.ToArray());
				Program.Wait(0.7f);
				Assert.Equal(new[] { "FadeOutDone", "FadeInDone" }, witness.fades.ToArray());
				Assert.False(GameObjectEx.Find(false, "Transition_Panel", "Fade_Sprite").activeSelf);
			}
			finally
			{
				GameSystem.UnregisterObject(witness);
			}
		}

		[Fact]
		public void TheFpsLabel_ShowsTheFrameRate_AndAMainMenuButtonGivesFiveHearts()
		{
			BootAndWait(2f);
			Assert.StartsWith("FPS_Label: 30.0", Program.Show("DebugUI_Panel/FPS_Label")[0]);

			int hearts = Model.gameInfo.heartAmount;
			UIELayerManager.SetVisible("MainMenu", true);
			Program.Wait(0.1f);
			// The B07 button adds five hearts at once, without any wait.
			Program.Execute("click MainMenu_Panel/B07_Button");
			Assert.Equal(hearts + 5, Model.gameInfo.heartAmount);
		}

		/// <summary>
		/// An empty message type used only to watch the idle queue.
		/// </summary>
		public class Probe : MessageBase {}

		class Witness
		{
			public List<object> closed = new List<object>();
			public List<Probe> probes = new List<Probe>();
			public List<string> fades = new List<string>();
			public List<PopupController.ExitGamePopup> exits = new List<PopupController.ExitGamePopup>();
			/// <summary>
			/// Records the routing name the closed answer came back under.
			/// </summary>
			[Handler] public void OnClosed(PopupController.ClosedPopupMessage m) { closed.Add(m.First); }
			[Handler] public void OnProbe(Probe m) { probes.Add(m); }
			[Handler] public void OnFadeOut(TransitionController.FadeOutDone m) { fades.Add("FadeOutDone"); }
			[Handler] public void OnFadeIn(TransitionController.FadeInDone m) { fades.Add("FadeInDone"); }
			[Handler] public void OnExit(PopupController.ExitGamePopup m) { exits.Add(m); }
		}
	}
}
