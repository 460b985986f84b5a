using System.Collections.Generic;

namespace Cloud
{
    public class AddIgnoredFriends
    {
        public class Request
        {
            public List<string> ids;
        }

        public class Response : Response<Request>
        {
            public List<object> ignoredFriends;

            public override void Serialize(Json json)
            {
                if (this.code >= 0)
                {
                    // The reply is the whole ignored list after the change, not just the ids
                    // added.
                    ignoredFriends = json.Get<List<object>>("IgnoredFriends");
                }
            }
        }

        public static Call CallAsync(List<string> facebookIds)
        {
            var request = new Request();
            request.ids = facebookIds;

            Call call = Backbone.CreateCallEx<Request, Response>("AddIgnoredFriends", request);
            call.param.Add("Ids", facebookIds);
            return call.Execute();
        }
    }
}
