using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using WaterToss;

/// <summary>
/// The stage simulation, owned by Model and driven by WaterTossController: the tokens of the stage
/// in play, the water the pump pushes through the grid fluid (Fluid2) and that carries the moving
/// tokens, goals and combos, hints and the rearrangement phase. Point tokens (gold, collections)
/// float with the water: pumped into a hole they are taken, touching another token's area they are
/// eaten, and with a lifetime they disappear when it runs out. In pinball the balls score in the
/// holes until the round's time is up.
/// </summary>
public class WaterTank
{
	public enum SimulationType
	{
		Default,
		Pinball,
	}

	public enum ComboLevel
	{
		None,
		Good,
		Great,
		Excellent,
		Awesome,
		Perfect,
		Splendid,
	}

	/// <summary>
	/// A token the water moves, with the place it started from.
	/// </summary>
	public class TokenInfo
	{
		public WaterToken token;
		public Rigidbody rigidbody;
		public Vector3 startPosition;
		public Quaternion startRotation;
		public bool fallen;
	}

	public class ComboChanged : MessageBase
	{
		public ComboLevel comboLevel;
		public int combo;
	}

	public class PinballBallCountChanged : MessageBase
	{
		public int count5;
		public int count10;
		public int count20;
		public int count40;
	}

	public class RearrangementStarted : MessageBase
	{
	}

	public class TokenRearrangementSucceeded : MessageBase
	{
	}

	public class TokenRearrangementFailed : MessageBase
	{
	}

	public class CollectionAchieved : MessageBase
	{
		public GameData.Collection collection;
	}

	// The water fills x in [-TankHalfWidth, TankHalfWidth] and y in [0, TankHeight] around the stage's
	// position; the moving tokens are kept inside it.
	private const float TankHalfWidth = 3.0f;
	private const float TankHeight = 8.0f;
	private const int GridWidth = 24;
	private const int GridHeight = 32;
	// Velocity the pump adds to the water per fluid step, and where its nozzle sits (tank ratios).
	private const float PumpStrength = 0.6f;
	private static readonly Vector2 PumpNozzle = new Vector2(0.5f, 0.04f);
	// How fast a token takes on the velocity of the water around it, and how much of its weight
	// the water carries.
	private const float WaterDrag = 4.0f;
	private const float Buoyancy = 0.8f;
	// Gyro gravity is 2 long when upright; this makes it 9.8.
	private const float GravityScale = 4.9f;
	private const float ComboWindow = 2.0f;
	private const float FingerTokRange = 1.5f;
	private const float FingerTokImpulse = 2.0f;

	public SimulationType CurrentSimulationType = SimulationType.Default;
	public int IsAirBlobFlowHandling;
	public bool IsRearrangePhase;
	public List<TokenInfo> tokenInfos = new List<TokenInfo>();
	public Dictionary<WaterToken.ColorType, List<WaterToken>> waterTokens = new Dictionary<WaterToken.ColorType, List<WaterToken>>();
	public List<WaterToken> pointTokens = new List<WaterToken>();
	public List<IGameItem> itemList = new List<IGameItem>();
	// The stage's item state: the item it gives unlimited, whether items may be used, the one-time
	// time bonus and the point bonus multiplier.
	public int unlimitedItemId;
	public bool itemsEnabled = true;
	public bool timeBonusUsed;
	public bool pointBonusUsed;
	public int pointBonusMultiplier = 1;

	private Fluid2 fluid;
	private Transform stage;
	private bool paused;
	private bool pumpRequested;
	private bool pumpPushed;
	private float pumpRatio;
	private List<WaterToken> allTokens = new List<WaterToken>();
	private List<WaterToken> effectTokens = new List<WaterToken>();
	private WaterToken selectedToken;
	private int goalCount;
	private int combo;
	private float lastGoalTime;
	private ComboLevel comboLevel = ComboLevel.None;
	private int pinballMultiplier = 1;
	private float lastHoleTime = -100.0f;
	private int[] pinballCounts = new int[4];

	public void Initialize()
	{
		fluid = new Fluid2(GridWidth, GridHeight);
		fluid.UpdateBoundary();
	}

	/// <summary>
	/// Takes the tokens of the stage just placed: moving tokens (fluid-affected bodies), goal tokens,
	/// coloured obstacles by colour, point tokens, and the selectable tokens of a rearrangement.
	/// </summary>
	public void SetupStage(SimulationType simulationType, Transform stageTransform, Transform baseTransform)
	{
		ClearWaterObjects();

		CurrentSimulationType = simulationType;
		stage = stageTransform;

		// Inactive tokens are taken too: the stage may not be shown yet, and point tokens appear later.
		List<WaterToken> tokens = new List<WaterToken>(stageTransform.GetComponentsInChildren<WaterToken>(true));
		if (baseTransform != null)
			tokens.AddRange(baseTransform.GetComponentsInChildren<WaterToken>(true));

		bool hasSelectable = false;
		foreach (WaterToken token in tokens)
		{
			allTokens.Add(token);
			Rigidbody body = token.rigidbody;

			if (token.effectType != WaterToken.EffectType.None)
				effectTokens.Add(token);

			if (token.isFluidAffected && body != null)
			{
				tokenInfos.Add(new TokenInfo()
				{
					token = token,
					rigidbody = body,
					startPosition = body.position,
					startRotation = body.rotation,
				});
			}
			else if (token.color != WaterToken.ColorType.None && token.effectType == WaterToken.EffectType.None)
			{
				List<WaterToken> sameColor;
				if (!waterTokens.TryGetValue(token.color, out sameColor))
				{
					sameColor = new List<WaterToken>();
					waterTokens.Add(token.color, sameColor);
				}
				sameColor.Add(token);
			}

			if (token.isGoalOriented)
				pointTokens.Add(token);

			if (token.isSelectable)
			{
				token.PrepareRearrangement();
				hasSelectable = true;
			}
		}

		Debug.Log(string.Format("WaterTank.SetupStage(): {0} {1}, {2} moving tokens, {3} goal tokens, {4} point tokens",
			simulationType, stageTransform.name, tokenInfos.Count, pointTokens.Count, effectTokens.Count));

		if (simulationType == SimulationType.Pinball)
			SendPinballCounts();

		if (hasSelectable)
		{
			IsRearrangePhase = true;
			GameSystem.Dispatch(new RearrangementStarted(), null, null);
		}
	}

	/// <summary>
	/// A fixed step: gravity from the device tilt, the pump's push, the water, and the water's pull
	/// on each moving token.
	/// </summary>
	public void Simulate(float deltaTime)
	{
		if (paused || stage == null || IsRearrangePhase)
			return;

		Physics.gravity = Model.gyro.Gravity * GravityScale;

		if (pumpRequested)
		{
			// A fuller hold streak pumps harder; the deeper the button already is, the less it adds.
			float hold = Mathf.Clamp(IsAirBlobFlowHandling, 1, PumpButton.MAX_HOLD_COUNT);
			float strength = PumpStrength * (0.5f + 0.5f * hold / PumpButton.MAX_HOLD_COUNT) * (1.0f - 0.5f * pumpRatio);
			fluid.Pump2(PumpNozzle, strength, 1.0f);
			pumpRequested = false;
		}

		fluid.Update(deltaTime);
		fluid.Interpolate(0.0f);

		Vector3 origin = stage.position;
		for (int i = 0; i < tokenInfos.Count; ++i)
		{
			TokenInfo info = tokenInfos[i];
			Rigidbody body = info.rigidbody;
			if (info.fallen || body == null || body.isKinematic || !info.token.gameObject.activeSelf)
				continue;

			Vector3 local = body.position - origin;
			// A token on the floor feels the water one cell above it, where the wall does not still it.
			Vector2 ratio = new Vector2((local.x + TankHalfWidth) / (2 * TankHalfWidth), Mathf.Max(local.y / TankHeight, 1.5f / GridHeight));
			Vector2 water = fluid.GetVelocity(ratio.x, ratio.y);
			Vector3 waterVelocity = new Vector3(water.x * 2 * TankHalfWidth, water.y * TankHeight, 0.0f);
			Vector3 pull = (waterVelocity - body.velocity) * WaterDrag - Physics.gravity * Buoyancy;
			pull.z = 0.0f;
			body.AddForce(pull, ForceMode.Acceleration);

			KeepInside(info, origin);
		}
	}

	/// <summary>
	/// Per frame: the lifetimes of the point tokens run, goals are checked and the combo follows
	/// the goal counters.
	/// </summary>
	public void Update(float deltaTime)
	{
		if (paused || stage == null)
			return;

		// The pinball round runs on the stage's clock; StageInfo counts down Default stages only.
		if (CurrentSimulationType == SimulationType.Pinball && !IsRearrangePhase)
			Model.stageInfo.RemainTime = Mathf.Max(0.0f, Model.stageInfo.RemainTime - deltaTime);

		for (int i = 0; i < effectTokens.Count; ++i)
		{
			WaterToken token = effectTokens[i];
			if (token.lifeTime <= 0 || token.isDisappeared || !token.gameObject.activeSelf)
				continue;

			token.remainingLifeTime -= deltaTime;
			if (token.remainingLifeTime <= 0)
				RemovePointToken(token, new WaterToken.Disappeared() { isDisappear = true });
		}

		int count = 0;
		for (int i = 0; i < pointTokens.Count; ++i)
		{
			WaterToken token = pointTokens[i];
			// A goal reached for the first time is announced; one already reached is rechecked quietly.
			token.CheckGoalAchieved(token.isGoalAchieved);
			count += token.goalPassThroughAmount;
		}

		if (count != goalCount)
			Debug.Log("WaterTank: goal counters " + count);
		if (count > goalCount)
		{
			combo = Time.timeSinceLevelLoad - lastGoalTime <= ComboWindow ? combo + (count - goalCount) : 1;
			lastGoalTime = Time.timeSinceLevelLoad;
			SetCombo(combo);
		}
		else if (combo > 0 && Time.timeSinceLevelLoad - lastGoalTime > ComboWindow)
		{
			combo = 0;
			SetCombo(0);
		}
		goalCount = count;
	}

	public void Pause()
	{
		paused = true;
		fluid.Pause();
	}

	public void Resume()
	{
		paused = false;
		fluid.Resume();
	}

	/// <summary>
	/// Puts the moving tokens back where the stage started them and stills the water.
	/// </summary>
	public void Reset()
	{
		for (int i = 0; i < tokenInfos.Count; ++i)
		{
			TokenInfo info = tokenInfos[i];
			info.fallen = false;
			info.token.gameObject.SetActive(true);
			info.rigidbody.position = info.startPosition;
			info.rigidbody.rotation = info.startRotation;
			info.rigidbody.velocity = Vector3.zero;
			info.rigidbody.angularVelocity = Vector3.zero;
		}
		fluid.Reset();
		fluid.UpdateBoundary();
	}

	/// <summary>
	/// The stage is cleared: the pump stops and the rearrangement phase, if any, ends. The point
	/// tokens still in the water keep floating until they are taken or their time runs out.
	/// </summary>
	public void ClearStage()
	{
		pumpRequested = false;
		if (IsRearrangePhase)
			CompleteRearrangement();
	}

	/// <summary>
	/// Forgets the stage: its tokens, the water, the phase and the counters.
	/// </summary>
	public void ClearWaterObjects()
	{
		stage = null;
		paused = false;
		pumpRequested = false;
		pumpPushed = false;
		IsRearrangePhase = false;
		selectedToken = null;
		tokenInfos.Clear();
		waterTokens.Clear();
		pointTokens.Clear();
		itemList.Clear();
		unlimitedItemId = 0;
		itemsEnabled = true;
		timeBonusUsed = false;
		pointBonusUsed = false;
		pointBonusMultiplier = 1;
		allTokens.Clear();
		effectTokens.Clear();
		goalCount = 0;
		combo = 0;
		comboLevel = ComboLevel.None;
		pinballMultiplier = 1;
		lastHoleTime = -100.0f;
		pinballCounts = new int[4];
		if (fluid != null)
		{
			fluid.Reset();
			fluid.UpdateBoundary();
		}
	}

	/// <summary>
	/// Default stages are cleared when every goal token has reached its goal; a pinball round ends
	/// when its time is up or every ball has gone down a hole.
	/// </summary>
	public bool CheckClearCondition()
	{
		if (CurrentSimulationType == SimulationType.Pinball)
		{
			if (Model.stageInfo.RemainTime <= 0)
				return true;
			int balls = 0;
			for (int i = 0; i < tokenInfos.Count; ++i)
			{
				if (tokenInfos[i].token.effectType != WaterToken.EffectType.None)
					continue;
				if (!tokenInfos[i].fallen)
					return false;
				balls++;
			}
			return balls > 0;
		}

		if (pointTokens.Count == 0)
			return false;
		for (int i = 0; i < pointTokens.Count; ++i)
		{
			if (!pointTokens[i].CheckGoalAchieved(true))
				return false;
		}
		return true;
	}

	public void ActivatePump(PumpButton.Pushing message)
	{
		if (!pumpPushed)
			Debug.Log("WaterTank: pump pushed, hold " + IsAirBlobFlowHandling);
		pumpPushed = true;
		pumpRequested = true;
		pumpRatio = message.position;
	}

	public void DeactivatePump(PumpButton.Released message)
	{
		pumpPushed = false;
		pumpRequested = false;
		pumpRatio = message.curRatio;

		System.Text.StringBuilder tokens = new System.Text.StringBuilder();
		foreach (TokenInfo info in tokenInfos)
			tokens.AppendFormat(" {0} ({1:F1}, {2:F1})", info.token.name, info.rigidbody.position.x, info.rigidbody.position.y);
		Debug.Log(string.Format("WaterTank: pump released, {0:F1} s left, tokens:{1}", Model.stageInfo.RemainTime, tokens));
	}

	/// <summary>
	/// The touchable obstacle (blue or green) nearest to the point, within range; null if none.
	/// </summary>
	public WaterToken FindNearestGoalToken(Vector3 point, float range)
	{
		WaterToken nearest = null;
		float best = range * range;
		foreach (List<WaterToken> sameColor in waterTokens.Values)
		{
			foreach (WaterToken token in sameColor)
			{
				if (!token.gameObject.activeSelf || !token.IsHintToken())
					continue;
				Vector3 d = token.transform.position - point;
				d.z = 0;
				if (d.sqrMagnitude <= best)
				{
					best = d.sqrMagnitude;
					nearest = token;
				}
			}
		}
		return nearest;
	}

	/// <summary>
	/// The bodies of the moving tokens within range of the point.
	/// </summary>
	public List<Rigidbody> FindMovingTokensInRange(Vector3 point, float range)
	{
		List<Rigidbody> found = new List<Rigidbody>();
		for (int i = 0; i < tokenInfos.Count; ++i)
		{
			TokenInfo info = tokenInfos[i];
			if (info.fallen || !info.token.gameObject.activeSelf)
				continue;
			Vector3 d = info.rigidbody.position - point;
			d.z = 0;
			if (d.magnitude <= range)
				found.Add(info.rigidbody);
		}
		return found;
	}

	/// <summary>
	/// A tap on the water: the moving tokens near it are pushed away from it and a little upward.
	/// </summary>
	public void FingerTok(Vector3 point)
	{
		foreach (Rigidbody body in FindMovingTokensInRange(point, FingerTokRange))
		{
			Vector3 away = body.position - point;
			away.z = 0;
			float strength = FingerTokImpulse * (1.0f - away.magnitude / FingerTokRange);
			body.AddForce((away.normalized + Vector3.up) * strength, ForceMode.VelocityChange);
		}
	}

	/// <summary>
	/// Plays the touched obstacle's action, and the same on the tokens that show it as a hint.
	/// </summary>
	public void ShowHint(WaterToken token)
	{
		token.TriggerGoalAction();
		for (int i = 0; i < allTokens.Count; ++i)
		{
			if (allTokens[i].hintSource == token)
				allTokens[i].ShowHint();
		}
	}

	/// <summary>
	/// The longest remaining lifetime of the point tokens still floating; negative when none is.
	/// </summary>
	public float GetMaxMovingTokenLife()
	{
		float life = -1.0f;
		for (int i = 0; i < effectTokens.Count; ++i)
		{
			if (IsFloatingWithLife(effectTokens[i]))
				life = Mathf.Max(life, effectTokens[i].remainingLifeTime);
		}
		return life;
	}

	/// <summary>
	/// The shortest remaining lifetime of the point tokens still floating; negative when none is.
	/// </summary>
	public float GetMinMovingTokenLife()
	{
		float life = -1.0f;
		for (int i = 0; i < effectTokens.Count; ++i)
		{
			if (IsFloatingWithLife(effectTokens[i]) && (life < 0 || effectTokens[i].remainingLifeTime < life))
				life = effectTokens[i].remainingLifeTime;
		}
		return life;
	}

	/// <summary>
	/// A token fell into a hole. A point token is taken; in pinball a ball scores its points
	/// (doubled by quick successions) and leaves play; any other token goes back to its start.
	/// </summary>
	public void OnFalledIntoHole(WaterToken token)
	{
		if (token.effectType != WaterToken.EffectType.None)
		{
			if (!token.isDisappeared && stage != null)
				TakePointToken(token);
			return;
		}

		TokenInfo info = tokenInfos.Find(each => each.token == token);
		if (info == null || info.fallen)
			return;

		if (CurrentSimulationType == SimulationType.Pinball)
		{
			info.fallen = true;
			pinballMultiplier = Time.timeSinceLevelLoad - lastHoleTime <= ComboWindow ? Mathf.Min(pinballMultiplier * 2, 4) : 1;
			lastHoleTime = Time.timeSinceLevelLoad;
			if (pinballMultiplier > 1)
				GameSystem.Dispatch(new WaterToken.Pinball_Multiplied() { amount = pinballMultiplier }, null, token);

			int slot = token.point >= 40 ? 3 : token.point >= 20 ? 2 : token.point >= 10 ? 1 : 0;
			pinballCounts[slot]++;
			Model.stageInfo.HarvestedPoint += token.point * pinballMultiplier;
			GameSystem.Dispatch(new StageInfo.HarvestedPointChanged(), null, null);
			SendPinballCounts();

			info.rigidbody.velocity = Vector3.zero;
			token.gameObject.SetActive(false);
			return;
		}

		info.rigidbody.position = info.startPosition;
		info.rigidbody.rotation = info.startRotation;
		info.rigidbody.velocity = Vector3.zero;
		info.rigidbody.angularVelocity = Vector3.zero;
		GameSystem.Dispatch(new WaterToken.Disappeared() { isRefunded = true }, null, token);
	}

	/// <summary>
	/// A token entered an area of another token: a point token that drifts into one is eaten.
	/// </summary>
	public void OnAreaTriggerEnter(WaterTokenArea area, WaterToken token, Collider collider)
	{
		if (token.effectType == WaterToken.EffectType.None || token.isDisappeared)
			return;
		if (paused || stage == null)
			return;

		RemovePointToken(token, new WaterToken.Disappeared() { isCrashed = true });
	}

	public void OnAreaTriggerExit(WaterTokenArea area, WaterToken token, Collider collider)
	{
		// Leaving an area changes nothing in the tank: a point token is eaten on entering.
	}

	/// <summary>
	/// In the rearrangement phase a click selects a selectable token, and the next click elsewhere
	/// moves it there if it fits.
	/// </summary>
	public void RearrangeClick(Ray ray)
	{
		if (!IsRearrangePhase)
			return;

		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 100.0f))
		{
			WaterToken touched = hit.collider.GetComponent<WaterToken>();
			if (touched == null && hit.collider.transform.parent != null)
				touched = hit.collider.transform.parent.GetComponent<WaterToken>();
			if (touched != null && touched.isSelectable)
			{
				if (selectedToken != null)
					selectedToken.MakeSelectable();
				selectedToken = touched;
				selectedToken.MakeSelected();
				return;
			}
		}

		if (selectedToken == null || Mathf.Abs(ray.direction.z) < 0.0001f)
			return;

		// The token moves in its own depth plane.
		Transform moved = selectedToken.transform;
		float t = (moved.position.z - ray.origin.z) / ray.direction.z;
		Vector3 point = ray.origin + ray.direction * t;
		Vector3 local = moved.parent != null ? moved.parent.InverseTransformPoint(point) : point;

		if (selectedToken.MoveTo(local))
			GameSystem.Dispatch(new TokenRearrangementSucceeded(), null, selectedToken);
		else
			GameSystem.Dispatch(new TokenRearrangementFailed(), null, selectedToken);
	}

	/// <summary>
	/// Ends the rearrangement phase; the tokens keep their new places as their start.
	/// </summary>
	public void CompleteRearrangement()
	{
		for (int i = 0; i < allTokens.Count; ++i)
		{
			if (allTokens[i].isSelectable)
				allTokens[i].CompleteRearrangement();
		}
		for (int i = 0; i < tokenInfos.Count; ++i)
		{
			tokenInfos[i].startPosition = tokenInfos[i].rigidbody.position;
			tokenInfos[i].startRotation = tokenInfos[i].rigidbody.rotation;
		}
		selectedToken = null;
		IsRearrangePhase = false;
	}

	private bool IsFloatingWithLife(WaterToken token)
	{
		return token.lifeTime > 0 && !token.isDisappeared && token.gameObject.activeSelf;
	}

	// The point token leaves the water; the message tells how (taken, eaten, timed out).
	private void RemovePointToken(WaterToken token, WaterToken.Disappeared message)
	{
		token.isDisappeared = true;
		GameSystem.Dispatch(message, null, token);
		token.gameObject.SetActive(false);
	}

	private void TakePointToken(WaterToken token)
	{
		RemovePointToken(token, new WaterToken.Disappeared() { isPointGain = true, isWaterFxEnabled = true });

		GameData.Collection collection;
		if (token.effectType == WaterToken.EffectType.Collection &&
			Model.gameData.dictCollection.TryGetValue(token.collectionID, out collection))
		{
			// Stored before the message goes out, as the daily reward does: one more, or 1 when new.
			Model.gameInfo.AddCollection(token.collectionID, 1);
			GameSystem.Dispatch(new CollectionAchieved() { collection = collection }, null, token);
		}
	}

	private void SetCombo(int count)
	{
		ComboLevel level = count >= 7 ? ComboLevel.Splendid
			: count == 6 ? ComboLevel.Perfect
			: count == 5 ? ComboLevel.Awesome
			: count == 4 ? ComboLevel.Excellent
			: count == 3 ? ComboLevel.Great
			: count == 2 ? ComboLevel.Good
			: ComboLevel.None;
		if (level == comboLevel)
			return;

		comboLevel = level;
		GameSystem.Dispatch(new ComboChanged() { comboLevel = level, combo = count }, null, null);
	}

	private void SendPinballCounts()
	{
		GameSystem.Dispatch(new PinballBallCountChanged()
		{
			count5 = pinballCounts[0],
			count10 = pinballCounts[1],
			count20 = pinballCounts[2],
			count40 = pinballCounts[3],
		}, null, null);
	}

	// The glass of the tank: a token stays at its own depth between the front and back glass, and
	// one that leaves the water is set back on the wall and stops going out.
	private void KeepInside(TokenInfo info, Vector3 origin)
	{
		Rigidbody body = info.rigidbody;
		Vector3 p = body.position - origin;
		Vector3 v = body.velocity;
		p.z = info.startPosition.z - origin.z;
		v.z = 0;
		if (p.x < -TankHalfWidth) { p.x = -TankHalfWidth; v.x = Mathf.Max(v.x, 0); }
		if (p.x > TankHalfWidth) { p.x = TankHalfWidth; v.x = Mathf.Min(v.x, 0); }
		if (p.y < 0) { p.y = 0; v.y = Mathf.Max(v.y, 0); }
		if (p.y > TankHeight) { p.y = TankHeight; v.y = Mathf.Min(v.y, 0); }
		body.position = origin + p;
		body.velocity = v;
	}
}
