using Parse;
using System.Collections.Generic;

namespace Cloud
{
    public class QueryStageClear
    {
        public class Response : Cloud.Response
        {
            public List<ParseObject> stageClears;

            /// <summary>
            /// A failure leaves stageClears null rather than empty.
            /// </summary>
            public override void Serialize(Json json)
            {
                if (code >= 0)
                {
                    stageClears = json.GetList<ParseObject>("StageClears");
                }
            }
        }

        public static Call CallAsync()
        {
            Call call = Backbone.CreateCall<Response>("QueryStageClear");
            return call.Execute();
        }
    }
}
