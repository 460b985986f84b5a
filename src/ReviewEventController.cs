using UnityEngine;
using Cloud;
using Melvezo;
using WaterToss;

public class ReviewEventController : Module {
	public class RequestReviewEvent : MessageBase {}
	public class AskReviewEventPopup : MessageBase {}
	public class DuplicatedRewardPopup : MessageBase {}
	public class SuccessEventPopup : MessageBase {
		public int reward;
	}
	
	#region GameSystemListener1
	[Handler]
	void Handler_RequestReviewEvent(RequestReviewEvent evt) {
		// isReviewOpened is set before the popup is shown, so repeated requests do not open it
		// twice.
		if (!Model.current.isReviewEventEnabled) {
			return;
		}
		
		if (Model.current.isReviewOpened) {
			return;
		}

		Model.current.isReviewOpened = true;
		// The popup's close result comes back through the
		// "ReviewEventController/AskReviewEventPopup" handler.
		GameSystem.Dispatch(new AskReviewEventPopup(), "ReviewEventController/AskReviewEventPopup", this);
	}
	
	[Handler("ReviewEventController/AskReviewEventPopup")]
	void Handler_PopupController_AskReviewEventPopup(PopupController.ClosedPopupMessage message) {
		if (message.isConfirmed) {
			Application.OpenURL(LocaleConfig.STORE_URL);
			// In test mode the store opens but no reward request is sent.
			if (!LocaleConfig.IS_TEST_MODE) {
				GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator { enable = true });
				var req = ParticipateEvent.CallAsync("Review");
				// The response is routed by this method name to the "Review" handler.
				req.identity.method = "Review";
			}
		} else {
			GameSystem.Dispatch(new StorageController.RequestSave());
		}
	}
	
	#region CloudMethodHandler
	[Handler("Review")]
	void Handler_SendRewardEvent(ParticipateEvent.Response response) {
		// A default ShowLoadingIndicator is sent to turn the indicator on before the request off.
		GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator());
		
		if (!response.isSucceeded) {
			// A status of -1 is treated as an already-claimed reward, so isReviewOpened stays set.
			if (response.networkStatus == -1) {
				GameSystem.Dispatch(new DuplicatedRewardPopup());
			} else {
				// Other failures clear the flag, so the user can be asked again.
				Model.current.isReviewOpened = false;
				GameSystem.Dispatch(new PopupController.NetworkFailed());
			}
		} else {
			Model.currentProfile.gold += response.reward;
			var evt = new SuccessEventPopup();
			evt.reward = response.reward;
			GameSystem.Dispatch(evt);
			
			// Delayed a little, so the money display refreshes after the gold change.
			GameSystem.ReserveDispatch(0.1f, new MapHudController.UpdateMoneyState());
		}
		
		GameSystem.Dispatch(new StorageController.RequestSave());
	}
	#endregion
	#endregion
}
