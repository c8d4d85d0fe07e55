// Stand-in for the DOTween plug-in (not the real library): tweens, sequences and their settings, with only what src/ uses.
// Tweens advance on the engine stand-in's clock through EngineHost.TweenUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InQuad, OutQuad, OutBack, InOutBack }
	public enum LoopType { Restart, Yoyo }
	public enum LogBehaviour { ErrorsOnly }

	public abstract class Tween
	{
		internal object target;
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease;
		internal bool relative, started, killed, atEnd;
		internal float position, at;
		internal TweenCallback onComplete;

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		// The current total length, loops included.
		public float Duration() { return FullDuration; }

		// False once the tween is killed or has completed.
		public bool IsActive() { return DOTween.active.Contains(this); }

		// Stops the tween (a sequence with its nested tweens) without any callback.
		public void Kill()
		{
			killed = true;
			DOTween.active.Remove(this);
		}

		internal abstract void Startup();
		internal abstract void Evaluate(float local);
		internal virtual bool TargetGone() { return target is UnityEngine.Object o && o == null; }

		// Moves to p on the whole timeline; true when the end is reached by this move.
		internal bool Goto(float p)
		{
			if (!started)
			{
				started = true;
				Startup();
			}
			// Within 0.1 ms counts as the end, so float sums of frame times end on the expected frame.
			bool end = p >= FullDuration - 1e-4f;
			position = end ? FullDuration : p;
			int loop;
			float local;
			if (end)
			{
				loop = loops - 1;
				local = duration;
			}
			else
			{
				loop = duration > 0 ? (int)(p / duration) : 0;
				local = p - loop * duration;
			}
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
				local = duration - local;
			Evaluate(local);
			bool reached = end && !atEnd;
			atEnd = end;
			return reached;
		}

		internal static float EaseValue(Ease ease, float t)
		{
			const float s = 1.70158f, s2 = s * 1.525f;
			switch (ease)
			{
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return -t * (t - 2);
				case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
				case Ease.InOutBack:
					t *= 2;
					if (t < 1) return 0.5f * (t * t * ((s2 + 1) * t - s2));
					t -= 2;
					return 0.5f * (t * t * ((s2 + 1) * t + s2) + 2);
				default: return t;
			}
		}
	}

	// A tween of one value: it reads its start value when it first runs and writes the eased value each update.
	public class Tweener : Tween
	{
		internal Action startup;
		internal Action<float> apply;

		internal Tweener() { ease = Ease.OutQuad; }

		internal override void Startup() { startup(); }
		internal override void Evaluate(float local) { Apply(EaseValue(ease, duration > 0 ? local / duration : 1)); }
		internal virtual void Apply(float e) { apply(e); }
	}

	public class Sequence : Tween
	{
		readonly List<Tween> items = new List<Tween>();
		float lastAt;

		internal Sequence() { ease = Ease.Linear; }

		public Sequence Append(Tween t) { return Insert(duration, t); }
		public Sequence Join(Tween t) { return Insert(lastAt, t); }

		public Sequence Insert(float atPosition, Tween t)
		{
			DOTween.active.Remove(t);
			t.at = lastAt = atPosition;
			items.Add(t);
			duration = Math.Max(duration, atPosition + t.FullDuration);
			return this;
		}

		internal override void Startup() { }

		// A nested tween starts (reads its start value) when the timeline reaches it.
		internal override void Evaluate(float local)
		{
			float u = duration > 0 ? EaseValue(ease, local / duration) * duration : 0;
			foreach (Tween t in items)
			{
				if (killed)
					return;
				if (!t.started && u <= t.at)
					continue;
				float p = Mathf.Clamp(u - t.at, 0, t.FullDuration);
				if (t.started && p == t.position)
					continue;
				if (t.Goto(p) && t.onComplete != null)
					t.onComplete();
			}
		}

		internal override bool TargetGone()
		{
			foreach (Tween t in items)
				if (t.TargetGone())
					return true;
			return false;
		}
	}

	public static class DOTween
	{
		internal static readonly List<Tween> active = new List<Tween>();
		static readonly Action<float> hook = Update;

		public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) { }

		public static Sequence Sequence() { return Add(new Sequence()); }

		public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
		{
			return Make(null, duration, getter, setter, endValue, Vector3.LerpUnclamped, (a, b) => a + b);
		}

		internal static Tweener Make<T>(object target, float duration, Func<T> get, Action<T> set, T end, Func<T, T, float, T> lerp, Func<T, T, T> add)
		{
			Tweener t = new Tweener();
			T from = default(T), to = end;
			t.startup = delegate { from = get(); to = t.relative ? add(from, end) : end; };
			t.apply = delegate (float e) { set(lerp(from, to, e)); };
			t.target = target;
			t.duration = duration;
			return Add(t);
		}

		internal static T Add<T>(T t) where T : Tween
		{
			// Hooks into the engine's frame once (again after the engine dropped its hooks), keeping any other hook.
			Action<float> h = EngineHost.TweenUpdate;
			if (h == null || Array.IndexOf(h.GetInvocationList(), hook) < 0)
				EngineHost.TweenUpdate = h + hook;
			active.Add(t);
			return t;
		}

		static void Update(float dt)
		{
			foreach (Tween t in active.ToArray())
			{
				if (t.killed)
					continue;
				if (t.TargetGone())
				{
					t.Kill();
					continue;
				}
				try
				{
					if (t.Goto(t.position + dt) && !t.killed)
					{
						active.Remove(t);
						if (t.onComplete != null)
							t.onComplete();
					}
				}
				catch (Exception e)
				{
					t.Kill();
					Debug.LogError("DOTween: tween stopped by an error: " + e);
				}
			}
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

		// loops -1 repeats for ever (and never completes).
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}
	}
}
