using UnityEngine;

/// <summary>
/// Inspector tuning values, shared through static sets that gameplay code reads.
/// </summary>
public class TempVariable : MonoBehaviour {
	[System.Serializable]
	public class Set2 {
		public bool updateOnInspecor;
		
		public float fireworkTime = 5;
		public float bonusSoundFireTime = 3;
		public float bonusSoundInterval = 0.1f;
		public float bonusStartTime = 4;
		public float bonusLoosingTime = 2;
		public bool dontUseSimulationTime_waterTank = true;
		public float airblobEmitSpeed = 0.6f;
		public float airblobTimePosition = 0.1f;
		public int airblobFrameCount = 4;
		public float airblobCollisionSpeedFactor = 10f;
		public float airblobCollisionCounterPower = 0.3f;
		public float airblobCollisionForcePower = 0.008f;
		public float airblobCollisionMaxAccelSpeed = 21f;
		
		public void CopyFrom(Set2 source) {
			fireworkTime = source.fireworkTime;
			bonusSoundFireTime = source.bonusSoundFireTime;
			bonusSoundInterval = source.bonusSoundInterval;
			updateOnInspecor = source.updateOnInspecor;
			bonusStartTime = source.bonusStartTime;
			bonusLoosingTime = source.bonusLoosingTime;
			dontUseSimulationTime_waterTank = source.dontUseSimulationTime_waterTank;
			airblobEmitSpeed = source.airblobEmitSpeed;
			airblobTimePosition = source.airblobTimePosition;
			airblobFrameCount = source.airblobFrameCount;
			airblobCollisionSpeedFactor = source.airblobCollisionSpeedFactor;
			airblobCollisionCounterPower = source.airblobCollisionCounterPower;
			airblobCollisionForcePower = source.airblobCollisionForcePower;
			airblobCollisionMaxAccelSpeed = source.airblobCollisionMaxAccelSpeed;
		}
	}
	
	[System.Serializable]
	public class Set3 {
		public bool updateOnInspecor;
		
		public float ccrLifeTime = 3;
		public float ccrSizeFrom = 1.0f;
		public float minCcrSizeTo = 1.2f;
		public float maxCcrSizeTo = 1.7f;
		public int minCcrHp = -1;
		public int maxCcrHp = -1;
		public float ccrHpTime = 10f;
		public float ccrCalmDownSizeOffset = 0.1f;
		public float ccrBounceShakeTime = 0.1f;
		public float ccrBounceShakeSize = 0.9f;
		
		public void CopyFrom(Set3 source) {
			ccrLifeTime = source.ccrLifeTime;
			ccrSizeFrom = source.ccrSizeFrom;
			minCcrSizeTo = source.minCcrSizeTo;
			maxCcrSizeTo = source.maxCcrSizeTo;
			updateOnInspecor = source.updateOnInspecor;
			minCcrHp = source.minCcrHp;
			maxCcrHp = source.maxCcrHp;
			ccrHpTime = source.ccrHpTime;
			ccrCalmDownSizeOffset = source.ccrCalmDownSizeOffset;
			ccrBounceShakeTime = source.ccrBounceShakeTime;
			ccrBounceShakeSize = source.ccrBounceShakeSize;
		}
	}
	
	[System.Serializable]
	public class Set4 {
		public float appearedTime = 1.0f;
		public float disappearedTime = 0.43f;
		public float appearedDuration = 0.05f;
		public float tutorialZoomInDelay = 1.5f;
		public float tutorialZoomInDuration = 0.9f;
		public float tutorialZoomOutDelay = 6.0f;
		public float tutorialZoomOutDuration = 0.6f;
		
		public void CopyFrom(Set4 source) {
			appearedTime = source.appearedTime;
			disappearedTime = source.disappearedTime;
			appearedDuration = source.appearedDuration;
			tutorialZoomInDelay = source.tutorialZoomInDelay;
			tutorialZoomInDuration = source.tutorialZoomInDuration;
			tutorialZoomOutDelay = source.tutorialZoomOutDelay;
			tutorialZoomOutDuration = source.tutorialZoomOutDuration;
		}
	}

	// Item, token and gyro tuning values, read as TempVariable.Vortex.OffsetY and the like.
	public class VortexSet {
		public float OffsetY = 0.5f;
		public float MaxGravity = 0.8f;
	}

	public class ItemUseExtraHeightSet {
		public float zoomInHeight = 0.5f;
		public float magnetMaxAcceleration = 0.8f;
	}

	public class SoundValueSet {
		public float soundStartVelocityForCollision = 5f;
	}

	public class CommonValueSet {
		public float coefficientRingForceOne = 0.02f;
		public float coefficientRingForceAll = 0.05f;
		public float coefficientForceRingAdditionalForce = 0.05f;
	}

	public class MotionSet {
		public float LowPassFilterFactor = 0.8f;
	}

	// Debug choice of Nana's model and animation; -1 = random.
	public class NanaSet {
		public int specificModel = -1;
		public int specificAnimation = -1;
		public bool specificNanaController = false;
	}

	public static NanaSet s_nana = new NanaSet();
	public static VortexSet Vortex = new VortexSet();
	public static ItemUseExtraHeightSet ItemUseExtraHeight = new ItemUseExtraHeightSet();
	public static SoundValueSet cg_SoundValue = new SoundValueSet();
	public static CommonValueSet cg_CommonValue = new CommonValueSet();
	public static MotionSet Motion = new MotionSet();

	public static Set2 set2 = new Set2();
	public static Set3 set3 = new Set3();
	public static Set4 set4 = new Set4();
	
	public Set2 outputSet2;
	public Set3 outputSet3;
	public Set4 outputSet4;
	
	#region ApplicationStart1
	void Awake() {
		// Set4 is not seeded here, so outputSet4 keeps its serialized values and overwrites set4
		// on the first Update.
		outputSet2.CopyFrom(set2);
		outputSet3.CopyFrom(set3);
	}
	#endregion
	
	#region ApplicationUpdate1
	/// <summary>
	/// Every frame the inspector copies overwrite the statics, so changes made in code to set2,
	/// set3 or set4 do not last while this component runs.
	/// </summary>
	void Update() {
		set2.CopyFrom(outputSet2);
		set3.CopyFrom(outputSet3);
		set4.CopyFrom(outputSet4);
	}
	#endregion
}
