using System;


namespace Cloud
{
    public class ReportCrash
    {
        public class Request
        {
            public string deviceId;
            public string version;
            public string type;
            public string content;
        }

        public class Response : Response<Request>
        {
        }

        /// <summary>
        /// The request copy lets the handler know which report this reply belongs to; the reply has
        /// no fields of its own.
        /// </summary>
        public static Call CallAsync(string deviceId, string version, string type, string content)
        {
            var request = new Request();
            request.deviceId = deviceId;
            request.version = version;
            request.type = type;
            request.content = content;

            // Parameter names are the server's keys and must match its spelling exactly.
            Call call = Backbone.CreateCallEx<Request, Response>("ReportCrash", request);
            call.param.Add("DeviceId", deviceId);
            call.param.Add("Version", version);
            call.param.Add("Type", type);
            call.param.Add("Content", content);
            return call.Execute();
        }
    }
}
