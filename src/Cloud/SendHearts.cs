using System;
using System.Collections.Generic;
using Parse;

namespace Cloud
{
	public class SendHearts 
	{
		public class Request
		{
			public List<string> ReceiverIds;
		}
		
		public class Response : Response<Request>
		{
			public List<string> SuccessIds;
			public List<string> NotReceivedYetIds;
			public List<string> NotEnoughTimeIds;
			public DateTime Time;
			
			public override void Serialize(Json json)
			{
				// A negative code stops parsing, so the lists stay null and Time keeps its
				// default. Callers must check code before reading them.
				if (code < 0) return;
				
				SuccessIds = json.GetList<string>("SuccessIds");
				NotReceivedYetIds = json.GetList<string>("NotReceivedYetIds");
				NotEnoughTimeIds = json.GetList<string>("NotEnoughTimeIds");
				Time = json.GetDateTime("Time");				
			}
		}	
		
		public static Call CallAsync(List<string> receiverIds)
		{
			var request = new Request ();
			request.ReceiverIds = receiverIds;
			// The server function name must match the cloud function exactly.
			var call = Backbone.CreateCallEx<Request, Response> ("SendHearts", request);
			// ReceiverIds is kept on the request too.
			call.param.Add ("ReceiverIds", receiverIds);
			return call.Execute ();		
		}	
	}
	
}
