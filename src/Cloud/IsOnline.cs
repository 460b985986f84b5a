namespace Cloud
{
    public class IsOnline
    {
        /// <summary>
        /// Carries only the code; a reply with any non-negative code shows the server answered.
        /// </summary>
        public class Response : Cloud.Response
        {
        }

        public static Call CallAsync()
        {
            Call call = Backbone.CreateCall<Response>("IsOnline");
            return call.Execute();
        }
    }
}
