// Stand-in for Unity's UnityEngine engine (not the real engine): Input, Application, Resources, SystemInfo, Debug,
// JsonUtility, the serializer defaults, attributes, and a plain Android bridge.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	public enum KeyCode { None, LeftArrow, RightArrow, UpArrow, DownArrow, Space, Escape, Return, LeftControl, RightControl, LeftShift, A, D, S, W }

	// Input state is set by the host through EngineHost.SetTouches/SetMouse/SetAxis/SetKey.
	public static class Input
	{
		internal static Touch[] touchList = new Touch[0];
		internal static Vector3 mouse;
		internal static bool[] buttons = new bool[3], previous = new bool[3];
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }
		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetMouseButton(int button) { return buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return buttons[button] && !previous[button]; }
		public static bool GetMouseButtonUp(int button) { return !buttons[button] && previous[button]; }
		/// <summary>
		/// An axis the host never set reads as 0 here, unlike Unity, which throws an
		/// ArgumentException for an axis that is not set up.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }

		internal static void EndFrame() { Array.Copy(buttons, previous, buttons.Length); }
		internal static void Clear()
		{
			touchList = new Touch[0];
			mouse = Vector3.zero;
			buttons = new bool[3];
			previous = new bool[3];
			axes.Clear();
			keys.Clear();
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, WindowsEditor, IPhonePlayer, Android,
		LinuxPlayer, WebGLPlayer, WP8Player, BlackBerryPlayer, SamsungTVPlayer, tvOS, LinuxEditor
	}

	public static class Application
	{
		public static RuntimePlatform platform { get { return EngineHost.Platform; } }
		public static string dataPath { get { return EngineHost.DataPathOverride ?? Folder("Data"); } }
		public static string persistentDataPath { get { return Folder("Persistent"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }
		/// <summary>
		/// A fixed string, unlike Unity, which returns the version set in the player settings.
		/// </summary>
		public static string version { get { return "1.0"; } }
		/// <summary>
		/// A fixed string, unlike Unity, which returns the running engine's version.
		/// </summary>
		public static string unityVersion { get { return "stand-in"; } }
		/// <summary>
		/// Only reports the URL to the host, while Unity opens it with the system's handler.
		/// </summary>
		public static void OpenURL(string url) { EngineHost.Report("OpenURL " + url); }
		/// <summary>
		/// Only reports the call and keeps running, unlike Unity's player, which shuts down.
		/// </summary>
		public static void Quit() { EngineHost.Report("Quit"); }
		public static AsyncOperation LoadLevelAsync(string name)
		{
			SceneLoadOperation op = new SceneLoadOperation { scene = name };
			EngineHost.loads.Add(op);
			return op;
		}
		static string Folder(string sub)
		{
			string p = Path.Combine(EngineHost.DataFolder, sub).Replace('\\', '/');
			Directory.CreateDirectory(p);
			return p;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}

	// Loads from <AppContext.BaseDirectory>/Resources: the file whose name without extension matches the path.
	// TextAsset gets the file's text; a Sprite or GameObject is a blank placeholder named after the path; null when no file matches.
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			Object asset;
			if (registered.TryGetValue(path, out asset) && type.IsInstanceOfType(asset)) return asset;
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(f) != file) continue;
				Object o;
				if (type == typeof(TextAsset)) o = new TextAsset { text = File.ReadAllText(f), bytes = File.ReadAllBytes(f) };
				else if (type == typeof(GameObject)) o = new GameObject(file, false);
				else if (type == typeof(Sprite)) o = new Sprite();
				else if (type == typeof(Texture2D)) o = new Texture2D(2, 2);
				else continue;
				o.name = file;
				return o;
			}
			return null;
		}
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed identifier, the same on every machine, unlike Unity, which returns one for the
		/// device it runs on.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "stand-in-device-0001"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string deviceName { get { return Environment.MachineName; } }
		/// <summary>
		/// A fixed model name, where Unity reports the real device's model.
		/// </summary>
		public static string deviceModel { get { return "Stand-in Device"; } }
	}

	public static class Debug
	{
		public static void Log(object message) { EngineHost.Report(Text(message)); }
		public static void LogError(object message) { EngineHost.Report("Error: " + Text(message)); }
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}

	// Unity's serializer, as far as the scripts notice it: a serialized field is never null after loading
	// (strings become "", arrays and lists empty, UnityEvents and [Serializable] classes new instances).
	internal static class Serializer
	{
		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))) yield return f;
		}
		internal static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
				&& !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null
				&& (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}
		internal static void Fill(object o, int depth)
		{
			if (depth > 7) return;
			foreach (FieldInfo f in Fields(o.GetType()))
			{
				if (f.GetValue(o) != null) continue;
				Type t = f.FieldType;
				object v = null;
				if (t == typeof(string)) v = "";
				else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
				else if (typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) v = Activator.CreateInstance(t);
				else if (IsSerializableClass(t)) { v = Activator.CreateInstance(t); Fill(v, depth + 1); }
				if (v != null) f.SetValue(o, v);
			}
		}
	}

	public static class JsonUtility
	{
		public static string ToJson(object obj)
		{
			if (obj == null) return "";
			StringBuilder sb = new StringBuilder();
			WriteObject(sb, obj, 0);
			return sb.ToString();
		}
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		// Fills the type's serialized fields from a JSON object; other members and unknown keys are ignored.
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try
			{
				using (JsonDocument d = JsonDocument.Parse(json)) return Read(d.RootElement, type);
			}
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
		}
		static object Read(JsonElement e, Type t)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.String: return t == typeof(string) ? e.GetString() : null;
				case JsonValueKind.True:
				case JsonValueKind.False: return t == typeof(bool) ? (object)e.GetBoolean() : null;
				case JsonValueKind.Number:
					if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
					return t.IsPrimitive && t != typeof(bool) ? Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture) : null;
				case JsonValueKind.Array:
					Type et = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
					if (et == null) return null;
					IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
					foreach (JsonElement x in e.EnumerateArray()) list.Add(Read(x, et) ?? (et.IsValueType ? Activator.CreateInstance(et) : null));
					if (!t.IsArray) return list;
					Array a = Array.CreateInstance(et, list.Count);
					list.CopyTo(a, 0);
					return a;
				case JsonValueKind.Object:
					if (t.IsPrimitive || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return null;
					object o = Activator.CreateInstance(t, true);
					foreach (FieldInfo f in Serializer.Fields(t))
					{
						JsonElement v;
						if (!e.TryGetProperty(f.Name, out v)) continue;
						object r = Read(v, f.FieldType);
						if (r != null) f.SetValue(o, r);
					}
					return o;
				default: return null;
			}
		}

		static void WriteObject(StringBuilder sb, object o, int depth)
		{
			sb.Append('{');
			bool first = true;
			foreach (FieldInfo f in Serializer.Fields(o.GetType()))
			{
				if (!Writable(f.FieldType)) continue;
				if (!first) sb.Append(',');
				first = false;
				WriteString(sb, f.Name);
				sb.Append(':');
				WriteValue(sb, f.FieldType, f.GetValue(o), depth + 1);
			}
			sb.Append('}');
		}
		static bool Writable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Writable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Writable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsValueType && (t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine")) || Serializer.IsSerializableClass(t);
		}
		static void WriteValue(StringBuilder sb, Type t, object v, int depth)
		{
			if (t == typeof(string)) WriteString(sb, (string)v ?? "");
			else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
			else if (t.IsEnum) sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
			else if (t == typeof(float)) sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t == typeof(double)) sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t == typeof(char)) sb.Append((int)(char)v);
			else if (t.IsPrimitive) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
			else if (typeof(Object).IsAssignableFrom(t)) sb.Append("{\"instanceID\":0}");
			else if (t.IsArray || t.IsGenericType)
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				sb.Append('[');
				bool first = true;
				if (v != null)
					foreach (object e in (IEnumerable)v)
					{
						if (!first) sb.Append(',');
						first = false;
						WriteValue(sb, et, e, depth);
					}
				sb.Append(']');
			}
			else if (depth > 7) sb.Append("{}");
			else WriteObject(sb, v ?? Activator.CreateInstance(t), depth);
		}
		static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static void WriteString(StringBuilder sb, string s) { sb.Append(JsonSerializer.Serialize(s, Plain)); }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	public abstract class PropertyAttribute : Attribute { protected PropertyAttribute() { } }
	public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
	public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
	public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute(int minLines, int maxLines) { } }

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	// A plain device stand-in: every call is reported; object results are new bridge objects, others default.
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_Name;
		public AndroidJavaObject(string className, params object[] args) { m_Name = className; }
		public T GetStatic<T>(string fieldName) { return Result<T>(fieldName); }
		public T Call<T>(string methodName, params object[] args) { Report(methodName, args); return Result<T>(methodName); }
		public void Call(string methodName, params object[] args) { Report(methodName, args); }
		void Report(string method, object[] args)
		{
			EngineHost.Report("AndroidJava " + m_Name + "." + method + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())) + ")");
		}
		static T Result<T>(string name)
		{
			return typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject(name) : default(T);
		}
		public override string ToString() { return m_Name; }
		/// <summary>
		/// Does nothing, unlike Unity, where disposing releases the underlying Java object
		/// reference.
		/// </summary>
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
