using UnityEngine;

namespace Melvezo
{
	public static class GameObjectExtMethod
	{
		public static GameObject CreateChild(this GameObject self, string name) {
			GameObject child = new GameObject(name);
			// keepWorld is false, so the child sits at the parent's origin in local space.
			self.transform.AttachChild(child.transform, false);
			return child;
		}

		// Direct children only.
		public static GameObject GetChildByName(this GameObject self, string name) {
			// Transform.Find also takes a slash path such as "A/B".
			Transform child = self.transform.Find(name);
			return child == null ? null : child.gameObject;
		}

		// Any depth.
		public static GameObject FindChildByName(this GameObject self, string name) {
			// Inactive children are searched too, breadth first.
			Transform child = GameObjectEx.FindDescendant(self.transform, name, false);
			return child == null ? null : child.gameObject;
		}

		public static T FindChildComponent<T>(this GameObject self, string name, bool activeOnly) where T : Component {
			Transform child = GameObjectEx.FindDescendant(self.transform, name, activeOnly);
			return child == null ? null : child.GetComponent<T>();
		}
	}


	public static class ComponentExtMethod
	{
		// The nearest T on this object or above it.
		public static T FindParentComponent<T>(this Component self) where T : Component {
			// Starts with this object itself.
			for(Transform t = self.transform; t != null; t = t.parent) {
				T found = t.GetComponent<T>();
				if(found != null) {
					return found;
				}
			}
			return null;
		}
	}


	public static class TransformExtMethod
	{
		public static Transform FindChildByName(this Transform self, string name) {
			return GameObjectEx.FindDescendant(self, name, false);
		}

		public static Transform FindChildByNamePrefix(this Transform self, string prefix, bool recursive) {
			for(int i = 0; i < self.childCount; i++) {
				Transform child = self.GetChild(i);
				// Depth first, so a match inside an earlier child wins over a later direct child;
				// StartsWith compares by the current culture.
				if(child.name.StartsWith(prefix)) {
					return child;
				}
				Transform found = recursive ? child.FindChildByNamePrefix(prefix, true) : null;
				if(found != null) {
					return found;
				}
			}
			return null;
		}

		public static T FindChildComponent<T>(this Transform self, string name) where T : Component {
			Transform child = GameObjectEx.FindDescendant(self, name, false);
			return child == null ? null : child.GetComponent<T>();
		}

		public static void AttachChild(this Transform self, Transform child, bool keepWorld) {
			child.SetParent(self, keepWorld);
		}

		public static void RemoveComponent<T>(this Transform self, bool immediate) where T : Component {
			// Only the first T is removed.
			T component = self.GetComponent<T>();
			if(component == null) {
				return;
			}
			if(immediate) {
				Object.DestroyImmediate(component);
			}
			else {
				Object.Destroy(component);
			}
		}

		public static void ClearChildren(this Transform self) {
			for(int i = self.childCount - 1; 0 <= i; i--) {
				// Destroy takes effect at the end of the frame, so childCount is unchanged right
				// after this call.
				Object.Destroy(self.GetChild(i).gameObject);
			}
		}

		// "Root/Parent/Self"
		public static string GetFullName(this Transform self) {
			// The scene name is not part of it.
			return self.parent == null ? self.name : self.parent.GetFullName() + "/" + self.name;
		}
	}


	public static class Vector3ExtMethod
	{
		/// <summary>
		/// Returns a new vector; self is left as it was.
		/// </summary>
		public static Vector3 OverrideX(this Vector3 self, float x) {
			return new Vector3(x, self.y, self.z);
		}

		public static Vector3 OverrideZ(this Vector3 self, float z) {
			return new Vector3(self.x, self.y, z);
		}
	}
}
