// Stand-in for UnityEngine.AndroidJavaClass/AndroidJavaObject: there is no Java here, so calls do nothing
// and return the default value; a static call is logged with its class, method and arguments.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		public void Call(string methodName, params object[] args) { }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
		public void CallStatic(string methodName, params object[] args) { LogStatic(methodName, args); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { LogStatic(methodName, args); return default(ReturnType); }
		public FieldType Get<FieldType>(string fieldName) { return default(FieldType); }
		public FieldType GetStatic<FieldType>(string fieldName) { return default(FieldType); }
		public void Dispose() { }

		void LogStatic(string methodName, object[] args)
		{
			Debug.Log("AndroidJavaClass.CallStatic " + className + "." + methodName + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a == null ? "null" : a.ToString())) + ")");
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
