// The host: plays Unity's part. `Example SCENE [--server URL]` loads SCENE, then runs one command a line from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public static class Program
{
	public static int Main(string[] args)
	{
		// Every argument that is not "--server" overwrites scene, so the last one wins. A trailing
		// "--server" with no value is itself taken as the scene name.
		string scene = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--server" && i + 1 < args.Length)
				Scenes.Server = args[++i];
			else
				scene = args[i];
		}
		if (scene == null)
		{
			Console.Error.WriteLine("usage: Example SCENE [--server URL]");
			return 1;
		}
		// Registration runs first, so the named scene is among the registered builders when it
		// loads.
		Scenes.Register();
		EngineHost.LoadScene(scene);
		string line;
		// Quit is checked before each read, so once quit runs no further line is read. End of
		// input, where ReadLine gives null, also ends the loop.
		while (!Host.Quit && (line = Console.ReadLine()) != null)
		{
			string result = Host.Execute(line);
			// Blank lines and lines starting with # return "", so they print nothing.
			if (result.Length > 0)
				Console.WriteLine(result);
		}
		return 0;
	}
}

// The commands a user gives the host, one a line; what they do is returned as text, errors included.
public static class Host
{
	/// <summary>
	/// HostError carries a message that Execute returns to the user word for word, apart from other
	/// exceptions.
	/// </summary>
	sealed class HostError : Exception
	{
		public HostError(string message) : base(message) { }
	}

	static readonly CultureInfo CI = CultureInfo.InvariantCulture;
	/// <summary>
	/// Touches persist across commands, one per fingerId, until release clears them.
	/// </summary>
	static readonly List<Touch> touches = new List<Touch>();
	/// <summary>
	/// The last mouse position is kept so release can lift the button where it was pressed.
	/// </summary>
	static Vector3 mouse;
	public static bool Quit;

	public static string Execute(string line)
	{
		// Quoted text becomes one word without its quotes. For example, type PhotoName "my photo"
		// gives three words, and "" gives an empty word.
		List<string> w = new List<string>();
		foreach (Match m in Regex.Matches(line, "\"([^\"]*)\"|(\\S+)"))
			w.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
		if (w.Count == 0 || w[0].StartsWith("#"))
			return "";
		try
		{
			switch (w[0])
			{
				case "call":
					// A missing word makes w[1] or GetRange throw ArgumentOutOfRangeException,
					// which is caught as ArgumentException below.
					return Call(Obj(w[1]), w[2], w.GetRange(3, w.Count - 3));
				case "wait":
					EngineHost.Advance(Num(w[1]));
					return "time " + Time.time.ToString("0.###", CI);
				case "touch":
					// Word order is finger, phase, x, y, then optionally dx and dy. The delta is
					// used only when both are present (seven words); otherwise it is zero.
					Touch t = new Touch { fingerId = (int)Num(w[1]), phase = Parse<TouchPhase>(w[2]), tapCount = 1,
						position = new Vector2(Num(w[3]), Num(w[4])),
						deltaPosition = w.Count > 6 ? new Vector2(Num(w[5]), Num(w[6])) : Vector2.zero };
					// A new touch replaces any earlier one with the same finger. The whole list is
					// then passed on, so other fingers stay down.
					touches.RemoveAll(x => x.fingerId == t.fingerId);
					touches.Add(t);
					EngineHost.SetTouches(touches.ToArray());
					return "touches " + touches.Count;
				case "release":
					touches.Clear();
					EngineHost.SetTouches();
					EngineHost.SetMouse(mouse, false);
					return "released";
				case "mouse":
					mouse = new Vector3(Num(w[1]), Num(w[2]), 0f);
					EngineHost.SetMouse(mouse, true);
					return "mouse down at " + mouse;
				case "axis":
					EngineHost.SetAxis(w[1], Num(w[2]));
					return "axis " + w[1] + " = " + Num(w[2]).ToString(CI);
				case "track":
					TrackableBehaviour target = Comp<TrackableBehaviour>(Obj(w[1]));
					TrackableBehaviour.Status status = Parse<TrackableBehaviour.Status>(w[2]);
					// A false result is reported as not tracking only when the status also differs
					// from the one asked for. If the target already had that status, it is
					// reported normally.
					if (!target.SetStatus(status) && target.CurrentStatus != status)
						return w[1] + " is not tracking (disabled or inactive)";
					return w[1] + " " + target.CurrentStatus;
				case "type":
					InputField field = Comp<InputField>(Obj(w[1]));
					// The remaining words are rejoined with single spaces, so runs of spaces
					// outside quotes collapse to one.
					field.text = string.Join(" ", w.GetRange(2, w.Count - 2));
					return w[1] + " text \"" + field.text + "\"";
				case "show":
					return Show(Obj(w[1]));
				case "quit":
					Quit = true;
					return "quit";
				default:
					return "unknown command: " + w[0];
			}
		}
		catch (HostError e)
		{
			return e.Message;
		}
		catch (ArgumentException)
		{
			return "missing or bad arguments: " + line;
		}
		catch (FormatException)
		{
			// Raised by float.Parse in Num on text that is not a number.
			return "bad number in: " + line;
		}
		catch (Exception e)
		{
			return "error: " + e.Message;
		}
	}

	// The object named NAME, or by a path's last parts (Parent/Child).
	static GameObject Obj(string path)
	{
		// Parts are matched from the last one up through the parents. "Windows/NameWindow" matches
		// a NameWindow whose parent is Windows, at any depth above that. The first match in
		// EngineHost.Objects wins.
		string[] parts = path.Split('/');
		foreach (GameObject go in EngineHost.Objects)
		{
			Transform t = go.transform;
			int i = parts.Length - 1;
			// Reaching the root with parts left over means that object does not match.
			while (i >= 0 && t != null && t.name == parts[i])
			{
				t = t.parent;
				i--;
			}
			if (i < 0)
				return go;
		}
		throw new HostError("no object " + path);
	}

	static T Comp<T>(GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		if (c == null)
			throw new HostError(go.name + " has no " + typeof(T).Name);
		return c;
	}

	/// <summary>
	/// The invariant culture means "0.5" always parses with a dot, while "1,5" throws
	/// FormatException.
	/// </summary>
	static float Num(string s) { return float.Parse(s, CI); }

	static T Parse<T>(string s) where T : struct
	{
		T value;
		// Names match case-insensitively, so "tracked" parses as Tracked. Enum.TryParse also
		// accepts numeric text.
		if (!Enum.TryParse(s, true, out value))
			throw new HostError("unknown " + typeof(T).Name + " " + s);
		return value;
	}

	// A public method (instance or static) of that name on one of the object's components, as a button calls it; overloads taking
	// objects or numbers are tried before those taking strings.
	static string Call(GameObject go, string method, List<string> args)
	{
		// Candidates are collected from every component on the object, by exact name and exact
		// argument count. Open generic methods are skipped because they cannot be invoked.
		List<KeyValuePair<Component, MethodInfo>> found = new List<KeyValuePair<Component, MethodInfo>>();
		foreach (Component c in go.GetComponents<Component>())
			foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
				if (m.Name == method && !m.ContainsGenericParameters && m.GetParameters().Length == args.Count)
					found.Add(new KeyValuePair<Component, MethodInfo>(c, m));
		if (found.Count == 0)
			throw new HostError(go.name + " has no public method " + method + " taking " + args.Count + " argument(s)");
		// Overloads with fewer string parameters come first, so "call X SetValue 3" tries
		// SetValue(float) before SetValue(string). List.Sort gives no fixed order among ties.
		found.Sort((a, b) => Strings(a.Value).CompareTo(Strings(b.Value)));
		foreach (var pair in found)
		{
			object[] values = new object[args.Count];
			ParameterInfo[] ps = pair.Value.GetParameters();
			bool ok = true;
			// Arguments are converted in order. The first one that does not convert skips this
			// overload and moves on to the next.
			for (int i = 0; i < ps.Length && ok; i++)
				ok = To(args[i], ps[i].ParameterType, out values[i]);
			if (!ok)
				continue;
			try
			{
				// For a static method, Invoke ignores pair.Key.
				object result = pair.Value.Invoke(pair.Key, values);
				string done = "called " + pair.Key.GetType().Name + "." + method;
				return pair.Value.ReturnType == typeof(void) ? done : done + " = " + result;
			}
			catch (TargetInvocationException e)
			{
				// An exception thrown inside the called method is reported by its inner type and
				// message instead of propagating.
				return "error in " + pair.Key.GetType().Name + "." + method + ": " + e.InnerException.GetType().Name + ": " + e.InnerException.Message;
			}
		}
		throw new HostError("arguments do not fit " + go.name + "." + method);
	}

	static int Strings(MethodInfo m) { return Array.FindAll(m.GetParameters(), p => p.ParameterType == typeof(string)).Length; }

	static bool To(string s, Type type, out object value)
	{
		value = null;
		// bool accepts only lowercase "true" or "false". Enum names must match exactly, because
		// IsDefined is case-sensitive. byte[] receives the UTF-8 bytes of the word.
		if (type == typeof(string))
			value = s;
		else if (type == typeof(byte[]))
			value = Encoding.UTF8.GetBytes(s);
		else if (type == typeof(bool) && (s == "true" || s == "false"))
			value = s == "true";
		else if (type.IsEnum && Enum.IsDefined(type, s))
			value = Enum.Parse(type, s);
		else if (type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(double))
		{
			double d;
			// Whole numbers are required for int and long, so "2.5" fails for an int while "3" or
			// "3.0" passes. A value past the type's range makes ChangeType throw, which Execute
			// reports as an error.
			if (!double.TryParse(s, NumberStyles.Float, CI, out d) || ((type == typeof(int) || type == typeof(long)) && d != Math.Floor(d)))
				return false;
			value = System.Convert.ChangeType(d, type, CI);
		}
		else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
		{
			// The loop does not stop at the first match, so the last object of that name decides
			// the value.
			foreach (GameObject go in EngineHost.Objects)
				if (go.name == s)
					value = type == typeof(GameObject) ? go : (object)go.GetComponent(type);
			// The second test catches Unity objects that compare equal to null even though the
			// reference is not null.
			return value != null && !(value is UnityEngine.Object o && o == null);
		}
		// Any other parameter type leaves value null, so overloads taking such a type never fit.
		return value != null;
	}

	// The object's state: active, pose, then what each component shows.
	static string Show(GameObject go)
	{
		Transform t = go.transform;
		StringBuilder sb = new StringBuilder();
		// An object that is active itself but sits under an inactive parent is marked "(parent
		// inactive)".
		sb.Append(go.name + " active=" + go.activeSelf + (go.activeSelf && !go.activeInHierarchy ? " (parent inactive)" : "")
			+ " position=" + t.position + " rotation=" + t.eulerAngles + " scale=" + t.localScale);
		foreach (Component c in go.GetComponents<Component>())
		{
			string s = null;
			// The order of these checks matters. RectTransform is tested before Transform,
			// SpriteRenderer before Renderer, and TrackableBehaviour before Behaviour, so the most
			// specific match wins. A plain Transform is skipped.
			if (c is RectTransform rt)
				s = "anchored=" + rt.anchoredPosition + " size=" + rt.sizeDelta;
			else if (c is Transform)
				continue;
			else if (c is CanvasGroup cg)
				s = "alpha=" + F(cg.alpha) + " blocksRaycasts=" + cg.blocksRaycasts;
			else if (c is Image img)
				s = "fill=" + F(img.fillAmount) + " color=" + img.color + " sprite=" + Name(img.sprite) + " raycast=" + img.raycastTarget;
			else if (c is Text text)
				s = "text=\"" + text.text + "\" color=" + text.color;
			else if (c is InputField input)
				s = "text=\"" + input.text + "\"";
			else if (c is Animator ani)
				s = "state=" + ani.CurrentState + Parameters(ani);
			else if (c is AudioSource audio)
				s = "clip=" + Name(audio.clip) + " volume=" + F(audio.volume) + " playing=" + audio.isPlaying;
			else if (c is SpriteRenderer sr)
				s = "sprite=" + Name(sr.sprite) + " enabled=" + sr.enabled;
			else if (c is Renderer r)
				s = "enabled=" + r.enabled;
			else if (c is Collider col)
				s = "enabled=" + col.enabled;
			else if (c is TrackableBehaviour tb)
				s = "status=" + tb.CurrentStatus + " enabled=" + tb.enabled;
			else if (c is Behaviour b)
				s = "enabled=" + b.enabled;
			// A component that matches no case is still listed, by its type name alone.
			sb.Append("\n  " + c.GetType().Name + (s == null ? "" : " " + s));
		}
		return sb.ToString();
	}

	static string F(float f) { return f.ToString("0.###", CI); }

	static string Name(UnityEngine.Object o) { return o == null ? "none" : o.name; }

	// Bool and int parameters, as last set (the stand-in records every set).
	static string Parameters(Animator ani)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		// Each recorded call with exactly three space-separated words sets its second word to its
		// third. Later entries overwrite earlier ones, so the last set shows.
		foreach (string call in ani.Calls)
		{
			string[] p = call.Split(' ');
			if (p.Length == 3)
				values[p[1]] = p[2];
		}
		StringBuilder sb = new StringBuilder();
		foreach (var v in values)
			sb.Append(" " + v.Key + "=" + v.Value);
		return sb.ToString();
	}
}
