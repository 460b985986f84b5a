namespace Cloud
{
    public class RegisterReferer
    {
        public class Request
        {
            public string referer;
        }

        public class Response : Response<Request>
        {
            public int mileage;

            /// <summary>
            /// mileage is the resulting total from the server, not the amount added.
            /// </summary>
            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    mileage = json.GetInt("ResultMileage");
                }
            }
        }

        public static Call CallAsync(string referer)
        {
            var request = new Request();
            request.referer = referer;

            Call call = Backbone.CreateCallEx<Request, Response>("RegisterReferer", request);
            call.param.Add("Referer", referer);
            return call.Execute();
        }
    }
}
