/*
 * Keeps a serialized list of Unity objects and a name-to-object index, served through static
 * lookups on the single main instance held in Instance. Arrange rebuilds the index: it drops
 * destroyed entries, removes duplicates, sorts by type name plus object name, then registers each
 * name, descending into ObjectList contents. The main repository sets Instance in FirstAwake. A
 * sub repository merges its list into Instance in its Awake and destroys its own GameObject.
 * Setting dirty makes the next Update rebuild the index. The static methods read Instance without
 * checking it for null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Melvezo;
using PathologicalGames;

namespace Melvezo
{

	public class Repository : MonoBehaviour, IFirstAwake
	{
		#region Static Fields

		public static Repository	Instance = null;

		#endregion Static Fields

		#region Public Fields

		public bool								dirty = false;
		public bool								isSubRepository = false;

		/// <summary>
		/// Rebuilt from scratch by each Arrange; when two objects share a name, the first in sorted
		/// order keeps it.
		/// </summary>
		public Dictionary<string, UnityEngine.Object> name2res = new Dictionary<string, UnityEngine.Object>();

		public List<UnityEngine.Object>			resources;

		#endregion Public Fields
		
		#region Interface Implements

		/// <summary>
		/// Main repository reports 3000 and a sub repository reports 3001.
		/// </summary>
		int	IFirstAwake.FirstAwakePriority { get { return 3000 + (isSubRepository ? 1 : 0); } } 

		void IFirstAwake.FirstAwake ()
		{
			Arrange();

			if (isSubRepository)
				return;

			if (Instance != null)
				Debug.LogError("Repository: Repository component duplicated!!");

			Instance = this;
		}

		#endregion

		#region MonoBehaviour Implements

		void Awake()
		{
			if (isSubRepository)	// Sub Repository
			{
				// Without a main repository the sub one is left in place and its resources are not
				// merged; the warning is logged only when ApplicationEx.IsPlaying is false.
				if (Instance == null)	// Main Repository가 아직 없다
				{
					if (!ApplicationEx.IsPlaying)
						Debug.LogWarning("Repository.Awake(): Can't fine the Repository to combine: " + name);
					return;
				}

				// CombineFrom rebuilds the main index with the sub list included before the sub
				// GameObject is destroyed.
				Instance.CombineFrom(this);
				Destroy(this.gameObject);
			}
		}

		void Update()
		{
			if (dirty)
			{
				dirty = false;
				Arrange();
			}
		}

		void OnDestroy()
		{
			if (!isSubRepository)
				Instance = null;
		}

		#endregion


		#region Static Methods
			
		public static bool Contains(string name)
		{
			return Instance.name2res.GetOrDefault(name) != null;
		}

		public static UnityEngine.Object Find(string name)
		{
			var result = Instance.name2res.GetOrDefault(name);
			if (result == null)
				Debug.LogError("Repository.Find(): FAIL: " + name);

			return result;
		}

		public static T Find<T>(string name) where T : class
		{
			var result = Instance.name2res.GetOrDefault(name);
			if (result == null)
				Debug.LogError("Repository.Find<T>(): FAIL: " + name);

			// An error is logged only when the name is absent; a name bound to an object of
			// another type returns null through the cast without logging.
			return result as T;
		}

		public static T FindComponentOf<T>(string name) where T : UnityEngine.Component
		{
			// A name bound to something other than a GameObject is reported as a failure just like
			// a missing name.
			var go = Instance.name2res.GetOrDefault(name) as GameObject;
			if (go == null)
			{
				Debug.LogError("Repository.FindComponentOf<T>(): FAIL: " + name);
				return default(T);
			}

			return go.GetComponent<T>();
		}

		public static UnityEngine.Object Instantiate(string name)
		{
			UnityEngine.Object origin = Find<UnityEngine.Object>(name);
			if (origin == null)
			{
				Debug.LogError("Repository.Instantate(): Can't fine the name(" + name + ")");
				return null;
			}

			return UnityEngine.Object.Instantiate(origin);
		}
			
		public static GameObject Instantiate(string name, Vector3 position, Quaternion rotation)
		{
			var origin = Find<GameObject>(name);
			if (origin == null)
			{
				Debug.LogError("Repository.Instantate(): Can't fine the name(" + name + ")");
				return null;
			}

			return UnityEngine.Object.Instantiate(origin, position, rotation) as GameObject;
		}

		#endregion Static Methods
		
		#region Private Methods

		void Arrange()
		{
			resources.RemoveAll(x => x == null);			// destroyed
			resources = resources.Distinct().ToList();		// duplicated

			// Besides ordering, this decides which same-named object wins: a GameObject "Rock" and
			// a Material "Rock" compare as "GameObjectRock" < "MaterialRock", so the GameObject is
			// indexed and the material is logged as a duplicate.
			resources.Sort((x, y) => { return string.CompareOrdinal(x.GetType().Name + x.name, y.GetType().Name + y.name); });	// 보기 좋게 Sort

			name2res.Clear();
			for (int i=0; i<resources.Count; ++i)
			{
				UnityEngine.Object res = resources[i];
				AddName(res);
			}
		}


		bool AddName(UnityEngine.Object res)
		{
			// A rejected duplicate is skipped entirely, so if it is an ObjectList its contents are
			// not indexed either.
			if (name2res.ContainsKey(res.name))
			{
				Debug.LogError("Repository: Resource.name(" + res.name + ") is duplicated");
				return false;
			}
				
			name2res.Add(res.name, res);

			// Items inside an ObjectList become findable by name even though they are not entries
			// of resources.
			var objList = res as ObjectList;
			if (objList != null)
			{
				for (int i=0; i<objList.list.Count; ++i)
				{
					UnityEngine.Object res_2 = objList.list[i];
					AddName(res_2);
				}
			}

			return true;
		}

		void CombineFrom(Repository child)
		{
			// Arrange's Distinct step drops objects present in both lists.
			resources.AddRange(child.resources);
			Arrange();
		}

		#endregion
		
	}
}
