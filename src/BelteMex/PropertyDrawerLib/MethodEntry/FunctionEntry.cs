/*
 * Binds a named method on the resolved component or game object to a Func delegate with zero to
 * four arguments and a return value, and calls it when asked. init asks AppUtility.MakeDelegate
 * for the delegate. When it gets null, it falls back to a static function that returns
 * default(Ret), so Invoke always has something to call. The first Invoke or IsEntrySet runs init,
 * and the binding stays cached until reset. The closed subclasses at the end fix Ret to common
 * types.
 */
using System;
using UnityEngine;

namespace BelteMex.PropertyDrawerLib.MethodEntry
{
    /// <summary>
    /// Func delegate with unknow return type
    /// </summary>
    [Serializable]
    public class FunctionEntry<Ret> : MethodEntryBase
    {
        /// <summary>
        /// Guards lazy binding; once true, changes to TargetMethod or CurrentComponent take effect
        /// only after reset.
        /// </summary>
        private bool inited;
        private Func<Ret> func;

        public FunctionEntry()
        {
        }

        /// <summary>
        /// Fallback that returns default(Ret): false for BooleanFunction, 0 for IntegerFunction and
        /// FloatFunction, null for StringFunction and ObjectFunction.
        /// </summary>
        private static Ret defaultFunc()
        {
            return default(Ret);
        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Func<Ret>);
            }
        }

        public override void init()
        {
            // The lookup uses current, which is the component or its game object depending on
            // UseGameObject.
            func = AppUtility.MakeDelegate<Func<Ret>>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public Ret Invoke()
        {
            if (!inited)
            {
                init();
            }
            // An unbound entry returns default(Ret), which looks the same as a bound method that
            // returns that value; check IsEntrySet when the difference matters.
            return func();
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                {
                    init();
                }
                // This matches a new delegate over defaultFunc only when the fallback was put in
                // place, so a bound method reports true even if it returns default values.
                return (func != defaultFunc);
            }
        }

        /// <summary>
        /// Returns the cached delegate without running init; it is null until init, Invoke,
        /// IsEntrySet or reset has run.
        /// </summary>
        public Func<Ret> Entry
        {
            get
            {
                return func;
            }
        }

        public override void reset()
        {
            // Dropping the cached delegate and rebinding at once keeps Entry non-null after reset.
            inited = false;
            func = null;
            init();
        }

    }

    /// <summary>
    /// Func delegate with one argument and unknow return type
    /// </summary>
    [Serializable]
    public class FunctionEntry<T1, Ret> : MethodEntryBase
    {
        /// <summary>
        /// One-argument variant; the fallback ignores its argument and returns default(Ret).
        /// </summary>
        private bool inited;
        private Func<T1, Ret> func;

        public FunctionEntry()
        {
        }

        private static Ret defaultFunc(T1 t1)
        {
            return default(Ret);
        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Func<T1, Ret>);
            }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Func<T1, Ret>>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public Ret Invoke(T1 t1)
        {
            if (!inited)
            {
                init();
            }
            // The argument is passed straight through; the fallback discards it.
            return func(t1);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                {
                    init();
                }
                return (func != defaultFunc);
            }
        }

        public Func<T1, Ret> Entry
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

    /// <summary>
    /// Func delegate with 2 arguments and unknow return type
    /// </summary>
    [Serializable]
    public class FunctionEntry<T1, T2, Ret> : MethodEntryBase
    {
        /// <summary>
        /// Two-argument variant; Ret is the last type parameter, in the same order as Func&lt;T1,
        /// T2, Ret&gt;.
        /// </summary>
        private bool inited;
        private Func<T1, T2, Ret> func;

        public FunctionEntry()
        {
        }

        private static Ret defaultFunc(T1 t1, T2 t2)
        {
            return default(Ret);
        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Func<T1, T2, Ret>);
            }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Func<T1, T2, Ret>>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public Ret Invoke(T1 t1, T2 t2)
        {
            if (!inited)
            {
                init();
            }
            return func(t1, t2);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                {
                    init();
                }
                return (func != defaultFunc);
            }
        }

        public Func<T1, T2, Ret> Entry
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

    /// <summary>
    /// Func delegate with 3 arguments and unknow return type
    /// </summary>
    [Serializable]
    public class FunctionEntry<T1, T2, T3, Ret> : MethodEntryBase
    {
        /// <summary>
        /// Three-argument variant with the same lazy binding, fallback and reset rules.
        /// </summary>
        private bool inited;
        private Func<T1, T2, T3, Ret> func;

        public FunctionEntry()
        {
        }

        private static Ret defaultFunc(T1 t1, T2 t2, T3 t3)
        {
            return default(Ret);
        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Func<T1, T2, T3, Ret>);
            }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Func<T1, T2, T3, Ret>>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public Ret Invoke(T1 t1, T2 t2, T3 t3)
        {
            if (!inited)
            {
                init();
            }
            return func(t1, t2, t3);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                {
                    init();
                }
                return (func != defaultFunc);
            }
        }

        public Func<T1, T2, T3, Ret> Entry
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

    /// <summary>
    /// Func delegate with 4 arguments and unknow return type
    /// </summary>
    [Serializable]
    public class FunctionEntry<T1, T2, T3, T4, Ret> : MethodEntryBase
    {
        /// <summary>
        /// Four-argument variant; the delegate type requested is Func&lt;T1, T2, T3, T4, Ret&gt;.
        /// </summary>
        private bool inited;
        private Func<T1, T2, T3, T4, Ret> func;

        public FunctionEntry()
        {
        }

        private static Ret defaultFunc(T1 t1, T2 t2, T3 t3, T4 t4)
        {
            return default(Ret);
        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Func<T1, T2, T3, T4, Ret>);
            }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Func<T1, T2, T3, T4, Ret>>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public Ret Invoke(T1 t1, T2 t2, T3 t3, T4 t4)
        {
            if (!inited)
            {
                init();
            }
            return func(t1, t2, t3, t4);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                {
                    init();
                }
                // Each closed generic type has its own defaultFunc, so this never matches the
                // fallback of another instantiation.
                return (func != defaultFunc);
            }
        }

        public Func<T1, T2, T3, T4, Ret> Entry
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

    /// <summary>
    /// These closed zero-argument subclasses each fix Ret, so a field can declare a concrete
    /// serializable type and a property drawer can be registered for it.
    /// </summary>
    [Serializable]
    public class BooleanFunction : FunctionEntry<bool>
    {
        public BooleanFunction()
        {

        }
    }

    [Serializable]
    public class IntegerFunction : FunctionEntry<int>
    {
        public IntegerFunction()
        {

        }
    }

    [Serializable]
    public class StringFunction : FunctionEntry<string>
    {
        public StringFunction()
        {

        }
    }

    [Serializable]
    public class ObjectFunction : FunctionEntry<UnityEngine.Object>
    {
        public ObjectFunction()
        {

        }
    }

    [Serializable]
    public class FloatFunction : FunctionEntry<float>
    {
        public FloatFunction()
        {

        }
    }
}
