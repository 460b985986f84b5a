using System.Collections.Generic;
using Melvezo;
using WaterToss;

/// <summary>
/// Facebook wrapper: initialises the SDK, logs in and fetches the player's own profile and the
/// Facebook friends, reporting each step with a message.
/// </summary>
public class FBController : Module
{
    public class Initialized : MessageBase
    {
        public bool IsLoggedIn;
    }

    public class LoggedIn : MessageBase
    {
        public bool Succeeded;
    }

    /// <summary>
    /// Sent when the player's profile and friend list have been fetched (or failed to be).
    /// </summary>
    public class UsersFetched : MessageBase
    {
        public bool Succeeded;
    }

    public class FacebookUser
    {
        public string id;
        public string name;
    }

    const string LoginScope = "public_profile,user_friends";

    bool useAccessToken;

    /// <summary>
    /// The logged-in player's own Facebook profile; null until fetched.
    /// </summary>
    public FacebookUser User { get; private set; }

    /// <summary>
    /// Facebook users by id: the player and the player's Facebook friends.
    /// </summary>
    public Dictionary<string, FacebookUser> FriendshipList = new Dictionary<string, FacebookUser>();

    public bool IsLoggedIn
    {
        get { return FB.IsLoggedIn; }
    }

    /// <summary>
    /// True when the logged-in Facebook account is the one linked to the server account.
    /// </summary>
    public bool IsLinked
    {
        get
        {
            return User != null && Model.userInfo.Profile != null
                && Model.userInfo.Profile.facebookId == User.id;
        }
    }

    public static string FullPictureUrl(string facebookId, int width, int height)
    {
        return string.Format("https://graph.facebook.com/{0}/picture?width={1}&height={2}", facebookId, width, height);
    }

    /// <summary>
    /// Without the access token a session left from before is not used.
    /// </summary>
    public void Init(bool useAccessToken)
    {
        this.useAccessToken = useAccessToken;
        FB.Init(OnInitComplete);
    }

    void OnInitComplete()
    {
        if (!useAccessToken && FB.IsLoggedIn)
        {
            FB.Logout();
        }

        GameSystem.Dispatch(new Initialized { IsLoggedIn = FB.IsLoggedIn });

        // A session restored by the token goes on to fetch the users, as after a log-in.
        if (FB.IsLoggedIn)
        {
            FetchUsers();
        }
    }

    public void Login()
    {
        FB.Login(LoginScope, OnLogin);
    }

    void OnLogin(FBResult result)
    {
        bool succeeded = result.Error == null && FB.IsLoggedIn;
        GameSystem.Dispatch(new LoggedIn { Succeeded = succeeded });

        if (succeeded)
        {
            FetchUsers();
        }
    }

    public void Logout()
    {
        FB.Logout();
        User = null;
        FriendshipList.Clear();
    }

    void FetchUsers()
    {
        FB.API("/me?fields=id,name", OnMeFetched);
    }

    void OnMeFetched(FBResult result)
    {
        var me = result.Error == null ? MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object> : null;
        if (me == null)
        {
            GameSystem.Dispatch(new UsersFetched { Succeeded = false });
            return;
        }

        User = ToUser(me);
        FriendshipList.Clear();
        FriendshipList[User.id] = User;

        FB.API("/me/friends?fields=id,name", OnFriendsFetched);
    }

    void OnFriendsFetched(FBResult result)
    {
        var answer = result.Error == null ? MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object> : null;
        var data = answer != null && answer.ContainsKey("data") ? answer["data"] as List<object> : null;
        if (data == null)
        {
            GameSystem.Dispatch(new UsersFetched { Succeeded = false });
            return;
        }

        foreach (var entry in data)
        {
            var friend = entry as Dictionary<string, object>;
            if (friend != null)
            {
                var user = ToUser(friend);
                FriendshipList[user.id] = user;
            }
        }

        GameSystem.Dispatch(new UsersFetched { Succeeded = true });
    }

    static FacebookUser ToUser(Dictionary<string, object> fields)
    {
        object id, name;
        fields.TryGetValue("id", out id);
        fields.TryGetValue("name", out name);
        return new FacebookUser { id = id as string, name = name as string };
    }
}
