using UnityEngine;
using Melvezo;
using WaterToss;

public class StorageController : Module {
	public class RequestSave : MessageBase {
		public bool force = false;
	}
	
	public class RequestIAPSave : MessageBase {
	}
	
	#region ApplicationConstant1
	public const float throttleDelay = 1.0f;
	#endregion
	
	#region ApplicationField1
	bool _isThrottling;
	float _throttleStartTime;
	#endregion
	
	#region GameSystemListener1
	public override void OnRegistered() {
		base.OnRegistered();
	}
	
	public override void Update () {
		base.Update();
		
		// Saves once, throttleDelay seconds after the first request in a burst.
		if (_isThrottling && _throttleStartTime + throttleDelay < Time.time) {
			Save();
		}
	}
	
	[Handler]
	void Handler_StorageController(RequestSave evt) {
		if (evt.force) {
			Save();
		} else if (!_isThrottling) {
			_isThrottling = true;
			_throttleStartTime = Time.time;
		}
	}
	
	[Handler]
	void Handler_RequestIAPSave(RequestIAPSave evt) {
		WaterToss.Model.iapStorage.Save();
	}
	
	/// <summary>
	/// Clears the flag after saving, so a forced save also cancels a pending throttled save.
	/// </summary>
	void Save() {
		WaterToss.Model.storage.Save();
		_isThrottling = false;
	}
	#endregion
}
