/*
 * Shows a star count by switching a tk2d sprite, e.g. count 2 selects StageStarPoint2;
 * SetStarCountIfNewCountIsBig only ever raises the count.
 */
using UnityEngine;
using WaterToss;

public class UIMapStarInfoObject : MonoBehaviour
{
	const string kSpriteNameFormat = "StageStarPoint{0}";

	public tk2dSprite starInfoSprite;
	
	private int _count = 0;

	public int Count
	{
		get { return _count;}
		set
		{
			_count = value;
			string spriteName = string.Format(kSpriteNameFormat, value);
			starInfoSprite.SetSprite(spriteName);
		}
	}

	public void SetStarCountIfNewCountIsBig(int newCount)
	{
		if(Count < newCount)
		{
			Count = newCount;
		}
	}
}
