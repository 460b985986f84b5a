namespace  Cloud
{
    public   class   DropOutAccount
    {
        public   class   Response   :   Cloud.Response
        {
        }   //   Response

        //   api  call
        public   static   Call   CallAsync()
        {
            // Carries no parameters; the server acts on the signed-in user.
            Call   call   =   Backbone.CreateCall<Response>("DropOutAccount");

            return   call.Execute();
        }
    }
}
