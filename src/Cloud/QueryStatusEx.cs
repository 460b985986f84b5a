using System.Collections.Generic;
using Parse;

namespace Cloud
{
	public class QueryStatusEx
	{
		public class Request
		{
			public List<string> FacebookFriends;
		}
		
		public class Response : Response<Request>
		{
			public List<ParseObject> Mails;
			public List<ParseObject> RelatedUsers;
			
			public override void Serialize(Json json)
			{
				// Unlike the other calls, any nonzero code skips parsing, including a positive
				// one. Mails and RelatedUsers then stay null.
				if (code != 0) return;
				Mails = json.GetList<ParseObject> ("Mails");
				RelatedUsers = json.GetList<ParseObject> ("RelatedUsers");
			}
		}	
		
		public static Call CallAsync(List<string> facebookFriends)
		{
			var request = new Request ();
			request.FacebookFriends = facebookFriends;

			var call = Backbone.CreateCallEx<Request, Response>("QueryStatusEx", request);
			call.param.Add("FacebookFriends", facebookFriends);
			return call.Execute ();
		}	
	}
}
