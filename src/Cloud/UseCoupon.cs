namespace Cloud
{
	public class UseCoupon
	{
		public class Request
		{
			public string Code;
		}
		
		public class Response : Response<Request>
		{
			public string EventId;
			public string ItemType;
			public int BundleCount;
			
			public override void Serialize(Json json)
			{
				// On a negative code EventId and ItemType stay null and BundleCount stays 0.
				if (code < 0) return;
				EventId = json.GetString("EventId");
				ItemType = json.GetString("ItemType");
				BundleCount = json.GetInt("BundleCount");
			}
		}	
		
		public static Call CallAsync(string code)
		{
			var request = new Request ();
			request.Code = code;

			var call = Backbone.CreateCallEx<Request, Response>("UseCoupon", request);
			// The coupon code is sent exactly as entered.
			call.param.Add ("Code", code);
			return call.Execute ();		
		}	
	}
}
