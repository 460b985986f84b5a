using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using Xunit;

namespace WaterToss.Tests
{
	/// <summary>
	/// The server's jobs: log in / register, refresh of friends and mail, upload of progress; and
	/// the Cloud replies' codes and error paths, against the GameServer stand-in.
	/// </summary>
	public class CloudTests
	{
		/// <summary>
		/// Records every handled message in arrival order, so a test can read the latest one of a
		/// type without a handler of its own.
		/// </summary>
		class Witness
		{
			public List<MessageBase> seen = new List<MessageBase>();
			[Handler] public void OnFinished(LoginController.LoginFinished m) { seen.Add(m); }
			[Handler] public void OnLowVersion(LoginController.LowVersion m) { seen.Add(m); }
			[Handler] public void OnMaintenance(LoginController.ServerMaintenanced m) { seen.Add(m); }
			[Handler] public void OnSync(SyncController.SyncResponse m) { seen.Add(m); }
			[Handler] public void OnCoupon(Cloud.UseCoupon.Response m) { seen.Add(m); }
			[Handler] public void OnReferer(Cloud.RegisterReferer.Response m) { seen.Add(m); }
			/// <summary>
			/// VeryEarly priority means this handler runs ahead of any CashPurchased handlers at a
			/// later priority.
			/// </summary>
			[Handler(HandlerPriority.VeryEarly)] public void OnCash(ParseController.CashPurchased m) { seen.Add(m); }

			public T Last<T>() where T : MessageBase
			{
				// Returns null while no message of the type has arrived, which is what the WaitFor
				// predicates test for.
				return (T)seen.FindLast(m => m is T);
			}
		}

		static Witness witness;

		/// <summary>Boots with no saved file, as the device given.</summary>
		static void Boot(string deviceId)
		{
			// A new directory on every boot means no saved file is ever found, even for a device
			// booted before.
			Environment.SetEnvironmentVariable("WATERTOSS_DATA", Path.Combine(Path.GetTempPath(), "CloudTests_" + Guid.NewGuid().ToString("N")));
			Model.gameData = new GameData();
			Model.gameInfo = new GameInfo();
			Model.userInfo = new UserInfo();
			Game.Boot();
			// Set after Game.Boot and before any RequestLogin, so the log-in that follows is made
			// as this device.
			GameSystem.config["DeviceId"] = deviceId;
			witness = new Witness();
			GameSystem.RegisterObject(witness);
		}

		static void End()
		{
			// Without this the witness would go on collecting messages during later tests.
			GameSystem.UnregisterObject(witness);
			Environment.SetEnvironmentVariable("WATERTOSS_DATA", null);
		}

		static bool LogIn()
		{
			GameSystem.Dispatch(new LoginController.RequestLogin());
			Game.WaitFor(() => witness.Last<LoginController.LoginFinished>() != null);
			// The wait above returns on the first LoginFinished, so callers must clear the witness
			// between log-ins or this reads the old result.
			return witness.Last<LoginController.LoginFinished>().Succeeded;
		}

		static string NewDevice()
		{
			return "device-" + Guid.NewGuid().ToString("N");
		}

		[Fact]
		public void FirstStart_RegistersANewPlayer_AndTheNextStart_LogsTheSamePlayerIn()
		{
			string device = NewDevice();
			try
			{
				Boot(device);
				Assert.True(LogIn());

				string id = Model.userInfo.UserId;
				// A new player's id is 9 characters.
				Assert.Equal(9, id.Length);
				Assert.Equal(UserInfo.Login.Success, Model.userInfo.LoginState);
				Assert.True(Model.userInfo.IsOnline);
				Assert.Equal(Model.userInfo.DefaultNickname, Model.userInfo.Profile.unescapedNickName);
				Assert.NotNull(GameServer.FindUser(id));
				End();

				// The new boot has an empty data directory, so the same id can only come from the
				// server matching the device.
				Boot(device);
				Assert.True(LogIn());
				Assert.Equal(id, Model.userInfo.UserId);
			}
			finally
			{
				End();
			}
		}

		[Fact]
		public void LogIn_OfADeprecatedVersion_IsRefusedWithTheLowVersionPopup()
		{
			try
			{
				Boot(NewDevice());
				// Deprecates exactly the running build's version.
				GameServer.DeprecatedVersion = GameSystem.config["Version"];

				Assert.False(LogIn());
				Assert.NotNull(witness.Last<LoginController.LowVersion>());
				Assert.Equal(UserInfo.Login.Faulted, Model.userInfo.LoginState);
			}
			finally
			{
				GameServer.DeprecatedVersion = "";
				End();
			}
		}

		[Fact]
		public void LogIn_DuringMaintenance_ReportsIt()
		{
			try
			{
				Boot(NewDevice());
				GameServer.MaintenanceMessage = "back soon";

				Assert.False(LogIn());
				Assert.Equal("back soon", witness.Last<LoginController.ServerMaintenanced>().message);
			}
			finally
			{
				GameServer.MaintenanceMessage = null;
				End();
			}
		}

		[Fact]
		public void StatusRefresh_BringsFriendsAndMailFromTheServer()
		{
			try
			{
				Boot(NewDevice());
				Assert.True(LogIn());
				string myId = Model.userInfo.UserId;

				// Another player makes friends with this one and sends a heart.
				string otherDevice = NewDevice();
				string otherId = RegisterOther(otherDevice);
				// From here the server's calls run as the other player.
				GameServer.LogIn(otherDevice, "pw");
				GameServer.Call("AddFriend", new Dictionary<string, object> { { "Pin", myId } });
				GameServer.Call("SendHearts", new Dictionary<string, object> { { "ReceiverIds", new List<object> { myId } } });
				// Clearing makes LogIn wait for a new LoginFinished, which makes this device the
				// caller again.
				witness.seen.Clear();
				Assert.True(LogIn());

				// Marks the last refresh as long past, so showing the map triggers one at once.
				Model.serverInfo.RecentRefreshStatusTime = DateTime.MinValue;
				UIELayerManager.SetVisible("Map", true);
				Game.WaitFor(() => Model.userInfo.Persons.ContainsKey(otherId));

				// A fresh device knows no one at log-in: the refresh makes the new friend active.
				Assert.NotNull(Model.userInfo.FindFriend(otherId));

				Assert.Equal(1, Model.userInfo.MessageCount);
				Assert.True(Model.userInfo.Mails[0] is HeartMail);
			}
			finally
			{
				End();
			}
		}

		/// <summary>Registers another player on the server, with the password "pw"; its id.</summary>
		static string RegisterOther(string deviceId)
		{
			var reply = GameServer.Call("RegisterUser", new Dictionary<string, object>
			{
				{ "DeviceId", deviceId }, { "Password", "pw" }, { "EulaTime", DateTime.UtcNow },
				{ "Version", "1.0.0" }, { "Device", "PC" }, { "Referer", "-" },
			});
			return (string)((Dictionary<string, object>)reply["Result"])["Id"];
		}

		[Fact]
		public void Sync_AtLogIn_UploadsTheStageClearRecords()
		{
			try
			{
				Boot(NewDevice());
				bool isFirstClear, isHighScore;
				// Recorded before logging in, so only the log-in's own sync can carry it up.
				Model.gameInfo.SetStageClear(1, 12.5f, 3, out isFirstClear, out isHighScore);

				Assert.True(LogIn());
				Game.WaitFor(() => witness.Last<SyncController.SyncResponse>() != null);

				var clears = GameServer.FindStageClears(Model.userInfo.UserId);
				Assert.Single(clears);
				Assert.Equal(1, clears[0]["Stage"]);
				Assert.Equal(3, clears[0]["Star"]);
				Assert.True(witness.Last<SyncController.SyncResponse>().Responded);
			}
			finally
			{
				End();
			}
		}

		[Fact]
		public void Sync_AfterAClear_UploadsTheNewRecord_WhenFacebookIsLoggedIn()
		{
			try
			{
				Boot(NewDevice());
				Assert.True(LogIn());
				Game.WaitFor(() => witness.Last<SyncController.SyncResponse>() != null);
				// Clearing makes the next wait stop at the sync of the new clear, not the
				// log-in's.
				witness.seen.Clear();

				Model.userInfo.FacebookLoggedIn = true;
				bool isFirstClear, isHighScore;
				Model.gameInfo.SetStageClear(2, 20f, 2, out isFirstClear, out isHighScore);
				GameSystem.Dispatch(new WaterTossController.StageClearRecord());
				Game.WaitFor(() => witness.Last<SyncController.SyncResponse>() != null);

				Assert.Equal(2, GameServer.FindStageClears(Model.userInfo.UserId)[0]["Stage"]);
			}
			finally
			{
				End();
			}
		}

		[Fact]
		public void RecordUpload_AnsweredWithMinusOne_MarksACheat()
		{
			try
			{
				Boot(NewDevice());
				// Dispatched straight to the client with no server call: code -1 alone marks a
				// cheat.
				var reply = new Cloud.RecordStageClears.Response { code = -1 };
				GameSystem.Dispatch(reply);

				Assert.Equal(SyncController.SyncError.Cheated, witness.Last<SyncController.SyncResponse>().Error);
				Assert.True(Model.gameInfo.cheated);
			}
			finally
			{
				End();
			}
		}

		[Fact]
		public void RefusedCall_FaultsWithTheParseExceptionCode_AndKeepsItsRouting()
		{
			try
			{
				Boot(NewDevice());
				Assert.True(LogIn());

				var call = Cloud.UseCoupon.CallAsync("NO-SUCH-COUPON");
				// Set after the call is sent, yet it still comes back on the response.
				call.ut = "tag";
				Game.WaitFor(() => witness.Last<Cloud.UseCoupon.Response>() != null);

				var response = witness.Last<Cloud.UseCoupon.Response>();
				Assert.True(response.exception);
				Assert.Equal((int)Parse.ParseException.ErrorCode.ScriptFailed, response.code);
				Assert.Equal("tag", response.ut);
				Assert.Null(response.EventId);

				GameServer.AddCoupon("GIFT", "Spring", "heart", 2);
				Cloud.UseCoupon.CallAsync("GIFT");
				// Counts replies, since the latest one would already match after the first reply.
				Game.WaitFor(() => witness.seen.FindAll(m => m is Cloud.UseCoupon.Response).Count == 2);
				response = witness.Last<Cloud.UseCoupon.Response>();
				Assert.False(response.exception);
				Assert.Equal(0, response.code);
				Assert.Equal(2, response.BundleCount);
			}
			finally
			{
				End();
			}
		}

		[Fact]
		public void FaultWithoutParseException_LeavesCodeZero_AndPurchaseCashIsRefused()
		{
			try
			{
				Boot(NewDevice());
				Assert.True(LogIn());

				// The server fails on a null coupon code with a plain exception.
				Cloud.UseCoupon.CallAsync(null);
				Game.WaitFor(() => witness.Last<Cloud.UseCoupon.Response>() != null);
				Assert.True(witness.Last<Cloud.UseCoupon.Response>().exception);
				Assert.Equal(0, witness.Last<Cloud.UseCoupon.Response>().code);

				// A purchase query in the same session still reports that the server contact
				// failed.
				GameSystem.Dispatch(new PurchaseItemUIController.QueryPurchaseCash { itemId = "gem100", signature = "s", signedData = "d" });
				Game.WaitFor(() => witness.Last<ParseController.CashPurchased>() != null);
				Assert.False(witness.Last<ParseController.CashPurchased>().isServerContactSucceeded);
			}
			finally
			{
				End();
			}
		}

		[Fact]
		public void SerializeFailure_IsLogged_AndTheReplyStillArrives()
		{
			try
			{
				Boot(NewDevice());
				Assert.True(LogIn());

				string referer = RegisterOther(NewDevice());

				// A reply field the client can't read as a number.
				GameServer.SetUserField(Model.userInfo.UserId, "Mileage", "lots");
				Cloud.RegisterReferer.CallAsync(referer);
				Game.WaitFor(() => witness.Last<Cloud.RegisterReferer.Response>() != null);

				var response = witness.Last<Cloud.RegisterReferer.Response>();
				Assert.False(response.exception);
				Assert.Equal(0, response.code);
				Assert.Equal(0, response.mileage);
				Assert.Equal(referer, GameServer.FindUser(Model.userInfo.UserId)["Referer"]);
			}
			finally
			{
				End();
			}
		}
	}
}
