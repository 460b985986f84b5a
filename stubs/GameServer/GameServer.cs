// Stand-in for the game's Parse server: keeps in memory what the cloud calls send (players,
// friends, mails, hearts, permits, records, items, coupons) and answers each cloud function of
// src/Cloud from what it holds. Its catalogue, gacha prizes and events come from GameServerData.json
// beside the binaries; the mileage of a day's log-in and of achievements follows the game's rules and
// its data table (Resources/WaterTossTable_retail.json). It has no game rules of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static class GameServer
{
	/// <summary>
	/// The server refuses the request; the Parse stand-in faults the call with it.
	/// </summary>
	public class Refusal : Exception
	{
		public bool ObjectNotFound;

		public Refusal(string message, bool objectNotFound = false) : base(message)
		{
			ObjectNotFound = objectNotFound;
		}
	}

	// What the server is set up with; each takes effect on the next call.
	public static string RecentVersion = "";
	public static string DeprecatedVersion = "";
	public static string MaintenanceMessage;
	public static readonly List<Dictionary<string, object>> ShopItems = new List<Dictionary<string, object>>();
	public static readonly List<Dictionary<string, object>> Events = new List<Dictionary<string, object>>();
	// What a gacha draw picks one of at random: Type ("collection" or an item), Id, Grade, Count.
	public static readonly List<Dictionary<string, object>> GachaPrizes = new List<Dictionary<string, object>>();

	static readonly object sync = new object();
	static Dictionary<string, object> table;
	static readonly List<Dictionary<string, object>> users = new List<Dictionary<string, object>>();
	static readonly List<Dictionary<string, object>> mails = new List<Dictionary<string, object>>();
	static readonly List<Dictionary<string, object>> clears = new List<Dictionary<string, object>>();
	static readonly List<Dictionary<string, object>> crashes = new List<Dictionary<string, object>>();
	static readonly Dictionary<string, Dictionary<string, object>> coupons = new Dictionary<string, Dictionary<string, object>>();
	static Dictionary<string, object> current;
	static int nextUserId = 100000001;
	static int nextMailId = 1;
	static readonly Random random = new Random();

	static GameServer()
	{
		LoadData();
	}

	/// <summary>
	/// Sets the catalogue, the gacha prizes and the events back to those of GameServerData.json.
	/// </summary>
	public static void LoadData()
	{
		var data = ReadJson("GameServerData.json");
		lock (sync)
		{
			ShopItems.Clear();
			ShopItems.AddRange(Rows(data, "ShopItems"));
			GachaPrizes.Clear();
			GachaPrizes.AddRange(Rows(data, "GachaPrizes"));
			Events.Clear();
			Events.AddRange(Rows(data, "Events"));
		}
	}

	static IEnumerable<Dictionary<string, object>> Rows(Dictionary<string, object> data, string key)
	{
		return ((List<object>)data[key]).Cast<Dictionary<string, object>>();
	}

	static Dictionary<string, object> ReadJson(string path)
	{
		return (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path)));
	}

	public static void AddCoupon(string code, string eventId, string itemType, int bundleCount)
	{
		lock (sync)
			coupons[code] = new Dictionary<string, object> { { "EventId", eventId }, { "ItemType", itemType }, { "BundleCount", bundleCount } };
	}

	/// <summary>
	/// A copy of the player's record, null if there is none.
	/// </summary>
	public static Dictionary<string, object> FindUser(string id)
	{
		lock (sync)
			return (Dictionary<string, object>)Clone(User(id));
	}

	public static void SetUserField(string id, string key, object value)
	{
		lock (sync)
			User(id)[key] = value;
	}

	/// <summary>
	/// Copies of the stage clear records the player has sent.
	/// </summary>
	public static List<Dictionary<string, object>> FindStageClears(string id)
	{
		lock (sync)
			return clears.Where(c => (string)c["Id"] == id).Select(c => (Dictionary<string, object>)Clone(c)).ToList();
	}

	/// <summary>
	/// The Parse user log-in: signs the player in.
	/// </summary>
	public static Dictionary<string, object> LogIn(string username, string password)
	{
		lock (sync)
		{
			var user = users.Find(u => (string)u["DeviceId"] == username && (string)u["Password"] == password);
			if (user == null)
				throw new Refusal("invalid login parameters", true);
			current = user;
			return (Dictionary<string, object>)Clone(UserObject(user));
		}
	}

	public static Dictionary<string, object> Call(string function, Dictionary<string, object> param)
	{
		lock (sync)
		{
			var reply = new Dictionary<string, object> { { "Code", 0 } };
			Answer(function, param, reply);
			return (Dictionary<string, object>)Clone(reply);
		}
	}

	static void Answer(string function, Dictionary<string, object> p, Dictionary<string, object> r)
	{
		DateTime now = DateTime.UtcNow;
		switch (function)
		{
			case "IsOnline":
				return;
			case "GetServerInfo":
				r["ServerName"] = "local";
				r["ServerVersion"] = "1";
				return;
			case "ReportCrash":
				crashes.Add(p);
				return;
			case "PreLogin":
			{
				var user = users.Find(u => (string)u["DeviceId"] == (string)p["DeviceId"]);
				if (user == null)
					r["Code"] = -1;
				else if ((string)user["Password"] != (string)p["Password"])
					r["Code"] = -2;
				else
					r["Result"] = RecentVersion;
				return;
			}
			case "RegisterUser":
			{
				if (users.Exists(u => (string)u["DeviceId"] == (string)p["DeviceId"]))
				{
					r["Code"] = -1;
					r["Result"] = "The device is already registered";
					return;
				}
				string referer = p["Referer"] as string;
				var user = new Dictionary<string, object>
				{
					{ "Id", (nextUserId++).ToString() }, { "DeviceId", p["DeviceId"] }, { "Password", p["Password"] },
					{ "EulaTime", p["EulaTime"] }, { "Version", p["Version"] }, { "Device", p["Device"] },
					{ "Referer", string.IsNullOrEmpty(referer) ? "-" : referer }, { "Name", "" }, { "FacebookId", "" },
					{ "Friends", new List<object>() }, { "IgnoredFriends", new List<object>() },
					{ "HeartSentTime", new Dictionary<string, object>() }, { "Items", new Dictionary<string, object>() },
					{ "Cash", 0 }, { "Gold", 0 }, { "Mileage", 0 }, { "UsedMileage", 0 }, { "AccMileage", 0 }, { "DailyCombo", 0 }, { "AccPlayDay", 0 },
					{ "LastLogin", DateTime.MinValue }, { "MaxStage", new Dictionary<string, object> { { "Stage", 0 } } },
					{ "Achievement", new Dictionary<string, object>() }, { "Collection", new Dictionary<string, object>() },
					{ "Costume", new Dictionary<string, object>() }, { "Misc", new Dictionary<string, object>() },
					{ "Events", new List<object>() }, { "Permits", new Dictionary<string, object>() }, { "PermitPurchasedStage", 0 },
					{ "GachaDrawn", new Dictionary<string, object>() },
					{ "BlockTime", DateTime.MinValue }, { "BlockReason", "" },
				};
				users.Add(user);
				r["Result"] = UserObject(user);
				return;
			}
		}

		if (current == null || !users.Contains(current))
			throw new Refusal("no user is logged in");
		var me = current;
		string myId = (string)me["Id"];

		switch (function)
		{
			case "LoginEx":
			{
				if (MaintenanceMessage != null)
				{
					r["Code"] = -3;
					r["Result"] = now;
					r["Message"] = MaintenanceMessage;
					return;
				}
				// A log-in on a later day than the last one counts a day; the day after it keeps the combo.
				var last = ((DateTime)me["LastLogin"]).Date;
				bool newDay = last < now.Date;
				if (newDay)
				{
					me["AccPlayDay"] = (int)me["AccPlayDay"] + 1;
					me["DailyCombo"] = last == now.Date.AddDays(-1) ? (int)me["DailyCombo"] + 1 : 1;
					me["Mileage"] = (int)me["Mileage"] + DailyComboMileage((int)me["DailyCombo"]);
					me["Mileage"] = (int)me["Mileage"] + VoucherMileage((int)me["AccPlayDay"], (int)me["Mileage"] + 2 * (int)me["UsedMileage"]);
				}
				me["LastLogin"] = now;
				me["Version"] = p["Version"];
				me["Heart"] = p["Heart"];
				me["GMTModifier"] = p["GMTModifier"];
				r["Result"] = now;
				r["DeprecatedVersion"] = DeprecatedVersion;
				r["AccPlayDay"] = me["AccPlayDay"];
				r["DailyCombo"] = me["DailyCombo"];
				r["DailyLogin"] = newDay;
				r["HeartSentTime"] = me["HeartSentTime"];
				r["ItemInfoes"] = ShopItems.Select(i => Record("ShopItem", i)).ToList();
				r["EventInfoes"] = Events.Select(e => Record("Event", e)).ToList();
				return;
			}
			case "QueryStatusEx":
			{
				var myMails = mails.FindAll(m => (string)m["To"] == myId && !(bool)m["Used"]);
				var related = new HashSet<string>(Strings(me["Friends"]));
				related.UnionWith(myMails.Select(m => (string)m["From"]));
				r["Mails"] = myMails.Select(m => Record("Mail", m)).ToList();
				r["RelatedUsers"] = related.Select(User).Where(u => u != null).Select(UserObject).ToList();
				return;
			}
			case "SendHearts":
			{
				var success = new List<object>();
				var notReceivedYet = new List<object>();
				foreach (string id in Strings(p["ReceiverIds"]))
				{
					if (User(id) == null)
						continue;
					if (mails.Exists(m => (string)m["From"] == myId && (string)m["To"] == id && (string)m["Type"] == "Heart" && !(bool)m["Used"]))
					{
						notReceivedYet.Add(id);
						continue;
					}
					AddMail(myId, id, "Heart", 0);
					((Dictionary<string, object>)me["HeartSentTime"])[id] = now;
					success.Add(id);
				}
				r["SuccessIds"] = success;
				r["NotReceivedYetIds"] = notReceivedYet;
				r["NotEnoughTimeIds"] = new List<object>();
				r["Time"] = now;
				return;
			}
			case "RequestPermits":
			{
				int stage = Convert.ToInt32(p["Stage"]);
				var permitted = PermitsOf(me, stage);
				var success = new List<object>();
				var alreadyPermitted = new List<object>();
				var alreadySent = new List<object>();
				foreach (string id in Strings(p["ReceiverIds"]))
				{
					if (User(id) == null)
						continue;
					if (permitted.Contains(id))
						alreadyPermitted.Add(id);
					else if (mails.Exists(m => (string)m["From"] == myId && (string)m["To"] == id && (string)m["Type"] == "Permit" && (int)m["Stage"] == stage && !(bool)m["Used"]))
						alreadySent.Add(id);
					else
					{
						AddMail(myId, id, "Permit", stage);
						success.Add(id);
					}
				}
				r["SuccessIds"] = success;
				r["AlreadyPermittedIds"] = alreadyPermitted;
				r["AlreadySentIds"] = alreadySent;
				return;
			}
			case "QueryStagePermitted":
			{
				// The gate is the one after the furthest stage the player has recorded.
				var mine = clears.FindAll(c => (string)c["Id"] == myId);
				var last = mine.OrderBy(c => (int)c["Stage"]).LastOrDefault();
				int stage = last == null ? 0 : (int)last["Stage"];
				r["Permitters"] = PermitsOf(me, stage).Select(id => User((string)id)).Where(u => u != null).Select(UserObject).ToList();
				r["ClearTime"] = last == null ? DateTime.MinValue : last["FirstClearTime"];
				r["NowTime"] = now;
				r["AlreadyRequesteds"] = mails.FindAll(m => (string)m["From"] == myId && (string)m["Type"] == "Permit" && (int)m["Stage"] == stage).Select(m => m["To"]).ToList();
				r["PermitPurchasedStage"] = me["PermitPurchasedStage"];
				return;
			}
			case "UseMessages":
			{
				foreach (string id in Strings(p["MailIds"]))
				{
					var mail = mails.Find(m => (string)m["Id"] == id && (string)m["To"] == myId && !(bool)m["Used"]);
					if (mail == null)
						continue;
					mail["Used"] = true;
					// Accepting a permit request lets its sender through that stage's gate.
					var sender = User((string)mail["From"]);
					if ((string)mail["Type"] == "Permit" && sender != null)
						PermitsOf(sender, (int)mail["Stage"]).Add(myId);
				}
				r["TotalCash"] = me["Cash"];
				r["TotalMileage"] = me["Mileage"];
				r["TotalItems"] = me["Items"];
				return;
			}
			case "AddFriend":
			{
				var friend = User((string)p["Pin"]);
				if (friend == null || friend == me)
				{
					r["Code"] = -1;
					return;
				}
				if (Strings(me["Friends"]).Contains((string)friend["Id"]))
				{
					r["Code"] = -2;
					return;
				}
				MakeFriends(me, friend);
				r["Result"] = me["Friends"];
				r["Friend"] = UserObject(friend);
				return;
			}
			case "AddFriends":
				foreach (string id in Strings(p["Ids"]))
				{
					var friend = User(id);
					if (friend != null && friend != me)
						MakeFriends(me, friend);
				}
				r["Friends"] = me["Friends"];
				return;
			case "Dev_AddManyFriends":
				foreach (var friend in users)
				{
					if (friend != me)
						MakeFriends(me, friend);
				}
				r["Friends"] = me["Friends"];
				return;
			case "RemoveFriends":
			{
				var removed = new List<object>();
				var invalid = new List<object>();
				foreach (string id in Strings(p["Ids"]))
				{
					var friend = User(id);
					if (friend == null || !((List<object>)me["Friends"]).Remove(id))
					{
						invalid.Add(id);
						continue;
					}
					((List<object>)friend["Friends"]).Remove(myId);
					removed.Add(id);
				}
				r["FriendIds"] = me["Friends"];
				r["RemovedIds"] = removed;
				r["InvalidIds"] = invalid;
				return;
			}
			case "AddIgnoredFriends":
			case "RemoveIgnoredFriends":
			{
				var ignored = (List<object>)me["IgnoredFriends"];
				foreach (string id in Strings(p["Ids"]))
				{
					ignored.Remove(id);
					if (function == "AddIgnoredFriends")
						ignored.Add(id);
				}
				r["IgnoredFriends"] = ignored;
				return;
			}
			case "ChangeNickname":
			{
				string name = (string)p["Nickname"];
				if (string.IsNullOrEmpty(name) && !(bool)p["SkipCheck"])
				{
					r["Code"] = -1;
					return;
				}
				me["Name"] = name;
				r["Name"] = name;
				return;
			}
			case "DropOutAccount":
				users.Remove(me);
				foreach (var user in users)
				{
					((List<object>)user["Friends"]).Remove(myId);
				}
				current = null;
				return;
			case "LinkFacebook":
			{
				string facebookId = (string)p["FacebookId"];
				if (users.Exists(u => u != me && (string)u["FacebookId"] == facebookId))
				{
					r["Code"] = -1;
					return;
				}
				me["FacebookId"] = facebookId;
				r["Reward"] = 0;
				r["TotalMileage"] = me["Mileage"];
				return;
			}
			case "ForceLinkFacebook":
				foreach (var user in users)
				{
					if ((string)user["FacebookId"] == (string)p["FacebookId"])
						user["FacebookId"] = "";
				}
				me["FacebookId"] = p["FacebookId"];
				return;
			case "QueryFacebookUsersEx":
			{
				var ids = Strings(p["FacebookIds"]);
				r["Users"] = users.FindAll(u => u != me && ids.Contains((string)u["FacebookId"])).Select(UserObject).ToList();
				return;
			}
			case "QueryFriendsStageClear":
			{
				var ids = Strings(p["Ids"]);
				int stage = Convert.ToInt32(p["Stage"]);
				r["StageClears"] = clears.FindAll(c => (int)c["Stage"] == stage && ids.Contains((string)c["Id"])).Select(c => Record("StageClear", c)).ToList();
				return;
			}
			case "QueryStageClear":
				r["StageClears"] = clears.FindAll(c => (string)c["Id"] == myId).Select(c => Record("StageClear", c)).ToList();
				return;
			case "RecordStageClears":
			{
				var records = (List<object>)p["Records"];
				var maxStage = (Dictionary<string, object>)me["MaxStage"];
				foreach (Dictionary<string, object> record in records)
				{
					int stage = Convert.ToInt32(record["Stage"]);
					var clear = clears.Find(c => (string)c["Id"] == myId && (int)c["Stage"] == stage);
					if (clear == null)
					{
						clear = new Dictionary<string, object> { { "Id", myId }, { "Stage", stage }, { "FirstClearTime", now } };
						clears.Add(clear);
					}
					clear["Time"] = record["Time"];
					clear["Star"] = record["Star"];
					clear["TryUntilClear"] = record["TryUntilClear"];
					clear["UsedItems"] = record["UsedItems"];
					me["Gold"] = (int)me["Gold"] + Convert.ToInt32(record["Gold"]);
					me["Mileage"] = (int)me["Mileage"] + Convert.ToInt32(record["Mileage"]);
					maxStage["Stage"] = Math.Max(Convert.ToInt32(maxStage["Stage"]), stage);
				}
				r["Gold"] = me["Gold"];
				r["Mileage"] = me["Mileage"];
				r["Items"] = me["Items"];
				r["AcceptCount"] = records.Count;
				return;
			}
			case "UploadAchievement":
				// A newly reported achievement gives its mileage, as the device's rule does.
				foreach (string id in ((Dictionary<string, object>)p["Achievement"]).Keys)
				{
					if (!((Dictionary<string, object>)me["Achievement"]).ContainsKey(id))
						me["Mileage"] = (int)me["Mileage"] + TableRows("achievements").Where(a => (string)a["id"] == id).Sum(a => TableInt(a, "mileage"));
				}
				foreach (string key in new[] { "Achievement", "Collection", "Costume", "Misc" })
				{
					var kept = (Dictionary<string, object>)me[key];
					foreach (var pair in (Dictionary<string, object>)p[key])
						kept[pair.Key] = pair.Value;
				}
				r["Mileage"] = me["Mileage"];
				r["RewardItems"] = new Dictionary<string, object>();
				return;
			case "RegisterReferer":
			{
				var referer = User((string)p["Referer"]);
				if ((string)me["Referer"] != "-")
					r["Code"] = -1;
				else if (referer == null || referer == me)
					r["Code"] = -2;
				else
				{
					me["Referer"] = referer["Id"];
					r["ResultMileage"] = me["Mileage"];
				}
				return;
			}
			case "PurchaseCash":
				throw new Refusal("the purchase receipt could not be verified");
			case "PurchaseItem":
			{
				var item = ShopItems.Find(i => (string)i["Id"] == (string)p["ItemId"]);
				if (item == null)
				{
					r["Code"] = -2;
					return;
				}
				if (!Pay(me, item))
				{
					r["Code"] = -1;
					return;
				}
				// Counted under the kind of item it is (its Type), or its Id when it names none.
				string kind = item.ContainsKey("Type") && !string.IsNullOrEmpty(item["Type"] as string) ? (string)item["Type"] : (string)item["Id"];
				AddItems(me, kind, Convert.ToInt32(item.ContainsKey("AddCount") ? item["AddCount"] : 1));
				if ((string)item["Id"] == "permit")
					me["PermitPurchasedStage"] = ((Dictionary<string, object>)me["MaxStage"])["Stage"];
				r["Result"] = me["Items"];
				r["Cash"] = me["Cash"];
				r["Gold"] = me["Gold"];
				r["Mileage"] = me["Mileage"];
				return;
			}
			case "UseItems":
				foreach (string id in Strings(p["IdList"]))
					AddItems(me, id, -1);
				r["Items"] = me["Items"];
				return;
			case "TryGacha":
			{
				// A gacha is a shop item; a "Daily" one draws once per UTC day.
				var gacha = ShopItems.Find(i => (string)i["Id"] == (string)p["GachaId"]);
				var drawn = (Dictionary<string, object>)me["GachaDrawn"];
				bool drawnToday = drawn.ContainsKey((string)p["GachaId"]) && ((DateTime)drawn[(string)p["GachaId"]]).Date == now.Date;
				if (gacha == null || GachaPrizes.Count == 0 || (gacha.ContainsKey("Daily") && (bool)gacha["Daily"] && drawnToday) || !CanPay(me, gacha))
				{
					r["Code"] = -1;
					return;
				}
				if ((bool)p["CheckOnly"])
					return;
				Pay(me, gacha);
				drawn[(string)p["GachaId"]] = now;
				var prize = GachaPrizes[random.Next(GachaPrizes.Count)];
				int count = Convert.ToInt32(prize.ContainsKey("Count") ? prize["Count"] : 1);
				if ((string)prize["Type"] == "collection")
				{
					var collection = (Dictionary<string, object>)me["Collection"];
					collection[(string)prize["Id"]] = (collection.ContainsKey((string)prize["Id"]) ? Convert.ToInt32(collection[(string)prize["Id"]]) : 0) + count;
				}
				else
					AddItems(me, (string)prize["Id"], count);
				r["PrizeItemGrade"] = prize.ContainsKey("Grade") ? prize["Grade"] : "";
				r["PrizeItemType"] = prize["Type"];
				r["PrizeItemId"] = prize["Id"];
				r["PrizeItemCount"] = count;
				r["ResultMileage"] = me["Mileage"];
				r["ResultCash"] = me["Cash"];
				return;
			}
			case "UseCoupon":
			{
				Dictionary<string, object> coupon;
				if (!coupons.TryGetValue((string)p["Code"], out coupon))
					throw new Refusal("unknown coupon");
				coupons.Remove((string)p["Code"]);
				foreach (var pair in coupon)
					r[pair.Key] = pair.Value;
				return;
			}
			case "ParticipateEvent":
			{
				string eventId = (string)p["EventId"];
				var joined = (List<object>)me["Events"];
				if (joined.Contains(eventId))
				{
					r["Code"] = -1;
					return;
				}
				joined.Add(eventId);
				var held = Events.Find(e => (string)e["Id"] == eventId);
				int reward = held != null && held.ContainsKey("RewardGem") ? Convert.ToInt32(held["RewardGem"]) : 0;
				me["Cash"] = (int)me["Cash"] + reward;
				r["RewardGem"] = reward;
				return;
			}
			case "IntroduceFriends":
				return;
		}
		throw new Refusal("unknown function " + function);
	}

	static Dictionary<string, object> User(string id)
	{
		return users.Find(u => (string)u["Id"] == id);
	}

	static List<string> Strings(object list)
	{
		return list == null ? new List<string>() : ((List<object>)list).Cast<string>().ToList();
	}

	static List<object> PermitsOf(Dictionary<string, object> user, int stage)
	{
		var permits = (Dictionary<string, object>)user["Permits"];
		string key = stage.ToString();
		if (!permits.ContainsKey(key))
			permits[key] = new List<object>();
		return (List<object>)permits[key];
	}

	static void MakeFriends(Dictionary<string, object> a, Dictionary<string, object> b)
	{
		var af = (List<object>)a["Friends"];
		var bf = (List<object>)b["Friends"];
		if (!af.Contains(b["Id"]))
			af.Add(b["Id"]);
		if (!bf.Contains(a["Id"]))
			bf.Add(a["Id"]);
	}

	static void AddMail(string from, string to, string type, int stage)
	{
		mails.Add(new Dictionary<string, object>
		{
			{ "Id", "mail" + nextMailId++ }, { "From", from }, { "To", to }, { "Type", type }, { "Stage", stage },
			{ "Time", DateTime.UtcNow }, { "Used", false },
		});
	}

	// The item's price in its currency ("Cash" when it names none).
	static string Balance(Dictionary<string, object> item)
	{
		string currency = item.ContainsKey("Currency") ? (string)item["Currency"] : "Cash";
		return currency == "Mileage" ? "Mileage" : currency == "Gold" ? "Gold" : "Cash";
	}

	static bool CanPay(Dictionary<string, object> user, Dictionary<string, object> item)
	{
		return (int)user[Balance(item)] >= Convert.ToInt32(item.ContainsKey("Price") ? item["Price"] : 0);
	}

	static bool Pay(Dictionary<string, object> user, Dictionary<string, object> item)
	{
		if (!CanPay(user, item))
			return false;
		int price = Convert.ToInt32(item.ContainsKey("Price") ? item["Price"] : 0);
		user[Balance(item)] = (int)user[Balance(item)] - price;
		if (Balance(item) == "Mileage")
			user["UsedMileage"] = (int)user["UsedMileage"] + price;
		return true;
	}

	static IEnumerable<Dictionary<string, object>> TableRows(string key)
	{
		if (table == null)
			table = ReadJson(Path.Combine("Resources", "WaterTossTable_retail.json"));
		return Rows(table, key);
	}

	// The data table's voucher rows of that type, in the table's order.
	static List<Dictionary<string, object>> Vouchers(string type)
	{
		return TableRows("voucher").Where(v => (string)v["type"] == type).ToList();
	}

	// A number of the data table, which holds them as text; an empty one is 0.
	static int TableInt(Dictionary<string, object> row, string key)
	{
		int value;
		return int.TryParse(row[key] as string, out value) ? value : 0;
	}

	// The daily combo row of that many days in a row (the last row once past it), as the device picks it.
	static int DailyComboMileage(int combo)
	{
		var rows = Vouchers("DailyCombo");
		if (rows.Count == 0)
			return 0;
		var row = combo <= TableInt(rows[rows.Count - 1], "days") ? rows.Find(v => TableInt(v, "days") == combo) : rows[rows.Count - 1];
		return row == null ? 0 : TableInt(row, "mileage");
	}

	// On the day a voucher falls due, the best tier whose condition the score meets, as the device picks it.
	static int VoucherMileage(int playDays, int score)
	{
		var platinum = Vouchers("AccPlayDay_PlatinumVoucher");
		var gold = Vouchers("AccPlayDay_GoldVoucher");
		var silver = Vouchers("AccPlayDay_SilverVoucher");
		int i = platinum.FindIndex(v => playDays <= TableInt(v, "days"));
		if (i < 0 || TableInt(platinum[i], "days") != playDays)
			return 0;
		foreach (var tier in new[] { platinum[i], gold[i], silver[i] })
		{
			if (TableInt(tier, "reward_condition") <= score)
				return TableInt(tier, "mileage");
		}
		return 0;
	}

	static void AddItems(Dictionary<string, object> user, string id, int count)
	{
		var items = (Dictionary<string, object>)user["Items"];
		items[id] = Math.Max(0, (items.ContainsKey(id) ? Convert.ToInt32(items[id]) : 0) + count);
	}

	static Dictionary<string, object> UserObject(Dictionary<string, object> user)
	{
		var sent = Record("_User", user);
		sent.Remove("Password");
		sent.Remove("DeviceId");
		return sent;
	}

	// A record as Parse sends one: its fields marked with the class they belong to.
	static Dictionary<string, object> Record(string className, Dictionary<string, object> fields)
	{
		var record = new Dictionary<string, object>(fields);
		record["__type"] = "Object";
		record["className"] = className;
		return record;
	}

	static object Clone(object value)
	{
		var dictionary = value as IDictionary;
		if (dictionary != null)
		{
			var copy = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in dictionary)
				copy[(string)entry.Key] = Clone(entry.Value);
			return copy;
		}
		var list = value as IList;
		if (list != null)
			return list.Cast<object>().Select(Clone).ToList();
		return value;
	}
}
