using UnityEngine;
using Melvezo;

/// <summary>
/// Drives the pump button along local Z between -0.5 and 0.5 and sets the air-blob emitter from
/// hold count and press depth.
/// </summary>
public class PumpButton {
	public const string NAME = "WaterRingTossButton";
	public const int MAX_HOLD_COUNT = 4;
	
	private const float MIN_MOVE_RANGE = -0.5f;
	private const float MAX_MOVE_RANGE = 0.5f;
	/// <summary>
	/// Span of 1.0, so PosToRatio maps -0.5..0.5 onto 0..1.
	/// </summary>
	private const float TOTAL_MOVE_RANGE = MAX_MOVE_RANGE - MIN_MOVE_RANGE;
	
	public bool isPressing;
	public float curPosition = MIN_MOVE_RANGE;

	public float curRatio;

	public bool isTutorialInteractable;
	
	public int holdCount {
		get {
			return _curHoldCount;
		}
		private set {
			_curHoldCount = value;
		}
	}
	
	[SceneInjection("3DRoot", NAME)]
	Transform button;
	[SceneInjection("3DRoot", "AirBlobParticles")]
	ParticleSystem _emitter;
	
	float _emitterTime;
	float _releaseTime;
	public float prePushPosition;
	
	float _origEmitterRate;
	float _emitterRateWithoutAnim;
	
	float _prevSec;
	
	int _curHoldCount;
	
	public void Initialize() {
		SceneInjector.Inject(this);
		
		// emitter
		_origEmitterRate = _emitter.emissionRate;
		// Initialize must run before PrepareStage, since PrepareStage reads _origEmitterRate.
		ResetAirBlobs();
	}
	
	public void PrepareStage(WaterTank.SimulationType simType) {
		isTutorialInteractable = true;
		
		ResetAirBlobs();
		if (simType == WaterTank.SimulationType.Default) {
			_emitterRateWithoutAnim = _origEmitterRate;
			_emitter.Play();
		} else {
			// Outside Default simulation the emitter stays silent, because Push copies this rate into
			// emissionRate.
			_emitterRateWithoutAnim = 0f;
		}
	}
	
	public void FixedUpdate(float delta) {
		_emitterTime += delta;
		
		if (isPressing) {
			// Press travel takes appearedTime seconds to cover the whole range; a zero
			// appearedTime would divide by zero.
			var speed = 1f / TempVariable.set4.appearedTime;
			curPosition += speed * delta;
		} else {
			// After release the button holds still for appearedDuration, then returns over
			// disappearedTime seconds.
			if (_emitterTime > _releaseTime + TempVariable.set4.appearedDuration) {
				var speed = 1f / TempVariable.set4.disappearedTime;
				curPosition -= speed * delta;
			}

			// The hold streak resets once the button has stayed released for tutorialZoomInDelay
			// seconds, so quick re-presses keep counting.
			if (_releaseTime + TempVariable.set4.tutorialZoomInDelay < _emitterTime) {
				holdCount = 0;
			}
		}
		
		curPosition = Mathf.Clamp(curPosition, MIN_MOVE_RANGE, MAX_MOVE_RANGE);
		
		curRatio = PosToRatio(curPosition);
		
		// Near full travel emission stops, so a held button cannot emit forever.
		if (curRatio >= 0.995f) {
			_emitter.emissionRate = 0f;
		}
		
		button.localPosition = button.localPosition.OverrideZ(curPosition);

		// No Pushing event is sent once the ratio passes 0.995, so listeners stop getting it at
		// the bottom of travel.
		if (isPressing && curRatio <= 0.995f) {
			GameSystem.Dispatch(new Pushing {
				isInteractable = isTutorialInteractable,
				position = curRatio,
			});
		}
	}

	public int Push() {
		isPressing = true;
		prePushPosition = curPosition;
		// Capped at MAX_HOLD_COUNT, so a long streak stays on the last emitter segment.
		holdCount = Mathf.Clamp(holdCount + 1, 0, MAX_HOLD_COUNT);
		_prevSec = _emitterTime;
		_emitter.emissionRate = _emitterRateWithoutAnim;
		// Emitter time is set after holdCount is incremented, because GetAirBlobTimePosition reads
		// the new count.
		_emitter.time = GetAirBlobTimePosition();
		
		return holdCount;
	}
	
	public void Release() {
		isPressing = false;
		_releaseTime = _emitterTime;
		if (isTutorialInteractable) {
			isTutorialInteractable = false;
		}
		
		var evt = new Released();
		evt.curRatio = PosToRatio(curPosition);
		// Positive when the button rose since Push; for example pressed at 0.2 and released at 0.7
		// gives -0.5.
		evt.diffRatio = PosToRatio(prePushPosition) - evt.curRatio;
		GameSystem.Dispatch(evt);
		
		_emitter.emissionRate = 0f;
		
		// The release sound plays only for presses held longer than 0.3 seconds.
		if (_releaseTime - _prevSec > 0.3f) {
			MasterAudio.PlaySound("PumpButton_Released");
		}
	}
	
	#region ApplicationFunctions1
	float PosToRatio(float pos) {
		return (pos - MIN_MOVE_RANGE) / TOTAL_MOVE_RANGE;
	}

	public class Pushing : MessageBase {
		public bool isInteractable;
		public float position;
	}

	public class Released : MessageBase {
		public float curRatio;
		public float diffRatio;
	}
	#endregion
	
	#region ApplicationFunctions3
	void ResetAirBlobs() {
		_emitter.Stop();
		_emitter.Clear();
		_emitter.emissionRate = 0f;
	}
	
	/// <summary>
	/// The emitter duration is split into MAX_HOLD_COUNT segments: with duration 2, segment 0.5,
	/// holdCount 2 and ratio 0.4 give 0.5 + 0.2 = 0.7.
	/// </summary>
	float GetAirBlobTimePosition() {
		var intervalBetweenFrame = _emitter.duration / MAX_HOLD_COUNT;
		var foundTimePos = (holdCount - 1) * intervalBetweenFrame;
		if (isTutorialInteractable) {
			// While the tutorial press is allowed, the last segment is always used, whatever the
			// hold count.
			foundTimePos = 3 * intervalBetweenFrame;
		}
		foundTimePos += curRatio * intervalBetweenFrame;
		return foundTimePos;
	}
	#endregion
}
