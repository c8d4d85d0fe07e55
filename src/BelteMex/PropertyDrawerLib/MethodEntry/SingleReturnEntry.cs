/*
 * Binds a named method whose return type is chosen by ReturnType, with ObjectType used for other
 * types, and calls it through DynamicInvoke. When WithInput is true, the method also takes Input
 * as its one string argument. DelegateType is rebuilt from these settings on every access. init
 * passes it to AppUtility.MakeDelegate and, unlike the typed entries, leaves func null when
 * binding fails. Invoke then returns a default value for the type instead of calling anything.
 */
using System;
using UnityEngine;

namespace BelteMex.PropertyDrawerLib.MethodEntry
{
    [Serializable]
    public class SingleReturnEntry : MethodEntryBase
    {
        public ArgType ReturnType;
        /// <summary>
        /// A type name, read only in the default branch of GetDelegateType through Type.GetType.
        /// </summary>
        public string ObjectType;
        public bool WithInput;
        /// <summary>
        /// Passed as the only argument when WithInput is true; otherwise ignored.
        /// </summary>
        public string Input;

        private bool inited;
        private Delegate func;

        public SingleReturnEntry()
        {
        }

        /// <summary>
        /// Example: ArgType.Integer with withInput true gives Func&lt;string, int&gt;; with
        /// withInput false it gives Func&lt;int&gt;.
        /// </summary>
        public static Type GetDelegateType(ArgType tp, string retTypeString, bool withInput)
        {
            if (withInput)
            {
                switch (tp)
                {
                    case ArgType.Boolean:
                        return typeof(Func<string, bool>);
                    case ArgType.Float:
                        return typeof(Func<string, float>);
                    case ArgType.Integer:
                        return typeof(Func<string, int>);
                    case ArgType.String:
                        return typeof(Func<string, string>);

                    case ArgType.Vector2:
                        return typeof(Func<string, Vector2>);
                    case ArgType.Vector3:
                        return typeof(Func<string, Vector3>);
                    case ArgType.Vector4:
                        return typeof(Func<string, Vector4>);
                    case ArgType.Color:
                        return typeof(Func<string, Color>);
                    default:
                        // Type.GetType needs an assembly-qualified name for types outside the
                        // calling assembly and the core library, and a null result makes
                        // MakeGenericType throw.
                        Type ret = Type.GetType(retTypeString);

                        return typeof(Func<,>).MakeGenericType(typeof(string), ret);
                }
            }
            else
            {
                switch (tp)
                {
                    case ArgType.Boolean:
                        return typeof(Func<bool>);
                    case ArgType.Float:
                        return typeof(Func<float>);
                    case ArgType.Integer:
                        return typeof(Func<int>);
                    case ArgType.String:
                        return typeof(Func<string>);

                    case ArgType.Vector2:
                        return typeof(Func<Vector2>);
                    case ArgType.Vector3:
                        return typeof(Func<Vector3>);
                    case ArgType.Vector4:
                        return typeof(Func<Vector4>);
                    case ArgType.Color:
                        return typeof(Func<Color>);
                    default:
                        Type ret = Type.GetType(retTypeString);

                        return typeof(Func<>).MakeGenericType(ret);
                }
            }
        }

        public override Type DelegateType
        {
            get
            {
                // Built fresh each time, so changing ReturnType, ObjectType or WithInput changes
                // the type requested, but a delegate that is already built stays until reset.
                return GetDelegateType(ReturnType, ObjectType, WithInput);
            }
        }

        public override void init()
        {
            // No fallback is put in place; func stays null if binding fails, which is what
            // IsEntrySet checks.
            func = AppUtility.MakeDelegate(DelegateType, current, TargetMethod);
            inited = true;
        }

        public object Invoke()
        {
            if (!inited)
            {
                init();
            }

            if (func != null)
            {
                // The result comes back boxed, and an exception thrown inside the method arrives
                // wrapped in a TargetInvocationException, as DynamicInvoke does.
                if (WithInput)
                    return func.DynamicInvoke(Input);
                else
                    return func.DynamicInvoke();
            }

            // Unbound defaults: Integer gives a boxed int 0, Float a boxed 0.0f, String an empty
            // string rather than null, and any other ArgType gives null.
            switch (ReturnType)
            {
                case ArgType.Boolean:
                    return false;
                case ArgType.Float:
                    return 0.0f;
                case ArgType.String:
                    return string.Empty;
                case ArgType.Integer:
                    return 0;
                case ArgType.Vector2:
                    return default(Vector2);
                case ArgType.Vector3:
                    return default(Vector3);
                case ArgType.Vector4:
                    return default(Vector4);
                case ArgType.Color:
                    return default(Color);
                default:
                    return null;
            }
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                {
                    init();
                }
                return (func != null);
            }
        }

        public Delegate Entry
        {
            get
            {
                return func;
            }
        }

        public override void reset()
        {
            inited = false;
            func = null;
            init();
        }
    }
}
