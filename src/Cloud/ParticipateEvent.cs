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
				// On a negative Result RewardGem stays 0.
				if (Result < 0) return;
				RewardGem = json.GetInt("RewardGem");
			}
		}	
		
		public static Call CallAsync(string eventId)
		{
			var request = new Request ();
			request.EventId = eventId;

			var call = Backbone.CreateCallEx<Request, Response>("ParticipateEvent", request);
			// The event id is recorded in History with the call.
			call.History.Add("EventId", eventId);
			return call.Execute ();		
		}	
	}
}
