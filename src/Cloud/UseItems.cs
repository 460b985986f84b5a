using Parse;
using System.Collections.Generic;

namespace Cloud
{
    public class UseItems
    {
        public class Request
        {
            public List<string> idList;
        }

        public class Response : Response<Request>
        {
            public Json items;

            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    // Items is kept as Json for the caller to read.
                    items = json.GetJson("Items");
                }
            }
        }

        public static Call CallAsync(List<string> idList)
        {
            var request = new Request();
            request.idList = idList;

            Call call = Backbone.CreateCallEx<Request, Response>("UseItems", request);

            call.param.Add("IdList", idList);
            return call.Execute();
        }
    }
}
