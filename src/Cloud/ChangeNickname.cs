namespace Cloud
{
    public class ChangeNickname
    {
        // The reply code of a name the server refuses.
        public enum Code
        {
            ImpossibleNickname = -1,
        }

        public class Request
        {
            public string name;
            public bool skipCheck;
        }

        public class Response : Response<Request>
        {
            public string name;

            /// <summary>
            /// The name read back is the one the server stored, which the handler should use over
            /// the requested one.
            /// </summary>
            public override void Serialize(Json json)
            {
                if( this.code >= 0 )
                {
                    name = json.GetString("Name");
                }
            }
        }

        public static Call CallAsync(string name, bool skipCheck)
        {
            var request = new Request();
            request.name = name;
            request.skipCheck = skipCheck;

            Call call = Backbone.CreateCallEx<Request, Response>("ChangeNickname", request);
            // The server key is "Nickname" while the field is name.
            call.param.Add("Nickname", name);
            call.param.Add("SkipCheck", skipCheck);
            return call.Execute();
        }
    }
}
