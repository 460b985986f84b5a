// Stand-in for Unity's rendering types (Camera, Renderer, MeshRenderer, Material, Shader, Texture,
// Texture2D, Mesh, MeshFilter, GUI): they hold their values and draw nothing. Cameras do the screen/world
// math; renderers get OnBecameVisible/OnBecameInvisible when their bounds enter or leave a camera's view.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		public float aspect { get { return Screen.height == 0 ? 1f : pixelWidth / pixelHeight; } }

		public static Camera main
		{
			get
			{
				foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					var c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
		public static Camera[] allCameras
		{
			get
			{
				var l = new List<Camera>();
				foreach (var o in FindObjectsOfType(typeof(Camera))) if (((Camera)o).enabled) l.Add((Camera)o);
				return l.ToArray();
			}
		}

		float HalfHeight(float z) { return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = HalfHeight(v.z);
			var local = new Vector3((v.x * 2f - 1f) * h * aspect, (v.y * 2f - 1f) * h, v.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = HalfHeight(local.z);
			if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3((local.x / (h * aspect) + 1f) * 0.5f, (local.y / h + 1f) * 0.5f, local.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 s) { var r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
		public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Ray ViewportPointToRay(Vector3 v)
		{
			var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			var far = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}
		public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }

		internal bool Sees(Bounds b, int layer)
		{
			if (!isActiveAndEnabled || (cullingMask & (1 << layer)) == 0) return false;
			var v = WorldToViewportPoint(b.center);
			float margin = 0.5f * b.size.magnitude / Mathf.Max(0.001f, 2f * HalfHeight(Mathf.Max(v.z, nearClipPlane)));
			return v.z >= nearClipPlane - b.extents.magnitude && v.z <= farClipPlane + b.extents.magnitude &&
				v.x >= -margin && v.x <= 1f + margin && v.y >= -margin && v.y <= 1f + margin;
		}
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool instanced;
		[NonCopied] internal bool visible;

		public bool enabled { get; set; } = true;
		public bool isVisible { get { return visible; } }
		public int sortingOrder { get; set; }
		public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; instanced = false; } }
		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; } }
		// Like Unity: the first read makes this renderer its own copies of the shared materials.
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; instanced = true; }
		}
		public Material[] materials { get { Instance(); return sharedMaterials; } set { sharedMaterials = value; instanced = true; } }
		void Instance()
		{
			if (instanced) return;
			instanced = true;
			for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = Instantiate(shared[i]);
			if (shared.Length == 0) shared = new[] { new Material((Shader)null) };
		}

		// World bounds: the mesh's bounds if it has one, else a unit box, under the transform.
		public Bounds bounds
		{
			get
			{
				var mf = GetComponent<MeshFilter>();
				var local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				var t = transform;
				var b = new Bounds(t.TransformPoint(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(t.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return b;
			}
		}

		// Sends OnBecameVisible/OnBecameInvisible where a renderer's visibility to any camera changed.
		internal static void UpdateVisibility()
		{
			var cameras = allCamerasRaw();
			foreach (var o in FindObjectsOfType(typeof(Renderer)))
			{
				var r = (Renderer)o;
				bool now = false;
				if (r.enabled) { var b = r.bounds; foreach (var c in cameras) if (c.Sees(b, r.go.layer)) { now = true; break; } }
				if (now == r.visible) continue;
				r.visible = now;
				r.go.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", null, SendMessageOptions.DontRequireReceiver);
			}
		}
		static Camera[] allCamerasRaw() { return Camera.allCameras; }
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object
	{
		/// <summary>
		/// A name that no shader has still gives a new Shader here; Unity's Shader.Find gives null
		/// for it.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader; renderQueue = source.renderQueue; name = source.name;
			props = new Dictionary<string, object>(source.props);
		}
		internal override Object CloneAsset() { return new Material(this); }
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public float GetFloat(string propertyName) { return props.TryGetValue(propertyName, out var v) && v is float f ? f : 0f; }
		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return props.TryGetValue(propertyName, out var v) ? v as Texture : null; }
		public void SetVector(string propertyName, Vector4 vector) { props[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { return props.TryGetValue(propertyName, out var v) && v is Vector4 f ? f : Vector4.zero; }
		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public Color GetColor(string propertyName) { return props.TryGetValue(propertyName, out var v) && v is Color c ? c : Color.white; }
		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName); }
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	// Holds the bytes it was given; a PNG's size is read from its header, nothing is decoded.
	public class Texture2D : Texture
	{
		byte[] data = new byte[0];
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		public bool LoadImage(byte[] data)
		{
			this.data = data ?? new byte[0];
			if (this.data.Length >= 24 && this.data[0] == 0x89 && this.data[1] == (byte)'P')
			{
				width = this.data[16] << 24 | this.data[17] << 16 | this.data[18] << 8 | this.data[19];
				height = this.data[20] << 24 | this.data[21] << 16 | this.data[22] << 8 | this.data[23];
			}
			return this.data.Length > 0;
		}
		public byte[] EncodeToPNG() { return data; }
		public void Apply() { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		bool instanced;
		public Mesh sharedMesh { get { return shared; } set { shared = value; instanced = false; } }
		// Like Unity: the first read gives this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (!instanced) { instanced = true; shared = shared != null ? Instantiate(shared) : new Mesh(); }
				return shared;
			}
			set { shared = value; instanced = true; }
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static Color color { get; set; } = Color.white;
		public static void Label(Rect position, string text) { }
		/// <summary>
		/// Always false here; Unity returns true in the frame the button is clicked.
		/// </summary>
		public static bool Button(Rect position, string text) { return false; }
		/// <summary>
		/// Returns the rect as given and never calls func; Unity calls func to draw the window's
		/// contents.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
		public static void DragWindow() { }
	}
}
