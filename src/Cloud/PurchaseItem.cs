using System.Collections.Generic;

namespace Cloud
{
    public class PurchaseItem
    {
        public class Request
        {
            public string itemId;
        }

        public class Response : Response<Request>
        {
            public Dictionary<string, object> result;
            public int cash;
            public int gold;
            public int mileage;

            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    // Result is read as a dictionary; cash, gold and mileage are balances after
                    // the purchase.
                    this.result = json.GetDictionary("Result");
                    this.cash= json.GetInt("Cash");
                    this.gold= json.GetInt("Gold");
                    this.mileage = json.GetInt("Mileage");
                }
            }
        }

        public static Call CallAsync(string itemId)
        {
            var request = new Request();
            request.itemId = itemId;

            Call call = Backbone.CreateCallEx<Request, Response>("PurchaseItem", request);

            call.param.Add("ItemId", itemId);
            return call.Execute();
        }
    }
}
