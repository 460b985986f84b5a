namespace Cloud
{
    public class TryGacha
    {
        public class Request
        {
            public string gachaId;
            public bool checkOnly;
        }

        public class Response : Response<Request>
        {
            public string itemGrade;

            public string type;

            public string id;

            public int count;
            public int mileage;
            public int cash;

            public override void Serialize(Json json)
            {
                // Only code 0 fills the prize fields; with checkOnly the server may answer with
                // another code and no prize.
                if( this.code == 0 )
                {
                    itemGrade = json.GetString("PrizeItemGrade"); //PrizeItemGrade
                    type = json.GetString("PrizeItemType"); //PrizeItemType
                    id = json.GetString("PrizeItemId"); //PrizeItemId
                    count = json.GetInt("PrizeItemCount"); //PrizeItemCount
                    mileage = json.GetInt("ResultMileage"); //ResultMileage
                    // mileage and cash are the balances after the draw.
                    cash = json.GetInt("ResultCash"); //ResultCash
                }
            }
        }

        public static Call CallAsync(string gachaId, bool checkOnly)
        {
            var request = new Request();
            request.gachaId = gachaId;
            request.checkOnly = checkOnly;

            Call call = Backbone.CreateCallEx<Request, Response>("TryGacha", request);
            call.param.Add("GachaId", gachaId);
            call.param.Add("CheckOnly", checkOnly);
            return call.Execute();
        }
    }
}
