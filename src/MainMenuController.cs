using UnityEngine;
using Melvezo;

/// <summary>
/// Debug main menu: its drag sliders set the water objects' drag options and announce the change,
/// which DevCommandController applies to the tokens.
/// </summary>
public class MainMenuController : Module
{
	public class DragValueChanged : MessageBase {}

	[Handler("MainMenu_Panel/Drag_Slider")]
	public void Handler_MainMenu_Panel_Drag_Slider(UIEEventDispatcher.SliderChanged message)
	{
		FluidOption.Drag.RawValue = Mathf.Lerp(FluidOption.Drag.MinValue, FluidOption.Drag.MaxValue, message.Value);
		GameSystem.Dispatch(new DragValueChanged());
	}

	[Handler("MainMenu_Panel/AngularDrag_Slider")]
	public void Handler_MainMenu_Panel_AngularDrag_Slider(UIEEventDispatcher.SliderChanged message)
	{
		FluidOption.AngularDrag.RawValue = Mathf.Lerp(FluidOption.AngularDrag.MinValue, FluidOption.AngularDrag.MaxValue, message.Value);
		GameSystem.Dispatch(new DragValueChanged());
	}
}
