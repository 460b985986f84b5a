/*
 * Turns Unity trigger enter, stay and exit callbacks into messages sent through
 * GameSystem.Dispatch, each carrying the other collider. The message name is id when it is not
 * null, otherwise nameObject, otherwise the GameObject's name. RegisterNameObj adds the component
 * if needed and sets nameObject.
 */
using UnityEngine;
using Melvezo;

namespace Melvezo
{
	public class TriggerListener : MonoBehaviour
	{
		public object nameObject = null;
		public string id;

		#region Inner Classes

		public class TriggerEnter : MessageBase
		{
			public Collider collider;
		}

		public class TriggerExit : MessageBase
		{
			public Collider collider;
		}

		public class TriggerStay : MessageBase
		{
			public Collider collider;
		}
		
		#endregion Inner Classes

		void OnTriggerEnter(Collider other)
		{
			TriggerEnter msg = new TriggerEnter();
			msg.collider = other;
			// ?? tests only for null, so an empty id is still used and hides nameObject.
			GameSystem.Dispatch(msg, this.id ?? this.nameObject ?? name, this);
		}

		void OnTriggerStay(Collider other)
		{
			TriggerStay msg = new TriggerStay();
			msg.collider = other;
			GameSystem.Dispatch(msg, this.id ?? this.nameObject ?? name, this);
		}
			
		void OnTriggerExit(Collider other)
		{
			TriggerExit msg = new TriggerExit();
			msg.collider = other;
			GameSystem.Dispatch(msg, this.id ?? this.nameObject ?? name, this);
		}
		
		public static void RegisterNameObj(GameObject go, object nameObject)
		{
			TriggerListener trigger = go.GetComponent<TriggerListener>();
			if (trigger == null)
				trigger = go.AddComponent<TriggerListener>();
			
			trigger.nameObject = nameObject;
		}
	}
}
