/*
 * Shows one pre-stage item slot: its count, a use button, and background sprites chosen from the
 * count and the lock flag. Setting ItemCount or UseIsLocked redraws everything through the virtual
 * UpdateUI, which subclasses extend.
 */
using Melvezo;
using UnityEngine;
using WaterToss;
using static WaterToss.GameData;
using static WaterToss.Model;

public class UISelectStageItemCell : MonoBehaviour
{
	public UIImageButton useBtn;
	public UILabel itemCount;
	public UISprite bgNormalSpr, bgPremiumSpr, bgLockSprite;
	public GameItemType type;
	private bool _useIsLocked;
    private int _itemCount;
	
    private ShopItemInfo _itemInfo; public ShopItemInfo itemInfo { get { return _itemInfo; } set { _itemInfo = value; } }
	private Item _inventoryItem;
	public Item inventoryItem { get { return _inventoryItem; } set { _inventoryItem = value; } }

	public int ItemCount { get { return _itemCount; } set { _itemCount = value;  UpdateUI();} }
	public bool UseIsLocked { get { return _useIsLocked; } set { _useIsLocked = value; UpdateUI(); } }

	private static Color colorPremiumActive = ColorEx.FromInt(255, 255, 255, 255);
	private static Color colorPremiumGray = ColorEx.FromInt(255, 255, 255, 76);

	void Awake()
	{
		useBtn.gameObject.SetActive(false);
		itemCount.gameObject.SetActive(true);	// 자물쇠 있으면 카운트는 항상 보여줌
	}

	protected virtual void UpdateUI()
	{
		UpdateSprites(_itemCount, _useIsLocked);
		// The count is hidden only when use is locked and no items remain.
		itemCount.gameObject.SetActive(!_useIsLocked || 0 < _itemCount);

		// An unlimited item shows localized text instead of a number and never shows the use button.
		if(_inventoryItem != null && _inventoryItem.hasInfinity == true)
		{
			itemCount.text = Model.strings.Format(2410977946u);
			useBtn.gameObject.SetActive(false);
		}
		else
		{
			itemCount.text = _itemCount.ToString();
			useBtn.gameObject.SetActive(!_useIsLocked);
		}
	}

	private void UpdateSprites(int count, bool unlocked)
	{
		bool isActiveNormalBg = false;
		var normalBgColor = colorPremiumActive;

		bool isActivePremiumBg = false;
		bool isActiveLockSprite = false;

		// The argument is _useIsLocked, so this branch is the locked case: with items, both
		// backgrounds show and the normal one fades to alpha 76; without items, only the lock
		// sprite shows. Unlocked use shows just the normal background at full alpha.
		if (unlocked == true)
		{
			if (count > 0)
			{
				isActiveNormalBg = true;
				isActivePremiumBg = true;
				normalBgColor = colorPremiumGray;
			}
			else
			{
				isActiveLockSprite = true;
			}
		}
		else
		{
			isActiveNormalBg = true;
		}
		
		bgNormalSpr.gameObject.SetActive(isActiveNormalBg);
		bgNormalSpr.color = normalBgColor;
		
		bgPremiumSpr.gameObject.SetActive(isActivePremiumBg);
		bgLockSprite.gameObject.SetActive(isActiveLockSprite);
	}
}
