/*
 * Plays a list of TweenItem steps one after another inside a single coroutine hosted by a
 * MonoBehaviour. tweenCo calls StartAction, then handles each item in turn: it copies the item's
 * duration into the inherited Time, waits its Delay, picks the easing and steps the inherited Run
 * enumerator to completion. FinalAction runs after the last item. Coroutine holds the running
 * enumerator, so IsPlaying is true from StartTween until the sequence clears it or StopTween is
 * called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BelteMex.Tween
{
    public class TweenProcess : TweenParameterBase
    {
        /// <summary>
        /// Defaults are linear easing over 0.8 seconds from 0 to 1, with no delay.
        /// </summary>
        public class TweenItem
        {
            public TweenFunctionType TweenType = TweenFunctionType.linear;
            public OnUpdateDelegate UpdateAction;
            public float Time = 0.8f;
            public float Start;
            public float End = 1f;
            public float Delay;
            public TweenDelegate CustomTweenFunction;
        }
        public List<TweenItem> Processes = new List<TweenItem>();
        public IEnumerator Coroutine
        {
            get;
            private set;
        }
        public bool ClearCoroutine = true;
        public bool IsPlaying
        {
            get { return Coroutine != null; }
        }

        private MonoBehaviour _script;

        /// <summary>
        /// Ignored while a sequence runs, so StopTween keeps stopping the coroutine on the
        /// behaviour that started it.
        /// </summary>
        public void SetMonoBehaviour(MonoBehaviour script)
        {
            if (Coroutine == null)
            {
                _script = script;
            }
        }
        public void StartTween()
        {
            StartTween(_script);
        }
        public void StartTween(MonoBehaviour script)
        {
            if (script == null)
            {
                return;
            }
            if (Coroutine != null)
            {
				// A restart stops the old coroutine on the previous host before starting anew on
				// script.
				_script.StopCoroutine(Coroutine);
            }
            Coroutine = tweenCo();
            script.StartCoroutine(Coroutine);
            this._script = script;
        }
        public void StopTween()
        {
            if (Coroutine != null)
            {
				_script.StopCoroutine(Coroutine);
                Coroutine = null;
            }
        }
        private IEnumerator tweenCo()
        {
            if (StartAction != null)
            {
                StartAction(this);
            }
            foreach (var item in Processes)
            {
                this.Time = item.Time;
                yield return new WaitForSeconds(item.Delay);
                var twFunc = TweenFunction.GetEasingFunction(item.TweenType);
                if (twFunc == null)
                {
                    // A null easing from GetEasingFunction falls back to the item's
                    // CustomTweenFunction.
                    twFunc = item.CustomTweenFunction;
                }
                if (item.UpdateAction != null)
                {
                    var it = Run(this, item.Start, item.End, twFunc, item.UpdateAction);
                    while (it.MoveNext())
                    {
                        yield return it.Current;
                    }
                }
                else
                {
                    yield return new WaitForSeconds(item.Time / TimeScale);
                }
				
            }
            if (FinalAction != null)
            {
                FinalAction(this);
            }
            if (ClearCoroutine)
            {
                Coroutine = null;
            }
        }
    }
}
