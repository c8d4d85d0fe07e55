// Stand-in for Unity's UnityEngine engine (not the real engine): player loop, coroutines, scene loading, Time, and the
// stand-in-only EngineHost API a host uses to register scenes, step frames and feed input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
	public static class EngineHost
	{
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<SceneLoadOperation> loads = new List<SceneLoadOperation>();
		static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
		internal static bool building;
		static bool inFrame;
		static string pendingScene;
		internal static int fixedSteps, endPhases;
		static double simTime, nextFixed;
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static int webInFlight;
		static bool pacing;
		static double paceReal, paceSim;
		static string dataFolder;

		public static Action<float> TweenUpdate;
		public static event Action<string> Reported;
		public static RuntimePlatform Platform = RuntimePlatform.WindowsEditor;
		public static string DataPathOverride;
		public static int ScreenWidth = 1920, ScreenHeight = 1080;
		// What EventSystem.IsPointerOverGameObject answers.
		public static bool PointerOverUI;
		public static string ActiveScene { get; private set; }
		public static string DataFolder
		{
			get { return dataFolder ?? (dataFolder = Path.Combine(Path.GetTempPath(), "unity-standin-data")); }
			set { dataFolder = value; }
		}

		public static void Report(string line)
		{
			Console.WriteLine(line);
			Reported?.Invoke(line);
		}

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		// An asset that Resources.Load<T>(name) returns before it looks on disk (an editor-made prefab, say).
		public static void RegisterResource(string name, Object asset) { Resources.registered[name] = asset; }

		public static IEnumerable<GameObject> Objects { get { return objects.ToArray(); } }

		// The first live GameObject with that name, active or not.
		public static GameObject Find(string name) { return objects.Find(o => o != null && o.name == name); }

		// Requests from scripts: loaded at the end of the current (or next) frame.
		internal static void RequestScene(string name) { pendingScene = name; }

		public static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
				return;
			}
			Report("LoadScene " + name);
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parentT == null) Destroy(go, true);
			foreach (SceneLoadOperation op in loads) op.Finish();
			loads.Clear();
			ActiveScene = name;
			building = true;
			try { build(); }
			finally { building = false; }
			MonoBehaviour[] list = behaviours.ToArray();
			foreach (MonoBehaviour mb in list)
				if (!mb.destroyed && !mb.awoken && mb.go.activeInHierarchy) { mb.awoken = true; Send(mb, "Awake"); }
			foreach (MonoBehaviour mb in list)
				if (!mb.destroyed && mb.awoken && !mb.onEnabled && mb.enabled && mb.go.activeInHierarchy) { mb.onEnabled = true; Send(mb, "OnEnable"); }
			RunStarts();
		}

		public static void Advance(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds * 60.0 - 1e-6);
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void Frame()
		{
			// Each frame advances simulated time by exactly 1/60 s, so Time.deltaTime outside
			// FixedUpdate is always 1/60, unlike Unity, where it follows the real time the
			// previous frame took; the number of FixedUpdate steps per frame therefore depends
			// only on Time.fixedDeltaTime (0.02 gives one step on most frames and two on some).
			const float dt = 1f / 60f;
			Pace(dt);
			simTime += dt;
			Time.frameCount++;
			Time.time = (float)simTime;
			Time.deltaTime = dt;
			inFrame = true;
			try
			{
				RunStarts();
				while (nextFixed <= simTime + 1e-9)
				{
					nextFixed += Time.fixedDeltaTime;
					fixedSteps++;
					Time.deltaTime = Time.fixedDeltaTime;
					Broadcast("FixedUpdate");
					Resume(1);
				}
				Time.deltaTime = dt;
				Broadcast("Update");
				Resume(0);
				try { TweenUpdate?.Invoke(dt); }
				catch (Exception e) { LogException(e, "tween update"); }
				foreach (GameObject go in objects.ToArray())
					foreach (Component c in go.components.ToArray())
						if (c is Animator a && a.isActiveAndEnabled) a.Evaluate(dt);
						else if (c is AudioSource s) s.Tick(dt);
				Broadcast("LateUpdate");
				endPhases++;
				Resume(2);
				foreach (SceneLoadOperation op in loads.ToArray()) op.Step();
			}
			finally
			{
				inFrame = false;
				Input.EndFrame();
			}
			if (pendingScene != null)
			{
				string s = pendingScene;
				pendingScene = null;
				LoadScene(s);
			}
		}

		// While a web request is in flight, simulated time may not outrun real time.
		static void Pace(float dt)
		{
			if (Volatile.Read(ref webInFlight) <= 0) { pacing = false; return; }
			double now = clock.Elapsed.TotalSeconds;
			if (!pacing) { pacing = true; paceReal = now; paceSim = simTime; return; }
			double wait = paceReal + (simTime + dt - paceSim) - now;
			if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
		}

		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) Destroy(go, false);
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			loads.Clear();
			pendingScene = null;
			ActiveScene = null;
			simTime = nextFixed = 0;
			fixedSteps = endPhases = 0;
			Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0; Time.fixedDeltaTime = 0.02f;
			pacing = false;
			Platform = RuntimePlatform.WindowsEditor;
			DataPathOverride = null;
			PointerOverUI = false;
			Input.Clear();
		}

		public static void SetTouches(params Touch[] touches) { Input.touchList = touches ?? new Touch[0]; }
		public static void SetMouse(Vector3 position, bool button0) { Input.mouse = position; Input.buttons[0] = button0; }
		public static void SetAxis(string name, float value) { Input.axes[name] = value; }
		public static void SetKey(KeyCode key, bool down) { if (down) Input.keys.Add(key); else Input.keys.Remove(key); }

		// ---- object model hooks ----

		internal static void Added(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			behaviours.Add(mb);
			Serializer.Fill(mb, 0);
			if (building || !c.go.activeInHierarchy) return;
			mb.awoken = true;
			Send(mb, "Awake");
			if (mb.enabled && !mb.destroyed && mb.go.activeInHierarchy) { mb.onEnabled = true; Send(mb, "OnEnable"); }
		}

		internal static void ActivationChanged(GameObject go, bool active) { ActivationChanged(go, active, false); }
		static void ActivationChanged(GameObject go, bool active, bool destroying)
		{
			if (building) return;
			List<Component> list = new List<Component>();
			Gather(go.transform, list);
			foreach (Component c in list)
			{
				if (c.destroyed || (c.go.activeInHierarchy != active && !destroying)) continue;
				c.OnActivation(active);
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				if (active)
				{
					if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
					if (mb.enabled && !mb.onEnabled && mb.go.activeInHierarchy) { mb.onEnabled = true; Send(mb, "OnEnable"); }
				}
				else
				{
					StopCoroutines(mb, null, null);
					if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
				}
			}
		}
		static void Gather(Transform t, List<Component> list)
		{
			list.AddRange(t.gameObject.components);
			foreach (Transform c in t.children) Gather(c, list);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || building || !mb.awoken || mb.destroyed || !mb.go.activeInHierarchy) return;
			if (mb.enabled && !mb.onEnabled) { mb.onEnabled = true; Send(mb, "OnEnable"); }
			else if (!mb.enabled && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
		}

		internal static void Destroy(Object o, bool messages)
		{
			if ((object)o == null || o.destroyed) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				List<Component> list = new List<Component>();
				Gather(go.transform, list);
				if (messages) ActivationChanged(go, false, true);
				foreach (Component c in list) DestroyComponent(c, messages);
				foreach (Component c in list) if (c is Transform t) { t.gameObject.destroyed = true; objects.Remove(t.gameObject); }
				Transform tr = go.transform;
				if (tr.parentT != null) tr.parentT.children.Remove(tr);
				return;
			}
			Component comp = o as Component;
			if (comp is Transform) { Destroy(comp.go, messages); return; }
			if (comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (messages && mb != null && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
				DestroyComponent(comp, messages);
				comp.go.components.Remove(comp);
				return;
			}
			o.destroyed = true;
		}
		static void DestroyComponent(Component c, bool messages)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				StopCoroutines(mb, null, null);
				if (messages && mb.awoken) Send(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		// ---- messages ----

		static MethodInfo Find(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo m;
			if (messages.TryGetValue(key, out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			messages[key] = m;
			return m;
		}

		internal static void Send(MonoBehaviour mb, string name)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return;
			try
			{
				object r = m.Invoke(mb, null);
				if (r is IEnumerator e && !mb.destroyed) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { LogException(e.InnerException, mb.GetType().Name + "." + name); }
		}
		internal static void LogException(Exception e, string where)
		{
			Report(e.GetType().Name + ": " + e.Message + " (in " + where + ")");
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.started && mb.onEnabled && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
		}

		static void Broadcast(string name)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && mb.onEnabled && !mb.destroyed) Send(mb, name);
		}

		// ---- coroutines ----

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			c.Step();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine co)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.owner == owner && (routine == null || c.routine == routine) && (co == null || c == co)) { c.done = true; coroutines.Remove(c); }
		}

		// phase 0: after Update; 1: after a FixedUpdate step; 2: end of frame.
		static void Resume(int phase)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.Ready(phase)) c.Step();
			coroutines.RemoveAll(c => c.done);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)EngineHost.clock.Elapsed.TotalSeconds; } }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		object wait;
		int stamp;
		float until;

		internal void Step()
		{
			try
			{
				if (!routine.MoveNext()) { done = true; return; }
			}
			catch (Exception e)
			{
				done = true;
				EngineHost.LogException(e, owner.GetType().Name + " coroutine");
				return;
			}
			wait = routine.Current;
			if (wait is WaitForFixedUpdate) stamp = EngineHost.fixedSteps;
			else if (wait is WaitForEndOfFrame) stamp = EngineHost.endPhases;
			else stamp = Time.frameCount;
			if (wait is WaitForSeconds ws) until = Time.time + ws.seconds;
			else if (wait is IEnumerator e && !(wait is CustomYieldInstruction) && !owner.destroyed)
				wait = owner.StartCoroutine(e);
		}

		internal bool Ready(int phase)
		{
			if (wait is WaitForFixedUpdate) return phase == 1 && EngineHost.fixedSteps > stamp;
			if (wait is WaitForEndOfFrame) return phase == 2 && EngineHost.endPhases > stamp;
			if (phase != 0 || Time.frameCount <= stamp) return false;
			if (wait is WaitForSeconds) return Time.time >= until - 1e-5f;
			if (wait is Coroutine c) return c.done;
			if (wait is AsyncOperation op) return op.isDone;
			if (wait is CustomYieldInstruction y) return !y.keepWaiting;
			return true;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; internal set; }
		public virtual float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	// Scene loads through Application.LoadLevelAsync: progress climbs to 0.9, then waits for allowSceneActivation.
	internal sealed class SceneLoadOperation : AsyncOperation
	{
		internal string scene;
		internal void Step()
		{
			// Progress rises by 0.3 per frame regardless of the scene (0.3, 0.6, then capped at
			// 0.9 on the third Step), unlike Unity, where it tracks real loading work.
			progress = Math.Min(0.9f, progress + 0.3f);
			if (progress >= 0.9f && allowSceneActivation) EngineHost.RequestScene(scene);
		}
		internal void Finish() { progress = 1f; isDone = true; }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { EngineHost.RequestScene(sceneName); }
	}
}
