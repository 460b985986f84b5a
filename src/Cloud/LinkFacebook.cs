namespace Cloud
{
    public class LinkFacebook
    {
        public class Request
        {
            public string facebookId;
        }

        public class Response : Response<Request>
        {
            public int rewardMileage;
            public int totalMileage;

            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    // "Reward" is what this link granted and "TotalMileage" the balance after it.
                    rewardMileage = json.GetInt("Reward");
                    totalMileage = json.GetInt("TotalMileage");
                }
            }
        }

        public static Call CallAsync(string facebookId)
        {
            var request = new Request();
            request.facebookId = facebookId;

            Call call = Backbone.CreateCallEx<Request, Response>("LinkFacebook", request);
            call.param.Add("FacebookId", facebookId);
            return call.Execute();
        }
    }
}
