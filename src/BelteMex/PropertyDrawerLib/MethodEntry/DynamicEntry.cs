/*
 * Finds a public instance method on the resolved target by reflection and calls it with a loose
 * object array, instead of binding a typed delegate. init scans the target's public instance
 * methods once. It matches by name, or by the method's full ToString signature when MethodFeature
 * is set. Invoke and IsEntrySet run init lazily and reuse the found MethodInfo until reset.
 */
using System;
using UnityEngine;
using SLua;
using System.Reflection;

namespace BelteMex.PropertyDrawerLib.MethodEntry
{
    [Serializable]
    [CustomLuaClass(Inclusive = true)]
    public class DynamicEntry : MethodEntryBase
    {
        /// <summary>
        /// When non-empty, this is compared with MethodInfo.ToString(); e.g. public void Foo(int x)
        /// renders as "Void Foo(Int32)", which tells overloads apart where the bare name cannot.
        /// </summary>
        public string MethodFeature;

        private bool inited;
        private MethodInfo method;

        public DynamicEntry()
        {
        }

        /// <summary>
        /// Null because no fixed delegate type applies; the call goes through MethodInfo.Invoke.
        /// </summary>
        public override Type DelegateType
        {
            get
            {
                return null;
            }
        }

        public override void init()
        {
            // A null target gives an empty array, so the loop is skipped and method stays null.
            MethodInfo[] methods = current != null ? current.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance) : new MethodInfo[0];

            method = null;
            for (int i = 0; i < methods.Length; i++)
            {
                if (String.IsNullOrEmpty(MethodFeature))
                {
                    //if no any MethodFeature is provided, 
                    //method is determined by method name

                    if (methods[i].Name == TargetMethod)
                    {
                        // By name alone the first overload in the array that GetMethods returns
                        // wins, and that order is not guaranteed.
                        method = methods[i];
                        break;
                    }
                }
                else
                {
                    /*
                     * if MethodFeature is provided
                     * method is determind by return type and param types
                     * THIS verion of MethodInfo.ToString implementation:
                     * 
                     * public override string ToString()
                     * {
                     *     StringBuilder sb = new StringBuilder(128);
                     *     sb.Append(ReturnType.FormatTypeName());
                     *     sb.Append(" ");
                     *     sb.Append(this.FormatNameAndSig());
                     *     return sb.ToString();
                     * }
                     */
                    if (methods[i].ToString() == MethodFeature)
                    {
                        method = methods[i];
                        break;
                    }
                }
            }

            inited = true;
        }

        [DoToLua]
        public object Invoke(params object[] param)
        {
            if (!inited)
            {
                init();
            }

            if (method != null)
            {
                // The param array must match the method's parameter count and types, or
                // MethodInfo.Invoke throws; a void method gives null here.
                return method.Invoke(current, param);
            }

            // A method that was not found also gives null, the same as a void method, so
            // IsEntrySet is the way to tell them apart.
            return null;
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                {
                    init();
                }
                return (method != null);
            }
        }

        public MethodInfo Entry
        {
            get
            {
                return method;
            }
        }

        [DoToLua]
        public override void reset()
        {
            inited = false;
            method = null;
            init();
        }
    }
}
