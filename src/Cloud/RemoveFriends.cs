using System.Collections.Generic;

namespace Cloud
{
    public class RemoveFriends
    {
        public class Request
        {
            public List<string> ids;
        }

        public class Response : Response<Request>
        {
            public List<object> friendIds;
            public List<object> removedIds;
            public List<object> invalidIds;

            /// <summary>
            /// All three lists come from separate keys; any missing one stays null.
            /// </summary>
            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    friendIds = json.Get<List<object>>("FriendIds");
                    removedIds = json.Get<List<object>>("RemovedIds");
                    invalidIds = json.Get<List<object>>("InvalidIds");
                }
            }
        }

        public static Call CallAsync(List<string> facebookIds)
        {
            var request = new Request();
            request.ids = facebookIds;

            Call call = Backbone.CreateCallEx<Request, Response>("RemoveFriends", request);
            call.param.Add("Ids", facebookIds);
            return call.Execute();
        }
    }
}
