using UnityEngine;

namespace Melvezo
{
	public class LateModule : Module, ILateUpdate
	{
		public LateModule() {

		}

		
		/// <summary>
		/// Late-update order key: GameSystem sorts late modules by this value, so 3000 runs after
		/// lower values; override to reorder.
		/// </summary>
		public virtual int priority { get { return 3000; } }


		public virtual void LateUpdate() {

		}
	}
}
