// Stand-in for Unity's UnityEngine engine (not the real engine): camera, animator, audio, renderers, materials,
// colliders and raycasts, textures and sprites, CanvasGroup and text-measuring helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	// Pinhole camera looking along its transform's forward; the screen is EngineHost.ScreenWidth x ScreenHeight pixels.
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public int pixelWidth { get { return EngineHost.ScreenWidth; } }
		public int pixelHeight { get { return EngineHost.ScreenHeight; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		/// <summary>
		/// Unity returns the first enabled camera tagged MainCamera, or null when there is none.
		/// This stub also accepts a camera whose object is named MainCamera, and otherwise falls
		/// back to the first active, enabled camera it finds.
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (GameObject go in EngineHost.objects)
				{
					Camera c = go.GetComponent<Camera>();
					if (c == null || !c.isActiveAndEnabled) continue;
					if (go.tag == "MainCamera" || go.name == "MainCamera") return c;
					if (first == null) first = c;
				}
				return first;
			}
		}

		Vector3 ScreenToCamera(Vector3 p)
		{
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3((p.x / pixelWidth * 2f - 1f) * t * aspect, (p.y / pixelHeight * 2f - 1f) * t, 1f);
		}
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 d = transform.rotation * ScreenToCamera(position);
			return new Ray(transform.position + d * nearClipPlane, d);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return transform.position + transform.rotation * (ScreenToCamera(position) * position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
			return new Vector3((l.x / (z * t * aspect) + 1f) * 0.5f * pixelWidth, (l.y / (z * t) + 1f) * 0.5f * pixelHeight, l.z);
		}
	}

	public struct AnimatorStateInfo
	{
		internal string stateName;
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public bool IsName(string name) { return stateName != null && (name == stateName || name == "Base Layer." + stateName); }
	}

	// Stand-in Animator. The state graph (the controller asset's job) is supplied with AddState/AddTransition; the
	// first state added is the default. Evaluated once per frame after the tweens, only while active and enabled;
	// deactivating the object resets it to the default state and clears its triggers.
	public class Animator : Behaviour
	{
		sealed class State { public string name, next; public float length; }
		sealed class Transition { public string from, to, trigger; public Func<Animator, bool> condition; }
		readonly List<State> states = new List<State>();
		readonly List<Transition> transitions = new List<Transition>();
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		readonly HashSet<string> triggers = new HashSet<string>();
		State current;
		float timeInState;
		// Stand-in: every parameter call, e.g. "SetTrigger Fly_start", "SetBool ON True".
		public readonly List<string> Calls = new List<string>();

		public void AddState(string name, float length = 1f, string next = null)
		{
			State s = new State { name = name, length = length, next = next };
			states.Add(s);
			if (current == null) current = s;
		}
		// from == null: any state (including the target itself). Taken when the trigger is set (and consumes it).
		public void AddTransition(string from, string to, string trigger)
		{
			transitions.Add(new Transition { from = from, to = to, trigger = trigger });
		}
		// from == null: any state other than the target. Taken while the condition holds.
		public void AddTransition(string from, string to, Func<Animator, bool> condition)
		{
			transitions.Add(new Transition { from = from, to = to, condition = condition });
		}
		public string CurrentState { get { return current == null ? null : current.name; } }

		public void SetTrigger(string name) { Calls.Add("SetTrigger " + name); triggers.Add(name); }
		public void SetBool(string name, bool value) { Calls.Add("SetBool " + name + " " + value); parameters[name] = value; }
		public void SetInteger(string name, int value) { Calls.Add("SetInteger " + name + " " + value); parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool b && b; }
		public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) && v is int i ? i : 0; }

		/// <summary>
		/// The layer index is ignored. The stub has one layer, so every index reads the same state,
		/// where Unity reads the given layer of the controller.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return current == null ? new AnimatorStateInfo()
				: new AnimatorStateInfo { stateName = current.name, length = current.length, normalizedTime = current.length > 0 ? timeInState / current.length : 0f };
		}

		internal void Evaluate(float dt)
		{
			if (current == null) return;
			timeInState += dt;
			foreach (Transition t in transitions)
			{
				if (t.from != null && t.from != current.name) continue;
				if (t.trigger != null ? !triggers.Remove(t.trigger) : (t.from == null && t.to == current.name) || !t.condition(this)) continue;
				Enter(t.to);
				return;
			}
			if (current.next != null && timeInState >= current.length) Enter(current.next);
		}
		void Enter(string name)
		{
			State s = states.Find(x => x.name == name);
			if (s == null) return;
			current = s;
			timeInState = 0f;
		}
		internal override void OnActivation(bool active)
		{
			if (active || states.Count == 0) return;
			current = states[0];
			timeInState = 0f;
			triggers.Clear();
		}
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
	}
	public class AnimationState
	{
		public string name;
		public float normalizedTime;
		public float speed = 1f;
	}
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip;
		/// <summary>
		/// Any name gives a state, created on first use and kept, unlike Unity, which gives null
		/// for a name that has no clip in the component.
		/// </summary>
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name };
				return s;
			}
		}
	}

	public class AudioClip : Object
	{
		public float length;
	}
	// Plays until Stop, or until the clip's length has passed when the clip has one and loop is off.
	public class AudioSource : Behaviour
	{
		float played;
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; played = 0f; }
		public void Stop() { isPlaying = false; }
		internal void Tick(float dt)
		{
			played += dt;
			if (isPlaying && !loop && clip != null && clip.length > 0 && played >= clip.length) isPlaying = false;
		}
		internal override void OnActivation(bool active) { if (!active) isPlaying = false; }
	}

	// Named property bags: colours, floats, texture offsets and scales.
	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		public Color GetColor(string n) { Color c; return colors.TryGetValue(n, out c) ? c : Color.white; }
		public void SetColor(string n, Color c) { colors[n] = c; }
		public float GetFloat(string n) { float f; return floats.TryGetValue(n, out f) ? f : 0f; }
		public void SetFloat(string n, float f) { floats[n] = f; }
		public Vector2 GetTextureOffset(string n) { Vector2 v; return offsets.TryGetValue(n, out v) ? v : Vector2.zero; }
		public void SetTextureOffset(string n, Vector2 v) { offsets[n] = v; }
		public Vector2 GetTextureScale(string n) { Vector2 v; return scales.TryGetValue(n, out v) ? v : Vector2.one; }
		public void SetTextureScale(string n, Vector2 v) { scales[n] = v; }
	}

	public class Renderer : Component
	{
		Material m_Material;
		public bool enabled = true;
		/// <summary>
		/// With no material set, this getter makes and keeps a new empty Material. Unity's getter
		/// instead makes and keeps a copy of the renderer's shared material.
		/// </summary>
		public Material material
		{
			get { return m_Material ?? (m_Material = new Material()); }
			set { m_Material = value; }
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		readonly Dictionary<int, float> weights = new Dictionary<int, float>();
		public float GetBlendShapeWeight(int index) { float w; return weights.TryGetValue(index, out w) ? w : 0f; }
		public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }
	}
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		internal virtual bool Hit(Ray ray, out float distance) { distance = 0f; return false; }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override bool Hit(Ray ray, out float distance)
		{
			// Slab test in local space; the ray parameter is the same in both spaces.
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				float lo = center[i] - size[i] * 0.5f, hi = center[i] + size[i] * 0.5f;
				if (Math.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < lo || o[i] > hi) return false;
					continue;
				}
				float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			if (tmax < Math.Max(tmin, 0f)) return false;
			distance = Math.Max(tmin, 0f);
			return true;
		}
	}
	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override bool Hit(Ray ray, out float distance)
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			Vector3 oc = ray.origin - transform.TransformPoint(center);
			float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r, disc = b * b - c;
			distance = 0f;
			if (disc < 0) return false;
			float q = (float)Math.Sqrt(disc), t = -b - q;
			if (t < 0) t = -b + q;
			if (t < 0) return false;
			distance = t;
			return true;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		// Nearest hit among enabled box and sphere colliders on active objects.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			// A ray that starts inside a box counts as a hit at distance 0, and one that starts
			// inside a sphere as a hit where it leaves the sphere. Unity's raycasts do not detect
			// colliders the ray starts inside. This stub also has no distance limit and no layer
			// mask.
			hitInfo = new RaycastHit();
			float best = float.PositiveInfinity;
			foreach (GameObject go in EngineHost.objects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Collider c in go.GetComponents<Collider>())
				{
					float d;
					if (c.enabled && c.Hit(ray, out d) && d < best)
					{
						best = d;
						hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
					}
				}
			}
			return hitInfo.collider != null;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		// Reads the size from PNG or JPEG data; false (texture unchanged) for anything else.
		public bool LoadImage(byte[] data)
		{
			if (data == null) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = Be(data, 16, 4);
				height = Be(data, 20, 4);
				return true;
			}
			for (int i = 2; data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length; i += 2 + Be(data, i + 2, 2))
			{
				if (data[i] != 0xFF) return false;
				byte m = data[i + 1];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					height = Be(data, i + 5, 2);
					width = Be(data, i + 7, 2);
					return true;
				}
			}
			return false;
		}
		// The stand-in holds no pixels: PNG is a real all-black image of this size, JPG a size-only header.
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				byte[] row = new byte[1 + width * 3];
				for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", Concat(Bytes(width, 4), Bytes(height, 4), new byte[] { 8, 2, 0, 0, 0 }));
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		public byte[] EncodeToJPG()
		{
			return Concat(new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8 }, Bytes(height, 2), Bytes(width, 2), new byte[] { 1, 1, 0x11, 0, 0xFF, 0xD9 });
		}
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] td = Concat(Encoding.ASCII.GetBytes(type), data);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in td)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			byte[] all = Concat(Bytes(data.Length, 4), td, Bytes((int)~crc, 4));
			s.Write(all, 0, all.Length);
		}
		static byte[] Bytes(int v, int n) { byte[] b = new byte[n]; for (int i = 0; i < n; i++) b[i] = (byte)(v >> (8 * (n - 1 - i))); return b; }
		static byte[] Concat(params byte[][] parts) { List<byte> l = new List<byte>(); foreach (byte[] p in parts) l.AddRange(p); return l.ToArray(); }
		static int Be(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = (v << 8) | d[at + i]; return v; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>
		/// The pivot and pixelsPerUnit arguments are dropped, and the sprite keeps only the
		/// texture, the rect and the texture's name, whereas a Unity sprite keeps both values.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, rect = rect, name = texture == null ? "" : texture.name };
		}
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool blocksRaycasts = true;
		public bool interactable = true;
	}

	public class GUILayer : Behaviour { }

	public struct TextGenerationSettings
	{
		public int fontSize;
		public Vector2 generationExtents;
	}
	// Measures text as fontSize/2 pixels per character (there is no font renderer).
	public class TextGenerator
	{
		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			return string.IsNullOrEmpty(str) ? 0f : str.Length * settings.fontSize * 0.5f;
		}
	}

	public static class GUI
	{
		/// <summary>
		/// This draws nothing and returns the text as given, whereas Unity draws an editable area
		/// and returns the text after any edit made in it.
		/// </summary>
		public static string TextArea(Rect position, string text) { return text; }
	}
}
