namespace Cloud
{
    public class GetServerInfo
    {
        public class Response : Cloud.Response
        {
            public string name;
            public string version;

            public override void Serialize(Json json)
            {
                // A negative code means failure, so the server fields are left null.
                if( this.code < 0 )
                    return;

                name = json.GetString("ServerName");
                version = json.GetString("ServerVersion");
            }
        }

        public static Call CallAsync()
        {
            Call call = Backbone.CreateCall<Response>("GetServerInfo");
            return call.Execute();
        }
    }
}
