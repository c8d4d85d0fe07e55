/*
 * Value tweens hosted by a MonoBehaviour: CreateTween builds one (and starts it only when startNow
 * is set), StartTween builds one and starts it. update gets the eased value between start and end.
 */
using UnityEngine;

namespace BelteMex.Tween
{
    public static class TweenParameterExtension
    {
        /// <summary>
        /// customEase is used when ease is TweenFunctionType.custom.
        /// </summary>
        public static TweenParameter CreateTween(this MonoBehaviour mono, float time, OnUpdateDelegate update, TweenFunctionType ease = TweenFunctionType.linear, TweenDelegate customEase = null, float delay = 0f, LoopType loop = LoopType.None, float start = 0f, float end = 1f, bool startNow = false)
        {
            var param = TweenParameter.NewTween(mono, string.Empty, time, update, ease, delay, loop, 0, start, end);
            param.CustomTweenFunction = customEase;
            if (startNow)
            {
                param.StartTween();
            }
            return param;
        }

        public static TweenParameter StartTween(this MonoBehaviour mono, float time, OnUpdateDelegate update, TweenFunctionType ease = TweenFunctionType.linear, TweenDelegate customEase = null, float delay = 0f, LoopType loop = LoopType.None, float start = 0f, float end = 1f)
        {
            return CreateTween(mono, time, update, ease, customEase, delay, loop, start, end, true);
        }
    }
}
