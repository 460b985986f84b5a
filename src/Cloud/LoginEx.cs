using Parse;
using System;
using System.Collections.Generic;

namespace Cloud
{
    public class LoginEx
    {
        public class Request
        {
            public string version;
            public int heart;
            public int gmtModifier;
        }

        public class Response : Response<Request>
        {
            public DateTime time;
            public string deprecatedVersion;
            public int dailyAccumulatedDays;
            public int sequentialLoginDays;
            public bool doDailyReward;
            public List<ParseObject> items;
            public List<ParseObject> events;
            public Dictionary<string, object> heartSentTimes;

            public DateTime utc;
            public string message;

            /// <summary>
            /// Only code 0 fills the login data; positive codes read nothing, unlike most calls
            /// here that accept any non-negative code.
            /// </summary>
            public override void Serialize(Json json)
            {
                if( this.code == 0 )
                {
                    this.time = json.GetDateTime("Result");
                    this.deprecatedVersion = json.GetString("DeprecatedVersion");
                    this.dailyAccumulatedDays = json.GetInt("AccPlayDay");
                    this.sequentialLoginDays = json.GetInt("DailyCombo");
                    this.doDailyReward = json.GetBool("DailyLogin");
                    this.heartSentTimes = json.GetDictionary("HeartSentTime");
                    this.items = json.GetList<ParseObject>("ItemInfoes");
                    this.events = json.GetList<ParseObject>("EventInfoes");
                }
                else if( this.code == -3 )
                {
                    this.utc = json.GetDateTime("Result");
                    this.message = json.GetString("Message");
                }
            }
        }

        public static Call CallAsync(string appVersion, int heart, int gmtModifier)
        {
            var request = new Request();
            request.version = appVersion;
            request.heart = heart;
            request.gmtModifier = gmtModifier;

            Call call = Backbone.CreateCallEx<Request, Response>("LoginEx", request);

            call.param.Add("Version", appVersion);
            // Heart and GMTModifier are sent as ints; the server receives the local heart count
            // and time-zone offset as given.
            call.param.Add("Heart", heart);
            call.param.Add("GMTModifier", gmtModifier);

            return call.Execute();
        }
    }
}
