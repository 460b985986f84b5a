using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Parse;
using Melvezo;
using WaterToss;

/// <summary>
/// Logs the player in on RequestLogin: PreLogin asks whether the device has an account,
/// RegisterUser makes one for a new player, the Parse log-in brings the profile, and LoginEx
/// opens the day's session. Each step runs from the reply of the one before.
/// </summary>
public class LoginController : Module
{
    public class RequestLogin : MessageBase
    {
    }

    public class LoginFinished : MessageBase
    {
        public bool Succeeded;
    }

    public class AccountBlockedPopup : MessageBase
    {
        public string reason;
    }

    public class LowVersion : MessageBase
    {
    }

    public class ServerMaintenanced : MessageBase
    {
        public string message;
    }

    // The Parse log-in ends on a worker thread; its user comes back through the sync queue.
    public class LoggedIn : MessageBase
    {
        public ParseUser user;
    }

    // PreLogin's code for a device that has no account yet.
    const int NoAccount = -1;

    string deviceId;
    string password;

    [Handler]
    void Handler_RequestLogin(RequestLogin message)
    {
        if (Model.userInfo.LoginState == UserInfo.Login.Progressing)
        {
            return;
        }

        Model.userInfo.LoginState = UserInfo.Login.Progressing;

        // The config's DeviceId stands in for the device's own id on development builds.
        deviceId = GameSystem.config["DeviceId"];
        if (string.IsNullOrEmpty(deviceId))
        {
            deviceId = Helper.MakeDeviceId();
        }
        password = MakePassword(deviceId);

        Cloud.PreLogin.CallAsync(deviceId, password);
    }

    [Handler]
    void Handler_PreLogin_Response(Cloud.PreLogin.Response response)
    {
        if (response.exception)
        {
            Finish(false);
            return;
        }

        if (response.code == NoAccount)
        {
            Cloud.RegisterUser.CallAsync(deviceId, password, Model.userInfo.EulaAcceptTime, AppVersion, Helper.MakeDeviceString());
            return;
        }

        if (response.code < 0)
        {
            Finish(false);
            return;
        }

        // A newer version on the store is only recommended; the log-in goes on.
        Model.serverInfo.RecentAppVersion = response.version;
        if (!string.IsNullOrEmpty(response.version) && CompareVersion(AppVersion, response.version) < 0)
        {
            GameSystem.Dispatch(new ParseController.RecommendUpdatePopup(), "ParseController/RecommendUpdatePopup");
        }

        LogIn();
    }

    [Handler]
    void Handler_RegisterUser_Response(Cloud.RegisterUser.Response response)
    {
        if (response.exception || response.code < 0)
        {
            Debug.LogError("LoginController: RegisterUser failed: " + response.message);
            Finish(false);
            return;
        }

        LogIn();
    }

    void LogIn()
    {
        ParseUser.LogInAsync(deviceId, password).ContinueWithCatch(task =>
        {
            var loggedIn = new LoggedIn();
            if (!task.IsFaulted)
            {
                loggedIn.user = task.Result;
            }
            GameSystem.syncMessageQueue.Enqueue(loggedIn);
        });
    }

    [Handler]
    void Handler_LoggedIn(LoggedIn message)
    {
        if (message.user == null)
        {
            Finish(false);
            return;
        }

        Model.userInfo.Profile = new ParseUserInfo(message.user);
        Model.userInfo.UserId = Model.userInfo.Profile.usrId;

        if (Model.userInfo.Profile.blockTime > DateTime.UtcNow)
        {
            GameSystem.Dispatch(new AccountBlockedPopup { reason = Model.userInfo.Profile.blockReason }, "ParseController/AccountBlockedPopup");
            Finish(false);
            return;
        }

        int gmtModifier = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;
        Cloud.LoginEx.CallAsync(AppVersion, Model.gameInfo.heartAmount, gmtModifier);
    }

    [Handler]
    void Handler_LoginEx_Response(Cloud.LoginEx.Response response)
    {
        if (response.exception)
        {
            Finish(false);
            return;
        }

        if (response.code == -3)
        {
            GameSystem.Dispatch(new ServerMaintenanced { message = response.message });
            Finish(false);
            return;
        }

        if (response.code != 0)
        {
            Finish(false);
            return;
        }

        if (!string.IsNullOrEmpty(response.deprecatedVersion) && CompareVersion(AppVersion, response.deprecatedVersion) <= 0)
        {
            GameSystem.Dispatch(new LowVersion(), "ParseController/LowVersion");
            Finish(false);
            return;
        }

        // The profile was read before LoginEx counted this day's log-in.
        ParseUser user = Model.userInfo.Profile.parseUser;
        user["DailyCombo"] = response.sequentialLoginDays;
        user["AccPlayDay"] = response.dailyAccumulatedDays;
        if (response.heartSentTimes != null)
        {
            Model.userInfo.Profile.heartSentTimes = response.heartSentTimes;
        }

        Model.userInfo.IsNewDay = response.doDailyReward;
        Model.serverInfo.AppVersion = AppVersion;
        Model.serverInfo.SetEventsFromParse(response.events);
        Model.shopInfo.SetShopInfoFromParse(response.items);

        // Cash is kept by the server; mileage is counted on the device.
        Model.gameInfo.cash = Model.userInfo.Profile.cash;

        Model.userInfo.IsOnline = true;
        Model.userInfo.RefreshActiveFriends(true);
        Finish(true);

        // The log-in's sync is the one that may upload without Facebook.
        GameSystem.Dispatch(new SyncController.RequestSync(), "Login");
    }

    void Finish(bool succeeded)
    {
        Model.userInfo.LoginState = succeeded ? UserInfo.Login.Success : UserInfo.Login.Faulted;
        if (!succeeded)
        {
            Model.userInfo.IsOnline = false;
        }

        Debug.Log("LoginController: " + (succeeded ? "logged in as " + Model.userInfo.UserId : "log-in failed"));
        GameSystem.Dispatch(new LoginFinished { Succeeded = succeeded });
    }

    static string AppVersion
    {
        get { return GameSystem.config["Version"]; }
    }

    /// <summary>
    /// The account's password is made from the device id, so the same device always logs in to
    /// the same account.
    /// </summary>
    static string MakePassword(string deviceId)
    {
        using (var sha = SHA256.Create())
        {
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(deviceId));
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }

    /// <summary>
    /// Compares dotted versions part by part as numbers; a missing part counts as 0.
    /// </summary>
    static int CompareVersion(string a, string b)
    {
        string[] pa = a.Split('.');
        string[] pb = b.Split('.');
        for (int i = 0; i < Math.Max(pa.Length, pb.Length); ++i)
        {
            int na = i < pa.Length ? int.Parse(pa[i]) : 0;
            int nb = i < pb.Length ? int.Parse(pb[i]) : 0;
            if (na != nb)
            {
                return na.CompareTo(nb);
            }
        }
        return 0;
    }
}
