using System.Collections.Generic;
using Parse;

namespace Cloud
{
	public class RequestPermits 
	{
		public class Request
		{
			public List<string> ReceiverIds;
			public int Stage;
		}
		
		public class Response : Response<Request>
		{
			public List<string> SuccessIds;
			public List<string> AlreadyPermittedIds;
			public List<string> AlreadySentIds;
			
			public override void Serialize(Json json)
			{
				// On a negative code all three lists stay null.
				if (code < 0) return;
				
				SuccessIds = json.GetList<string>("SuccessIds");
				AlreadyPermittedIds = json.GetList<string>("AlreadyPermittedIds");
				AlreadySentIds = json.GetList<string>("AlreadySentIds");
			}
		}	
		
		public static Call CallAsync(List<string> receiverIds, int stage)
		{
			var request = new Request ();
			request.ReceiverIds = receiverIds;
			request.Stage = stage;
			
			// Stage goes to the server along with the receivers.
			var call = Backbone.CreateCallEx<Request, Response> ("RequestPermits", request);
			call.param.Add("ReceiverIds", receiverIds);
			call.param.Add("Stage", stage);
			return call.Execute ();		
		}	
	}
	
}
