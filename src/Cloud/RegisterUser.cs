using Parse;
using System;


namespace Cloud
{
    public class RegisterUser
    {
        public class Request
        {
            public string deviceId;
            public string password;
            public DateTime eulaTime;
            public string version;
            public string device;
        }

        public class Response : Response<Request>
        {
            public ParseUser result;

            public string message;

            /// <summary>
            /// "Result" means different things by code: a user object when code is zero or more, a
            /// text message when code is -1; other negative codes leave both null.
            /// </summary>
            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    result = json.GetUser("Result");
                }
                if( this.code == -1 )
                {
                    message = json.GetString("Result");
                }
            }
        }

        public static Call CallAsync(string deviceId, string password, DateTime eulaTime, string version, string device)
        {
            var request = new Request();
            request.deviceId = deviceId;
            request.password = password;
            request.eulaTime = eulaTime;
            request.version = version;
            request.device = device;

            Call call = Backbone.CreateCallEx<Request, Response>("RegisterUser", request);

            call.param.Add("DeviceId", deviceId);
            call.param.Add("Password", password);
            // EulaTime is sent as a DateTime; the Parse SDK encodes it as a date value.
            call.param.Add("EulaTime", eulaTime);
            call.param.Add("Version", version);
            call.param.Add("Device", device);
            // The install referrer is read from native code at call time; it is not kept in the
            // Request.
            call.param.Add("Referer", NativeCall.GetReferrer());

            return call.Execute();
        }
    }
}
