// Stand-in for NGUI's UIGrid: lays out its active children in cells of cellWidth by cellHeight.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	// Cells per row (or per column when vertical); 0 puts all in one line.
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public OnReposition onReposition;

	bool mReposition;

	// Lays the children out on the next Update.
	public bool repositionNow { set { if (value) mReposition = true; } }

	void Update()
	{
		if (!mReposition) return;
		mReposition = false;
		Reposition();
	}

	public void Reposition()
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) children.Add(t);
		}

		int x = 0;
		int y = 0;
		foreach (Transform t in children)
		{
			float depth = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}

		if (onReposition != null) onReposition();
	}
}
