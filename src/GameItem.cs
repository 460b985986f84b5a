using Melvezo;
using PathologicalGames;
using UnityEngine;
using System.Collections.Generic;
using WaterToss;
using static WaterToss.GameData;

public class GameItem_TimeBonus : GameItemBase, IGameItem
{
	public GameItem_TimeBonus() : base(Model.gameData.itemTime, ButtonName, ParticleName)
	{
	}

	public GameItemDurationType DurationType
	{
		get { return GameItemDurationType.OneTime; }
	}

	public override GameItemState IsUsable(WaterTank tank)
	{
		// The one-time check runs before the base checks, so a bonus already used this game
		// reports OneTimeUsed even when the item count is zero or settings disable items.
		if (Model.waterTank.timeBonusUsed)
			return GameItemState.OneTimeUsed;

		GameItemState state = base.IsUsable(tank);
		if (state != GameItemState.Ok) return state;

		if (Model.stageInfo.StageClear)
			return GameItemState.StageCleared;
		// The bonus is refused during the first three seconds of play.
		if (Model.stageInfo.TimeUsed < 3.0f)
			return GameItemState.Cant;

		return GameItemState.Ok;
		
	}

	public override void Reset()
	{
		base.Reset();
		Model.stageInfo.TimeExpanding = false;
	}
	
	public override void Begin(WaterTank tank)
	{
		base.Begin(tank);
		// Nothing is consumed or marked used when the button has no TimeGauge child, so the bonus
		// stays available.
		if (gameEffectTimer != null)
		{			
			gameEffectTimer.gameObject.SetActive(true);
			// The gauge runs 10 seconds plus the clock buff, for example 10 + 5 = 15 seconds, and
			// warns before the end.
			gameEffectTimer.Start(TimeToDoItem + BuffEffectBuffer.Instance.ClockDuration, true);
			FadeOutButton();
			DecreaseItemCount();

			Model.stageInfo.TimeExpanding = true;
			// timeBonusUsed is not cleared by Reset here, so the one-time lock lasts until the next
			// stage set-up clears it.
			Model.waterTank.timeBonusUsed = true;
		}
	}

	public override void End(WaterTank tank, bool isCollectd)
	{
		base.End(tank, isCollectd);
		
	}

	public bool ProcessInput(WaterTank tank, UIEEventDispatcher.Pressed Press, RaycastHit hit)
	{
		return false;
	}

	public override void Update(WaterTank tank, Camera uiCamera, float deltaTime)
	{
		base.Update(tank, uiCamera, deltaTime);

		// Time expansion follows the gauge: once the gauge stops playing, the bonus switches off and
		// its gauge hides.
		if (gameEffectTimer != null && !gameEffectTimer.IsPlaying)
		{
			gameEffectTimer.gameObject.SetActive(false);
			Model.stageInfo.TimeExpanding = false;
		}	
	}

	private const float TimeToDoItem = 10.0f;
	private const string ButtonName = "Item_TimeBonus_Button";
	private const string ParticleName = "Effect_Ring_ItemTimer_01";

	Item IGameItem.ItemData
	{
		get { return ItemData; }
	}
	
}

public class GameItem_Vortex : GameItemBase, IGameItem
{
	public GameItem_Vortex() : base(Model.gameData.itemVortex, ButtonName, ParticleName)
	{
		// The whirlpool effect template is looked up once and later spawned at the touch point
		// from the "All" pool.
		templateParticle = Repository.FindComponentOf<ParticleSystem>(TemplateParticleName);
	}

	public GameItemDurationType DurationType
	{
		get { return GameItemDurationType.FixedLength; }
	}

	public override GameItemState IsUsable(WaterTank tank)
	{
		GameItemState state = base.IsUsable(tank);
		if (state != GameItemState.Ok) return state;

		return GameItemState.Ok;
	}

	public override void Begin(WaterTank tank)
	{
		base.Begin(tank);
		FadeOutButton();
	}

	public override void End(WaterTank tank, bool isCollectd)
	{
		base.End(tank, isCollectd);
		// tankTokens is only cleared here and never filled.
		tankTokens.Clear();
		isOn = false;
		if (token_Vortex != null)
		{
			// The pooled effect goes back to the pool rather than being destroyed, and the
			// reference is dropped so it is not despawned twice.
			PoolManager.Pools["All"].Despawn(token_Vortex);
			token_Vortex = null;
		}
		pressCounter = 0;
		// The button fades back in only if another use is possible, either stock remains or the
		// item is this stage's unlimited item.
		if (0 < GetItemCount() || IsUnlimitedStageItem())
		{
			FadeInButton();
		}
		if (gameEffectTimer != null)
			gameEffectTimer.gameObject.SetActive(false);
	}

	public bool ProcessInput(WaterTank tank, UIEEventDispatcher.Pressed Press, RaycastHit hit)
	{
		// pressCounter tracks how many touches are down, up to +1 per press and -1 per release, so
		// a second finger does not start another whirlpool.
		pressCounter += (Press.Enabled) ? 1 : -1;
		// The whirlpool starts only on the first press that lands on the tank input frame, and
		// that is where one item is spent.
		if (hit.collider != null &&
			hit.collider.name == "FrameBoxInput" &&
			Press.Enabled && pressCounter == 1)
		{
			MasterAudio.PlaySound("Item_Vortex");
			isOn = true;
			vorTexPos = hit.point;
			if (templateParticle)
			{
				ParticleSystem particle = PoolManager.Pools["All"].Spawn(templateParticle, vorTexPos, Quaternion.identity);
				if (particle != null)
				{
					token_Vortex = particle.transform;
				}
			}
			if (gameEffectTimer != null)
			{
				gameEffectTimer.gameObject.SetActive(true);
				gameEffectTimer.Start(TimeToDoItem + BuffEffectBuffer.Instance.VortexDuration);
			}
			DecreaseItemCount();
			return true;
		}
		// Releasing every touch while active sets IsStarting, which the caller appears to use as
		// the signal to end the item.
		if (isOn && pressCounter == 0)
		{
			IsStarting = true;
			return true;
		}
		return false;
	}

	public override void Update(WaterTank tank, Camera uiCamera, float deltaTime)
	{
		base.Update(tank, uiCamera, deltaTime);

		// When the gauge runs out, IsStarting is set so the item ends the same way as a release.
		if (isOn && gameEffectTimer != null && !gameEffectTimer.IsPlaying)
		{
			IsStarting = true;
			return;
		}

		if (!isOn) return;

		UICamera.MouseOrTouch touch = GameItemUtil.GetInput();
		// Losing the touch also ends the whirlpool.
		if (touch == null)
		{
			IsStarting = true;
			return;
		}
		Vector2 host = touch.pos;
		Ray camRay = uiCamera.ScreenPointToRay(host);
		RaycastHit hit;
		// If the ray misses, the whirlpool stays at its last position.
		if (GameItemUtil.Raycast(camRay, out hit))
			vorTexPos = hit.point;

		Vector3 throwVorTexPos = vorTexPos;
		throwVorTexPos.y += TempVariable.Vortex.OffsetY;

		for (int i = 0; i < tank.tokenInfos.Count; ++i)
		{
			WaterTank.TokenInfo tokenInfo = tank.tokenInfos[i];
			Rigidbody rigidbody = tokenInfo.rigidbody;
			Vector3 d = throwVorTexPos - rigidbody.position;
			float M = d.magnitude;
			// Within 1.5 units the pieces lose velocity in proportion to their closeness. At
			// distance 0.75, t = 0.5 removes half their velocity, which keeps them from orbiting
			// past the center.
			if (M < 1.5f)
			{
				float t = 1 - M / 1.5f;
				rigidbody.AddForce(-rigidbody.velocity * t, ForceMode.VelocityChange);
			}

			// The pull points at the center with capped size, so far pieces are not flung in one
			// frame.
			Vector3 force = Vector3.ClampMagnitude(d, TempVariable.Vortex.MaxGravity);
			rigidbody.AddForce(force, ForceMode.VelocityChange);
		}
		if (token_Vortex != null)
		{
			// The effect moves 80% of the way each frame, which smooths jumps in the touch point.
			token_Vortex.position = Vector3.Lerp(token_Vortex.position, throwVorTexPos, 0.8f);
		}
	}

	private const float TimeToDoItem = 6.0f;
	private const string TemplateParticleName = "Effect_Ring_Whirlpool_01";
	private const string ParticleName = "Effect_Ring_ItemWirlpool_01";
	private const string ButtonName = "Item_Vortex_Button";
	private const string SoundName = "Item_Vortex";
	private Vector3 vorTexPos;
	private bool isOn = false;
	private List<Rigidbody> tankTokens = new List<Rigidbody>();
	ParticleSystem templateParticle = null;
	private Transform token_Vortex = null;
	int pressCounter = 0;

	Item IGameItem.ItemData
	{
		get { return ItemData; }
	}
}

public abstract class GameItemBase
{
	// button
	private Item itemData;
	public Item ItemData
	{
		get { return itemData; }
		private set { itemData = value; }
	}
	private UIImageButton button = null;
	protected UIImageButton Button
	{
		get { return button; }
		private set { button = value; }
	}
	private UISprite upImage = null;
	protected UISprite UpImage
	{
		get { return upImage; }
		private set { upImage = value; }
	}
	private UILabel itemCountText = null;
	protected UILabel ItemCountText
	{
		get { return itemCountText; }
		private set { itemCountText = value; }
	}
	private TimeGauge timeGauge = null;
	protected TimeGauge gameEffectTimer
	{
		get { return timeGauge; }
		private set { timeGauge = value; }
	}
	private UISprite unlockBy = null;
	protected UISprite UnlockBy
	{
		get { return unlockBy; }
		private set { unlockBy = value; }
	}
	private string buttonName;
	private ParticleSystem gameItemParticle;
	private const float FadingTime = 0.1f;

	protected GameItemBase(Item itemData, string buttonName, string gameItemParticleName)
	{
		this.ItemData = itemData;
		// An unlimited variant of the item replaces the given data when one exists.
		UpdateItemData();
		this.buttonName = buttonName;
		if (gameItemParticleName != null)
		{
			gameItemParticle = Repository.FindComponentOf<ParticleSystem>(gameItemParticleName);
		}
	}
	
	bool isStarting = false;
	public virtual bool IsStarting
	{
		get { return isStarting; }
		protected set { isStarting = value; }
	}
	public virtual GameItemState IsUsable(WaterTank tank)
	{
		// The stage's unlimited item skips the unlock, settings and count checks.
		if (IsUnlimitedStageItem()) return GameItemState.Ok;
		if (!Model.gameInfo.IsItemUnlocked(ItemData)) return GameItemState.Cant;
		if (!Model.waterTank.itemsEnabled)
			return GameItemState.Cant;
		if (GetItemCount() == 0)
			return GameItemState.ZeroCount;

		if (ItemData.hasInfinity)
			return GameItemState.Ok;
		return GameItemState.Ok;
	}

	public virtual void Reset()
	{
		UpdateItemData();
		ResetButtons();
	}

	public virtual void Begin(WaterTank tank)
	{
		tank.itemList.Add(this as IGameItem);
		if (UpImage != null && gameItemParticle != null)
		{
			Vector3 ringPos = UpImage.transform.position;
			ParticleSystem itemUse = PoolManager.Pools["All"].Spawn(gameItemParticle, ringPos, Quaternion.identity);
			if (UpImage.panel != null)
			{
				// The use effect draws one queue above the button's panel so it shows over the
				// button.
				int renderGap = UpImage.panel.startingRenderQueue + 1;
				foreach (Renderer each in itemUse.GetComponentsInChildren<Renderer>())
					each.material.renderQueue = renderGap;
				
			}
		}
	}

	public virtual void End(WaterTank tank, bool isCollectd)
	{
		IsStarting = false;
	}

	public virtual void Update(WaterTank tank, Camera uiCamera, float deltaTime)
	{
		if (gameEffectTimer != null && gameEffectTimer.gameObject.activeSelf)
		{
			gameEffectTimer.Advance(deltaTime);
		}
	}

	public void FadeOutButton()
	{
		if (Button != null)
		{
			foreach (UISprite subSprite in Button.GetComponentsInChildren<UISprite>())
			{
				if (!NeedFading(subSprite)) continue;
				FadeOutSprite(subSprite);
			}
		}
	}
	public void FadeInButton()
	{
		if (Button != null)
		{
			foreach (UISprite subSprite in Button.GetComponentsInChildren<UISprite>())
			{
				if (!NeedFading(subSprite)) continue;
				FadeInSprite(subSprite);
			}
		}
	}
	public void ResetButtonFading()
	{
		if (Button != null)
		{
			foreach (UISprite subSprite in Button.GetComponentsInChildren<UISprite>())
			{
				if (!NeedFading(subSprite)) continue;
				ResetSpriteFading(subSprite);
			}
		}
	}

	public int GetItemCount()
	{
		WaterToss.GameInfo.ItemInfo itemInfo;
		// An item missing from the working inventory counts as zero.
		if (!(Model.gameInfo.items.TryGetValue(ItemData.id, out itemInfo)))
			return 0;

		return itemInfo.Count;
	}
	protected void DecreaseItemCount()
	{
		// The stage's unlimited item never uses up stock.
		if (IsUnlimitedStageItem()) return;

		Model.gameInfo.DecreaseItemCount(ItemData);
		int count = GetItemCount();
		if (ItemCountText != null)
			ItemCountText.text = GetItemCountText(count);

		bool isUnlocked = Model.gameInfo.IsItemUnlocked(ItemData);
		if (UnlockBy != null)
			UnlockBy.gameObject.SetActive(isUnlocked && count == 0);
	}

	protected bool IsUnlimitedStageItem()
	{
		return Model.waterTank.unlimitedItemId == ItemData.id;
	}

	private void UpdateItemData()
	{
		Item localItem = Model.gameInfo.GetUnlimitedItem(ItemData);
		if (localItem != null)
			ItemData = localItem;
	}
	private string GetItemCountText(int count)
	{
		if (ItemData.hasInfinity ||
			IsUnlimitedStageItem())
			return "∞";
		else
			return count.ToString();
	}
	private void ResetButtons()
	{
		// The button and its children are found once, on first reset, and cached. If the button is
		// not found, the next reset tries again.
		if (Button == null)
		{
			Button = GameObjectEx.FindComponent<UIImageButton>(buttonName);
			if (Button == null) return;
			UpImage = Button.GetComponentInChildren<UISprite>();
			if (UpImage == null) return;
			var countTransform = Button.transform.FindChild("Count_Label");
			if (countTransform != null)
				ItemCountText = countTransform.GetComponent<UILabel>();
		}
		if (Button == null) return;

		// Earlier fades are cleared first so the fade-out below starts from plain white.
		ResetButtonFading();
		int count = GetItemCount();
		bool isUnlocked = Model.gameInfo.IsItemUnlocked(ItemData);
		bool isUnlimited = IsUnlimitedStageItem();

		// The button is hidden only when it is neither unlimited, unlocked nor in stock.
		if (!isUnlimited && !isUnlocked && count == 0)
		{
			Button.gameObject.SetActive(false);
			return;
		}
		Button.gameObject.SetActive(true);
		if (!isUnlimited)
		{
			if (!isUnlocked || count == 0 || Model.waterTank.itemsEnabled == false)
				FadeOutButton();
		}
		if (ItemCountText != null)
			ItemCountText.text = GetItemCountText(count);

		var lockedSpriteTransform = Button.transform.FindChild("Locked_Sprite");
		if (lockedSpriteTransform != null)
		{
			var lockedSprite = lockedSpriteTransform.GetComponent<UISprite>();
			if (lockedSprite != null)
				lockedSprite.gameObject.SetActive(!isUnlimited && (!isUnlocked || Model.waterTank.itemsEnabled == false));
		}

		var gameEffectTimerTransform =Button.transform.FindChild("TimeGauge");
		if (gameEffectTimerTransform != null)
		{
			gameEffectTimer = gameEffectTimerTransform.GetComponent<TimeGauge>();
			if (gameEffectTimer != null)
				gameEffectTimer.gameObject.SetActive(false);
		}

		var UnlockByshopSpriteTransform = Button.transform.FindChild("Shop_Sprite");
		if (UnlockByshopSpriteTransform != null)
		{
			UnlockBy = UnlockByshopSpriteTransform.GetComponent<UISprite>();
			if (UnlockBy != null)
			{
				UnlockBy.gameObject.SetActive(!isUnlimited && isUnlocked && count == 0);
			}
		}
	}
	private void FadeOutSprite(UISprite disableSprite)
	{
		if (disableSprite != null)
		{
			// The tint starts dark and tweens to white, so a fade-out only flashes dim before it
			// returns to full color.
			TweenColor colorTweener = TweenColor.Begin(disableSprite.gameObject, FadingTime, new Color(0.3f, 0.4f, 0.4f));
			colorTweener.to = Color.white;
			colorTweener.method = UITweener.Method.EaseIn;
		}
	}

	private void FadeInSprite(UISprite disableSprite)
	{
		if (disableSprite != null)
		{
			TweenColor colorTweener = TweenColor.Begin(disableSprite.gameObject, FadingTime, Color.white);
			colorTweener.method = UITweener.Method.EaseIn;
		}
	}

	private void ResetSpriteFading(UISprite resetSprite)
	{
		if (resetSprite != null)
		{
			TweenColor tween = resetSprite.GetComponent<TweenColor>();
			if (tween != null)
				tween.enabled = false;
			resetSprite.color = Color.white;
		}
	}

	private bool NeedFading(UISprite sprite)
	{
		// Lock, gauge and shop overlays, and their children, keep their own colors.
		if (sprite.name.Contains("Locked") ||
			sprite.name.Contains("Gauge") ||
			sprite.name.Contains("Shop"))
			return false;
		// The parent check assumes every sprite has a parent, which holds for sprites under the
		// button.
		if (sprite.transform.parent.name.Contains("Locked") ||
			sprite.transform.parent.name.Contains("Gauge") ||
			sprite.transform.parent.name.Contains("Shop"))
			return false;
		return true;
	}

	private void UpdateLockedSprite()
	{
	}
}
