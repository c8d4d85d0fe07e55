/*
 * The easing equations. Each maps normalised time value (0..1) to a value going from start (at 0)
 * to end (at 1); back, elastic and spring pass beyond end on the way.
 */
using System;
using UnityEngine;

namespace BelteMex.Tween
{
    public static class TweenFunction
    {
        /// <summary>
        /// The equation named like type, or null for a type without one (custom).
        /// </summary>
        public static TweenDelegate GetEasingFunction(TweenFunctionType type)
        {
            // The enum member's name must equal a public static method's name here, case included;
            // custom, and any undefined enum value (whose ToString is a number), find none and
            // give null.
            var mi = typeof(TweenFunction).GetMethod(type.ToString());
            // The reflection lookup and the delegate creation both run on every call.
            return mi == null ? null : (TweenDelegate)Delegate.CreateDelegate(typeof(TweenDelegate), mi);
        }

        /// <summary>
        /// Every equation here is public static with the shape (start, end, value) → float, which
        /// is what GetEasingFunction binds to by name; only spring clamps value, so elsewhere a
        /// value outside 0..1 extrapolates or, in the circ equations, can give NaN.
        /// </summary>
        public static float linear(float start, float end, float value)
        {
            // Unclamped: start 0, end 10 and value 1.5 give 15.
            return Mathf.LerpUnclamped(start, end, value);
        }

        public static float spring(float start, float end, float value)
        {
            // The only equation here that clamps its input, so any value outside 0..1 lands on
            // start or end.
            value = Mathf.Clamp01(value);
            // The sine term fades by (1 − value)^2.2 and the last factor falls from 2.2 to 1, so
            // value 0 gives 0 and value 1 gives exactly 1; in between it overshoots, e.g. value
            // 0.5 gives about 1.051.
            value = (Mathf.Sin(value * Mathf.PI * (0.2f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
            return start + (end - start) * value;
        }

        public static float easeInQuad(float start, float end, float value)
        {
            return (end - start) * value * value + start;
        }

        public static float easeOutQuad(float start, float end, float value)
        {
            // Equals d·value·(2 − value): value 0.5 gives 0.75 of the distance.
            return -(end - start) * value * (value - 2f) + start;
        }

        public static float easeInOutQuad(float start, float end, float value)
        {
            float d = end - start;
            // Doubling splits the run at value 0.5: the first half eases in over half the
            // distance, the second eases out over the rest, and both meet at start + d/2.
            value *= 2f;
            if (value < 1f) return d * 0.5f * value * value + start;
            value--;
            return -d * 0.5f * (value * (value - 2f) - 1f) + start;
        }

        public static float easeInCubic(float start, float end, float value)
        {
            return (end - start) * value * value * value + start;
        }

        public static float easeOutCubic(float start, float end, float value)
        {
            // Shifting to value − 1 makes the cubic end at 0; value 0.5 gives (−0.5)³ + 1 = 0.875.
            value--;
            return (end - start) * (value * value * value + 1f) + start;
        }

        public static float easeInOutCubic(float start, float end, float value)
        {
            float d = end - start;
            value *= 2f;
            if (value < 1f) return d * 0.5f * value * value * value + start;
            // Maps the second half onto −1..0, where (value³ + 2)/2 rises from 0.5 to 1; value
            // 0.75 gives 0.9375.
            value -= 2f;
            return d * 0.5f * (value * value * value + 2f) + start;
        }

        public static float easeInQuart(float start, float end, float value)
        {
            return (end - start) * value * value * value * value + start;
        }

        public static float easeOutQuart(float start, float end, float value)
        {
            value--;
            // Value 0.5 gives 1 − 0.0625 = 0.9375 of the distance.
            return -(end - start) * (value * value * value * value - 1f) + start;
        }

        public static float easeInOutQuart(float start, float end, float value)
        {
            float d = end - start;
            value *= 2f;
            if (value < 1f) return d * 0.5f * value * value * value * value + start;
            value -= 2f;
            return -d * 0.5f * (value * value * value * value - 2f) + start;
        }

        public static float easeInQuint(float start, float end, float value)
        {
            return (end - start) * value * value * value * value * value + start;
        }

        public static float easeOutQuint(float start, float end, float value)
        {
            value--;
            return (end - start) * (value * value * value * value * value + 1f) + start;
        }

        public static float easeInOutQuint(float start, float end, float value)
        {
            float d = end - start;
            value *= 2f;
            if (value < 1f) return d * 0.5f * value * value * value * value * value + start;
            value -= 2f;
            return d * 0.5f * (value * value * value * value * value + 2f) + start;
        }

        public static float easeInSine(float start, float end, float value)
        {
            float d = end - start;
            // Equals d·(1 − cos(value·π/2)); value 0.5 gives about 0.293.
            return -d * Mathf.Cos(value * (Mathf.PI * 0.5f)) + d + start;
        }

        public static float easeOutSine(float start, float end, float value)
        {
            return (end - start) * Mathf.Sin(value * (Mathf.PI * 0.5f)) + start;
        }

        public static float easeInOutSine(float start, float end, float value)
        {
            // One cosine covers both halves, so no split is needed; value 0.5 gives exactly half.
            return -(end - start) * 0.5f * (Mathf.Cos(Mathf.PI * value) - 1f) + start;
        }

        public static float easeInExpo(float start, float end, float value)
        {
            // At value 0 this leaves 2^-10 ≈ 0.001 of the distance rather than exactly start; at 1
            // it gives end.
            return (end - start) * Mathf.Pow(2f, 10f * (value - 1f)) + start;
        }

        public static float easeOutExpo(float start, float end, float value)
        {
            // Mirror of easeInExpo: exact at value 0, while at 1 it stops 2^-10 of the distance
            // short of end.
            return (end - start) * (-Mathf.Pow(2f, -10f * value) + 1f) + start;
        }

        public static float easeInOutExpo(float start, float end, float value)
        {
            float d = end - start;
            value *= 2f;
            // Both ends keep a half-size residue: d/2048 past start at value 0 and d/2048 short of
            // end at value 1.
            if (value < 1f) return d * 0.5f * Mathf.Pow(2f, 10f * (value - 1f)) + start;
            value--;
            return d * 0.5f * (-Mathf.Pow(2f, -10f * value) + 2f) + start;
        }

        public static float easeInCirc(float start, float end, float value)
        {
            // Equals d·(1 − √(1 − value²)); value 0.5 gives about 0.134, and |value| > 1 makes the
            // root NaN.
            return -(end - start) * (Mathf.Sqrt(1f - value * value) - 1f) + start;
        }

        public static float easeOutCirc(float start, float end, float value)
        {
            value--;
            return (end - start) * Mathf.Sqrt(1f - value * value) + start;
        }

        public static float easeInOutCirc(float start, float end, float value)
        {
            float d = end - start;
            value *= 2f;
            if (value < 1f) return -d * 0.5f * (Mathf.Sqrt(1f - value * value) - 1f) + start;
            value -= 2f;
            // Value 0.75 becomes −0.5 here, giving (0.866 + 1)/2 ≈ 0.933 of the distance.
            return d * 0.5f * (Mathf.Sqrt(1f - value * value) + 1f) + start;
        }

        public static float easeInBounce(float start, float end, float value)
        {
            float d = end - start;
            // Runs easeOutBounce backwards in time and flips it: value 0 gives d − d = 0, value 1
            // gives d − 0 = d.
            return d - easeOutBounce(0f, d, 1f - value) + start;
        }

        public static float easeOutBounce(float start, float end, float value)
        {
            float d = end - start;
            // Four parabolic arcs split at 1/2.75, 2/2.75 and 2.5/2.75; 7.5625 is 2.75², so the
            // first arc reaches exactly d at value 1/2.75.
            if (value < 1f / 2.75f)
            {
                return d * (7.5625f * value * value) + start;
            }
            else if (value < 2f / 2.75f)
            {
                // Each later arc is centred in its interval and bottoms out at 0.75, 0.9375 and
                // then 0.984375 of d, and is back at 1 at both edges, e.g. at value 1/2.75 this
                // gives 7.5625·(0.5/2.75)² + 0.75 = 1.
                value -= 1.5f / 2.75f;
                return d * (7.5625f * value * value + 0.75f) + start;
            }
            else if (value < 2.5f / 2.75f)
            {
                value -= 2.25f / 2.75f;
                return d * (7.5625f * value * value + 0.9375f) + start;
            }
            value -= 2.625f / 2.75f;
            return d * (7.5625f * value * value + 0.984375f) + start;
        }

        public static float easeInOutBounce(float start, float end, float value)
        {
            float d = end - start;
            // The first half is easeInBounce squeezed into half the time and half the height; the
            // second adds d/2 to a half-height easeOutBounce, so value 0.5 gives start + d/2.
            if (value < 0.5f) return easeInBounce(0f, d, value * 2f) * 0.5f + start;
            return easeOutBounce(0f, d, value * 2f - 1f) * 0.5f + d * 0.5f + start;
        }

        public static float easeInBack(float start, float end, float value)
        {
            // s = 1.70158 sets the dip before start: its minimum, near value 0.42, is about
            // −0.10·d.
            const float s = 1.70158f;
            return (end - start) * value * value * ((s + 1f) * value - s) + start;
        }

        public static float easeOutBack(float start, float end, float value)
        {
            const float s = 1.70158f;
            // Mirror of easeInBack: it passes end by about 0.10·d near value 0.58.
            value--;
            return (end - start) * (value * value * ((s + 1f) * value + s) + 1f) + start;
        }

        public static float easeInOutBack(float start, float end, float value)
        {
            // The 1.525 factor enlarges s to about 2.595 so that, with each half scaled by 0.5,
            // the dip and the overshoot stay near 0.10 of the whole distance.
            const float s = 1.70158f * 1.525f;
            float d = end - start;
            value *= 2f;
            if (value < 1f) return d * 0.5f * (value * value * ((s + 1f) * value - s)) + start;
            value -= 2f;
            return d * 0.5f * (value * value * ((s + 1f) * value + s) + 2f) + start;
        }

        public static float easeInElastic(float start, float end, float value)
        {
            const float p = 0.3f;
            float d = end - start;
            // The exact checks pin the ends; at value 0 the formula alone would leave a residue of
            // up to 2^-10·d.
            if (value == 0f) return start;
            if (value == 1f) return end;
            value--;
            // p = 0.3 is the period in units of value; shifting by p/4 makes the sine −1 at value
            // 1, so the result there is end, while the 2^(10·value) factor lets the swing grow
            // toward the end.
            return -(d * Mathf.Pow(2f, 10f * value) * Mathf.Sin((value - p / 4f) * (2f * Mathf.PI) / p)) + start;
        }

        public static float easeOutElastic(float start, float end, float value)
        {
            const float p = 0.3f;
            float d = end - start;
            if (value == 0f) return start;
            if (value == 1f) return end;
            // At value 0 the phase shift gives a sine of −1, so d·(−1) + d is start; the swing
            // around end decays as 2^(−10·value).
            return d * Mathf.Pow(2f, -10f * value) * Mathf.Sin((value - p / 4f) * (2f * Mathf.PI) / p) + d + start;
        }

        public static float easeInOutElastic(float start, float end, float value)
        {
            const float p = 0.45f;
            float d = end - start;
            if (value == 0f) return start;
            if (value == 1f) return end;
            // Maps value onto −1..1, split at value 0.5; both branches reach start + d/2 there,
            // since the sine is −1 at 0 and each branch is scaled by 0.5.
            value = value * 2f - 1f;
            if (value < 0f) return -0.5f * (d * Mathf.Pow(2f, 10f * value) * Mathf.Sin((value - p / 4f) * (2f * Mathf.PI) / p)) + start;
            return d * Mathf.Pow(2f, -10f * value) * Mathf.Sin((value - p / 4f) * (2f * Mathf.PI) / p) * 0.5f + d + start;
        }
    }
}
