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
				// On a negative Result the totals stay 0 and TotalItems stays null.
				if (Result < 0) return;
				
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
			// MailIds is recorded in History alongside the request.
			call.History.Add("MailIds", mailIds);
			return call.Execute ();		
		}	
	}
	
}
