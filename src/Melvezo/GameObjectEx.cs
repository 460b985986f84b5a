using UnityEngine;
using System.Collections.Generic;

namespace Melvezo
{
	// 경로로 게임 오브젝트 찾기: 첫 이름은 씬 어디에서나, 다음 이름은 앞의 것 아래 어디에서나 찾는다.
	// 비활성 오브젝트도 찾으며, 비어 있는 이름은 건너뛴다.
	public static class GameObjectEx
	{
		public static GameObject Find(string a, string b) {
			return Find(false, a, b);
		}

		public static GameObject Find(string a, string b, bool activeOnly) {
			return Find(activeOnly, a, b);
		}

		public static GameObject Find(string a, string b, string c, bool activeOnly) {
			return Find(activeOnly, a, b, c);
		}

		public static T FindComponent<T>(string name) where T : Component {
			GameObject found = Find(false, name);
			return found == null ? null : found.GetComponent<T>();
		}

		public static T FindComponent<T>(string parent, string child, bool activeOnly) where T : Component {
			GameObject found = Find(activeOnly, parent, child);
			return found == null ? null : found.GetComponent<T>();
		}


		public static GameObject Find(bool activeOnly, params string[] path) {
			List<string> names = new List<string>();
			foreach(string name in path) {
				if(!name.IsNullOrEmpty()) {
					names.Add(name);
				}
			}
			if(names.Count == 0) {
				return null;
			}

			// An earlier match of the first name may lack the rest of the path; try each.
			foreach(Transform root in Resources.FindObjectsOfTypeAll<Transform>()) {
				if(root.name != names[0] || (activeOnly && !root.gameObject.activeInHierarchy)) {
					continue;
				}
				Transform current = root;
				for(int i = 1; i < names.Count && current != null; i++) {
					current = FindDescendant(current, names[i], activeOnly);
				}
				if(current != null) {
					return current.gameObject;
				}
			}
			return null;
		}


		// Breadth first, so the shallowest match wins.
		public static Transform FindDescendant(Transform parent, string name, bool activeOnly) {
			Queue<Transform> queue = new Queue<Transform>();
			queue.Enqueue(parent);
			while(queue.Count > 0) {
				Transform t = queue.Dequeue();
				for(int i = 0; i < t.childCount; i++) {
					Transform child = t.GetChild(i);
					if(activeOnly && !child.gameObject.activeSelf) {
						continue;
					}
					if(child.name == name) {
						return child;
					}
					queue.Enqueue(child);
				}
			}
			return null;
		}
	}
}
