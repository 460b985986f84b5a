/*
 * Holds one costume slot's collider, texture, number label and optional premium effect, plus the
 * Nana shown, filled by UINanaSetCell.
 */
using UnityEngine;
using static WaterToss.GameData;
using static WaterToss.Model;
using Melvezo;

public class UINanaCell : MonoBehaviour
{
	public BoxCollider boxCollider;
	public UITexture nanaTexture;
	public UILabel numLabel;
	public UISprite premiumEffectSprite;
	private Nana _nana;

	public Nana nana				{ get { return _nana; }			set { _nana = value; } }
}
