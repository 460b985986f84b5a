// Stand-in for UnityEngine.Object: names, instance ids, Unity's "fake null" for destroyed objects,
// Destroy/DestroyImmediate, Instantiate (deep copy of an object tree) and FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		static readonly List<WeakReference<Object>> assets = new List<WeakReference<Object>>();

		internal int instanceId;
		internal bool destroyed;
		string objName = "";

		public Object()
		{
			instanceId = System.Threading.Interlocked.Increment(ref nextId);
			if (!(this is GameObject) && !(this is Component))
				lock (assets) assets.Add(new WeakReference<Object>(this));
		}

		public virtual string name { get { return objName; } set { objName = value; } }
		public int GetInstanceID() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return instanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		// Destruction -------------------------------------------------------------------------

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, Time.time + t);
		}
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}
		/// <summary>
		/// Does nothing here; Unity keeps the target alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		// Finding -----------------------------------------------------------------------------

		public static Object[] FindObjectsOfType(Type type) { return Find(type, false).ToArray(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Find(typeof(T), false).ConvertAll(o => (T)o).ToArray(); }
		public static Object FindObjectOfType(Type type) { var l = Find(type, false); return l.Count > 0 ? l[0] : null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		// Scene objects of a type (active only unless includeInactive), plus loaded assets when includeAssets.
		internal static List<Object> Find(Type type, bool all)
		{
			var result = new List<Object>();
			foreach (var go in Engine.gameObjects.ToArray())
			{
				if (go.destroyed || (!all && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (var c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) result.Add(c);
			}
			// Unity's FindObjectsOfType returns no assets; here any type that is not a Component
			// also gets loaded assets, even when all is false.
			if (all || !typeof(Component).IsAssignableFrom(type))
				lock (assets)
				{
					assets.RemoveAll(w => !w.TryGetTarget(out var o) || o.destroyed);
					foreach (var w in assets)
						if (w.TryGetTarget(out var o) && type.IsInstanceOfType(o)) result.Add(o);
				}
			return result;
		}

		// Instantiate ------------------------------------------------------------------------

		public static Object Instantiate(Object original) { return Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }

		static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var newGo = CloneTree(srcGo, map);
			newGo.name = srcGo.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			if (position.HasValue) newGo.transform.position = position.Value;
			if (rotation.HasValue) newGo.transform.rotation = rotation.Value;
			Engine.Activate(newGo);
			return map[original];
		}

		// A copy of an asset (material, texture...); types holding mutable collections override this.
		internal virtual Object CloneAsset()
		{
			var copy = (Object)MemberwiseClone();
			copy.instanceId = System.Threading.Interlocked.Increment(ref nextId);
			lock (assets) assets.Add(new WeakReference<Object>(copy));
			return copy;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.transform, src.activeSelf);
			go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(nc);
				map[c] = nc;
			}
			foreach (var child in src.transform.children.ToArray())
			{
				var cgo = CloneTree(child.gameObject, map);
				cgo.transform.SetParentRaw(go.transform);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		// The fields a clone copies: all instance fields below the engine's own base classes.
		static FieldInfo[] CopyableFields(Type t)
		{
			lock (fieldCache)
			{
				if (fieldCache.TryGetValue(t, out var fs)) return fs;
				var list = new List<FieldInfo>();
				// Copies every instance field, private and non-serialized ones too, where Unity's
				// Instantiate copies only serialized fields.
				for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component) && k != typeof(Object); k = k.BaseType)
					foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsDefined(typeof(NonCopiedAttribute), false)) list.Add(f);
				fs = list.ToArray();
				fieldCache[t] = fs;
				return fs;
			}
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour sb) ((Behaviour)dst).enabledRaw = sb.enabledRaw;
			foreach (var f in CopyableFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
		}

		// Remaps references into the copied tree; copies lists, arrays and the game's serializable classes.
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || depth > 8) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			// Unity does not copy plain delegates; here a single-target delegate whose target is
			// in the copied tree is rebound to the clone.
			if (v is Delegate d)
			{
				if (d.Target is Object dt && map.TryGetValue(dt, out var nt) && d.GetInvocationList().Length == 1)
					return Delegate.CreateDelegate(t, nt, d.Method, false) ?? v;
				return v;
			}
			if (t.IsArray)
			{
				var a = (Array)v;
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (var e in (IList)v) l.Add(CopyValue(e, map, depth + 1));
				return l;
			}
			if (t.IsClass && t.IsSerializable && t.Assembly != typeof(object).Assembly && !t.FullName.StartsWith("System."))
			{
				var c = CloneShallow(v);
				for (var k = t; k != null && k != typeof(object); k = k.BaseType)
					foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(c, CopyValue(f.GetValue(v), map, depth + 1));
				return c;
			}
			return v;
		}

		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object CloneShallow(object v) { return memberwise.Invoke(v, null); }
	}

	// Marks an engine-internal field that Instantiate must not copy.
	[AttributeUsage(AttributeTargets.Field)]
	internal sealed class NonCopiedAttribute : Attribute { }

	// A component that its object must hold: AddComponent adds it first when it is missing.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
