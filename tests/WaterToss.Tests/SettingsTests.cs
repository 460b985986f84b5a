using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
	/// <summary>
	/// The settings screen (options saved, links, the coupon button) and the account drop.
	/// </summary>
	public class SettingsTests : IDisposable
	{
		class Witness
		{
			public List<MessageBase> seen = new List<MessageBase>();
			[Handler] public void OnPopup(PopupController.OpenedPopupMessage m) { seen.Add(m); }
			[Handler] public void OnCoupon(Cloud.UseCoupon.Response m) { seen.Add(m); }
			[Handler] public void OnWrong(AccountDropUIController.WrongInputtedPopup m) { seen.Add(m); }
			[Handler] public void OnDropped(AccountDropUIController.AccountDroppedPopup m) { seen.Add(m); }
		}

		/// <summary>
		/// A fresh folder per test instance keeps saves from leaking between tests; Dispose deletes
		/// it with its contents.
		/// </summary>
		readonly string dataDir = Path.Combine(Path.GetTempPath(), "SettingsTests_" + Guid.NewGuid().ToString("N"));
		Witness witness;

		public void Dispose()
		{
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			if (Directory.Exists(dataDir))
				Directory.Delete(dataDir, true);
		}

		/// <summary>
		/// Unregisters the previous witness before booting again, so a restart leaves exactly one
		/// witness and starts with an empty message list.
		/// </summary>
		void Boot()
		{
			if (witness != null)
				GameSystem.UnregisterObject(witness);
			Game.BootOnMap(dataDir);
			witness = new Witness();
			GameSystem.RegisterObject(witness);
		}

		bool PopupOf<T>()
		{
			// Matches a popup by the type of the sender of the message it shows, not by the popup
			// itself.
			return witness.seen.Exists(m => m is PopupController.OpenedPopupMessage && ((PopupController.OpenedPopupMessage)m).Message.Sender is T);
		}

		[Fact]
		public void SoundOptions_SwitchedOffInSettings_StayOffAfterARestart()
		{
			Boot();
			UIELayerManager.SetVisible("SettingUI", true);
			Program.Wait(1f);
			Assert.True(Program.Find("SettingUI_Panel/BGM_Checkbox").GetComponent<UIToggle>().value);

			// The effect checkbox is left alone, so after the restart effect must still be on
			// while bgm and push stay off.
			Program.Find("SettingUI_Panel/BGM_Checkbox").GetComponent<UIToggle>().value = false;
			Program.Find("SettingUI_Panel/PushMessage_Checkbox").GetComponent<UIToggle>().value = false;
			Program.Execute("click SettingUI_Panel/Exit_Button");
			Program.Wait(2f);
			Assert.False(Model.optionInfo.bgm);

			// A second boot on the same data folder stands for a restart: the options must come
			// back from what Exit saved.
			Boot();
			Assert.False(Model.optionInfo.bgm);
			Assert.True(Model.optionInfo.effect);
			Assert.False(Model.optionInfo.pushMessage);
		}

		[Fact]
		public void Links_OpenTheirPages_AndTheCouponButton_OnlySaysTheCouponIsInvalid()
		{
			Boot();
			UIELayerManager.SetVisible("SettingUI", true);
			Program.Wait(1f);

			string log = Game.Output(() => Program.Execute("click SettingUI_Panel/FanSite_Button"));
			Assert.Contains("Application.OpenURL: http://credits.example/ringtoss/#ringtossFansite", log);

			Program.Execute("click SettingUI_Panel/RegisterCoupon_Button");
			Game.WaitFor(() => PopupOf<SettingUIController.InvalidCoupon>());
			// The coupon button must stop at its own popup; no UseCoupon response may reach the
			// witness.
			Assert.DoesNotContain(witness.seen, m => m is Cloud.UseCoupon.Response);
		}

		[Fact]
		public void AccountDrop_NeedsTheWord_ThenDropsTheAccount_RemovesTheSave_AndQuits()
		{
			Boot();
			Game.WaitFor(() => Model.userInfo.LoginState == UserInfo.Login.Success);
			string id = Model.userInfo.UserId;
			Assert.NotNull(GameServer.FindUser(id));
			// Saved explicitly so the file exists beforehand, and its removal by the drop can be
			// seen.
			Model.storage.Save();
			Assert.True(File.Exists(Model.storage.FullPath));

			UIELayerManager.SetVisible("SettingUI", true);
			Program.Wait(1f);
			Program.Execute("click SettingUI_Panel/ResetData_Button");
			Game.WaitFor(() => PopupOf<SettingUIController.AskDropOutAccountPopup>());
			Program.Wait(1f);
			Program.Execute("click Popup_Panel/Yes_Button");
			Game.WaitFor(() => UIELayerManager.GetVisible("AccountDropUI"));
			Program.Wait(1f);

			UIInput input = Program.Find("AccountDropUI_Panel/Text_Input").GetComponent<UIInput>();
			input.value = "no";
			Program.Execute("click AccountDropUI_Panel/Drop_Button");
			// A wrong word only brings its popup, with no wait, and the account stays on the
			// server.
			Assert.Contains(witness.seen, m => m is AccountDropUIController.WrongInputtedPopup);
			Assert.NotNull(GameServer.FindUser(id));

			// The word is read from the game's strings table, so the test follows whatever text
			// the game asks for.
			input.value = Model.strings.Format(1710636u);
			Program.Execute("click AccountDropUI_Panel/Drop_Button");
			Game.WaitFor(() => witness.seen.Exists(m => m is AccountDropUIController.AccountDroppedPopup));
			Assert.Null(GameServer.FindUser(id));
			Assert.False(File.Exists(Model.storage.FullPath));

			// The popups close in turn; closing the drop's quits the game.
			Game.WaitFor(() =>
			{
				// Sent on every poll, so each popup of the chain gets accepted in turn until the
				// quit is requested.
				GameSystem.Dispatch(new PopupController.ClosePopupFromOutside { Accepted = true });
				return Engine.QuitRequested;
			});
		}
	}
}
