/*
 * Runs a float tween on a Unity coroutine, and lets tweens be set up fluently and linked into a
 * chain. Each TweenParameter holds its range, delay, easing, loop settings and its start, update
 * and final callbacks. The Add* helpers attach closures that read a target's value in StartAction
 * and interpolate toward a goal in UpdateAction. The chain methods (NextTween, MoveTo, ColorTo and
 * the rest) set Next and point each later link's beginTween at the first link, so starting or
 * stopping any link is redirected to the head. startTween runs tweenCo on the host MonoBehaviour;
 * once its passes finish, tweenCo fires FinalAction, records Next as the head's currentTween and
 * starts Next on the same host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;


namespace BelteMex.Tween
{
	/// <summary>
	/// トゥイーン管理クラス
	/// TweenParameterでアニメーションの記法を拡張
	/// </summary>
	[SLua.CustomLuaClass]
	public class TweenParameter : TweenParameterBase
	{
		/// <summary>
		/// Copies the current top of the global stack when the instance is constructed, so a later
		/// PushStartAfterDelay affects only instances created after it; the object initializers in
		/// NewTween and NextTween run after this and leave the flag alone.
		/// </summary>
		public TweenParameter() : base()
		{
			//	設定されているグローバル引数を使う
			StartAfterDelay = StartAfterDelayGlobal;
		}

		/// <summary>
		/// 次のアニメーションTween
		/// </summary>
		public TweenParameter Next;

		//自分が最初のアニメーションであることを残す為の変数
		private TweenParameter beginTween;
		//自分が現在のアニメーションであることを残す為の変数
		private TweenParameter currentTween;

		/// <summary>
		/// コルーチン
		/// </summary>
		public IEnumerator Coroutine { get; private set; }

		/// <summary>
		/// 更新メソッドプロパティ
		/// </summary>
		public OnUpdateDelegate UpdateAction;

		/// <summary>
		/// スタート要素
		/// </summary>
		public float Start = 0f;

		/// <summary>
		/// 終了要素
		/// </summary>
		public float End = 1f;

		/// <summary>
		/// 遅延要素
		/// </summary>
		public float Delay = 0f;

		/// <summary>
		/// ループ(や往復)のタイプ
		/// </summary>
		public LoopType Loop = LoopType.None;

		/// <summary>
		/// ループ回数
		/// 0の場合は無限ループ
		/// </summary>
		public uint LoopCount = 0;
		/// <summary>
		/// Counts the passes still allowed. It is reset from LoopCount each time tweenCo runs, and
		/// 0 means no limit. Example: LoopCount 3 with a loop type runs three passes while this
		/// goes 3, 2, 1.
		/// </summary>
		public int LoopRemain;

		/// <summary>
		/// 派生カーブ関数
		/// </summary>
		public TweenDelegate CustomTweenFunction;

		/// <summary>
		/// イージングの種類
		/// </summary>
		public TweenFunctionType TweenType = TweenFunctionType.linear;

		/// <summary>
		/// StartActionを遅延の後に呼ぶフラグ
		/// </summary>
		public bool StartAfterDelay = false;

		// グローバル遅延開始フラグ
		private static Stack<bool> CreateStartAfterDelayGlobal()
		{
			// Seeds the stack with false so Peek has a value before any push; pushes and pops need
			// to be paired so this bottom entry remains.
			var stack = new Stack<bool>();
			stack.Push(false);
			return stack;
		}

		/// <summary>
		/// The default that the constructor copies into StartAfterDelay: the most recently pushed
		/// value, or false when nothing has been pushed.
		/// </summary>
		public static bool StartAfterDelayGlobal
		{
			get
			{
				return _StartAfterDelayGlobal.Peek();
			}
		}
		// グローバル遅延開始フラグのPUSH POP
		public static void PushStartAfterDelay(bool v)
		{
			_StartAfterDelayGlobal.Push(v);
		}
		public static void PopStartAfterDelay()
		{
			_StartAfterDelayGlobal.Pop();
		}
		// グローバル遅延開始フラグ変数実体
		private static Stack<bool> _StartAfterDelayGlobal = CreateStartAfterDelayGlobal();

		/// <summary>
		/// Tweenが完了したときにコルーチンの参照をクリアするか
		/// </summary>
		public bool ClearCoroutine = true;

		/// <summary>
		/// コルーチンを動かすMonoBehaviour
		/// </summary>
		MonoBehaviour _script;

		/// <summary>
		/// 演算途中であるか
		/// </summary>
		public bool IsPlaying
		{
			get
			{
				// Coroutine is set by startTween and cleared by stopTween, or at the end of
				// tweenCo only when ClearCoroutine is true, so with ClearCoroutine false this
				// stays true after the tween has finished.
				return Coroutine != null;
			}
		}

		/// <summary>
		/// TweenParamerterがアタッチするMonoBehaviorを設定する。
		/// これが指定されていない場合、Tweenは動かない。
		/// </summary>
		/// <param name="script"></param>
		public void SetMonoBehaviour(MonoBehaviour script)
		{
			// The host is locked while a coroutine is held, because startTween and stopTween stop
			// that coroutine through _script and must reach the host it was started on.
			if (Coroutine == null)
				_script = script;
		}

		/// <summary>
		/// 行きだけなら、StartTween。
		/// </summary>
		public void StartAnime()
		{
			StartTween();
		}
		/// <summary>
		/// アタッチするオブジェクトを動的に変更したい場合
		/// </summary>
		/// <param name="script"></param>
		/// <returns></returns>
		public void StartAnimeMono(MonoBehaviour script)
		{
			StartTween(script);
		}

		/// <summary>
		/// 演算開始
		/// ここで演算を開始する
		/// </summary>
		public void StartTween()
		{
			// Uses the host set by SetMonoBehaviour or by the last start; with no host, nothing
			// runs.
			StartTween(_script);
		}
		/// <summary>
		/// アタッチするオブジェクトを動的に変更したい場合
		/// </summary>
		/// <param name="script"></param>
		/// <returns></returns>
		public void StartTween(MonoBehaviour script)
		{
			// A link after the first redirects to the head of its chain, so the whole sequence
			// replays from the first link on the head's own host, and the script passed here is
			// ignored.
			if (beginTween != null)
			{
				beginTween.StartTween();
				return;
			}

			// The head, or a tween with no chain, starts itself on the given host.
			startTween(script);
		}

		/// <summary>
		/// Tweenを実行し、実行を開始したTweenParameterを返す。
		/// </summary>
		/// <returns></returns>
		public TweenParameter RunTween()
		{
			if (beginTween != null)
			{
				return beginTween.RunTween();
			}
			// For a chain this returns the head, not the link it was called on.
			return startTween(_script);
		}
		private TweenParameter startTween(MonoBehaviour script)
		{
			// With no host nothing runs and Coroutine is left as it was; the call still returns
			// this.
			if (script == null)
				return this;

			// Stops the previous run on the host it was started on before replacing it, so a
			// restart never leaves two copies of tweenCo driving the same callbacks.
			if (Coroutine != null)
				_script.StopCoroutine(Coroutine);

			// Clears the record of which chain link is running; tweenCo sets it again on the head
			// when it hands over to Next.
			currentTween = null;
			Coroutine = tweenCo();
			// Unity runs a started coroutine at once up to its first yield, so a StartAction that
			// is not delayed fires inside this call.
			script.StartCoroutine(Coroutine);
			// Remembered so later stops, and links started by tweenCo, use this host.
			_script = script;

			return this;
		}

		/// <summary>
		/// 演算終了
		/// 途中で演算を止める
		/// </summary>
		public void StopAnime()
		{
			StopTween();
		}
		public void StopTween()
		{
			// Called on a later link, this stops whichever link of the chain is running. The
			// head's currentTween is set only when a link hands over to Next, so before that the
			// head itself is stopped.
			if (beginTween != null)
			{
				if (beginTween.currentTween != null)
				{
					beginTween.currentTween.stopTween();
				}
				else
				{
					beginTween.stopTween();
				}
				return;
			}

			// On the head itself, a running later link takes priority over the head's own
			// coroutine.
			if (currentTween != null)
			{
				currentTween.stopTween();
				return;
			}
			stopTween();
		}
		private void stopTween()
		{
			// Stopping the coroutine skips the rest of tweenCo, so FinalAction is not called and
			// Next is not started.
			if (Coroutine != null)
			{
				_script.StopCoroutine(Coroutine);
				Coroutine = null;
			}
		}

		/// <summary>
		/// 内部で演算に使っているコルーチンのメソッド群
		/// </summary>
		/// <param name="easeType"></param>
		/// <param name="t"></param>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static float Ease(TweenFunctionType easeType, float t, float a, float b)
		{
			// Arguments arrive as (t, a, b) and are passed on as (a, b, t); any value not listed
			// falls through to linear. tweenCo does not use this switch and gets its curve through
			// TweenFunction.GetEasingFunction.
			switch (easeType)
			{
				case TweenFunctionType.easeInQuad:
					return TweenFunction.easeInQuad(a, b, t);
				case TweenFunctionType.easeOutQuad:
					return TweenFunction.easeOutQuad(a, b, t);
				case TweenFunctionType.easeInOutQuad:
					return TweenFunction.easeInOutQuad(a, b, t);
				case TweenFunctionType.easeInCubic:
					return TweenFunction.easeInCubic(a, b, t);
				case TweenFunctionType.easeOutCubic:
					return TweenFunction.easeOutCubic(a, b, t);
				case TweenFunctionType.easeInOutCubic:
					return TweenFunction.easeInOutCubic(a, b, t);
				case TweenFunctionType.easeInQuart:
					return TweenFunction.easeInQuart(a, b, t);  
				case TweenFunctionType.easeOutQuart:
					return TweenFunction.easeOutQuart(a, b, t);
				case TweenFunctionType.easeInOutQuart:
					return TweenFunction.easeInOutQuart(a, b, t);
				case TweenFunctionType.easeInQuint:
					return TweenFunction.easeInQuint(a, b, t);
				case TweenFunctionType.easeOutQuint:
					return TweenFunction.easeOutQuint(a, b, t);
				case TweenFunctionType.easeInOutQuint:
					return TweenFunction.easeInOutQuint(a, b, t);
				case TweenFunctionType.easeInSine:
					return TweenFunction.easeInSine(a, b, t);
				case TweenFunctionType.easeOutSine:
					return TweenFunction.easeOutSine(a, b, t);
				case TweenFunctionType.easeInOutSine:
					return TweenFunction.easeInOutSine(a, b, t);
				case TweenFunctionType.easeInExpo:
					return TweenFunction.easeInExpo(a, b, t);
				case TweenFunctionType.easeOutExpo:
					return TweenFunction.easeOutExpo(a, b, t);
				case TweenFunctionType.easeInOutExpo:
					return TweenFunction.easeInOutExpo(a, b, t);
				case TweenFunctionType.easeInCirc:
					return TweenFunction.easeInCirc(a, b, t);
				case TweenFunctionType.easeOutCirc:
					return TweenFunction.easeOutCirc(a, b, t);
				case TweenFunctionType.easeInOutCirc:
					return TweenFunction.easeInOutCirc(a, b, t);
				case TweenFunctionType.linear:
					return TweenFunction.linear(a, b, t);
				case TweenFunctionType.spring:
					return TweenFunction.spring(a, b, t);
				case TweenFunctionType.easeInBounce:
					return TweenFunction.easeInBounce(a, b, t);
				case TweenFunctionType.easeOutBounce:
					return TweenFunction.easeOutBounce(a, b, t);
				case TweenFunctionType.easeInOutBounce:
					return TweenFunction.easeInOutBounce(a, b, t);
				case TweenFunctionType.easeInBack:
					return TweenFunction.easeInBack(a, b, t);
				case TweenFunctionType.easeOutBack:
					return TweenFunction.easeOutBack(a, b, t);
				case TweenFunctionType.easeInOutBack:
					return TweenFunction.easeInOutBack(a, b, t);
				case TweenFunctionType.easeInElastic:
					return TweenFunction.easeInElastic(a, b, t);
				case TweenFunctionType.easeOutElastic:
					return TweenFunction.easeOutElastic(a, b, t);
				case TweenFunctionType.easeInOutElastic:
					return TweenFunction.easeInOutElastic(a, b, t);
			}
			return TweenFunction.linear(a, b, t);
		}

		#region LuaTween

		[SLua.DoNotToLua]
		/// <summary>
		/// TweenParameter 作成して即時起動
		/// パラメータがLua仕様のままTweenを起動できる
		/// </summary>
		/// <param name="mono"></param>
		/// <param name="time"></param>
		/// <param name="onUpdate"></param>
		/// <param name="easeType"></param>
		/// <param name="delay"></param>
		/// <param name="loop"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public static TweenParameter Do(MonoBehaviour mono, float time, OnUpdateDelegate onUpdate, TweenFunctionType easeType = TweenFunctionType.easeInOutSine, float delay = 0, LoopType loop = LoopType.None, float start = 0f, float end = 1f, object data = null)
		{
			// Same as Create with do_it set, so the tween starts at once when mono is not null.
			return Create(mono, time, onUpdate, easeType, delay, loop, start, end, data, true);
		}
		[SLua.DoNotToLua]
		/// <summary>
		/// TweenParameter 作成メソッド
		/// パラメータはLua既存の形式に合わせたがDoの方が挙動が安定している
		/// </summary>
		/// <param name="mono"></param>
		/// <param name="time"></param>
		/// <param name="onUpdate"></param>
		/// <param name="easeType"></param>
		/// <param name="delay"></param>
		/// <param name="loop"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="data"></param>
		/// <param name="do_it"></param>
		/// <returns></returns>
		public static TweenParameter Create(MonoBehaviour mono, float time, OnUpdateDelegate onUpdate, TweenFunctionType easeType = TweenFunctionType.easeInOutSine, float delay = 0, LoopType loop = LoopType.None, float start = 0f, float end = 1f, object data = null, bool do_it = false)
		{
			// Unlike NewTween, this leaves LoopCount at 0, so a loop type given here repeats
			// without end.
			var p = new TweenParameter();
			p.Time = time;
			p.UpdateAction = onUpdate;
			p.TweenType = easeType;
			p.Delay = delay;
			p.Loop = loop;
			p.Start = start;
			p.End = end;
			p.Data = data;
			p.SetMonoBehaviour(mono);
			// StartTween does nothing when mono is null, so the caller gets an idle tween that
			// needs SetMonoBehaviour or StartAnimeMono.
			if (do_it) p.StartTween();
			return p;
		}

		/// <summary>
		/// TweenParameter 生成メソッド
		/// Luaの記述を維持し、構造体の初期化で新しいTweenを作る
		/// </summary>
		/// <param name="mono"></param>
		/// <param name="name"></param>
		/// <param name="time"></param>
		/// <param name="update"></param>
		/// <param name="ease"></param>
		/// <param name="delay"></param>
		/// <param name="loop"></param>
		/// <param name="loopCount"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="data"></param>
		/// <param name="startAct"></param>
		/// <param name="finalAct"></param>
		/// <param name="timeScale"></param>
		/// <param name="fixedUpdate"></param>
		/// <param name="waitTimeUpdate"></param>
		/// <param name="waitTime"></param>
		/// <returns></returns>
		[SLua.DoNotToLua]
		public static TweenParameter NewTween(
			MonoBehaviour mono,
			string name = "",
			float time = .8f,
			OnUpdateDelegate update = null,
			TweenFunctionType ease = TweenFunctionType.linear,
			float delay = 0f,
			LoopType loop = LoopType.None,
			uint loopCount = 0,
			float start = 0f,
			float end = 1f,
			object data = null,
			Action<TweenParameterBase> startAct = null,
			Action<TweenParameterBase> finalAct = null,
			float timeScale = 1f,
			bool fixedUpdate = false,
			bool waitTimeUpdate = false,
			float waitTime = .2f
			)
		{
			// Built but not started; callers start it with StartTween or RunTween.
			var p = new TweenParameter
			{
				Name = name,
				Time = time,
				UpdateAction = update,
				TweenType = ease,
				Delay = delay,
				Loop = loop,
				LoopCount = loopCount,
				Start = start,
				End = end,
				Data = data,
				StartAction = startAct,
				FinalAction = finalAct,
				TimeScale = timeScale,
				FixedUpdate = fixedUpdate,
				WaitTimeUpdate = waitTimeUpdate,
				WaitTime = waitTime,
			};
			p.SetMonoBehaviour(mono);
			return p;
		}

		/// <summary>
		/// TweenParameter NEXTメソッド
		/// Luaの記述を維持し、構造体の初期化で新しいTweenを作る
		/// </summary>
		/// <param name="name"></param>
		/// <param name="time"></param>
		/// <param name="update"></param>
		/// <param name="ease"></param>
		/// <param name="delay"></param>
		/// <param name="loop"></param>
		/// <param name="loopCount"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="data"></param>
		/// <param name="startAct"></param>
		/// <param name="finalAct"></param>
		/// <param name="timeScale"></param>
		/// <param name="fixedUpdate"></param>
		/// <param name="waitTimeUpdate"></param>
		/// <param name="waitTime"></param>
		/// <returns></returns>
		[SLua.DoNotToLua]
		public TweenParameter NextTween(
			string name = "",
			float time = .8f,
			OnUpdateDelegate update = null,
			TweenFunctionType ease = TweenFunctionType.linear,
			float delay = 0f,
			LoopType loop = LoopType.None,
			uint loopCount = 0,
			float start = 0f,
			float end = 1f,
			object data = null,
			Action<TweenParameterBase> startAct = null,
			Action<TweenParameterBase> finalAct = null,
			float timeScale = 1f,
			bool fixedUpdate = false,
			bool waitTimeUpdate = false,
			float waitTime = .2f
			)
		{
			// Replaces any Next already set, which drops the link that followed from the chain.
			Next = new TweenParameter
			{
				Name = name,
				Time = time,
				UpdateAction = update,
				TweenType = ease,
				Delay = delay,
				Loop = loop,
				LoopCount = loopCount,
				Start = start,
				End = end,
				Data = data,
				StartAction = startAct,
				FinalAction = finalAct,
				TimeScale = timeScale,
				FixedUpdate = fixedUpdate,
				WaitTimeUpdate = waitTimeUpdate,
				WaitTime = waitTime,
			};
			// The new link takes this link's host as it is now; tweenCo still starts it on this
			// link's host when the hand-over comes.
			Next.SetMonoBehaviour(_script);
			// Every link points straight at the first link, not at its predecessor, so StartTween
			// and StopTween on any link reach the head in one step.
			if (beginTween != null)
			{
				Next.beginTween = this.beginTween;
			}
			else
			{
				Next.beginTween = this;
			}
			return Next;
		}

		/// <summary>
		/// ease属性を設定
		/// </summary>
		/// <param name="ease"></param>
		/// <returns></returns>
		public TweenParameter SetEase(TweenFunctionType ease)
		{
			this.TweenType = ease;
			return this;
		}

		/// <summary>
		/// 起動までの遅延時間を設定
		/// </summary>
		/// <param name="delay"></param>
		/// <returns></returns>
		public TweenParameter SetDelay(float delay)
		{
			this.Delay = delay;
			return this;
		}

		/// <summary>
		/// 演算時間を設定
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public TweenParameter SetTime(float time)
		{
			this.Time = time;
			return this;
		}

		/// <summary>
		/// ループタイプの設定
		/// </summary>
		/// <param name="type"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public TweenParameter SetLoop(LoopType type, uint count)
		{
			Loop = type;
			LoopCount = count;
			return this;
		}

		/// <summary>
		///開始値の設定
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public TweenParameter SetStartValue(float value)
		{
			this.Start = value;
			return this;
		}

		/// <summary>
		///終了値の設定
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public TweenParameter SetEndValue(float value)
		{
			this.End = value;
			return this;
		}

		/// <summary>
		/// TweenParameterにtoString可能なユーザデータを設定
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public TweenParameter SetData(string data)
		{
			// For AddColorTo and AddAlphaTo on a Renderer, a string here names the material colour
			// property; without one they use _Color.
			this.Data = data;
			return this;
		}

		/// <summary>
		/// Recordに渡したデリゲートでTweenParameterを設定する
		/// </summary>
		/// <param name="onrecord"></param>
		/// <returns></returns>
		[SLua.DoNotToLua]
		public TweenParameter Record(Action<TweenParameterBase> onrecord)
		{
			// Runs the delegate at once, not when the tween starts, and returns this so chaining
			// can continue.
			onrecord(this);
			return this;
		}

		/// <summary>
		/// TweenParameter BeforeStart生成メソッド
		/// 設定済みのStartActionの前に、新しいStartActionを登録する
		/// </summary>
		/// <param name="act"></param>
		/// <returns></returns>
		[SLua.DoNotToLua]
		public TweenParameter BeforeStart(Action act)
		{
			var previous = StartAction;
			// Builds a new delegate for act and appends the old list, so act runs first; when
			// nothing was set before, adding null leaves only act.
			StartAction = (TweenParameterBase o) =>
			{
				act();
			};
			StartAction += previous;
			return this;
		}

		/// <summary>
		/// TweenParameter BeforeFinal生成メソッド
		/// 設定済みのFinalActionの前に、新しいFinalActionを登録する
		/// </summary>
		/// <param name="act"></param>
		/// <returns></returns>
		[SLua.DoNotToLua]
		public TweenParameter BeforeFinal(Action act)
		{
			// Same ordering as BeforeStart: act runs before the FinalAction handlers set so far.
			var previous = FinalAction;
			FinalAction = (TweenParameterBase o) =>
			{
				act();
			};
			FinalAction += previous;
			return this;
		}

		/// <summary>
		/// The action receives only the second argument of the update callback, the value the Add*
		/// helpers use as their interpolation factor.
		/// </summary>
		[SLua.DoNotToLua]
		public TweenParameter BeforeUpdate(Action<float> act)
		{
			var previous = UpdateAction;
			UpdateAction = (o, t, s) =>
			{
				act(t);
			};
			UpdateAction += previous;
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter OnStart(Action act)
		{
			// OnStart, OnFinal and OnUpdate append after the handlers already set; the Set*
			// methods further down replace them instead.
			StartAction += (TweenParameterBase o) =>
			{
				act();
			};
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter OnFinal(Action act)
		{
			FinalAction += (TweenParameterBase o) =>
			{
				act();
			};
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter OnUpdate(Action<float> act)
		{
			UpdateAction += (o, t, s) =>
			{
				act(t);
			};
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter OnStart(Action<TweenParameterBase> act)
		{
			StartAction += act;
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter OnFinal(Action<TweenParameterBase> act)
		{
			FinalAction += act;
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter OnUpdate(OnUpdateDelegate act)
		{
			UpdateAction += act;
			return this;
		}

		[SLua.DoNotToLua]
		public TweenParameter SetStart(Action act)
		{
			// Replaces every StartAction added before, including closures from the Add* helpers,
			// which then interpolate from their initial default values instead of the target's
			// value.
			StartAction = (TweenParameterBase o) =>
			{
				act();
			};
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter SetFinal(Action act)
		{
			FinalAction = (TweenParameterBase o) =>
			{
				act();
			};
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter SetUpdate(Action<float> act)
		{
			// Replaces all update handlers, including those attached by the Add* helpers.
			UpdateAction = (o, t, s) =>
			{
				act(t);
			};
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter SetStart(Action<TweenParameterBase> act)
		{
			StartAction = act;
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter SetFinal(Action<TweenParameterBase> act)
		{
			FinalAction = act;
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter SetUpdate(OnUpdateDelegate act)
		{
			UpdateAction = act;
			return this;
		}

		//最初のチェックは各種Nextの為の所定処理
		private void linkNext()
		{
			// Same linking as in NextTween, applied to a Next built by an Extensions method.
			if (beginTween != null)
			{
				Next.beginTween = this.beginTween;
			}
			else
			{
				Next.beginTween = this;
			}
		}

		[SLua.OptionalParameter]
		public TweenParameter AddMoveTo(Transform target, Vector3 to, bool local = false, V3Flag flag = V3Flag.XYZ)
		{
			Vector3 from = Vector3.zero;
			// The start value is read when the tween starts, not when this is called, so a restart
			// moves from wherever the target is then. Axes left out of flag take the current value
			// and stay still. Example: to (5,0,0) with flag X and a target at (1,2,3) becomes
			// (5,2,3).
			StartAction += o =>
			{
				from = local ? target.localPosition : target.position;
				to.x = flag.HasFlag(V3Flag.X) ? to.x : from.x;
				to.y = flag.HasFlag(V3Flag.Y) ? to.y : from.y;
				to.z = flag.HasFlag(V3Flag.Z) ? to.z : from.z;
			};
			// When t leaves the 0 to 1 range, LerpUnclamped extrapolates past from and to instead
			// of clamping.
			if (local)
				UpdateAction += (o, t, s) => target.localPosition = Vector3.LerpUnclamped(from, to, t);
			else
				UpdateAction += (o, t, s) => target.position = Vector3.LerpUnclamped(from, to, t);
			return this;
		}
		[SLua.OptionalParameter]
		public TweenParameter AddMoveOffset(Transform target, Vector3 offset, bool local = false, V3Flag flag = V3Flag.XYZ)
		{
			Vector3 from = Vector3.zero;
			Vector3 to = Vector3.zero;
			// The goal is recomputed from the position at each start, so each restart moves by the
			// offset again. Example: from (1,2,3), offset (0,1,0) and flag Y give to (1,3,3).
			StartAction += o =>
			{
				from = local ? target.localPosition : target.position;
				to.x = flag.HasFlag(V3Flag.X) ? offset.x + from.x : from.x;
				to.y = flag.HasFlag(V3Flag.Y) ? offset.y + from.y : from.y;
				to.z = flag.HasFlag(V3Flag.Z) ? offset.z + from.z : from.z;
			};
			if (local)
				UpdateAction += (o, t, s) => target.localPosition = Vector3.LerpUnclamped(from, to, t);
			else
				UpdateAction += (o, t, s) => target.position = Vector3.LerpUnclamped(from, to, t);
			return this;
		}
		[SLua.OptionalParameter]
		public TweenParameter AddAnchoredTo(RectTransform target, Vector3 to, V3Flag flag = V3Flag.XYZ)
		{
			Vector3 from = Vector3.zero;
			StartAction += o =>
			{
				// anchoredPosition3D includes z, so flag Z applies here as well.
				from = target.anchoredPosition3D;
				to.x = flag.HasFlag(V3Flag.X) ? to.x : from.x;
				to.y = flag.HasFlag(V3Flag.Y) ? to.y : from.y;
				to.z = flag.HasFlag(V3Flag.Z) ? to.z : from.z;
			};
			UpdateAction += (o, t, s) => target.anchoredPosition3D = Vector3.LerpUnclamped(from, to, t);
			return this;
		}

		[SLua.OptionalParameter]
		public TweenParameter AddRotateTo(Transform target, Vector3 to, bool local = true, V3Flag flag = V3Flag.XYZ)
		{
			Quaternion from = Quaternion.identity;
			// Rebuilt in StartAction once the excluded axes have been filled in from the current
			// rotation.
			Quaternion _to = Quaternion.Euler(to);
			StartAction += o =>
			{
				// Excluded axes take their angles from the current rotation's eulerAngles before
				// the goal quaternion is rebuilt; local defaults to true here, unlike AddMoveTo.
				from = local ? target.localRotation : target.rotation;
				to.x = flag.HasFlag(V3Flag.X) ? to.x : from.eulerAngles.x;
				to.y = flag.HasFlag(V3Flag.Y) ? to.y : from.eulerAngles.y;
				to.z = flag.HasFlag(V3Flag.Z) ? to.z : from.eulerAngles.z;
				_to = Quaternion.Euler(to);
			};
			if (local)
				UpdateAction += (o, t, s) => target.localRotation = Quaternion.SlerpUnclamped(from, _to, t);
			else
				UpdateAction += (o, t, s) => target.rotation = Quaternion.SlerpUnclamped(from, _to, t);
			return this;
		}
		[SLua.OptionalParameter]
		public TweenParameter AddScaleTo(Transform target, Vector3 to, V3Flag flag = V3Flag.XYZ)
		{
			Vector3 from = Vector3.zero;
			StartAction += o =>
			{
				from = target.localScale;
				to.x = flag.HasFlag(V3Flag.X) ? to.x : from.x;
				to.y = flag.HasFlag(V3Flag.Y) ? to.y : from.y;
				to.z = flag.HasFlag(V3Flag.Z) ? to.z : from.z;
			};
			UpdateAction += (o, t, s) => target.localScale = Vector3.LerpUnclamped(from, to, t);
			return this;
		}
		[SLua.OptionalParameter]
		public TweenParameter AddTransformTo(Transform target, Transform to, bool local = false)
		{
			Vector3 fromPos = Vector3.zero;
			Quaternion fromRot = Quaternion.identity;
			Vector3 fromSc = Vector3.one;
			// Only the starting pose is captured; the goal is read from to on every update, so
			// moving to during the tween changes where target ends. Scale is always local because
			// Transform has no settable world scale.
			StartAction += o =>
			{
				if (local)
				{
					fromPos = target.localPosition;
					fromRot = target.localRotation;
				}
				else
				{
					fromPos = target.position;
					fromRot = target.rotation;
				}
				fromSc = target.localScale;
			};
			if (local)
				UpdateAction += (o, t, s) =>
				{
					target.localPosition = Vector3.LerpUnclamped(fromPos, to.localPosition, t);
					target.localRotation = Quaternion.SlerpUnclamped(fromRot, to.localRotation, t);
					target.localScale = Vector3.LerpUnclamped(fromSc, to.localScale, t);
				};
			else
				UpdateAction += (o, t, s) =>
				{
					target.position = Vector3.LerpUnclamped(fromPos, to.position, t);
					target.rotation = Quaternion.SlerpUnclamped(fromRot, to.rotation, t);
					target.localScale = Vector3.LerpUnclamped(fromSc, to.localScale, t);
				};
			return this;
		}
		public TweenParameter AddColorTo(Component target, Color to)
		{
			Color from = Color.white;
			// Unity's bool conversion is false for null, so a component that is not a Renderer
			// falls to the Graphic test, and any other type gets no actions.
			Renderer ren = target as Renderer;
			if (ren)
			{
				string propName = null;
				StartAction += o =>
				{
					// Data is read when the tween starts, so SetData can be called any time before
					// then.
					propName = o.Data as string;
					if (propName == null) propName = "_Color";
					// Renderer.material returns this renderer's own material instance, created on
					// first access, so the shared material is not changed.
					from = ren.material.GetColor(propName);
				};
				UpdateAction += (o, t, s) => ren.material.SetColor(propName, Color.LerpUnclamped(from, to, t));
				return this;
			}
			Graphic ui = target as Graphic;
			if (ui)
			{
				// For a Graphic, Data is not read and the whole colour, alpha included, is
				// interpolated.
				StartAction += o => from = ui.color;
				UpdateAction += (o, t, s) => ui.color = Color.LerpUnclamped(from, to, t);
			}
			return this;
		}

		public TweenParameter AddBlendWeightTo(SkinnedMeshRenderer target, int index, float to)
		{
			float from = 0;
			// A null renderer adds nothing, leaving the tween to run with no effect on it.
			if (target)
			{
				StartAction += o => from = target.GetBlendShapeWeight(index);
				UpdateAction += (o, t, s) => target.SetBlendShapeWeight(index, Mathf.LerpUnclamped(from, to, t));
			}
			return this;
		}

		[SLua.OptionalParameter]
		public TweenParameter AddAnimationTo(Animation animation, float to, string clipname = null)
		{
			// The default clip name is read now, so animation and its default clip must exist when
			// this is called.
			if (clipname == null)
				clipname = animation.clip.name;
			float from = 0;
			// normalizedTime 0 is the clip's start and 1 its end, so to is a fraction of the clip.
			StartAction += o => from = animation[clipname].normalizedTime;
			UpdateAction += (o, t, s) => animation[clipname].normalizedTime = Mathf.LerpUnclamped(from, to, t);
			return this;
		}
		public TweenParameter AddAlphaTo(Component target, float to)
		{
			Color from = Color.white;
			Renderer ren = target as Renderer;
			if (ren)
			{
				string propName = null;
				StartAction += o =>
				{
					propName = o.Data as string;
					if (propName == null) { propName = "_Color"; }
					from = ren.material.GetColor(propName);
				};
				// Only alpha moves; the start RGB is kept.
				UpdateAction += (o, t, s) => ren.material.SetColor(propName, new Color(from.r, from.g, from.b, Mathf.LerpUnclamped(from.a, to, t)));
				return this;
			}
			CanvasGroup ug = target as CanvasGroup;
			if (ug)
			{
				// A CanvasGroup has a single alpha value, so only from.a is used.
				StartAction += o => from.a = ug.alpha;
				UpdateAction += (o, t, s) => ug.alpha = Mathf.LerpUnclamped(from.a, to, t);
				return this;
			}
			Graphic ui = target as Graphic;
			if (ui)
			{
				StartAction += o => from = ui.color;
				// The Graphic keeps its start RGB and only alpha is interpolated.
				UpdateAction += (o, t, s) => ui.color = new Color(from.r, from.g, from.b, Mathf.LerpUnclamped(from.a, to, t));
			}
			return this;
		}
		[SLua.OptionalParameter]
		public TweenParameter AddTextureOffsetTo(Material mat, Vector2 to, string name = "_MainTex")
		{
			Vector2 from = Vector2.zero;
			// name is the texture property whose offset moves; it defaults to _MainTex.
			StartAction += o => from = mat.GetTextureOffset(name);
			UpdateAction += (o, t, s) => mat.SetTextureOffset(name, Vector2.LerpUnclamped(from, to, t));
			return this;
		}
		[SLua.OptionalParameter]
		public TweenParameter AddTextureScaleTo(Material mat, Vector2 to, string name = "_MainTex")
		{
			Vector2 from = Vector2.zero;
			StartAction += o => from = mat.GetTextureScale(name);
			UpdateAction += (o, t, s) => mat.SetTextureScale(name, Vector2.LerpUnclamped(from, to, t));
			return this;
		}
		[SLua.OptionalParameter]
		public TweenParameter AddMaterialColorTo(Material mat, Color to, string name = "_Color")
		{
			Color from = Color.white;
			StartAction += o => from = mat.GetColor(name);
			UpdateAction += (o, t, s) => mat.SetColor(name, Color.LerpUnclamped(from, to, t));
			return this;
		}
		public TweenParameter AddMaterialValueTo(Material mat, float to, string name)
		{
			float from = 0;
			StartAction += o => from = mat.GetFloat(name);
			UpdateAction += (o, t, s) => mat.SetFloat(name, Mathf.LerpUnclamped(from, to, t));
			return this;
		}

		public TweenParameter AddPropertyTo(object target, string propName, float to)
		{
			// GetProperty finds only public properties; if none has this name, pi is null and the
			// start action throws when the tween begins. The stored value must unbox to exactly
			// float, not to another numeric type.
			var pi = target.GetType().GetProperty(propName);
			float from = 0;
			StartAction += o => from = (float)pi.GetValue(target, null);
			UpdateAction += (o, t, s) => pi.SetValue(target, Mathf.LerpUnclamped(from, to, t), null);
			return this;
		}
		public TweenParameter AddPropertyTo(object target, string propName, Vector2 to)
		{
			var pi = target.GetType().GetProperty(propName);
			Vector2 from = Vector2.zero;
			StartAction += o => from = (Vector2)pi.GetValue(target, null);
			UpdateAction += (o, t, s) => pi.SetValue(target, Vector2.LerpUnclamped(from, to, t), null);
			return this;
		}
		public TweenParameter AddPropertyTo(object target, string propName, Vector3 to)
		{
			var pi = target.GetType().GetProperty(propName);
			Vector3 from = Vector3.zero;
			StartAction += o => from = (Vector3)pi.GetValue(target, null);
			UpdateAction += (o, t, s) => pi.SetValue(target, Vector3.LerpUnclamped(from, to, t), null);
			return this;
		}
		public TweenParameter AddPropertyTo(object target, string propName, Vector4 to)
		{
			var pi = target.GetType().GetProperty(propName);
			Vector4 from = Vector4.zero;
			StartAction += o => from = (Vector4)pi.GetValue(target, null);
			UpdateAction += (o, t, s) => pi.SetValue(target, Vector4.LerpUnclamped(from, to, t), null);
			return this;
		}
		public TweenParameter AddPropertyTo(object target, string propName, Color to)
		{
			var pi = target.GetType().GetProperty(propName);
			Color from = Color.white;
			StartAction += o => from = (Color)pi.GetValue(target, null);
			UpdateAction += (o, t, s) => pi.SetValue(target, Color.LerpUnclamped(from, to, t), null);
			return this;
		}

		[SLua.DoNotToLua]
		public TweenParameter AddCurveTo(CurveTween curve, Func<object> getFunc, Action<object> setFunc, object to, int curveCount)
		{
			object from = null;
			StartAction += o => { from = getFunc(); };
			// curveCount picks the value type: 0 Color, 1 float, 2 Vector2, 3 Vector3, 4 Vector4,
			// larger a float array of that length; a negative count adds no update at all.
			if (curveCount >= 0)
			{
				switch (curveCount)
				{
					case 0: UpdateAction += (o, t, s) => { setFunc(curve.CurveC((Color)from, (Color)to, t)); }; break;
					case 1: UpdateAction += (o, t, s) => { setFunc(curve.Curve((float)from, (float)to, t)); }; break;
					case 2: UpdateAction += (o, t, s) => { setFunc(curve.Curve2((Vector2)from, (Vector2)to, t)); }; break;
					case 3: UpdateAction += (o, t, s) => { setFunc(curve.Curve3((Vector3)from, (Vector3)to, t)); }; break;
					case 4: UpdateAction += (o, t, s) => { setFunc(curve.Curve4((Vector4)from, (Vector4)to, t)); }; break;
					default:
						UpdateAction += (o, t, s) =>
						{
							// Each element follows its own curve in curve.Curves, so Curves and
							// both arrays need at least curveCount entries. Example: curveCount 6,
							// from[i] 0, to[i] 10 and a curve value of 0.5 give 5. A new array is
							// made on every update.
							float[] _from = from as float[];
							float[] _to = to as float[];
							var c = new float[curveCount];
							for (int i = 0; i < curveCount; i++)
							{
								c[i] = _from[i] + (_to[i] - _from[i]) * curve.Curves[i].Evaluate(t);
							}
							setFunc(c);
						};
						break;
				}
			}
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter AddValueTo(Func<float> getfunc, Action<float> setFunc, float to)
		{
			float from = 0;
			// from is read at each start, while to is fixed now.
			StartAction += o => { from = getfunc(); };
			UpdateAction += (o, t, s) => { setFunc(Mathf.LerpUnclamped(from, to, t)); };
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter AddValueOffset(Func<float> getfunc, Action<float> setFunc, float offset)
		{
			float from = 0;
			float to = 0;
			// As in AddMoveOffset, the goal is from plus offset at each start, so each restart
			// adds the offset again.
			StartAction += o => { from = getfunc(); to = from + offset; };
			UpdateAction += (o, t, s) => { setFunc(Mathf.LerpUnclamped(from, to, t)); };
			return this;
		}
		[SLua.DoNotToLua]
		public TweenParameter AddValueFromTo(float from, Action<float> setFunc, float to)
		{
			// There is no StartAction: both ends are fixed now, so a restart replays the same
			// range.
			UpdateAction += (o, t, s) => { setFunc(Mathf.LerpUnclamped(from, to, t)); };
			return this;
		}

		[SLua.OptionalParameter]
		public TweenParameter MoveTo(Transform target, float time, Vector3 to, bool local = false, V3Flag flag = V3Flag.XYZ)
		{
			// The TweenParameter returned by Extensions.MoveTo for this link's host becomes Next;
			// linkNext ties it to the head, and the new link is returned so the chain continues
			// from it. The methods below follow the same pattern.
			Next = Extensions.MoveTo(_script, target, time, to, local, flag);
			linkNext();
			return this.Next;
		}

		[SLua.OptionalParameter]
		public TweenParameter AnchoredTo(RectTransform target, float time, Vector3 to, V3Flag flag = V3Flag.XYZ)
		{
			Next = Extensions.AnchoredTo(_script, target, time, to, flag);
			linkNext();
			return this.Next;
		}

		[SLua.OptionalParameter]
		public TweenParameter MoveOffset(Transform target, float time, Vector3 offset, bool local = false, V3Flag flag = V3Flag.XYZ)
		{
			Next = Extensions.MoveOffset(_script, target, time, offset, local, flag);
			linkNext();
			return this.Next;
		}

		[SLua.OptionalParameter]
		public TweenParameter RotateTo(Transform target, float time, Vector3 to, bool local = true, V3Flag flag = V3Flag.XYZ)
		{
			Next = Extensions.RotateTo(_script, target, time, to, local, flag);
			linkNext();
			return this.Next;
		}

		[SLua.OptionalParameter]
		public TweenParameter ScaleTo(Transform target, float time, Vector3 to, V3Flag flag = V3Flag.XYZ)
		{
			Next = Extensions.ScaleTo(_script, target, time, to, flag);
			linkNext();
			return this.Next;
		}

		[SLua.OptionalParameter]
		public TweenParameter TransformTo(Transform target, float time, Transform to, bool local = false)
		{
			Next = Extensions.TransformTo(_script, target, time, to, local);
			linkNext();
			return this.Next;
		}

		public TweenParameter ColorTo(Component target, float time, Color to)
		{
			Next = Extensions.ColorTo(_script, target, time, to);
			linkNext();
			return this.Next;
		}
		public TweenParameter BlendWeightTo(SkinnedMeshRenderer target, float time, int index, float to)
		{
			Next = Extensions.BlendWeightTo(_script, target, time, index, to);
			linkNext();
			return this.Next;
		}
		public TweenParameter AlphaTo(Component target, float time, float to)
		{
			Next = Extensions.AlphaTo(_script, target, time, to);
			linkNext();
			return this.Next;
		}

		[SLua.OptionalParameter]
		public TweenParameter TextureOffsetTo(Material mat, float time, Vector2 to, string name = "_MainTex")
		{
			Next = Extensions.TextureOffsetTo(_script, mat, time, to, name);
			linkNext();
			return this.Next;
		}

		[SLua.OptionalParameter]
		public TweenParameter TextureScaleTo(Material mat, float time, Vector2 to, string name = "_MainTex")
		{
			Next = Extensions.TextureScaleTo(_script, mat, time, to, name);
			linkNext();
			return this.Next;
		}

		[SLua.OptionalParameter]
		public TweenParameter MaterialColorTo(Material mat, float time, Color to, string name = "_Color")
		{
			Next = Extensions.MaterialColorTo(_script, mat, time, to, name);
			linkNext();
			return this.Next;
		}
		public TweenParameter MaterialValueTo(Material mat, float time, float to, string name)
		{
			Next = Extensions.MaterialValueTo(_script, mat, time, to, name);
			linkNext();
			return this.Next;
		}

		[SLua.OptionalParameter]
		public TweenParameter AnimationTo(Animation animation, float time, float to, string clipname = null)
		{
			Next = Extensions.AnimationTo(_script, animation, time, to, clipname);
			linkNext();
			return this.Next;
		}

		[SLua.DoNotToLua]
		public TweenParameter CurveTo(CurveTween curve, float time, Func<object> getFunc, Action<object> setFunc, object to, int curveCount)
		{
			Next = Extensions.CurveTo(_script, curve, time, getFunc, setFunc, to, curveCount);
			linkNext();
			return this.Next;
		}


		[SLua.DoNotToLua]
		public TweenParameter ValueTo(float time, Func<float> getfunc, Action<float> setFunc, float to)
		{
			Next = Extensions.ValueTo(_script, time, getfunc, setFunc, to);
			linkNext();
			return this.Next;
		}

		[SLua.DoNotToLua]
		public TweenParameter ValueFromTo(float time, float from, Action<float> setFunc, float to)
		{
			Next = Extensions.ValueFromTo(_script, time, from, setFunc, to);
			linkNext();
			return this.Next;
		}

		public TweenParameter PropertyTo(object target, float time, string propName, float to)
		{
			Next = Extensions.PropertyTo(_script, target, time, propName, to);
			linkNext();
			return this.Next;
		}
		public TweenParameter PropertyTo(object target, float time, string propName, Vector2 to)
		{
			Next = Extensions.PropertyTo(_script, target, time, propName, to);
			linkNext();
			return this.Next;
		}
		public TweenParameter PropertyTo(object target, float time, string propName, Vector3 to)
		{
			Next = Extensions.PropertyTo(_script, target, time, propName, to);
			linkNext();
			return this.Next;
		}
		public TweenParameter PropertyTo(object target, float time, string propName, Vector4 to)
		{
			Next = Extensions.PropertyTo(_script, target, time, propName, to);
			linkNext();
			return this.Next;
		}
		public TweenParameter PropertyTo(object target, float time, string propName, Color to)
		{
			Next = Extensions.PropertyTo(_script, target, time, propName, to);
			linkNext();
			return this.Next;
		}
		#endregion

		private IEnumerator tweenCo()
		{
			// With StartAfterDelay false, StartAction runs before the delay, so the Add* helpers
			// capture their start values then; with it true they capture after the delay and pick
			// up changes made during the wait.
			if (!StartAfterDelay)
			{
				// 自動演算
				if (StartAction != null)
					StartAction(this);
			}

			// WaitForSeconds counts scaled time, so Time.timeScale stretches the delay.
			if (Delay > 0f)
				yield return new WaitForSeconds(Delay);

			if (StartAfterDelay)
			{
				// 自動演算
				if (StartAction != null)
					StartAction(this);
			}

			// When GetEasingFunction returns null for TweenType, CustomTweenFunction is used
			// instead.
			var twFunc = TweenFunction.GetEasingFunction(TweenType);
			if (twFunc == null) twFunc = CustomTweenFunction;

			// Copied into locals because PingPong swaps them between passes; the Start and End
			// fields stay as they were for the next run.
			float start = Start;
			float end = End;

			// The cast from uint turns a LoopCount above int.MaxValue into a negative value, which
			// fails both loop tests below and so gives one pass.
			LoopRemain = (int)LoopCount;
			do
			{
				IEnumerator it;
				// With no update action an empty delegate is passed, so Run still times the pass.
				if (UpdateAction != null)
					it = Run(this, start, end, twFunc, UpdateAction);
				else
					it = Run(this, start, end, twFunc, delegate { });
				while (it.MoveNext()) yield return it.Current;

				// With Loop None, one pass runs whatever LoopCount is. Any other type runs again;
				// PingPong swaps the ends first, and other types replay the same direction.
				if (Loop != LoopType.None)
				{
					if (Loop == LoopType.PingPong)
					{
						float w = start;
						start = end;
						end = w;
					}
					// 0 loops forever; otherwise the count goes down until 1 is left. Example:
					// LoopCount 3 gives 3, 2, then 1 on the third pass, which breaks, so three
					// passes in all; LoopCount 1 gives one pass.
					if (LoopRemain > 1 || LoopRemain == 0)
					{
						if (LoopRemain > 0) LoopRemain--;
						continue;
					}
				}
				break;
			} while (true);

			// Reached only when the loop ends, so an endless loop or a stop never calls
			// FinalAction or starts Next.
			if (FinalAction != null)
				FinalAction(this);



			// Nextするときには参照しなくてはならない
			var script = _script;
			// With ClearCoroutine false, Coroutine keeps the finished iterator, so IsPlaying stays
			// true and SetMonoBehaviour stays locked.
			if (ClearCoroutine)
				Coroutine = null;
			if (Next != null)
			{
				// Recording the running link on the head lets StopTween on any link of the chain
				// find it.
				if (Next.beginTween != null)
				{
					Next.beginTween.currentTween = Next;
				}
				// Next runs on this link's host, captured above, in a coroutine of its own, and
				// this coroutine then ends.
				Next.startTween(script);
			}
		}
	}
}
