using Parse;

namespace Cloud
{
	public class IntroduceFriends
	{
		public class Response : Cloud.Response
		{
		}
		
		public static Call CallAsync()
		{
			// The call has no request and the response has no fields, so only code matters.
			var call = Backbone.CreateCall<Response> ("IntroduceFriends");
			return call.Execute ();		
		}	
		
	}
	
	
}
