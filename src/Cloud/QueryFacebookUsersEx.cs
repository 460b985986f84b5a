using Parse;
using System.Collections.Generic;

namespace Cloud
{
    public class QueryFacebookUsersEx
    {
        public class Request
        {
            public List<string> facebookIds;
        }

        public class Response : Response<Request>
        {
            public List<ParseUser> users;

            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    // Only users the server found are returned, so the list can be shorter than
                    // facebookIds.
                    users = json.GetList<ParseUser>("Users");
                }
            }
        }

        public static Call CallAsync(List<string> facebookIds)
        {
            var request = new Request();
            request.facebookIds = facebookIds;

            Call call = Backbone.CreateCallEx<Request, Response>("QueryFacebookUsersEx", request);
            call.param.Add("FacebookIds", facebookIds);
            return call.Execute();
        }
    }
}
