using System;
using System.Collections.Generic;
using Parse;

namespace Cloud
{
	public class QueryStagePermitted 
	{
		public class Response : Cloud.Response
		{
			public List<ParseUser> Permitters;
			public DateTime ClearTime;
			public DateTime NowTime;
			public List<object> AlreadyRequesteds;
			public int PermitPurchasedStage;

			public override void Serialize(Json json)
			{
				// On a negative code Permitters and AlreadyRequesteds stay null and the times
				// keep their default values.
				if (code < 0) return;
				
				Permitters = json.GetList<ParseUser>("Permitters");
				ClearTime = json.GetDateTime("ClearTime");
				NowTime = json.GetDateTime("NowTime");
				AlreadyRequesteds = json.Get<List<object>>("AlreadyRequesteds");
				PermitPurchasedStage = json.GetInt("PermitPurchasedStage");
			}
		}	
		
		public static Call CallAsync()
		{
			// This call has no request payload, so it uses CreateCall instead of CreateCallEx.
			var call = Backbone.CreateCall<Response> ("QueryStagePermitted");
			return call.Execute ();		
		}	
		
	}
	
	
}
