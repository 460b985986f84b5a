using System.Collections.Generic;

namespace Cloud
{
    public class UploadAchievement
    {
        public class Request
        {
            public Dictionary<string, bool> achievements;
            public Dictionary<string, int> collections;
            public Dictionary<string, string> costumes;
            public int sharkCount;
        }

        public class Response : Response<Request>
        {
            public int mileage;
            public Dictionary<string, object> itemIndexes;

            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    mileage = json.GetInt("Mileage");
                    // RewardItems is read as a raw dictionary; its values are left as objects for
                    // the caller to convert.
                    itemIndexes = json.Get<Dictionary<string, object>>("RewardItems");
                }
            }
        }

        public static Call CallAsync(Dictionary<string, bool> achievements, Dictionary<string, int> collections, Dictionary<string, string> costumes, int sharkCount)
        {
            var request = new Request();
            request.achievements = achievements;
            request.collections = collections;
            request.costumes = costumes;
            request.sharkCount = sharkCount;

            Call call = Backbone.CreateCallEx<Request, Response>("UploadAchievement", request);

            call.param.Add("Achievement", achievements);
            call.param.Add("Collection", collections);
            call.param.Add("Costume", costumes);
            // sharkCount is wrapped in a nested "Misc" dictionary rather than sent at the top
            // level, so the server reads it as Misc.SharkCount.
            var misc = new Dictionary<string, object>();
            misc.Add("SharkCount", sharkCount);
            call.param.Add("Misc", misc);
            return call.Execute();
        }
    }
}
