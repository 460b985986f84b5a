using System.Collections.Generic;
using Parse;

namespace Cloud
{
	public class UseMessages 
	{
		public class Request
		{
			public List<string> MailIds;
		}
		
		public class Response : Response<Request>
		{
			public int TotalCash;
			public int TotalMileage;
			public Json TotalItems;
			
			public override void Serialize(Json json)
			{
				// On a negative code the totals stay 0 and TotalItems stays null.
				if (code < 0) return;
				
				TotalCash = json.GetInt("TotalCash");
				TotalMileage = json.GetInt("TotalMileage");
				TotalItems = json.GetJson("TotalItems");
			}
		}	
		
		public static Call CallAsync(List<string> mailIds)
		{
			var request = new Request ();
			request.MailIds = mailIds;
			
			var call = Backbone.CreateCallEx<Request, Response> ("UseMessages", request);
			// MailIds is sent and kept on the request.
			call.param.Add("MailIds", mailIds);
			return call.Execute ();		
		}	
	}
	
}
