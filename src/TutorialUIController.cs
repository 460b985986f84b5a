using UnityEngine;
using System.Collections.Generic;
using Melvezo;
using WaterToss;

public class TutorialUIController : Module {
	[SceneInjection("UIRoot", "UI_Panel", "Center_Anchor", "TutorialPoints")]
	Transform tutorialPoints;

	[SceneInjection("UIRoot", "UI_Panel", "Bottom_Anchor", "Item_Magnet_Button")]
	Transform magnetButton;
	[SceneInjection("UIRoot", "UI_Panel", "Bottom_Anchor", "Item_Vortex_Button")]
	Transform vortexButton;
	[SceneInjection("UIRoot", "UI_Panel", "Bottom_Anchor", "Item_TimeBonus_Button")]
	Transform timebonusButton;
	[SceneInjection("UIRoot", "UI_Panel", "Bottom_Anchor", "Item_BlueStaff_Button")]
	Transform bluestaffButton;
	
	/// <summary>
	/// Tutorial positions are authored for a 720x1280 screen, with the origin at the top-left and Y
	/// pointing down.
	/// </summary>
	static readonly Vector2 screenResolution = new Vector2(720f, 1280f);
	
	List<GameObject> _inUsedPointObjects = new List<GameObject>();
	
	#region Unity Callback Functions
	public override void OnRegistered() {
		base.OnRegistered();
	}

	public override void Update() {
		base.Update();
	}	
	#endregion

	#region GameMessage Handlers
	[Handler]
	public void Handler_StageInfo_Setted(StageInfo.Setted evt) {
		var tutorialInfo = Model.gameData.FindCity(Model.stageInfo.Id);
		if (tutorialInfo != null && tutorialInfo.tutorialFocusPointTime > 0) {
			var newTutorialPositionX = tutorialInfo.tutorialFocusPoint.x;
			var newTutorialPositionY = tutorialInfo.tutorialFocusPoint.y;
			// This is a duration, passed on as the outer tween time.
			var tutorialTargetName = tutorialInfo.tutorialFocusPointTime;

			SpawnTutorialFocusPoint(newTutorialPositionX, newTutorialPositionY, tutorialTargetName);
		}
	}
	
	[Handler]
	public void Handler_StageFinished(WaterTossController.StageFinished evt) {
		DespawnTutorialFocusPoint();
	}
	
	[Handler]
	public void Handler_UIController_GameStopped(UIController.GameStopped evt) {
		DespawnTutorialFocusPoint();
	}
	#endregion
	
	#region Application Spawn Despawn
	public void SpawnTutorialFocusPoint(float x, float y, float tutorialTime) {
		x -= screenResolution.x / 2f;
		// Converts to center-origin with Y up: (360, 640) becomes (0, 0).
		y = screenResolution.y / 2f - y;
		
		GameObject cloneObject = Helper.SpawnPooledPrefabObject("UI", "TutorialPoint_Prefab", "TutorialUIController.MakeTutorialFocusPoint()");
		if (cloneObject == null) {
			Debug.Log("TutorialUIController - MakeTutorialFocusPoint >> No Instances.");
			return;
		}
		
		cloneObject.transform.parent = tutorialPoints;
		cloneObject.transform.localScale = Vector3.one;
		cloneObject.transform.localPosition = Vector3.zero;
		
		TweenMaker.TutorialPointInner(cloneObject, new Vector3(x, y));
		TweenAlpha outterTweener = TweenMaker.TutorialPointOuter(cloneObject, tutorialTime);
		EventDelegate.Add(outterTweener.onFinished, delegate {
			// The last argument makes the handler fire once, so pooled reuse does not stack
			// callbacks.
			cloneObject.SetActive(false);
		}, true);
		
		// Toggling the object off and on restarts the tweens on a reused pooled object.
		cloneObject.SetActive(false);
		cloneObject.SetActive(true);
		
		_inUsedPointObjects.Add(cloneObject);
	}
	
	void DespawnTutorialFocusPoint() {
		for (int i = 0 ; i < _inUsedPointObjects.Count ; ++i) {
			UITweener[] tweeners = _inUsedPointObjects[i].GetComponents<UITweener>();
			foreach (UITweener tweener in tweeners) {
				// The tweens are reset and their callbacks removed before the object goes back to
				// the pool, so a reused instance starts clean.
				tweener.ResetToBeginning();
				tweener.onFinished.Clear();
			}
			
			Helper.DespawnPooledPrefabObject("UI", _inUsedPointObjects[i]);
		}
		
		_inUsedPointObjects.Clear();
	}
	#endregion
}
