// Stand-in for NGUI's UIPanel: holds its alpha and clip region; there are no draw calls to refresh.
using UnityEngine;

public class UIPanel : UIRect
{
	float mAlpha = 1f;

	public int startingRenderQueue = 3000;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	// Centre x, y and size z, w of the clipped area.
	public Vector4 baseClipRegion { get; set; } = new Vector4(0f, 0f, 300f, 200f);

	public Vector2 GetViewSize() { return new Vector2(baseClipRegion.z, baseClipRegion.w); }

	// Nothing is drawn, so there is nothing to rebuild.
	public void Refresh() { }
	public void SetDirty() { }
}
