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
		// IsReviewOpened is set before the popup is shown, so repeated requests do not open it
		// twice.
		if (!Model.userInfo.CanEnableParticipates(UserInfo.Participate.Review)) {
			return;
		}
		
		if (Model.userInfo.IsReviewOpened) {
			return;
		}

		Model.userInfo.IsReviewOpened = true;
		// The popup's close result comes back through the
		// "ReviewEventController/AskReviewEventPopup" handler.
		GameSystem.Dispatch(new AskReviewEventPopup(), "ReviewEventController/AskReviewEventPopup", this);
	}
	
	[Handler("ReviewEventController/AskReviewEventPopup")]
	void Handler_PopupController_AskReviewEventPopup(PopupController.ClosedPopupMessage message) {
		if (message.Accepted) {
			Application.OpenURL(LocaleConfig.STORE_URL);
			// In test mode the store opens but no reward request is sent.
			if (!LocaleConfig.IS_TEST_MODE) {
				GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator { IsBlocking = true });
				var req = ParticipateEvent.CallAsync("Review");
				// The response is routed by this method name to the "Review" handler.
				req.handler = "Review";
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
		
		if (response.exception || response.code < 0) {
			// A status of -1 is treated as an already-claimed reward, so IsReviewOpened stays set.
			if (response.code == -1) {
				GameSystem.Dispatch(new DuplicatedRewardPopup());
			} else {
				// Other failures clear the flag, so the user can be asked again.
				Model.userInfo.IsReviewOpened = false;
				GameSystem.Dispatch(new PopupController.NetworkFailed());
			}
		} else {
			Model.gameInfo.cash += response.RewardGem;
			var evt = new SuccessEventPopup();
			evt.reward = response.RewardGem;
			GameSystem.Dispatch(evt);
			
			// Delayed a little, so the money display refreshes after the cash change.
			GameSystem.ReserveDispatch(0.1f, new MapHudController.UpdateMoneyState());
		}
		
		GameSystem.Dispatch(new StorageController.RequestSave());
	}
	#endregion
	#endregion
}
