using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
	/// <summary>
	/// The shop's jobs: browsing and buying with mileage, the gacha draw, buying cash with real money,
	/// the daily log-in reward, the daily gift panel and the AdFresca page.
	/// </summary>
	public class ShopTests : IDisposable
	{
		class Witness
		{
			public List<MessageBase> seen = new List<MessageBase>();
			[Handler] public void OnLoad(AdFrescaController.RequestPageLoad m) { seen.Add(m); }
			[Handler] public void OnShow(AdFrescaController.RequestPageShow m) { seen.Add(m); }
			[Handler] public void OnReward(DailyRewardController.ShowDailyRewardPopup m) { seen.Add(m); }
		}

		/// <summary>
		/// One witness per test instance: registered by BootToMap and dropped in Dispose.
		/// </summary>
		readonly Witness witness = new Witness();

		public ShopTests()
		{
			// The billing events are static: drops the listeners of earlier boots' IAP_Google.
			foreach (FieldInfo e in typeof(GoogleIABManager).GetFields(BindingFlags.Public | BindingFlags.Static))
				e.SetValue(null, null);
			// Four items replace the server's catalogue: magnet3 for 100 mileage, gem10 for real
			// money, a free daily draw and a 50-mileage draw.
			var gem = Item("gem10", "cash", "google", "USD", 0.99f, 0, 10);
			gem["StoreId"] = "gem10";
			var daily = Item("gacha01", "gacha", "mileage", "Mileage", 0, 9, 1);
			daily["Daily"] = true;
			GameServer.ShopItems.Clear();
			GameServer.ShopItems.AddRange(new[] { Item("magnet3", "magnet", "mileage", "Mileage", 100, 2, 3), gem, daily, Item("gacha02", "gacha", "mileage", "Mileage", 50, 9, 1) });
			GameServer.GachaPrizes.Clear();
			// With a single prize every draw gives collection 2, so its count can be asserted.
			GameServer.GachaPrizes.Add(new Dictionary<string, object> { { "Type", "collection" }, { "Id", "2" }, { "Count", 1 } });
		}

		public void Dispose()
		{
			GameSystem.UnregisterObject(witness);
			// Puts the server's own catalogue and prizes back for the tests that load them.
			GameServer.LoadData();
		}

		/// <summary>
		/// Builds one shop entry with the keys the server reads; Price is a float, so cash items
		/// can carry cents.
		/// </summary>
		static Dictionary<string, object> Item(string id, string type, string purchase, string currency, float price, int category, int count)
		{
			return new Dictionary<string, object>
			{
				{ "Id", id }, { "Name", id }, { "Type", type }, { "Purchase", purchase }, { "Currency", currency },
				{ "Price", price }, { "Category", category }, { "AddCount", count }, { "SortIndex", 1 },
			};
		}

		/// <summary>A fresh player signs in and reaches the map (its first log-in of the day).</summary>
		void BootToMap()
		{
			Game.Boot();
			GameSystem.RegisterObject(witness);
			Program.Wait(1f);
			Program.Execute("click EULA_Panel/PrivacyPolicyAgree_Button");
			Program.Execute("click EULA_Panel/TermsPolicyAgree_Button");
			// Polls every half second for at most 20 seconds; the assert below then fails with the
			// mode reached.
			for (float t = 0; t < 20f && Mode() != ModeController.State.Map; t += 0.5f)
				Program.Wait(0.5f);
			Assert.Equal(ModeController.State.Map, Mode());
			Assert.True(Model.userInfo.IsOnline);
			Program.Wait(1f);
		}

		/// <summary>Closes the log-in popups (welcome, daily reward); the server and the model then hold this mileage, if one is given.</summary>
		static void CloseLogInPopups(int mileage = -1)
		{
			// At most four rounds, one per popup in the chain; each round clicks whichever of the
			// known buttons is shown.
			for (int i = 0; i < 4 && UIELayerManager.GetVisible("Popup"); i++)
			{
				foreach (string button in new[] { "Ok_Button", "Daily_Ok_Button", "Get_Ok_Button" })
				{
					GameObject shown = Program.Find("Popup_Panel/" + button);
					// Visibility is checked again before each button, since an earlier click in
					// this round may have closed the last popup.
					if (UIELayerManager.GetVisible("Popup") && shown != null && shown.activeInHierarchy)
						Program.Execute("click Popup_Panel/" + button);
				}
				Program.Wait(1f);
			}
			// The default of -1 leaves the balance the day's reward gave.
			if (mileage < 0)
				return;
			// Server and device are set alike, so a purchase compares the same balance on both
			// sides.
			GameServer.SetUserField(Model.userInfo.UserId, "Mileage", mileage);
			Model.gameInfo.mileage = mileage;
		}

		static int ServerMileage()
		{
			return (int)GameServer.FindUser(Model.userInfo.UserId)["Mileage"];
		}

		static ModeController.State Mode()
		{
			object state = GameSystem.FindModule<ModeController>().CurrentState;
			// CurrentState is null until the mode controller starts; that counts as Initializing.
			return state == null ? ModeController.State.Initializing : (ModeController.State)state;
		}

		static void Buy()
		{
			Program.Execute("click PurchaseItemUI_Panel/Purchase_Button");
			Program.Wait(1.5f);
		}

		static string Label(string panel, string name)
		{
			foreach (string line in Program.Show(panel))
				if (line.StartsWith(name + ": "))
					return line.Substring(name.Length + 2);
			return null;
		}

		static void OpenFromShop(string id)
		{
			Program.Execute("click Map_Panel/Shop_Button");
			Program.Wait(1f);
			// No cell with this id means no click, and the assert below fails with PurchaseItemUI
			// hidden.
			foreach (UIShopListCustomCell cell in UnityEngine.Object.FindObjectsOfType<UIShopListCustomCell>())
				if (cell.CellInfo != null && cell.CellInfo.Id == id)
					UICamera.Click(cell.gameObject.GetChildByName("Buy_Button"));
			Program.Wait(1f);
			Assert.True(UIELayerManager.GetVisible("PurchaseItemUI"));
		}

		[Fact]
		public void BuyingAnItemWithMileage_LowersTheBalanceAndRaisesTheCount_AndAShortBalanceGetsItsPopup()
		{
			BootToMap();
			CloseLogInPopups(120);
			OpenFromShop("magnet3");
			Buy();

			// 120 - 100 = 20 left, and three magnets from one purchase.
			Assert.Equal(20, Model.gameInfo.mileage);
			Assert.Equal(3, Model.gameInfo.GetItemCount(Model.gameData.itemMagnet));
			Assert.Equal("20", Label("UIRoot/ShopUI_Panel", "MyMileageCount_Label"));
			Assert.Contains("UsedMileage=\"100\"", System.IO.File.ReadAllText(System.IO.Path.Combine(Game.DataFolder, "WaterTossStorage.xml")));
			Assert.False(UIELayerManager.GetVisible("PurchaseItemUI"));

			// 20 is short of the price of 100: nothing changes and a popup explains why.
			OpenFromShop("magnet3");
			Buy();
			Assert.Equal(20, Model.gameInfo.mileage);
			Assert.Equal(3, Model.gameInfo.GetItemCount(Model.gameData.itemMagnet));
			Assert.True(UIELayerManager.GetVisible("Popup"));
		}

		[Fact]
		public void AMileageGacha_ShowsTheCollectionTheServerPicked_AndAddsIt_WithTheAchievementsItCompletes()
		{
			BootToMap();
			CloseLogInPopups(120);
			// Holding collection 1 beforehand makes the drawn collection 2 a second kind.
			Model.gameInfo.AddOrUpdate(1, new GameInfo.CollectionInfo(1));
			Program.Wait(0.5f);
			Program.Execute("click Map_Panel/Gacha_Button");
			Program.Wait(1f);
			Buy();
			Assert.True(UIELayerManager.GetVisible("GachaUI"));
			Program.Wait(4f);

			Assert.Equal(Model.gameData.dictCollection[2].name, Label("UIRoot/GachaUI_Panel", "Collection_Name_Label"));
			Assert.Equal(1, Model.gameInfo.collections[2].Count);
			Assert.Equal(50, Model.gameInfo.usedMileage);
			// Two kinds of collections: the achievement's 50 mileage on top of the 70 left.
			Assert.True(Model.gameInfo.achievements.ContainsKey(4));
			Assert.Equal(120, Model.gameInfo.mileage);

			// The next draw, before the server learns of the achievement, lowers the device's count by its price.
			Program.Execute("click GachaUI_Panel/Close_Button");
			Program.Wait(1f);
			Program.Execute("click Map_Panel/Gacha_Button");
			Program.Wait(1f);
			Buy();
			// Second draw: 120 - 50 = 70 mileage, and 50 + 50 = 100 used.
			Assert.Equal(2, Model.gameInfo.collections[2].Count);
			Assert.Equal(70, Model.gameInfo.mileage);
			Assert.Equal(100, Model.gameInfo.usedMileage);
		}

		[Fact]
		public void TheServersCatalogue_IsListed_AndTheFirstDaysMileage_BuysOneItemAndOneDraw_AndNoMore()
		{
			// Uses the server's real catalogue instead of the one the constructor built.
			GameServer.LoadData();
			BootToMap();
			CloseLogInPopups();
			int mileage = Model.gameInfo.mileage;
			Assert.Equal(mileage, ServerMileage());
			OpenFromShop("magnet1");
			var listed = new List<string>();
			foreach (UIShopListCustomCell cell in UnityEngine.Object.FindObjectsOfType<UIShopListCustomCell>())
				if (cell.CellInfo != null)
					listed.Add(cell.CellInfo.Id);
			// Sorted so the order of the cells on screen does not matter.
			listed.Sort();
			Assert.Equal(new[] { "clock1", "gem10", "gem55", "heart", "magnet1", "unlimit", "vortex3" }, listed);

			Buy();
			mileage -= (int)Model.shopInfo.items["magnet1"].Price;
			Assert.Equal(1, Model.gameInfo.GetItemCount(Model.gameData.itemMagnet));
			Assert.Equal(mileage, Model.gameInfo.mileage);
			Program.Execute("click Popup_Panel/Ok_Button");
			OpenFromShop("clock1");
			Buy();
			// The day's mileage is short of the clock: a popup, no clock, and the balance is
			// unchanged on device and server.
			Assert.True(UIELayerManager.GetVisible("Popup"));
			Assert.Equal(0, Model.gameInfo.GetItemCount(Model.gameData.dictItem[Model.gameData.ItemServerNameToId("clock")]));
			Assert.Equal(mileage, Model.gameInfo.mileage);
			Assert.Equal(mileage, ServerMileage());

			Program.Execute("click Popup_Panel/Ok_Button");
			Program.Execute("click ShopUI_Panel/Exit_Button");
			Program.Wait(1f);
			// The draw may give a collection or a magnet, so both are summed and the total must
			// grow by one.
			int held = Model.gameInfo.collections.Values.Sum(c => c.Count) + Model.gameInfo.GetItemCount(Model.gameData.itemMagnet);
			Program.Execute("click Map_Panel/Gacha_Button");
			Program.Wait(1f);
			Buy();
			Assert.True(UIELayerManager.GetVisible("GachaUI"));
			Assert.Equal(held + 1, Model.gameInfo.collections.Values.Sum(c => c.Count) + Model.gameInfo.GetItemCount(Model.gameData.itemMagnet));
			Assert.Equal(mileage - (int)Model.shopInfo.Gacha02Item.Price, Model.gameInfo.mileage);
			Assert.Equal(Model.gameInfo.mileage, ServerMileage());
			// One draw uses up the mileage draw.
			Assert.False(GameSystem.FindModule<GachaController>().HasMileageGacha());
		}

		[Fact]
		public void AHeartPurchase_FillsTheHearts_AndChargesItsPrice()
		{
			GameServer.LoadData();
			BootToMap();
			CloseLogInPopups();
			int price = (int)Model.shopInfo.HeartItem.Price;
			// Cash is exactly the heart price, so the purchase must leave zero on both sides.
			GameServer.SetUserField(Model.userInfo.UserId, "Cash", price);
			Model.gameInfo.cash = price;
			// The purchase fills the hearts from 2 to 5.
			Model.gameInfo.heartAmount = 2;
			GameSystem.Dispatch(new PurchaseItemUIController.RequestOpen { itemInfo = Model.shopInfo.HeartItem });
			Program.Wait(1f);
			Buy();

			Assert.Equal(5, Model.gameInfo.heartAmount);
			Assert.Equal(0, Model.gameInfo.cash);
			Assert.Equal(0, (int)GameServer.FindUser(Model.userInfo.UserId)["Cash"]);
		}

		[Fact]
		public void BuyingCash_FailsAsUnpaid_AndAPaidPurchaseTheServerCannotVerifyGrantsNothing()
		{
			BootToMap();
			CloseLogInPopups(0);
			int cash = Model.gameInfo.cash;
			OpenFromShop("gem10");
			// Without payment the store purchase fails with a popup and no cash.
			Buy();
			Assert.True(UIELayerManager.GetVisible("Popup"));
			Assert.Equal(cash, Model.gameInfo.cash);

			Program.Execute("click Popup_Panel/Ok_Button");
			// Paid this time, but the server cannot verify it: no cash is granted, yet the record
			// is kept in iapInfo.
			GoogleIAB.MarkPaidForTest("gem10");
			Buy();
			Assert.Equal(cash, Model.gameInfo.cash);
			Assert.Equal(cash, (int)GameServer.FindUser(Model.userInfo.UserId)["Cash"]);
			Assert.True(Model.iapInfo.records.ContainsKey("gem10"));
		}

		[Fact]
		public void TheFirstLogInOfTheDay_GivesTheDailyComboMileage_WithItsPopup()
		{
			BootToMap();
			// The day-1 combo reward is what the first log-in grants.
			int comboMileage = Model.gameData.dictDailyRewardByType[GameData.DailyRewardType.DailyCombo].Find(r => r.days == 1).mileage;
			Assert.Equal(comboMileage, Model.gameInfo.mileage);
			Assert.True(UIELayerManager.GetVisible("Popup"));

			CloseLogInPopups(0);
			var reward = witness.seen.Find(m => m is DailyRewardController.ShowDailyRewardPopup) as DailyRewardController.ShowDailyRewardPopup;
			Assert.NotNull(reward);
			Assert.Equal(GameData.RewardType.Mileage, reward.Type);
		}

		[Fact]
		public void TheDailyGift_OpensTheFreeDailyGacha_WhichThenIsGone()
		{
			BootToMap();
			CloseLogInPopups(0);
			Assert.True(GameSystem.FindModule<GachaController>().HasDailyGacha);
			// Escape on the map opens the daily gift panel.
			Program.Execute("key Escape");
			Program.Wait(1f);
			Assert.True(UIELayerManager.GetVisible("DailyGiftUI"));

			Program.Execute("click DailyGiftUI_Panel/DailyGift_Button");
			Program.Wait(1f);
			Buy();
			Assert.True(UIELayerManager.GetVisible("GachaUI"));
			Assert.False(GameSystem.FindModule<GachaController>().HasDailyGacha);
			// The free draw also takes from the single prize: collection 2.
			Assert.Equal(1, Model.gameInfo.collections[2].Count);
		}

		[Fact]
		public void TheMileageVoucherHelp_LoadsTheAdFrescaPage_AndShowsItAfterFiveSeconds()
		{
			BootToMap();
			Assert.True(UIELayerManager.GetVisible("Popup"));
			// The log-in popup carries the voucher help button.
			Program.Execute("click Popup_Panel/Daily_Mileage_Button");
			var load = witness.seen.Find(m => m is AdFrescaController.RequestPageLoad) as AdFrescaController.RequestPageLoad;
			Assert.Equal(AdFrescaController.Page.MileageVoucherHelp, load.page);
			// The load is sent at once; the show must not come before the delay.
			Assert.DoesNotContain(witness.seen, m => m is AdFrescaController.RequestPageShow);

			Program.Wait(5.5f);
			Assert.Contains(witness.seen, m => m is AdFrescaController.RequestPageShow);
		}
	}
}
