using Melvezo;
using UnityEngine;
using WaterToss;

public class UISelectStageItemCheckCell : UISelectStageItemCell
{
	public UIToggle useCheck;

	protected override void UpdateUI()
	{
		base.UpdateUI();

		// An unlimited item shows neither control. Otherwise, with use unlocked, the button shows at
		// zero items and the toggle at one or more.
		if (inventoryItem != null && inventoryItem.hasInfinity == true)
		{
			useCheck.gameObject.SetActive(false);
		}
		else
		{
			useBtn.gameObject.SetActive(!UseIsLocked && ItemCount == 0);
			useCheck.gameObject.SetActive(!UseIsLocked && ItemCount >= 1);
		}
	}
}
