/*
 * Holds one collection slot's button and icon widgets, plus the Collection shown there, which the
 * row filling it assigns.
 */
using UnityEngine;

using static WaterToss.GameData;
using static WaterToss.Model;
using static WaterToss.GameInfo;

public class UICollectionCell : MonoBehaviour
{
	public UIButton bgButton;
	public UISprite iconSprite;

	private Collection _collection;

	public Collection col			{ get { return _collection; }	set { _collection = value; } }
}
