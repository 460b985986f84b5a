using UnityEngine;
using System;
using System.Reflection;

namespace Melvezo
{
	// [SceneInjection("UIRoot", "Panel", "Label")]: GameObjectEx.Find의 경로로 찾은 오브젝트를 필드에 넣는다.
	[AttributeUsage(AttributeTargets.Field)]
	public class SceneInjectionAttribute : Attribute
	{
		public string[] path;

		public SceneInjectionAttribute(params string[] path) {
			this.path = path;
		}
	}


	// 씬 인젝션: GameObject, 그 Transform, 또는 필드 타입의 컴포넌트를 넣는다.
	public static class SceneInjector
	{
		public static void Inject(object target) {
			foreach(var pair in Fields(target)) {
				GameObject found = GameObjectEx.Find(false, pair.Value.path);
				object value = null;
				if(found != null) {
					if(pair.Key.FieldType == typeof(GameObject)) {
						value = found;
					}
					else if(pair.Key.FieldType == typeof(Transform)) {
						value = found.transform;
					}
					else {
						value = found.GetComponent(pair.Key.FieldType);
					}
				}

				// A missing object is logged and the field keeps its value; the other fields go on.
				if(value == null) {
					Debug.LogError("SceneInjector.Inject(): Can't find " + pair.Key.FieldType.Name + " at " + string.Join("/", pair.Value.path) + " for " + target.GetType().Name + "." + pair.Key.Name);
					continue;
				}
				pair.Key.SetValue(target, value);
			}
		}


		public static void Uninject(object target) {
			foreach(var pair in Fields(target)) {
				pair.Key.SetValue(target, null);
			}
		}


		// Fields of the class and its bases, private ones included.
		private static System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<FieldInfo, SceneInjectionAttribute>> Fields(object target) {
			for(Type type = target.GetType(); type != null; type = type.BaseType) {
				foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					var attribute = field.GetCustomAttribute<SceneInjectionAttribute>(false);
					if(attribute != null) {
						yield return new System.Collections.Generic.KeyValuePair<FieldInfo, SceneInjectionAttribute>(field, attribute);
					}
				}
			}
		}
	}
}
