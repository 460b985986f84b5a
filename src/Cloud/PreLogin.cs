using Parse;

namespace Cloud
{
    public class PreLogin
    {
        public class Request
        {
            public string deviceId;
            public string password;
        }

        public class Response : Response<Request>
        {
            public string version;

            /// <summary>
            /// Only code 0 reads the version string; any other code leaves version null.
            /// </summary>
            public override void Serialize(Json json)
            {
                if( this.code == 0 )
                {
                    version = json.GetString("Result");
                }
            }
        }

        public static Call CallAsync(string deviceId, string password)
        {
            var request = new Request();
            request.deviceId = deviceId;
            request.password = password;

            Call call = Backbone.CreateCallEx<Request, Response>("PreLogin", request);
            call.param.Add("DeviceId", deviceId);
            call.param.Add("Password", password);
            return call.Execute();
        }
    }
}
