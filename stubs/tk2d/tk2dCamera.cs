// Stand-in for 2D Toolkit's tk2dCamera: holds its zoom factor; the Unity camera beside it does the rest.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public float zoomFactor = 1f;
}
