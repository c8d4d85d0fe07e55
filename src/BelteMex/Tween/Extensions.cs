/*
 * Builds ready-to-configure tweens as extension methods on MonoBehaviour, so scripts can animate
 * positions, rotations, scales, colours, materials, blend weights, animation time and arbitrary
 * properties from C# and, except for the delegate-based builders, from Lua. Every builder follows
 * the same path. It creates a TweenParameter with an empty name, the given duration and
 * StartAfterDelay set, binds it to the calling behaviour with SetMonoBehaviour, and registers
 * exactly one animated target through the matching Add method. It then returns the parameter so
 * the caller can chain further settings. Easing is easeInOutSine except in AnimationTo and
 * CurveTo, which use linear.
 */
using System;
using UnityEngine;
namespace BelteMex.Tween
{
    /// <summary>
    /// The SLua attribute makes the binding generator export this class so Lua scripts can call
    /// these builders; members tagged DoNotToLua are left out of that export.
    /// </summary>
    [SLua.CustomLuaClass]
    public static class Extensions
    {
        /// <summary>
        /// Produces a parameter with timing and easing but no animated target, for callers that add
        /// their own entries afterwards through the Add methods on the returned object.
        /// </summary>
        public static TweenParameter NewEmptyTween(this MonoBehaviour mono, float time)
        {
            // These literal defaults are repeated in every builder, so changing the default easing
            // or StartAfterDelay means editing each initializer, not just this one.
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            // The host behaviour is bound before any target is added, the same order every builder
            // below uses.
            param.SetMonoBehaviour(mono);
            return param;
        }

        /// <summary>
        /// OptionalParameter lets Lua callers omit trailing arguments, so MoveTo(target, 1, pos)
        /// falls back to local false and V3Flag.ALL.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter MoveTo(this MonoBehaviour mono, Transform target, float time, Vector3 to, bool local = false, V3Flag flag = V3Flag.ALL)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            // The Vector3 here is a destination; MoveOffset passes its Vector3 to AddMoveOffset as
            // a displacement instead.
            param.AddMoveTo(target, to, local, flag);
            return param;

        }
        /// <summary>
        /// Works on a RectTransform and has no local switch, going through AddAnchoredTo rather
        /// than AddMoveTo.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter AnchoredTo(this MonoBehaviour mono, RectTransform target, float time, Vector3 to, V3Flag flag = V3Flag.ALL)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddAnchoredTo(target, to, flag);
            return param;

        }
        /// <summary>
        /// Same defaults as MoveTo, but the Vector3 is handed to AddMoveOffset as an offset rather
        /// than a destination.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter MoveOffset(this MonoBehaviour mono, Transform target, float time, Vector3 offset, bool local = false, V3Flag flag = V3Flag.ALL)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddMoveOffset(target, offset, local, flag);
            return param;
        }
        /// <summary>
        /// Unlike MoveTo and MoveOffset, local defaults to true here, so a Lua call that omits it
        /// passes true to AddRotateTo.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter RotateTo(this MonoBehaviour mono, Transform target, float time, Vector3 to, bool local = true, V3Flag flag = V3Flag.ALL)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddRotateTo(target, to, local, flag);
            return param;
        }

        /// <summary>
        /// Has no local switch, unlike the move and rotate builders; flag still defaults to
        /// V3Flag.ALL.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter ScaleTo(this MonoBehaviour mono, Transform target, float time, Vector3 to, V3Flag flag = V3Flag.ALL)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddScaleTo(target, to, flag);
            return param;
        }
        /// <summary>
        /// The destination is another Transform rather than a vector, and there is no V3Flag
        /// parameter; local defaults to false.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter TransformTo(this MonoBehaviour mono, Transform target, float time, Transform to, bool local = false)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddTransformTo(target, to, local);
            return param;
        }
        /// <summary>
        /// Accepts any Component as target; which component types can be recoloured is decided in
        /// AddColorTo, not in this builder.
        /// </summary>
        public static TweenParameter ColorTo(this MonoBehaviour mono, Component target, float time, Color to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddColorTo(target, to);
            return param;
        }
        /// <summary>
        /// index is passed through unchanged to AddBlendWeightTo together with the target weight;
        /// no range check happens here.
        /// </summary>
        public static TweenParameter BlendWeightTo(this MonoBehaviour mono, SkinnedMeshRenderer target, float time, int index, float to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddBlendWeightTo(target, index, to);
            return param;
        }
        /// <summary>
        /// Uses linear easing, unlike most builders; clipname defaults to null and is forwarded as
        /// is.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter AnimationTo(this MonoBehaviour mono, Animation animation, float time, float to, string clipname = null)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.linear,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddAnimationTo(animation, to, clipname);
            return param;
        }
        /// <summary>
        /// Takes a single float for alpha rather than a Color; the target Component goes to
        /// AddAlphaTo unchanged.
        /// </summary>
        public static TweenParameter AlphaTo(this MonoBehaviour mono, Component target, float time, float to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddAlphaTo(target, to);
            return param;
        }
        /// <summary>
        /// name is the material texture property, defaulting to _MainTex, Unity's conventional
        /// main-texture name; Lua callers may omit it.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter TextureOffsetTo(this MonoBehaviour mono, Material mat, float time, Vector2 to, string name = "_MainTex")
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddTextureOffsetTo(mat, to, name);
            return param;
        }
        /// <summary>
        /// Same property-name default as TextureOffsetTo, but the Vector2 goes to
        /// AddTextureScaleTo.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter TextureScaleTo(this MonoBehaviour mono, Material mat, float time, Vector2 to, string name = "_MainTex")
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddTextureScaleTo(mat, to, name);
            return param;
        }
        /// <summary>
        /// Defaults to the _Color shader property; pass another name to tween a different colour
        /// property on the same material.
        /// </summary>
        [SLua.OptionalParameter()]
        public static TweenParameter MaterialColorTo(this MonoBehaviour mono, Material mat, float time, Color to, string name = "_Color")
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddMaterialColorTo(mat, to, name);
            return param;
        }
        /// <summary>
        /// The float property name has no default and must always be supplied by the caller.
        /// </summary>
        public static TweenParameter MaterialValueTo(this MonoBehaviour mono, Material mat, float time, float to, string name)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddMaterialValueTo(mat, to, name);
            return param;
        }
        /// <summary>
        /// The five PropertyTo overloads differ only in the type of to, and C# overload resolution
        /// picks one from the argument type. For example, a Vector3 argument selects the Vector3
        /// overload, which forwards to the matching AddPropertyTo with the property named by
        /// propName.
        /// </summary>
        public static TweenParameter PropertyTo(this MonoBehaviour mono, object target, float time, string propName, float to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddPropertyTo(target, propName, to);
            return param;
        }
        public static TweenParameter PropertyTo(this MonoBehaviour mono, object target, float time, string propName, Vector2 to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddPropertyTo(target, propName, to);
            return param;
        }
        public static TweenParameter PropertyTo(this MonoBehaviour mono, object target, float time, string propName, Vector3 to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddPropertyTo(target, propName, to);
            return param;
        }
        public static TweenParameter PropertyTo(this MonoBehaviour mono, object target, float time, string propName, Vector4 to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddPropertyTo(target, propName, to);
            return param;
        }
        public static TweenParameter PropertyTo(this MonoBehaviour mono, object target, float time, string propName, Color to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddPropertyTo(target, propName, to);
            return param;
        }

        /// <summary>
        /// Kept out of Lua because it takes delegates. Like AnimationTo, it uses linear easing, and
        /// getFunc, setFunc, the boxed target value and curveCount all go straight to AddCurveTo.
        /// </summary>
        [SLua.DoNotToLua]
        public static TweenParameter CurveTo(this MonoBehaviour mono, CurveTween curve, float time, Func<object> getFunc, Action<object> setFunc, object to, int curveCount)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.linear,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddCurveTo(curve, getFunc, setFunc, to, curveCount);
            return param;
        }

        /// <summary>
        /// C#-only value tween driven through a getter and setter pair rather than a named
        /// property.
        /// </summary>
        [SLua.DoNotToLua]
        public static TweenParameter ValueTo(this MonoBehaviour mono, float time, Func<float> getfunc, Action<float> setFunc, float to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddValueTo(getfunc, setFunc, to);
            return param;
        }

        /// <summary>
        /// Same as ValueTo, but the float handed to AddValueOffset is an offset, not a destination.
        /// </summary>
        [SLua.DoNotToLua]
        public static TweenParameter ValueOffset(this MonoBehaviour mono, float time, Func<float> getfunc, Action<float> setFunc, float offset)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddValueOffset(getfunc, setFunc, offset);
            return param;
        }
        /// <summary>
        /// Needs no getter because the start value is given explicitly as from; only a setter is
        /// passed to AddValueFromTo.
        /// </summary>
        [SLua.DoNotToLua]
        public static TweenParameter ValueFromTo(this MonoBehaviour mono, float time, float from, Action<float> setFunc, float to)
        {
            var param = new TweenParameter
            {
                Name = string.Empty,
                Time = time,
                TweenType = TweenFunctionType.easeInOutSine,
                StartAfterDelay = true
            };
            param.SetMonoBehaviour(mono);
            param.AddValueFromTo(from, setFunc, to);
            return param;
        }
    }
}
