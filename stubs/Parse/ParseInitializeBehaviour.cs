// Stand-in for the Parse SDK's ParseInitializeBehaviour: hands the app's keys to ParseCloud.
using UnityEngine;

namespace Parse
{
	public class ParseInitializeBehaviour : MonoBehaviour
	{
		public string applicationID;
		public string dotnetKey;

		public virtual void Awake()
		{
			ParseCloud.Initialize(applicationID, dotnetKey);
		}
	}
}
