// Stand-in for UnityEngine.Transform: the parent/child hierarchy and local position, rotation and scale;
// world values are computed from the parents (scale taken per axis, as lossyScale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform parentRaw;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPositionRaw;
		internal Quaternion localRotationRaw = Quaternion.identity;
		internal Vector3 localScaleRaw = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return localPositionRaw; } set { localPositionRaw = value; } }
		public Quaternion localRotation { get { return localRotationRaw; } set { localRotationRaw = value; } }
		public Vector3 localScale { get { return localScaleRaw; } set { localScaleRaw = value; } }
		public Vector3 localEulerAngles { get { return localRotationRaw.eulerAngles; } set { localRotationRaw = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentRaw == null ? localPositionRaw : parentRaw.TransformPoint(localPositionRaw); }
			set { localPositionRaw = parentRaw == null ? value : parentRaw.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentRaw == null ? localRotationRaw : parentRaw.rotation * localRotationRaw; }
			set { localRotationRaw = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentRaw == null ? localScaleRaw : Vector3.Scale(parentRaw.lossyScale, localScaleRaw); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			var local = localPositionRaw + localRotationRaw * Vector3.Scale(localScaleRaw, p);
			return parentRaw == null ? local : parentRaw.TransformPoint(local);
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentRaw != null) p = parentRaw.InverseTransformPoint(p);
			var v = Quaternion.Inverse(localRotationRaw) * (p - localPositionRaw);
			return new Vector3(Div(v.x, localScaleRaw.x), Div(v.y, localScaleRaw.y), Div(v.z, localScaleRaw.z));
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void Rotate(Vector3 eulerAngles, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) localRotationRaw = localRotationRaw * q;
			else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
		public void Translate(Vector3 translation, Space relativeTo = Space.Self)
		{
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}
		public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
		public void LookAt(Transform target) { LookAt(target.position); }

		// Hierarchy -----------------------------------------------------------------------

		public Transform parent { get { return parentRaw; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.parentRaw != null) t = t.parentRaw; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		public bool IsChildOf(Transform parent)
		{
			for (var t = this; t != null; t = t.parentRaw) if (t == parent) return true;
			return false;
		}
		/// <summary>
		/// A root object always gives 0 here and the sibling moves leave it in place; Unity keeps
		/// an order among root objects too.
		/// </summary>
		public int GetSiblingIndex() { return parentRaw == null ? 0 : parentRaw.children.IndexOf(this); }
		public void SetAsLastSibling() { if (parentRaw != null) { parentRaw.children.Remove(this); parentRaw.children.Add(this); } }
		public void SetAsFirstSibling() { if (parentRaw != null) { parentRaw.children.Remove(this); parentRaw.children.Insert(0, this); } }
		public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null, true); }

		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (ReferenceEquals(newParent, parentRaw)) return;
			Vector3 p = position, s = lossyScale; Quaternion r = rotation;
			bool before = go.activeInHierarchy;
			SetParentRaw(newParent);
			if (worldPositionStays)
			{
				position = p; rotation = r;
				var ps = parentRaw == null ? Vector3.one : parentRaw.lossyScale;
				localScaleRaw = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
			}
			bool after = go.activeInHierarchy;
			if (before != after) Engine.ActiveChanged(go, after);
		}

		internal void SetParentRaw(Transform newParent)
		{
			parentRaw?.children.Remove(this);
			parentRaw = newParent;
			newParent?.children.Add(this);
		}

		// Finds a descendant by a path of child names ("A/B").
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (var c in t.children)
					if (!c.destroyed && c.go.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }
	}
}
