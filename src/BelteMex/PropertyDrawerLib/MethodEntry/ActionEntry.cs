/*
 * Binds a method, named by TargetMethod on the object that MethodEntryBase.current resolves, to a
 * typed Action delegate with zero to four arguments, and calls it when asked. Each variant binds
 * lazily: the first Invoke or IsEntrySet call runs init. init asks AppUtility.MakeDelegate for the
 * delegate and, if that gives null, puts in a static no-op, so Invoke never calls a null delegate.
 * IsEntrySet reports whether a real method was bound by comparing func against that no-op. reset
 * rebinds at once. The closed subclasses at the end give non-generic types.
 */
using System;
using UnityEngine;

namespace BelteMex.PropertyDrawerLib.MethodEntry
{
    /// <summary>
    /// Action delegate
    /// </summary>
    [Serializable]
    public class ActionEntry : MethodEntryBase
    {
        /// <summary>
        /// Set by init and never cleared except by reset, so later changes to TargetMethod or
        /// CurrentComponent are ignored until reset runs.
        /// </summary>
        private bool inited;
        /// <summary>
        /// Null until init runs; after that it holds either the bound method or defaultFunc, never
        /// null.
        /// </summary>
        private Action func;

        public ActionEntry()
        {

        }

        /// <summary>
        /// Fallback target used when MakeDelegate returns null; it does nothing, and IsEntrySet
        /// recognises it by delegate equality.
        /// </summary>
        private static void defaultFunc()
        {

        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Action);
            }
        }

        public override void init()
        {
            // current is CurrentComponent's game object when UseGameObject is true and the
            // component exists, otherwise the component itself.
            func = AppUtility.MakeDelegate<Action>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public void Invoke()
        {
            if (!inited)
            {
                init();
            }

            // With no method bound this calls defaultFunc and returns without effect; an exception
            // thrown by a bound method reaches the caller.
            func();
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                {
                    init();
                }
                // Delegate equality compares method and target, so a new delegate over the static
                // defaultFunc equals the stored fallback; e.g. MakeDelegate returned null, func
                // became defaultFunc, so this gives false.
                return (func != defaultFunc);
            }
        }

        /// <summary>
        /// Does not run init, so it returns null until init, Invoke, IsEntrySet or reset has run;
        /// after that it is never null.
        /// </summary>
        public Action Entry
        {
            get
            {
                return func;
            }
        }

        public override void reset()
        {
            // Clearing the flag and re-running init at once binds the entry to the current
            // TargetMethod and target instead of waiting for the next call.
            inited = false;
            func = null;
            init();
        }
    }

    /// <summary>
    /// Action delegate with one generic argument
    /// </summary>
    [Serializable]
    public class ActionEntry<T1> : MethodEntryBase
    {
        /// <summary>
        /// Same lazy binding as the parameterless entry; the fallback ignores its argument, and
        /// each closed T1 gets its own static defaultFunc.
        /// </summary>
        private bool inited;
        private Action<T1> func;

        public ActionEntry()
        {

        }

        private static void defaultFunc(T1 t1)
        {

        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Action<T1>);
            }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Action<T1>>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public void Invoke(T1 t1)
        {
            if (!inited)
            {
                init();
            }

            func(t1);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                {
                    init();
                }
                // False only when binding failed and this closed type's own fallback is in place.
                return (func != defaultFunc);
            }
        }

        public Action<T1> Entry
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
    /// Action delegate with 2 generic argument
    /// </summary>
    [Serializable]
    public class ActionEntry<T1, T2> : MethodEntryBase
    {
        /// <summary>
        /// Two-argument variant with the same init, Invoke, IsEntrySet and reset behaviour; both
        /// arguments pass to the bound method in order.
        /// </summary>
        private bool inited;
        private Action<T1, T2> func;

        public ActionEntry()
        {

        }

        private static void defaultFunc(T1 t1, T2 t2)
        {

        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Action<T1, T2>);
            }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Action<T1, T2>>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public void Invoke(T1 t1, T2 t2)
        {
            if (!inited)
            {
                init();
            }

            func(t1, t2);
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

        public Action<T1, T2> Entry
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
    /// Action delegate with 3 generic argument
    /// </summary>
    [Serializable]
    public class ActionEntry<T1, T2, T3> : MethodEntryBase
    {
        /// <summary>
        /// Three-argument variant; the delegate type asked of MakeDelegate is Action&lt;T1, T2,
        /// T3&gt;, which DelegateType also reports.
        /// </summary>
        private bool inited;
        private Action<T1, T2, T3> func;

        public ActionEntry()
        {

        }

        private static void defaultFunc(T1 t1, T2 t2, T3 t3)
        {

        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Action<T1, T2, T3>);
            }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Action<T1, T2, T3>>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public void Invoke(T1 t1, T2 t2, T3 t3)
        {
            if (!inited)
            {
                init();
            }

            func(t1, t2, t3);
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

        public Action<T1, T2, T3> Entry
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
    /// Action delegate with 4 generic argument
    /// </summary>
    [Serializable]
    public class ActionEntry<T1, T2, T3, T4> : MethodEntryBase
    {
        /// <summary>
        /// Four-argument variant, the largest arity here; it behaves like the smaller ones.
        /// </summary>
        private bool inited;
        private Action<T1, T2, T3, T4> func;

        public ActionEntry()
        {

        }

        private static void defaultFunc(T1 t1, T2 t2, T3 t3, T4 t4)
        {

        }

        public override Type DelegateType
        {
            get
            {
                return typeof(Action<T1, T2, T3, T4>);
            }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Action<T1, T2, T3, T4>>(current, TargetMethod);
            if (func == null)
            {
                func = defaultFunc;
            }

            inited = true;
        }

        public void Invoke(T1 t1, T2 t2, T3 t3, T4 t4)
        {
            if (!inited)
            {
                init();
            }

            func(t1, t2, t3, t4);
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

        public Action<T1, T2, T3, T4> Entry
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
    /// These closed single-argument subclasses give concrete, non-generic types that a field can
    /// declare and a CustomPropertyDrawer can target, as the usage note on MethodEntryBase
    /// describes.
    /// </summary>
    [Serializable]
    public class BooleanAction : ActionEntry<bool>
    {
        public BooleanAction()
        {

        }
    }

    [Serializable]
    public class IntegerAction : ActionEntry<int>
    {
        public IntegerAction()
        {

        }
    }

    [Serializable]
    public class StringAction : ActionEntry<string>
    {
        public StringAction()
        {

        }
    }

    [Serializable]
    public class ObjectAction : ActionEntry<UnityEngine.Object>
    {
        public ObjectAction()
        {

        }
    }

    [Serializable]
    public class FloatAction : ActionEntry<float>
    {
        public FloatAction()
        {

        }
    }
}
