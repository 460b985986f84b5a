// Stand-in for Unity's physics (Physics, Rigidbody, Collider, Box/Sphere/Capsule/MeshCollider, LayerMask,
// Collision): rigidbodies move under gravity and their forces each fixed step; queries test colliders'
// world bounds; trigger and collision-enter messages fire from bounds overlap; no collision response.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public static class LayerMask
	{
		/// <summary>
		/// Layer names are a fixed table here; Unity reads them from the project settings.
		/// </summary>
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"TouchInput", "WaterToy", "Token0", "Nana" };
		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName) is int i && layerName != "" ? i : -1; }
		public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}

	public class Rigidbody : Component
	{
		internal Vector3 force, torque;
		bool sleeping;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float maxAngularVelocity { get; set; } = 7f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) { Add(ref force, f, mode, false); }
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force) { Add(ref torque, t, mode, true); }
		public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(f), mode); }

		void Add(ref Vector3 accumulated, Vector3 v, ForceMode mode, bool angular)
		{
			sleeping = false;
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force: accumulated += v / m; break;
				case ForceMode.Acceleration: accumulated += v; break;
				case ForceMode.Impulse: if (angular) angularVelocity += v / m; else velocity += v / m; break;
				case ForceMode.VelocityChange: if (angular) angularVelocity += v; else velocity += v; break;
			}
		}

		public void Sleep() { sleeping = true; velocity = angularVelocity = Vector3.zero; }
		public void WakeUp() { sleeping = false; }
		public bool IsSleeping() { return sleeping; }

		internal void Integrate(float dt)
		{
			if (isKinematic || sleeping) { force = torque = Vector3.zero; return; }
			var v = velocity + force * dt;
			if (useGravity) v += Physics.gravity * dt;
			v *= Mathf.Clamp01(1f - drag * dt);
			var w = (angularVelocity + torque * dt) * Mathf.Clamp01(1f - angularDrag * dt);
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
			velocity = v; angularVelocity = w;
			force = torque = Vector3.zero;
			var t = transform;
			t.position += v * dt;
			float angle = w.magnitude * dt * Mathf.Rad2Deg;
			if (angle > 0f) t.rotation = Quaternion.AngleAxis(angle, w) * t.rotation;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody
		{
			get { for (var t = transform; t != null; t = t.parent) { var r = t.GetComponent<Rigidbody>(); if (r != null) return r; } return null; }
		}
		// World-space box around the collider.
		public Bounds bounds { get { return WorldBox(); } }
		internal virtual Bounds WorldBox() { return Box(Vector3.zero, Vector3.one); }

		// The world bounds of a local box (center, size) under this transform, rotation included.
		internal Bounds Box(Vector3 center, Vector3 size)
		{
			var t = transform;
			var b = new Bounds(t.TransformPoint(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(t.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
			return b;
		}
		internal bool Live { get { return !destroyed && enabled && go.activeInHierarchy; } }
		public Vector3 ClosestPointOnBounds(Vector3 p) { return bounds.ClosestPoint(p); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds WorldBox() { return Box(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Bounds WorldBox()
		{
			var s = transform.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		internal override Bounds WorldBox()
		{
			var size = Vector3.one * (2f * radius);
			size[direction] = Mathf.Max(height, 2f * radius);
			return Box(center, size);
		}
	}

	/// <summary>
	/// Bounds ignore sharedMesh here and stay the base unit box at the transform, while Unity uses
	/// the mesh.
	/// </summary>
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
	}

	public class Collision
	{
		internal Collision(Collider other, Vector3 relativeVelocity) { collider = other; this.relativeVelocity = relativeVelocity; }
		public Collider collider { get; private set; }
		public Vector3 relativeVelocity { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = -1;

		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static Bounds WorldBounds(Collider c) { return c.bounds; }

		static List<Collider> Live(int layerMask)
		{
			var l = new List<Collider>();
			foreach (var go in Engine.gameObjects.ToArray())
			{
				if (go.destroyed || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
				foreach (var c in go.components) if (c is Collider col && col.Live) l.Add(col);
			}
			return l;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			float best = distance;
			bool hit = false;
			foreach (var c in Live(layerMask))
				if (WorldBounds(c).IntersectRay(ray, out var d) && d <= best)
				{
					best = d; hit = true;
					// The normal is the reversed ray direction, not the surface normal Unity
					// reports.
					hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(d), distance = d, normal = -ray.direction };
				}
			return hit;
		}
		public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(ray, out _, distance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			var l = new List<Collider>();
			foreach (var c in Live(layerMask))
				if ((WorldBounds(c).ClosestPoint(position) - position).sqrMagnitude <= radius * radius) l.Add(c);
			return l.ToArray();
		}
		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) { return OverlapSphere(position, radius, layerMask).Length > 0; }

		// One fixed step: move rigidbodies, then send trigger/collision messages for bounds that overlap.
		internal static void Step(float dt)
		{
			foreach (var go in Engine.gameObjects.ToArray())
			{
				var r = go.destroyed ? null : go.GetComponent<Rigidbody>();
				if (r != null && go.activeInHierarchy) r.Integrate(dt);
			}
			var colliders = Live(AllLayers);
			var now = new HashSet<(Collider, Collider)>();
			var boxes = colliders.ConvertAll(WorldBounds);
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((ra == null && rb == null) || ReferenceEquals(ra, rb) || !boxes[i].Intersects(boxes[j])) continue;
					var pair = (a, b);
					now.Add(pair);
					bool trigger = a.isTrigger || b.isTrigger;
					if (touching.Contains(pair))
					{
						if (trigger) { Send(a, "OnTriggerStay", b); Send(b, "OnTriggerStay", a); }
					}
					else if (trigger) { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); }
					else
					{
						// Unity sends collision messages only when one body is a non-kinematic
						// rigidbody, and also sends OnCollisionStay and OnCollisionExit; this stub
						// sends only OnCollisionEnter, for any pair with a rigidbody.
						var rel = (ra != null ? ra.velocity : Vector3.zero) - (rb != null ? rb.velocity : Vector3.zero);
						Send(a, "OnCollisionEnter", new Collision(b, rel));
						Send(b, "OnCollisionEnter", new Collision(a, -rel));
					}
				}
			foreach (var pair in touching)
				if (!now.Contains(pair) && pair.Item1.Live && pair.Item2.Live && (pair.Item1.isTrigger || pair.Item2.isTrigger))
				{
					Send(pair.Item1, "OnTriggerExit", pair.Item2);
					Send(pair.Item2, "OnTriggerExit", pair.Item1);
				}
			touching.Clear();
			touching.UnionWith(now);
		}

		// Delivers to the collider's object and, if different, its rigidbody's object.
		static void Send(Collider to, string message, object arg)
		{
			if (!to.Live) return;
			to.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			var r = to.attachedRigidbody;
			if (r != null && r.gameObject != to.gameObject) r.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		internal static void Reset() { touching.Clear(); gravity = new Vector3(0f, -9.81f, 0f); }
	}
}
