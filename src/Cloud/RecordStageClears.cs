using System.Collections.Generic;

namespace Cloud
{
    public class RecordStageClears
    {
        public class Request
        {
            public List<StageRecord> records;
        }

        public class Response : Response<Request>
        {
            // Server Response Value

            public int gold;
            public int currentMileage;
            public Json items;
            public int acceptCount;

            public override void Serialize(Json json)
            {
                if ( code >= 0 )
                {
                    gold = json.GetInt("Gold");
                    currentMileage = json.GetInt("Mileage");
                    items = json.GetJson("Items");
                    // acceptCount is how many of the sent records the server took, which may be
                    // fewer than records.Count.
                    acceptCount = json.GetInt("AcceptCount");
                }
            }
        }

        public static Call CallAsync(List<StageRecord> records)
        {
            var request = new Request();
            request.records = records;

            Call call = Backbone.CreateCallEx<Request, Response>("RecordStageClears", request);

            //params setting
            List<Dictionary<string, object>> recordList = new List<Dictionary<string, object>>();
            // An empty list still sends an empty "Records" array; a null list throws here before
            // Execute.
            for (int i = 0; i < records.Count; ++i ) {
                StageRecord record = records[i];

                var _param = new Dictionary<string, object>();

                _param.Add("Stage", record.Stage);
                _param.Add("Time", record.Score);
                _param.Add("Star", record.Star);
                _param.Add("Gold", record.Gold);
                _param.Add("Mileage", record.Mileage);
                // The key is "TryUntilClear" while the value is ClearWithoutDie.
                _param.Add("TryUntilClear", record.ClearWithoutDie);
                _param.Add("UsedItems", record.UsedItemCount);

                recordList.Add(_param);
            }


            call.param.Add( "Records", recordList );

            return call.Execute();
        }
    }
}
