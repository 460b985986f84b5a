// Stand-in for 2D Toolkit's tk2dCamera: holds its zoom factor; the Unity camera beside it (which
// tk2dCamera requires, so it is added with it) does the rest.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public float zoomFactor = 1f;

	void Awake()
	{
		if (GetComponent<Camera>() == null)
			gameObject.AddComponent<Camera>();
	}
}
