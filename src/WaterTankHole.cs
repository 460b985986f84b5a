using UnityEngine;

public class WaterTankHole : MonoBehaviour {
	void OnTriggerEnter(Collider other)
	{
		var wtk = other.GetComponent<WaterToken>();
		
		// Compound tokens: the child collider hit, so check its direct parent too.
		if(wtk == null && other.transform.parent != null)
		{
			wtk = other.transform.parent.GetComponent<WaterToken>();
		}

		// Colliders without a token, including grandchildren, are ignored.
		if(wtk != null)
		{
			WaterToss.Model.waterTank.OnFalledIntoHole(wtk);
		}
	}
}
