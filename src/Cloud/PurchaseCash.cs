using Parse;


namespace Cloud
{
    public class PurchaseCash
    {
        public class Request
        {
            public string itemId;
            public string signature;
            public string signedData;
            public string market;
        }

        public class Response : Response<Request>
        {
            public Json items;
            public int cash;
            public int gold;
            public int mileage;

            public override void Serialize(Json json)
            {
                // Any non-negative code fills the balances and Items.
                if( this.code >= 0 )
                {
                    this.items = json.GetJson("Items");
                    this.cash = json.GetInt("Cash");
                    this.gold = json.GetInt("Gold");
                    this.mileage = json.GetInt("Mileage");
                }
            }
        }

        public static Call CallAsync(string itemId, string signature, string signedData, string market)
        {
            var request = new Request();
            request.itemId = itemId;
            request.signature = signature;
            request.signedData = signedData;
            request.market = market;

            Call call = Backbone.CreateCallEx<Request, Response>("PurchaseCash", request);
            call.param.Add("ItemId", itemId);
            // The store signature and signed data are forwarded unchanged so the server can check
            // the purchase.
            call.param.Add("Signature", signature);
            call.param.Add("SignedData", signedData);
            call.param.Add("Market", market);
            return call.Execute();
        }
    }
}
