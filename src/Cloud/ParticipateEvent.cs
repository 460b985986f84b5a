namespace Cloud
{
	public class ParticipateEvent
	{
		public class Request
		{
			public string EventId;
		}
		
		public class Response : Response<Request>
		{
			public int RewardGem;
			
			public override void Serialize(Json json)
			{
				// On a negative code RewardGem stays 0.
				if (code < 0) return;
				RewardGem = json.GetInt("RewardGem");
			}
		}	
		
		public static Call CallAsync(string eventId)
		{
			var request = new Request ();
			request.EventId = eventId;

			var call = Backbone.CreateCallEx<Request, Response>("ParticipateEvent", request);
			// The event id is sent as the call's only param.
			call.param.Add("EventId", eventId);
			return call.Execute ();		
		}	
	}
}
