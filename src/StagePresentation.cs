using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using Melvezo;
using WaterToss;

/// <summary>
/// Plays the effects, sounds and voice lines for water-token and stage events, and fades the
/// pump-hole tutorial hint.
/// </summary>
public class StagePresentation : Module {
	const string EFFECT_TOKEN_DISAPPEAR = "Effect_BubbleExplosion_S";
	const string EFFECT_TOKEN_MULTIPLIED = "Effect_BubbleExplosion_M";
	
	const string SOUND_TOKEN_APPEARED = "Gold_Gain";
	const string SOUND_TOKEN_DISAPPEARED = "Gold_Disappear";
	const string SOUND_TOKEN_CRASHED = "Gold_Eaten";
	const string SOUND_TOKEN_REFUNDED = "Gold_Refund";
	
	const string EFFECT_TOKEN_GET_POINT = "Effect_Ring_Get_01";
	const string EFFECT_TOKEN_GET_COIN = "Effect_Ring_Get_02";
	const string EFFECT_TOKEN_GET_COLLECTION = "Effect_Ring_Get_03";
	const string EFFECT_TOKEN_GET_STAGECLEAR = "Effect_Ring_Get_04";

	const string EFFECT_TOKEN_CLEAR = "Effect_Ring_Success_01";
	
	const string SOUND_TOKEN_POLECOUNTER = "PoleCounter";
	const string SOUND_TOKEN_BBCOUNTER = "BBCounter";
	const string SOUND_TOKEN_POLEDONE = "PoleDone";
	const string SOUND_TOKEN_BBDONE = "BBDone";
	
	const string EFFECT_TOKEN_PINBALL_FEVER1 = "Effect_Ring_Pinball_01";
	const string EFFECT_TOKEN_PINBALL_FEVER2 = "Effect_Ring_Pinball_02";
	
	const string VOICE_COMBO_GOOD = "Voice_Combo_Good";
	const string VOICE_COMBO_GREAT = "Voice_Combo_Great";
	const string VOICE_COMBO_EXCELLENT = "Voice_Combo_Excellent";
	const string VOICE_COMBO_AWESOME = "Voice_Combo_Awesome";
	const string VOICE_COMBO_PERFECT = "Voice_Combo_Perfect";
	const string VOICE_COMBO_SPLENDID = "Voice_Combo_Splendid";
	
	const string EFFECT_STAGE_CLEAR = "Effect_Ring_Clear_01";
	
	const string EFFECT_FIREWORKS = "Effect_Fireworks";
	/// <summary>
	/// LIMITED_DELAY_OF_FIREWORKS is the token-lifetime limit under which the pump-hole hint is
	/// shown.
	/// </summary>
	const float ALWAYS_DELAY_OF_FIREWORKS = 5f;
	const float LIMITED_DELAY_OF_FIREWORKS = 5f;
	
	[SceneInjection("3DRoot")]
	GameObject fxRoot;
	
	float _eatenApperanceTime;

	// The pump-hole hint follows the first point token that appears in the session.
	bool _isFirstPointTokenAppeared = true;
	
	bool _enableStageClear;
	
	ParticleSystem _particleStageClear;
	ParticleSystem _particleCoin;
	ParticleSystem _particlePoint;
	ParticleSystem _particleMultiplied;
	ParticleSystem _particlePinball1;
	ParticleSystem _particlePinball2;
	
	/// <summary>
	/// Indexed by collection rarity minus one, and clamped to 0..3 when looked up.
	/// </summary>
	ParticleSystem[] _particleCollections = new ParticleSystem[4];


	#region GameSystemListener1
	public override void OnRegistered() {
		CreateParticles();
	}
	
	public override void Update() {
		UpdateTutorials();
	}
	
	[Handler]
	void Handler_WaterTank(WaterTossController.StageStarted evt) {
		_enableStageClear = true;
		Tutorial_ResetPumpHole();
	}

	[Handler]
	void Handler_WaterTank(WaterTossController.StageFinished evt) {
		// A failed stage turns off the tutorial check and the fade until the next StageStarted.
		_enableStageClear = evt.isStageCleared;
		if (evt.isStageCleared) {
			GameSystem.AllocateCoroutineProcessor().StartCoroutine(Coroutine_StageCleared());
		}
	}

	[Handler]
	void Handler_WaterTank(WaterTank.ComboChanged evt) {
		switch( evt.comboLevel ) {
		case WaterTank.ComboLevel.Perfect:
			MasterAudio.PlaySound(VOICE_COMBO_PERFECT);
			break;
		case WaterTank.ComboLevel.Splendid:
			MasterAudio.PlaySound(VOICE_COMBO_SPLENDID);
			break;
		case WaterTank.ComboLevel.Awesome:
			MasterAudio.PlaySound(VOICE_COMBO_AWESOME);
			break;
		case WaterTank.ComboLevel.Excellent:
			MasterAudio.PlaySound(VOICE_COMBO_EXCELLENT);
			break;
		case WaterTank.ComboLevel.Great:
			MasterAudio.PlaySound(VOICE_COMBO_GREAT);
			break;
		case WaterTank.ComboLevel.Good:
			MasterAudio.PlaySound(VOICE_COMBO_GOOD);
			break;
		}
	}
	
	#region WaterTokenMessageHandlers
	[Handler]
	void Handler_WaterToken(WaterToken.GoalAchieved evt) {
		var obj = evt.Second as WaterToken;
		if (obj == null) {
			return;
		}
		
		Vibration.Play(10);

		if (obj.isBB) {
			MasterAudio.PlaySound(SOUND_TOKEN_BBDONE);
		}
		if (obj.isPole) {
			MasterAudio.PlaySound(SOUND_TOKEN_POLEDONE);
		}
	}
	
	[Handler]
	void Handler_WaterToken(WaterToken.Appeared evt) {
		var token = evt.Second as WaterToken;
		if (token == null) {
			return;
		}

		if (token.effectType == WaterToken.EffectType.Point) {
			if (_isFirstPointTokenAppeared) {
				_isFirstPointTokenAppeared = false;

				_tutorialPumpHoleAccumulatedByToken = true;
				// A very distant end time keeps the hint up until the stage resets it.
				Tutorial_ShowPumpHole(Time.timeSinceLevelLoad + 99999);
			}
		}
	}

	[Handler]
	void Handler_WaterToken(WaterToken.Disappeared evt) {
		var token = evt.Second as WaterToken;
		if (token == null) {
			return;
		}
		
		if (evt.isWaterFxEnabled) {
			SpawnParticle(_particleMultiplied, token.transform.position);
		}
		
		if (evt.isPointGain) {
			MasterAudio.PlaySound(SOUND_TOKEN_APPEARED);
			
			switch (token.effectType) {
			case WaterToken.EffectType.Point:
				SpawnParticle(_particlePoint, token.transform.position);
				break;
				
			case WaterToken.EffectType.Collection:
				WaterToss.GameData.Collection col;
				if (WaterToss.Model.gameData.dictCollection.TryGetValue(token.collectionID, out col)) {
					// Rarity 1 picks slot 0; values outside 1..4 fall back to the first or last
					// slot.
					var particle = _particleCollections[Mathf.Clamp(col.dropLevel - 1, 0, _particleCollections.Length - 1)];
					SpawnParticle(particle, token.transform.position);
				} else {
					Debug.LogWarning(string.Format("StagePresentation.Handler_WaterToken() : invalid collection id {0} of token {1}", token.collectionID, token.name));
				}
				break;
			}
			
			// Recorded so the pump-hole hint stays hidden for 3 seconds after a gain.
			_eatenApperanceTime = Time.timeSinceLevelLoad;
		}
		
		if (evt.isDisappear) {
			SpawnParticle(_particlePoint, token.transform.position);
			// Extra arguments give full volume at zero delay.
			MasterAudio.PlaySound(SOUND_TOKEN_DISAPPEARED, 1.0f, null, 0f);
		}
		
		if (evt.isCrashed) {
			SpawnParticle(_particlePoint, token.transform.position);
			MasterAudio.PlaySound(SOUND_TOKEN_CRASHED, 1.0f, null, 0f);
		}

		if (evt.isRefunded) {
			SpawnParticle(_particlePoint, token.transform.position);
			MasterAudio.PlaySound(SOUND_TOKEN_REFUNDED, 1.0f, null, 0f);
		}
	}
	
	[Handler]
	void Handler_WaterToken(WaterToken.GoalCounterIncreased evt) {
		var obj = evt.Second as WaterToken;
		if (obj == null) {
			return;
		}
		
		SpawnParticle(_particleCoin, obj.transform.position);
		
		Vibration.Play(11);

		if (obj.isPole) {
			MasterAudio.PlaySound(SOUND_TOKEN_POLECOUNTER);
		} else if (obj.isBB) {
			MasterAudio.PlaySound(SOUND_TOKEN_BBCOUNTER);
		}
	}
	
	[Handler]
	void Handler_WaterToken(WaterToken.Pinball_Multiplied evt) {
		var token = evt.Second as WaterToken;
		if (token == null) {
			return;
		}

		// Only 2x and 4x get feedback; other counts are ignored.
		switch (evt.amount) {
		case 2:
			MasterAudio.PlaySound("Pinball_2x");
			SpawnParticle(_particlePinball1, token.transform.position);
			break;

		case 4:
			MasterAudio.PlaySound("Pinball_4x");
			SpawnParticle(_particlePinball2, token.transform.position);
			break;
		}
	}
	#endregion
	#endregion

	void CreateParticles() {
		// Without fxRoot no particles are looked up, and SpawnParticle then returns null.
		if (fxRoot == null) {
			return;
		}
		
		_particleStageClear = Repository.FindComponentOf<ParticleSystem>(EFFECT_STAGE_CLEAR);
		_particleCoin = Repository.FindComponentOf<ParticleSystem>(EFFECT_TOKEN_CLEAR);
		_particlePoint = Repository.FindComponentOf<ParticleSystem>(EFFECT_TOKEN_DISAPPEAR);
		_particleMultiplied = Repository.FindComponentOf<ParticleSystem>(EFFECT_TOKEN_MULTIPLIED);
		_particlePinball1 = Repository.FindComponentOf<ParticleSystem>(EFFECT_TOKEN_PINBALL_FEVER1);
		_particlePinball2 = Repository.FindComponentOf<ParticleSystem>(EFFECT_TOKEN_PINBALL_FEVER2);

		_particleCollections[0] = Repository.FindComponentOf<ParticleSystem>(EFFECT_TOKEN_GET_POINT);
		_particleCollections[1] = Repository.FindComponentOf<ParticleSystem>("Effect_Ring_Get_02");
		_particleCollections[2] = Repository.FindComponentOf<ParticleSystem>(EFFECT_TOKEN_GET_COLLECTION);
		_particleCollections[3] = Repository.FindComponentOf<ParticleSystem>("Effect_Ring_Get_04");
	}

	ParticleSystem SpawnParticle(ParticleSystem srcParticle, Vector3 position) {
		if (srcParticle == null) {
			return null;
		}
		
		if (fxRoot == null) {
			return null;
		}
		
		// Effects spawn from the "All" pool, so that pool must exist.
		SpawnPool p = PathologicalGames.PoolManager.Pools["All"];
		var newObject = p.Spawn(srcParticle, position, Quaternion.identity);
		return newObject;
	}
	
	IEnumerator Coroutine_StageCleared() {
		var effect = SpawnParticle(_particleStageClear, new Vector3(5.405795f, -3.797896f, -1.250f));
		// The fireworks sound plays only when the clear effect actually spawned.
		if (effect != null) {
			MasterAudio.PlaySound(EFFECT_FIREWORKS);
		}
		
		yield break;
	}
	
	
	#region Tutorials
	GameObject _tutorialPumpHole;
	GameObject tutorialPumpHole {
		get {
			if (_tutorialPumpHole == null) {
				_tutorialPumpHole = GameObjectEx.Find("UIRoot", "Tutorial_PumpHole");
			}
			return _tutorialPumpHole;
		}
	}

	float _tutorialPumpHoleEndTime;
	float _tutorialPumpCheckTime;
	
	float _tutorialPumpHoleVisible;

	bool _tutorialPumpHoleAccumulatedByToken;

	void UpdateTutorials() {
		Tutorial_CheckPumpHole();
		Tutorial_UpdatePumpHole();
	}

	void Tutorial_CheckPumpHole() {
		if (!_enableStageClear || tutorialPumpHole == null) {
			return;
		}
		var tm = Time.timeSinceLevelLoad;
		// Token lifetimes are checked at most once per second.
		if (tm < _tutorialPumpCheckTime) {
			return;
		}
		_tutorialPumpCheckTime = tm + 1;
		var minLifeTime = WaterToss.Model.waterTank.GetMinMovingTokenLife();
		// The hint shows only while some moving token will expire within 5 seconds, and stays up 1
		// second past that.
		if (0f < minLifeTime && minLifeTime < LIMITED_DELAY_OF_FIREWORKS) {
			Tutorial_ShowPumpHole(tm + minLifeTime + 1);
		}
	}

	void Tutorial_UpdatePumpHole() {
		if (!_enableStageClear || tutorialPumpHole == null) {
			return;
		}

		// An end time of 0 means the hint is not active.
		if (_tutorialPumpHoleEndTime == 0f) {
			return;
		}

		var time = Time.timeSinceLevelLoad;
		var deltaTime = Time.deltaTime;

		if (_tutorialPumpHoleEndTime < time) {
			Tutorial_ResetPumpHole();
			return;
		} else {
			// The target alpha drops to 0 in the last second, so the hint fades out before it is
			// reset.
			var targetVisible = time + 1 < _tutorialPumpHoleEndTime ? 1f : 0f;
			if (!_tutorialPumpHoleAccumulatedByToken && time < _eatenApperanceTime + 3f) {
				targetVisible = 0f;
			}
			// Eases toward the target at a rate set by the frame time, not with a fixed duration.
			_tutorialPumpHoleVisible += (targetVisible - _tutorialPumpHoleVisible) * deltaTime;
		}

		var widgets = tutorialPumpHole.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; ++i) {
			var c = widgets[i].color;
			c.a = _tutorialPumpHoleVisible;
			widgets[i].color = c;
		}
	}

	void Tutorial_ResetPumpHole() {
		if (tutorialPumpHole == null) {
			return;
		}
		tutorialPumpHole.SetActive(false);
		_tutorialPumpHoleEndTime = 0f;
		_tutorialPumpCheckTime = 0f;
		_tutorialPumpHoleVisible = 0f;
		_tutorialPumpHoleAccumulatedByToken = false;
	}

	void Tutorial_ShowPumpHole(float endTime) {
		if (tutorialPumpHole == null) {
			return;
		}
		if (_tutorialPumpHoleEndTime == 0) {
			tutorialPumpHole.SetActive(true);
		}
		// Extends the end time and never shortens it, so overlapping requests keep the longest
		// one.
		_tutorialPumpHoleEndTime = Mathf.Max(_tutorialPumpHoleEndTime, endTime);
	}

	#endregion
}
