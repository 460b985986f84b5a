// Stand-in for NGUI's NGUITools and NGUIMath: the helpers the code calls.
using UnityEngine;

public static class NGUITools
{
	// The corners of the camera's view (bottom-left, top-left, top-right, bottom-right) in world space,
	// halfway between its near and far planes.
	public static Vector3[] GetWorldCorners(Camera cam)
	{
		float depth = Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, 0.5f);
		return new Vector3[]
		{
			cam.ViewportToWorldPoint(new Vector3(0f, 0f, depth)),
			cam.ViewportToWorldPoint(new Vector3(0f, 1f, depth)),
			cam.ViewportToWorldPoint(new Vector3(1f, 1f, depth)),
			cam.ViewportToWorldPoint(new Vector3(1f, 0f, depth)),
		};
	}
}

public static class NGUIMath
{
	// A pixel rectangle of a texture to texture coordinates (0 to 1, y up).
	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		if (width == 0 || height == 0) return rect;
		return new Rect(rect.x / width, 1f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
	}
}
