/*
 * Static helpers, many marked for SLua export, for product configuration, platform paths, version
 * comparison, launching other apps and processes, and small vector, color, text and reflection
 * utilities. Product variables come through GetProductVariable, which checks m_OverrideVariable
 * first. On a miss it finds an IVariableCollection component on a prefab loaded from Resources and
 * caches each value it reads back into that same dictionary. GetProductVersion and both
 * GetProductGroupCode overloads read through it. Because OverrideProductVariable writes the same
 * dictionary, an override wins for every later lookup of that name, whether it was set before or
 * after the first read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using SLua;
using Debug = UnityEngine.Debug;

namespace BelteMex
{
	[CustomLuaClass(Inclusive = true)]
	public static class AppUtility
	{
		/// <summary>
		/// Line separator appended by TextAppend.
		/// </summary>
		public static readonly string NewLine = "\n";

		/// <summary>
		/// Holds both explicit overrides and values cached by GetProductVariable, so it is checked
		/// before the configuration component.
		/// </summary>
		private static Dictionary<string, string> m_OverrideVariable = new Dictionary<string, string>();

		static char[] versionSeparators = new char[] { '.' };

		[DoToLua]
		public static bool InvokeApp(string otherapp_name)
		{
			// Goes through Unity's UnityPlayer class to reach the current Android activity and its
			// package manager.
			var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");

			var packageManager = activity.Call<AndroidJavaObject>("getPackageManager");

			var isAppMissing = false;
			AndroidJavaObject launchObject = null;
			// getLaunchIntentForPackage returns null for a package with no launch intent; a thrown
			// Java exception is treated the same way, so both cases return false without starting
			// anything.
			try
			{
				launchObject = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", otherapp_name);
			}
			catch (Exception)
			{
				isAppMissing = true;
			}

			if (isAppMissing || launchObject == null)
				return false;

			activity.Call("startActivity", launchObject);

			return true;
		}

		[DoToLua]
		public static string GetProductVersion()
		{
			var version = GetProductVariable("ProductVersion");
			if (string.IsNullOrEmpty(version))
			{
				version = "Standard";
			}

			return version;
		}

		[DoToLua]
		public static string GetDownloadContentPath(bool useWWW)
		{
			switch (Application.platform)
			{
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.LinuxEditor:
					return (useWWW ? "file://" : string.Empty) + GetParentFolder(Application.dataPath).Replace("\\", "/") + "/Content";
				case RuntimePlatform.WebGLPlayer:
					return Application.dataPath;
				case RuntimePlatform.LinuxPlayer:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.WindowsPlayer:
					return (useWWW ? "file://" : string.Empty) + GetParentFolder(Application.dataPath).Replace("\\", "/");
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
				case RuntimePlatform.WP8Player:
				case RuntimePlatform.BlackBerryPlayer:
				case RuntimePlatform.SamsungTVPlayer:
					return (useWWW ? "file://" : string.Empty) + Application.persistentDataPath.Replace("\\", "/");
			}

			return null;
		}

		[DoToLua]
		public static string GetProductGroupCode()
		{
			string code = GetProductVariable("GroupCode");
			if (code == null)
				code = string.Empty;

			return code;
		}

		[DoToLua]
		public static string GetProductGroupCode(int id)
		{
			// Splits on '_' and drops empty parts, so "A__B" gives ["A","B"] and id 1 returns "B";
			// an id out of range returns an empty string.
			string code = GetProductVariable("GroupCode");
			if (code == null)
				return string.Empty;

			string[] group = code.Split(new char[]{'_'}, StringSplitOptions.RemoveEmptyEntries);
			if (id >= 0 && id < group.Length)
				return group[id];

			return string.Empty;
		}

		[DoToLua]
		public static void OverrideProductVariable(string name, string value)
		{
			// Replaces any earlier override or cached value for the same name.
			if (m_OverrideVariable.ContainsKey(name))
			{
				m_OverrideVariable[name] = value;
			}
			else
			{
				m_OverrideVariable.Add(name, value);
			}
		}

		[DoToLua]
		public static int VersionCompare(string ver1, string ver2)
		{
			// A null argument throws here.
			string[] arrVer1 = ver1.Split(versionSeparators, StringSplitOptions.RemoveEmptyEntries);
			string[] arrVer2 = ver2.Split(versionSeparators, StringSplitOptions.RemoveEmptyEntries);

			int min = Math.Min(arrVer1.Length, arrVer2.Length);

			for (int i = 0; i < min; i++)
			{
				int v;
				int v1, v2;
				// Compares parts as integers when both parse, so "1.10" vs "1.9" gives 10 vs 9, a
				// positive result; otherwise it falls back to culture-sensitive string comparison
				// of the two parts.
				if (!int.TryParse(arrVer1[i], out v1) || !int.TryParse(arrVer2[i], out v2))
				{
					v = string.Compare(arrVer1[i], arrVer2[i]);
				}
				else
				{
					v = v1.CompareTo(v2);
				}

				if (v == 0)
					continue;

				return v;
			}

			// When all shared parts match, the version with more parts is greater: "1.2" vs
			// "1.2.0" returns -1.
			return arrVer1.Length.CompareTo(arrVer2.Length);
		}

		[DoToLua]
		public static string GetProductVariable(string name)
		{
			string val;
			if (m_OverrideVariable.TryGetValue(name, out val))
			{
				return val;
			}
			val = null;
			// While no collection has been found, each call tries the resource load and type
			// lookup again.
			if (m_VariableCommand == null)
			{
				GameObject configGo = Resources.Load<GameObject>("QCMenuResourceConfig");
				if (configGo != null)
				{
					if (m_ObjectCommandType == null)
					{
						// Resolves the component type by assembly-qualified name; null here leaves
						// m_VariableCommand unset and the method returns null.
						m_ObjectCommandType = Type.GetType("BelteMex.ProgramTool.Command.ObjectCommand, Assembly-CSharp");
					}
					if (m_ObjectCommandType != null)
						m_VariableCommand = configGo.GetComponent(m_ObjectCommandType) as IVariableCollection;
				}
			}
			if (m_VariableCommand == null)
				return null;
			if (m_VariableCommand.HasVariable(name))
			{
				// A value that is not a string is cached as null, so later calls return null
				// without asking the collection again.
				val = m_VariableCommand.GetVariable(name) as string;
				m_OverrideVariable.Add(name, val);
			}
			return val;
		}

		static System.Type m_ObjectCommandType;
		static IVariableCollection m_VariableCommand;

		public static void ShowVersion()
		{
			// Shows the Unity version only while all three keys are held; GUI.TextArea draws only
			// when this is called from OnGUI.
			if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl) &&
			   UnityEngine.Input.GetKey(UnityEngine.KeyCode.W) &&
			   UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftArrow))
			{
				UnityEngine.GUILayer gui = UnityEngine.Object.FindObjectOfType<UnityEngine.GUILayer>();
				if (gui != null)
				{
					gui.enabled = true;
				}
				UnityEngine.GUI.TextArea(new UnityEngine.Rect(0f, 0f, 100f, 20f), UnityEngine.Application.unityVersion);
			}
		}

		public static T MakeDelegate<T>(UnityEngine.Object script, string method) where T : class
		{
			// Null or empty names give null. Delegate.CreateDelegate binds the named instance
			// method on the script and throws when no method matches the delegate signature.
			if (script != null && method != null && method != string.Empty)
			{
				return Delegate.CreateDelegate(typeof(T), script, method) as T;
			}
			else
			{
				return null as T;
			}
		}

		public static Delegate MakeDelegate(Type delegateType, UnityEngine.Object script, string method)
		{
			if (script != null && method != null && method != string.Empty)
			{
				return Delegate.CreateDelegate(delegateType, script, method);
			}
			else
			{
				return null;
			}
		}

		public static Vector2 mousePositionV2 { get { return Input.mousePosition; } }

		/// <summary>
		/// Change X value in position
		/// </summary>
		public static Vector2 ChangeX(Vector2 p, float x)
		{
			return new Vector2(x, p.y);
		}

		/// <summary>
		/// Change Y value in position
		/// </summary>
		public static Vector2 ChangeY(Vector2 p, float y)
		{
			return new Vector2(p.x, y);
		}

		/// <summary>
		/// Change X value in position
		/// </summary>
		public static Vector3 ChangeX(Vector3 p, float x)
		{
			return new Vector3(x, p.y, p.z);
		}

		/// <summary>
		/// Change Y value in position
		/// </summary>
		public static Vector3 ChangeY(Vector3 p, float y)
		{
			return new Vector3(p.x, y, p.z);
		}

		/// <summary>
		/// Change Z value in position
		/// </summary>
		public static Vector3 ChangeZ(Vector3 p, float z)
		{
			return new Vector3(p.x, p.y, z);
		}

		/// <summary>
		/// Convert Vector3 to Vector2
		/// </summary>
		public static Vector2 ToVector2(Vector3 p)
		{
			// The implicit conversion drops z; the Vector4 conversions below drop or zero-fill
			// components in the same way.
			return p;
		}

		/// <summary>
		/// Convert Vector4 to Vector2
		/// </summary>
		public static Vector2 ToVector2(Vector4 p)
		{
			return p;
		}

		/// <summary>
		/// Convert Vector4 to Vector3
		/// </summary>
		public static Vector3 ToVector3(Vector4 p)
		{
			return p;
		}

		/// <summary>
		/// Convert Vector2 to Vector3
		/// </summary>
		public static Vector3 ToVector3(Vector2 p)
		{
			return new Vector3(p.x, p.y, 0f);
		}

		/// <summary>
		/// Convert Vector2 to Vector4
		/// </summary>
		public static Vector4 ToVector4(Vector2 p)
		{
			return p;
		}

		/// <summary>
		/// Convert 2 Vector2 to Vector4
		/// </summary>
		public static Vector4 ToVector4(Vector2 p1, Vector2 p2)
		{
			return new Vector4(p1.x, p1.y, p2.x, p2.y);
		}

		/// <summary>
		/// Convert Vector3 to Vector4
		/// </summary>
		public static Vector4 ToVector4(Vector3 p)
		{
			return p;
		}

		/// <summary>
		/// Change XY value in position
		/// </summary>
		public static Vector3 ChangeXY(Vector3 p, Vector2 val)
		{
			return new Vector3(val.x, val.y, p.z);
		}

		/// <summary>Conver HSV to RGB</summary>
		public static Color HSVToRGB(float H, float S, float V)
		{
			if (S == 0f)
				return new Color(V, V, V);
			if (V == 0f)
				return Color.black;
			Color rgb = Color.black;
			// The hue is split into sixths. For example H=0.5, S=1, V=1 gives f=3, index 3,
			// fraction 0, p=0, q=1, t=0; case 4 then yields (0,1,1), cyan.
			float f = H * 6f;
			int index = Mathf.FloorToInt(f);
			float fraction = f - index;
			float p = V * (1f - S);
			float q = V * (1f - S * fraction);
			float t = V * (1f - S * (1f - fraction));
			// Offsetting by one maps H in [0,1) to cases 1 to 6, H=1 to case 7, and H just below
			// zero to case 0. Other hues fall through and leave black.
			switch (index + 1)
			{
				case 0:
					rgb.r = V;
					rgb.g = p;
					rgb.b = q;
					break;
				case 1:
					rgb.r = V;
					rgb.g = t;
					rgb.b = p;
					break;
				case 2:
					rgb.r = q;
					rgb.g = V;
					rgb.b = p;
					break;
				case 3:
					rgb.r = p;
					rgb.g = V;
					rgb.b = t;
					break;
				case 4:
					rgb.r = p;
					rgb.g = q;
					rgb.b = V;
					break;
				case 5:
					rgb.r = t;
					rgb.g = p;
					rgb.b = V;
					break;
				case 6:
					rgb.r = V;
					rgb.g = p;
					rgb.b = q;
					break;
				case 7:
					rgb.r = V;
					rgb.g = t;
					rgb.b = p;
					break;
			}
			rgb.r = Mathf.Clamp(rgb.r, 0.0f, 1f);
			rgb.g = Mathf.Clamp(rgb.g, 0.0f, 1f);
			rgb.b = Mathf.Clamp(rgb.b, 0.0f, 1f);
			return rgb;
		}

		/// <summary> 2D 객체 응시 </summary>
		public static void LookAt2D(Transform t, Vector2 target, float rotate)
		{
			// Works in local space, so target must be given in the parent's coordinates; rotate is
			// added in degrees after radians are converted.
			Vector2 p = new Vector2(t.localPosition.x, t.localPosition.y);
			Vector2 atarget = target - p;
			float angle = Mathf.Atan2(atarget.y, atarget.x) * 57.29578f;
			Vector3 euler = t.localEulerAngles;
			euler.z = angle + rotate;

			t.localEulerAngles = euler;
		}

		/// <summary> Component 복제 하기 </summary>
		public static T CopyComponent<T>(T original, GameObject destination, bool copyProperties = false, bool copyPrivateField = false) where T : Component
		{
			System.Type type = original.GetType();
			T copy;
			// Copying onto the original's own object always adds a second component; otherwise an
			// existing component of that type is reused.
			if (original.gameObject == destination)
				copy = destination.AddComponent(type) as T;
			else
			{
				copy = destination.GetComponent(type) as T;
				if (!copy)
					copy = destination.AddComponent(type) as T;
			}
			System.Reflection.BindingFlags bf;
			if (copyPrivateField)
				bf = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			else
				bf = BindingFlags.Public | BindingFlags.Instance;
			System.Reflection.FieldInfo[] fields = type.GetFields(bf);
			foreach (System.Reflection.FieldInfo field in fields)
			{
				System.Type ft = field.FieldType;
				// Only UnityEngine.Object references and value-type fields are copied; other
				// reference fields such as strings, arrays or lists keep the destination's values.
				if (ft == typeof(UnityEngine.Object) || ft.IsSubclassOf(typeof(UnityEngine.Object)) || ft.IsValueType)
					field.SetValue(copy, field.GetValue(original));
			}
			if (copyProperties)
			{
				System.Reflection.PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
				foreach (System.Reflection.PropertyInfo property in properties)
				{
					// Skips read-only, write-only and name properties, so the destination object's
					// name is left alone.
					if (!property.CanWrite || !property.CanRead || property.Name == "name")
						continue;
					property.SetValue(copy, property.GetValue(original, null), null);
				}
			}
			return copy;
		}

		/// <summary> 문자열 끝의 숫자 추출 </summary>
		public static int GetEndOfNumber(string input)
		{
			System.Collections.Generic.Stack<char>
				stack = new Stack<char>();
			// Collects trailing digits from the end. Stack.ToArray returns them in pop order,
			// which restores the original order: "Item12" gives "12" and then 12. With no trailing
			// digit the result is 0, and too many digits make int.Parse throw.
			for (int index = input.Length - 1; index >= 0; index--)
			{
				if (!System.Char.IsNumber(input[index]))
				{
					break;
				}
				stack.Push(input[index]);
			}
			string result = new string(stack.ToArray());
			if (result.Length > 0)
				return int.Parse(result);
			else
				return default(int);
		}

		[DoToLua]
		public static string GetParentFolder(string path)
		{
			// Examples: "C:/Game/Data" gives "C:/Game", "C:/Data" gives "C:/" (a separator after
			// ':' or another separator is kept), "/Data" gives "/", "Game/Data/" strips the
			// trailing slash and recurses to "Game", and "data" gives an empty string.
			int index = path.LastIndexOfAny(new[] { '/', '\\' });
			if (index < 0)
				return string.Empty;
			if (index == path.Length - 1)
			{
				if (index > 0)
				{
					char prevChar = path[index - 1];
					if (prevChar == '/' || prevChar == ':' || prevChar == '\\')
						return path;
					return GetParentFolder(path.Substring(0, path.Length - 1));
				}

				return path;
			}
			else if (index > 0)
			{
				char prevChar = path[index - 1];
				if (prevChar == '/' || prevChar == ':' || prevChar == '\\')
					return path.Substring(0, index + 1);
				return path.Substring(0, index);
			}
			else if (index == 0)
				return path.Substring(0, 1);
			
			return string.Empty;
		}

		[DoToLua]
		public static float GetTextWidth(Text text, string data)
		{
			TextGenerator gen = text.cachedTextGenerator;
			// Uses a 2048 by 2048 extent for the settings before measuring the string's preferred
			// width.
			TextGenerationSettings set = text.GetGenerationSettings(new Vector2(2048f, 2048f));
			return gen.GetPreferredWidth(data, set);
		}

		[DoToLua]
		public static float[] GetCharactersWidth(Text text, string data)
		{
			TextGenerator gen = text.cachedTextGenerator;
			TextGenerationSettings set = text.GetGenerationSettings(new Vector2(2048f, 2048f));
			float[] arr = new float[data.Length];
			for (int i = 0; i < data.Length; ++i)
			{
				// Each character is measured on its own, so spacing between neighbours is not
				// included.
				arr[i] = gen.GetPreferredWidth(data[i].ToString(), set);
			}
			return arr;
		}

		[DoToLua]
		public static string PackProcessArg(string data)
		{
			// Wraps the text in double quotes and escapes inner quotes with a backslash: say "hi"
			// becomes "say \"hi\"" with the outer quotes.
			return "\"" + data.Replace("\"", "\\\"") + "\"";
		}

		[DoToLua]
		public static string PackProcessArgs(string[] data)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < data.Length; ++i)
			{
				if (i != 0)
					result.Append(' ');
				result.Append("\"" + data[i].Replace("\"", "\\\"") + "\"");
			}
			return result.ToString();
		}

		[DoToLua]
		public static string ExecuteProcess(string ExeFileName, string args)
		{
			Process process = new Process();
			process.EnableRaisingEvents = false;
			process.StartInfo.FileName = ExeFileName;
			process.StartInfo.CreateNoWindow = true;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.Arguments = args;
			
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

			process.Start();
			// Only the first output line is returned, or null if there is no output. The rest is
			// drained before WaitForExit so that a full output pipe cannot keep the child process
			// blocked.
			var firstLine = process.StandardOutput.ReadLine();
			process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			process.Dispose();

			return firstLine;
		}

		public static void TextAppend(Text text, string data)
		{
			text.text = text.text + data + NewLine;
		}

		public static void ParseEnum<T>(string value, bool ignoreCase, ref T result) where T : struct
		{
			// Enum.Parse throws ArgumentException for a name that is not defined, so the caller's
			// result is never assigned in that case.
			var ret = System.Enum.Parse(typeof (T), value, ignoreCase);
			if (ret != null)
			{
				result = (T) ret;
			}
		}
		public static T? ParseEnum<T>(string value, bool ignoreCase) where T : struct
		{
			var ret = System.Enum.Parse(typeof(T), value, ignoreCase);
			if (ret != null)
			{
				return (T)ret;
			}
			return null;
		}
	}
}
