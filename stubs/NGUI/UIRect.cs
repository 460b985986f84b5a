// Stand-in for NGUI's UIRect: the base of widgets and panels, with an alpha and anchor points; anchors hold
// their values and lay nothing out.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	public abstract float alpha { get; set; }

	// Nothing is drawn, so there is no layout to follow the anchors.
	public void UpdateAnchors() { }
}
