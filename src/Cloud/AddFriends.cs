using Parse;
using System.Collections.Generic;

namespace Cloud
{
    public class AddFriends
    {
        public class Request
        {
            public List<string> ids;
        }

        public class Response : Response<Request>
        {
            public List<object> deletedFriendSlots;

            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    // Read from the "Friends" key despite the field name.
                    this.deletedFriendSlots = json.Get<List<object>>("Friends");
                }
            }
        }

        public static Call CallAsync(List<string> ids)
        {
            var request = new Request();
            request.ids = ids;            

            Call call = Backbone.CreateCallEx<Request, Response>("AddFriends", request);
            call.param.Add("Ids", ids);
            return call.Execute();
        }
    }
}
