using Parse;
using System.Collections.Generic;

namespace Cloud
{ 
    public class QueryFriendsStageClear
    {
        public class Request
        {
            public int stage;
            public List<string> facebookIds;
        }

        public class Response : Response<Request>
        {
            // Server Response Value
            public List<ParseObject>    friendStageClears;

            public override void Serialize(Json json)
            {
                if ( this.code >= 0 ) {
                    friendStageClears = json.GetList<ParseObject>("StageClears");
                }
            }
        }

        public static Call CallAsync(int stage, List<string> facebookIds)
        {
            var request = new Request();
            request.stage      = stage;
            request.facebookIds = facebookIds;

            Call call = Backbone.CreateCallEx<Request, Response>("QueryFriendsStageClear", request);
            call.param.Add("Stage", stage);    
            // The ids go under "Ids", not "FacebookIds" as in QueryFacebookUsersEx.
            call.param.Add("Ids", facebookIds);
            return call.Execute();     
        }
    }
}
