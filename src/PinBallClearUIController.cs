using UnityEngine;
using Melvezo;

public class PinballClearUIController : SlidingPanelUIController
{
	[Injection]
	private ModeController modeController = null;

	[SceneInjection("UIRoot", "PinballClearUI_Panel")]
	private UIPanel m_panel = null;
	[SceneInjection("UIRoot", "PinballClearUI_Panel", "Window")]
	private GameObject m_windowRoot = null;	
	[SceneInjection("UIRoot", "PinballClearUI_Panel", "MyGold")]
	private Transform m_goldCountRoot = null;
	[SceneInjection("UIRoot", "PinballClearUI_Panel", "MyGold_Label")]
	private UILabel m_goldCountLabel = null;
	[SceneInjection("UIRoot", "PinballClearUI_Panel", "Gold_Sprite")]
	private UISprite m_goldSprite = null;
	[SceneInjection("UIRoot", "PinballClearUI_Panel", "MileageBuff_Label")]
	private UILabel m_mileageBuffLabel = null;
	[SceneInjection("UIRoot", "PinballClearUI_Panel", "GainedMileage_Label")]
	private UILabel m_gainedMileageLabel = null;
	[SceneInjection("UIRoot", "PinballClearUI_Panel", "TotalMileage")]
	private Transform m_totalMileageRoot = null;
	[SceneInjection("UIRoot", "PinballClearUI_Panel", "Mileage_Sprite")]
	private UISprite m_mileageSprite = null;
	[SceneInjection("UIRoot", "PinballClearUI_Panel", "TotalMileage_Label")]
	private UILabel m_totalMileageLabel = null;

	public override void OnRegistered()
	{
		base.OnRegistered();

		InitSlidingPanel("PinballClearUI", m_windowRoot, null, false);
	}

	protected override void OnFinishPanelOuterTween()
	{
		base.OnFinishPanelOuterTween();

		// Returns to the map only after the outgoing tween finishes.
		modeController.Switch(ModeController.State.Map);
	}

	[Handler("PinballClearUI")]
	private void Handler_PinballClearUI_Layer_Enabled(UIELayerManager.Showed e)
	{
		if(e.Visible == true)
		{
			BeginPanelInnerTween(false, true, 1500.0f);

			SetMyGoldLabel();
			SetMileageLabel();
		}
	}

	[Handler("PinballClearUI_Panel/NextStage_Button")]
	private void Handler_PinballClearUI_NextStageButton(UIEEventDispatcher.Clicked e)
	{
		Vibration.Play(95);
		MasterAudio.PlaySound("ButtonPressed");

		// The panel slide and the screen fade start together. The fade out lasts 1.2 seconds.
		BeginPanelOuterTween(true, 1500.0f);

		GameSystem.Dispatch(new TransitionController.FadeInOutRequest(){FadeTime = 1.2f});
	}

	private void SetMyGoldLabel()
	{
		m_goldCountLabel.text = Helper.CommaString(WaterToss.Model.stageInfo.PreviousHarvestedPoint);
	}

	private void SetMileageLabel()
	{
        // The factor is shown as a whole percent. For example, 0.125 becomes 13%.
        int mileageBuff = Mathf.RoundToInt(WaterToss.Model.stageInfo.MileageRatio * 100.0f);

		m_mileageBuffLabel.text = string.Format("{0}%", mileageBuff);
		SetTotalMileageLabel();
	}

	private void SetTotalMileageLabel()
	{
        // The gained mileage is converted from the gold this play harvested. It is computed and
        // shown separately from the total mileage.
        int gianedMileage = WaterToss.Model.stageInfo.ConvertPointToMileage(WaterToss.Model.stageInfo.PreviousHarvestedPoint);

		m_gainedMileageLabel.text = string.Format("+{0}", gianedMileage);

		m_totalMileageLabel.text = Helper.CommaString(WaterToss.Model.gameInfo.mileage);
	}
}
