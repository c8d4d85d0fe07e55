/*
 * What TweenParameter and TweenProcess share: the name, duration, user data, start and final
 * callbacks and timing settings of a tween, and Run, which drives one eased pass from start to end.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BelteMex.Tween
{
    public abstract class TweenParameterBase
    {
        public string Name;
        /// <summary>Duration of one pass in seconds.</summary>
        public float Time = 0.8f;
        public object Data;
        public Action<TweenParameterBase> StartAction;
        public Action<TweenParameterBase> FinalAction;
        public float TimeScale = 1f;
        /// <summary>Step on FixedUpdate instead of every frame.</summary>
        public bool FixedUpdate;
        /// <summary>Step only every WaitTime seconds.</summary>
        public bool WaitTimeUpdate;
        public float WaitTime = 0.2f;

        /// <summary>
        /// One pass over sender.Time seconds: update gets the eased value once with Start, then with
        /// Running each step, then once with End and the end value itself. It yields at least once
        /// before End, even for a zero duration, so callers can still set FinalAction after starting.
        /// A null ease is linear.
        /// </summary>
        protected static IEnumerator Run(TweenParameterBase sender, float start, float end, TweenDelegate ease, OnUpdateDelegate update)
        {
            if (ease == null)
            {
                ease = TweenFunction.linear;
            }
            float elapsed = 0f;
            update(sender, ease(start, end, 0f), RunState.Start);
            while (true)
            {
                if (sender.WaitTimeUpdate)
                {
                    yield return new WaitForSeconds(sender.WaitTime);
                    elapsed += sender.WaitTime * sender.TimeScale;
                }
                else if (sender.FixedUpdate)
                {
                    yield return new WaitForFixedUpdate();
                    elapsed += UnityEngine.Time.fixedDeltaTime * sender.TimeScale;
                }
                else
                {
                    yield return null;
                    elapsed += UnityEngine.Time.deltaTime * sender.TimeScale;
                }
                if (elapsed >= sender.Time)
                {
                    break;
                }
                update(sender, ease(start, end, elapsed / sender.Time), RunState.Running);
            }
            update(sender, end, RunState.End);
        }
    }
}
