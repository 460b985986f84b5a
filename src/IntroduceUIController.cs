using System;
using Melvezo;
using UnityEngine;
using WaterToss;

//예전에는 인게임에서만 노출됬던걸....여기서 다 출력해보자.
public class IntroduceUIController:Module
{
	[SceneInjection("UIRoot","IntroduceUI_Panel","ParentObject")]
	GameObject	_parentObject;
	[SceneInjection("UIRoot","IntroduceUI_Panel","Introduce_Window")]
	GameObject	_introduceObject;

	public override void OnRegistered ()
	{
		// Queued rather than shown at once, so the popup waits for the idle queue to deliver it.
		IdleMessageController.Enqueue( new Opened(), null, null );
	}

	[Handler]
	void Handler_Opened( Opened msg )
	{
		UIELayerManager.SetVisible("IntroduceUI",true);
		BeginPanelInnerTween();
	}

	[Handler("IntroduceUI")]
	void Handler_IntroduceUI_Layer_Enabled( UIELayerManager.Showed msg )
	{
		// Destroying the content on hide means the popup cannot be shown again.
		if( !msg.Visible )
		{
			//NGUI 자체에서 Pool로 빼버리니 굳이 이곳에서 폼은 지킬 필요 없다.
			UnityEngine.Object.Destroy(_parentObject);
		}
	}

	[Handler("IntroduceUI_Panel/Ok_Button")]
	void Handler_IntroduceUIController_OkButton( UIEEventDispatcher.Clicked msg )
	{
		BeginPanelOuterTween();
	}

	#region Using Tween
	
	void BeginPanelInnerTween()
	{
		MasterAudio.PlaySound("Notice");
		// Input stays blocked during both open and close tweens so the OK button cannot be pressed
		// mid-animation; every path that sets this on must clear it.
		UIELayerManager.SetVisible("InputBlock",true);
		TweenScale tween = TweenMaker.PopInner( _introduceObject, 0.5f );
		EventDelegate.Add(tween.onFinished, OnFinishPanelInnerTween, true );
	}

	void OnFinishPanelInnerTween()
	{
		UIELayerManager.SetVisible("InputBlock",false);
	}

	void BeginPanelOuterTween()
	{
		UIELayerManager.SetVisible("InputBlock",true);
		TweenScale tween = TweenMaker.PopOuter( _introduceObject, 0.15f );
		EventDelegate.Add(tween.onFinished, OnFinishPanelOuterTween, true );
	}
	
	void OnFinishPanelOuterTween()
	{
		UIELayerManager.SetVisible("InputBlock",false);
		UIELayerManager.SetVisible("IntroduceUI",false);
		GameSystem.Dispatch( new Closed() );
	}
	#endregion

	#region Message declaration

	public class Opened : MessageBase
	{
	}

	public class Closed : MessageBase
	{
	}
	#endregion

}
