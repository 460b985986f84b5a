using UnityEngine;

namespace WaterToss
{
	public class UIBaseCustomCell : MonoBehaviour
	{
		/// <summary>
		/// Override for per-update work. The base version does nothing.
		/// </summary>
		public virtual void UpdateInClipArea()
		{
			// 실시간으로 수행해야할 작업시 수행
		}
	}
}
