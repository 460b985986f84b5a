namespace Cloud
{
    public class ForceLinkFacebook
    {
        public class Request
        {
            public string name;
        }

        public class Response : Response<Request>
        {
        }

        public static Call CallAsync(string name)
        {
            var request = new Request();
            request.name = name;

            Call call = Backbone.CreateCallEx<Request, Response>("ForceLinkFacebook", request);
            // The value is passed as name but sent under the "FacebookId" key.
            call.param.Add("FacebookId", name);
            return call.Execute();
        }
    }
}
