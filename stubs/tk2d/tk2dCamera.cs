// Stand-in for 2D Toolkit's tk2dCamera: holds its zoom factor and keeps the Unity camera beside it
// (which tk2dCamera requires, so it is added with it) orthographic, one screen pixel a world pixel.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
	// The game's maps take one pixel as 1/1280 of a world unit (MapCloudController.BASE_WIDTH).
	const float PixelsPerMeter = 1280f;

	public float zoomFactor = 1f;

	void Awake()
	{
		GetComponent<Camera>().orthographic = true;
		Update();
	}

	void Update()
	{
		GetComponent<Camera>().orthographicSize = Screen.height * 0.5f / PixelsPerMeter / zoomFactor;
	}
}
