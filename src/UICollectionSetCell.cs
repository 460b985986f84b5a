/*
 * Fills one row of collection slots from a shared collection list, starting at a given offset, and
 * tints each icon by whether the player owns it. When the row reaches the end of the list, it also
 * shows the set's name, its buff text marked on or off, and the plus sprite.
 * SetCollectionSetEmptyRow hides every widget for a row with nothing to show.
 */
using UnityEngine;
using System.Collections.Generic;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;
using static WaterToss.Model;
using static WaterToss.GameInfo;

public class UICollectionSetCell : MonoBehaviour
{
	public UICollectionCell[] colCells;
	public UISprite plusSprite;
	public UILabel rewardCoinLabel;
	public UILabel buffLabel;

	/// <summary>
	/// Used for unowned collections that can still drop at or after the current stage; the next
	/// color is for ones whose drop range ended before it.
	/// </summary>
	private readonly Color grayColor = ColorEx.FromInt(0, 0, 0, 200);
	private readonly Color darkColor = ColorEx.FromInt(255, 255, 255, 60);
	private readonly Color lightColor = Color.white;
	
	private readonly Color _buffActivatedColor = ColorEx.FromInt(0, 192, 0);
	private readonly Color _buffCondictionDisabled = ColorEx.FromInt(103, 82, 82);

	/// <summary>
	/// start is the index in allCols of the first slot; with 4 slots, 10 collections and start 8,
	/// the slots show items 8 and 9 and the last two are hidden.
	/// </summary>
	public void SetCollectionSetInfo(CollectionSet colSet, List<Collection> allCols, int start)
	{
		int normalCount = colCells.Length;
		int allColCount = allCols.Count;
		int threshold = gameInfo.currentStage;
		
		for (int i=0; i<normalCount; i++)
		{
			UICollectionCell cell = colCells[i];
			if(allColCount <= i + start)
			{
				cell.gameObject.SetActive(false);
			}
			else
			{
				cell.gameObject.SetActive(true);
				
				Collection col = allCols[i + start];
				ChangeSprite(cell, col.spriteName);
				
				// Owned collections are fully lit. Unowned ones whose last drop stage is behind the
				// current stage are faint, and the rest are shaded dark.
				if(gameInfo.collections.ContainsKey(col.id))
				{
					cell.iconSprite.color = lightColor;
				}
				else if(col.dropEnd < threshold)
				{
					cell.iconSprite.color = darkColor;
				}
				else
				{
					cell.iconSprite.color = grayColor;
				}
				
				cell.col = col;
			}
		}

		rewardCoinLabel.gameObject.SetActive(false);
		buffLabel.gameObject.SetActive(false);
		
		if(colSet != null)
		{
			CollectionSetInfo setInfo;
			// setInfo stays null when the player has no entry for this set, and the buff check
			// then counts it as off.
			gameInfo.collectionSets.TryGetValue(colSet.id, out setInfo);
			
			// True when this row holds the list's last item, e.g. 10 items, start 8 and 4 slots
			// gives 10 <= 12.
			if(allCols.Count <= start + normalCount)
			{
				rewardCoinLabel.text = colSet.name;
				rewardCoinLabel.gameObject.SetActive(true);
				
				if(colSet.setEffect != BuffEffectType.None)
				{
					string buffStr = BuffEffect.Get(colSet.setEffect).Description;
					// On only when the unlocked count equals the number of collections in the set.
					if(setInfo !=  null && setInfo.unlockCollectionCount == colSet.collectionList.Count)
					{
						buffLabel.text = buffStr + " [on]";
						buffLabel.color = _buffActivatedColor;
					}
					else
					{
						buffLabel.text = buffStr + " [off]";
						buffLabel.color = _buffCondictionDisabled;
					}
						
					buffLabel.gameObject.SetActive(true);
				}

				plusSprite.gameObject.SetActive(true);	//이게 마지막 row인 경우
			}
			else
			{
				plusSprite.gameObject.SetActive(false);
			}
		}
		else
		{	//colSet이 null인 경우는 마지막 로우가 비어있는 경우
			plusSprite.gameObject.SetActive(true);
		}
	}
	
	public void SetCollectionSetEmptyRow()
	{
		int normalCount = colCells.Length;
		for(int i=0; i<normalCount; i++)
		{
			UICollectionCell cell = colCells[i];
			cell.gameObject.SetActive(false);
		}
		
		rewardCoinLabel.gameObject.SetActive(false);
		buffLabel.gameObject.SetActive(false);
		plusSprite.gameObject.SetActive(false);
	}
	
	//스프라이트를 매번 SetActive을 하니 walk 리스트가 초기화가 되는 등의 문제점이 있어서 스프라이트 이름을 대체함
	private void ChangeSprite(UICollectionCell cell, string spriteName)
	{
		// A missing sprite name is logged, and the icon switches to the sprite named "null"
		// instead of keeping the previous image.
		if(cell.iconSprite.atlas.GetSprite(spriteName) == null)
		{
			UnityEngine.Debug.LogWarning("UICollectionSetCell.ChangeSprite() : invalid sprite name: " + spriteName);
			cell.iconSprite.spriteName = "null";
			return;
		}
		cell.iconSprite.spriteName = spriteName;
	}
}
