/*
 * Fills one row of costume slots from a list of Nana entries. Each slot gets a running number, its
 * costume texture, a pooled premium effect added or removed, and a tint based on the player's
 * costume state. Premium effects come from the "UI" pool. They go back to it when a slot changes
 * to a non-premium costume, or in Dispose, which also clears the slot textures.
 */
using UnityEngine;
using System.Collections.Generic;
using Melvezo;
using static WaterToss.GameData;
using static WaterToss.Model;
using static WaterToss.GameInfo;

public class UINanaSetCell : MonoBehaviour
{
	public UINanaCell[] nanaCells;
	public UISprite plusSprite;
	
	private readonly Color borderActivatedColor = ColorEx.FromInt(70, 107, 116);
	private readonly Color borderDeactivatedColor = ColorEx.FromInt(214, 209, 194);
	private readonly Color nanaDeactivatedColor = ColorEx.FromInt(0, 0, 0, 200);
	private readonly Color nanaKnownColor = ColorEx.FromInt(255, 255, 255, 128);
	private readonly Color nanaActivatedColor = Color.white;
	private readonly Color premiumEffectKnownColor = ColorEx.FromInt(255, 255, 255, 128);
	private readonly Color premiumEffectAcquiredColor = Color.white;

	/// <summary>
	/// nanaIndex indexes nanaList and cellIndex is the first displayed number; with cellIndex 5 and
	/// nanaIndex 4, the first slot shows nanaList[4] labeled 5. Slots past the end of the list are
	/// hidden.
	/// </summary>
	public void SetNanaInfo(int cellIndex, int nanaIndex, List<Nana> nanaList, bool showPlus)
	{
		int count = nanaCells.Length;
		
		int nanaInfoCount = nanaList.Count;
		for(int i=0; i<count; i++)
		{
			UINanaCell nanaCell = nanaCells[i];
			
			if((nanaIndex+i) >= nanaInfoCount)
			{
				nanaCell.gameObject.SetActive(false); 
			}
			else
			{
				nanaCell.gameObject.SetActive(true);
				Nana nana = nanaList[nanaIndex+i];
				nanaCell.nana = nana;
				
				nanaCell.numLabel.text = (cellIndex+i).ToString();
				ChangeTexture(nanaCell, nana.resourceName);
				// The effect has to be spawned or removed before SetSpritesColor runs, since that
				// step tints it.
				SetPremiumEffect(nanaCell);
				SetSpritesColor(nanaCell);
			}
		}
				
		plusSprite.gameObject.SetActive(showPlus);
	}

	public void Dispose()
	{
		foreach (UINanaCell nanaCell in nanaCells)
		{
			nanaCell.nanaTexture.mainTexture = null;
			
			// Only slots that still hold a spawned effect return it to the pool, and clearing the
			// reference keeps a later call from despawning it twice.
			if(nanaCell.premiumEffectSprite != null) 
			{
				UnityEngine.Debug.Log("Dispose : " + nanaCell.nana.name);
				Helper.DespawnPooledPrefabObject("UI", nanaCell.premiumEffectSprite.gameObject);
				nanaCell.premiumEffectSprite = null;
			}
		}
	}
	
	private void ChangeTexture(UINanaCell cell, string textureName) 
	{
		// The slot's texture is hidden when the background module is absent or has no texture of
		// this name.
		BackgroundController backgroundController = GameSystem.FindModule<BackgroundController>();
		if(backgroundController == null)
		{
			cell.nanaTexture.gameObject.SetActive(false);
			return;
		}
		
		Texture tex = backgroundController.GetCostumeTexture(textureName, "CollectionUI");
		if(!tex)
		{
			cell.nanaTexture.gameObject.SetActive(false);
			return;
		}
		cell.nanaTexture.mainTexture = tex;
		cell.nanaTexture.gameObject.SetActive(true);
	}
	
	private void SetSpritesColor(UINanaCell nanaCell)
	{
		CostumeInfo info;
		// Costumes the player has no entry for are shaded dark with an unlit number.
		if(!gameInfo.costumes.TryGetValue(nanaCell.nana.id, out info))
		{
			//임시로 번역이안된 경우 삐또를 클릭할수있도록
			if(GameSystem.config["Locale"] == "EN")
			{
				nanaCell.boxCollider.enabled = true;
			}
			else
			{
				nanaCell.boxCollider.enabled = false;
			}
			
			nanaCell.nanaTexture.color = nanaDeactivatedColor;
			nanaCell.numLabel.color = borderDeactivatedColor;
			if(nanaCell.premiumEffectSprite)
			{
				nanaCell.premiumEffectSprite.color = nanaActivatedColor;
			}

			return;
		}
		
		switch(info.state)
		{
		// Known but not owned: clickable, half-transparent image and unlit number.
		case CostumeInfo.CostumeState.Known:
			nanaCell.boxCollider.enabled = true;
			nanaCell.nanaTexture.color = nanaKnownColor;
			nanaCell.numLabel.color = borderDeactivatedColor;
			if(nanaCell.premiumEffectSprite)
			{
				nanaCell.premiumEffectSprite.color = premiumEffectKnownColor;
			}
			break;
			
		// Owned: full-color image and lit number.
		case CostumeInfo.CostumeState.Acquired:
			nanaCell.boxCollider.enabled = true;
			nanaCell.nanaTexture.color = nanaActivatedColor;
			nanaCell.numLabel.color = borderActivatedColor;
			if(nanaCell.premiumEffectSprite)
			{
				nanaCell.premiumEffectSprite.color = premiumEffectAcquiredColor;
			}
			break;
			
		// Any other state is logged and leaves the slot's colors and collider as they were.
		default:
			UnityEngine.Debug.LogError(string.Format("UINanaSetCell.SetNanaInfo() : invalid costume state. id = {0}, state = {1}", nanaCell.nana.name, info.state));
			break;
		}
	}
	
	private void SetPremiumEffect(UINanaCell cell)
	{
		bool isPremiumEffectNeeded = (cell.nana.costumeClass == CostumeClassType.Premium);
		// The Unity null check also treats a destroyed effect as absent, so a new one is spawned,
		// parented to the slot with a reset transform and sized pixel-perfect.
		if(isPremiumEffectNeeded && cell.premiumEffectSprite == false)
		{
			GameObject premEffect = Helper.SpawnPooledPrefabObject("UI", "Nana_Premium_Effect_Prefab", "UINanaSetCell");
			premEffect.transform.parent = cell.transform;
			Helper.InitTransformValue(premEffect.transform);
			cell.premiumEffectSprite = premEffect.GetComponent<UISprite>();
			cell.premiumEffectSprite.MakePixelPerfect();
		}
		else if(isPremiumEffectNeeded == false && cell.premiumEffectSprite)
		{
			Helper.DespawnPooledPrefabObject("UI", cell.premiumEffectSprite.gameObject);
			cell.premiumEffectSprite = null;
		}
	}
}
