// Stand-in for NGUI's UIButton and UIImageButton: UIButton only marks a clickable object; UIImageButton holds
// whether it is enabled and turns its collider with it, so clicks miss a disabled button.
using UnityEngine;

public class UIButton : MonoBehaviour
{
}

public class UIImageButton : MonoBehaviour
{
	bool mEnabled = true;

	public bool isEnabled
	{
		get { return mEnabled; }
		set
		{
			mEnabled = value;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
		}
	}
}
