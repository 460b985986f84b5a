using Parse;
using System.Collections.Generic;

namespace Cloud
{
    public class AddFriend
    {
        // The reply codes the server answers a refused pin with.
        public enum Code
        {
            NotFound = -1,
            AlreadyBecome = -2,
            GotoSNS = -3,
            AlreadyUseReferrerCode = -4,
        }

        public class Request
        {
            public string pin;
        }

        public class Response : Response<Request>
        {
            public List<object> result;
            public ParseObject friend;

            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    // Result and Friend are both read on any non-negative code and may be null if
                    // the server omits them.
                    result = json.Get<List<object>>("Result");
                    friend = json.GetObject("Friend");
                }                
            }
        }

        public static Call CallAsync(string pin)
        {
            var request = new Request();
            request.pin = pin;

            Call call = Backbone.CreateCallEx<Request, Response>("AddFriend", request);
            call.param.Add("Pin", pin);
            return call.Execute();
        }
    }
}
