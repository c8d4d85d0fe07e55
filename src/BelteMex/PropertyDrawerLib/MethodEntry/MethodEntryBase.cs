using System;
using UnityEngine;

/*
 * HOW to use it :
 * 1. on a class,
 * [System.Serializable]
 * public class anyImplementMethodEntry : MethodEntryBase
 * {
 *		// append your code here
 * }
 * 
 * 2. on a other class, use
 * [CustomPropertyDrawer(typeof(anyImplementMethodEntry))
 * public class yourPropertyDrawer : MethodEntryPropertyDrawer<anyImplementMethodEntry>
 * {
 *		 
 * }
 */

namespace BelteMex.PropertyDrawerLib.MethodEntry
{
    [Serializable]
    public abstract class MethodEntryBase
    {
        public bool UseGameObject;
        public UnityEngine.Component CurrentComponent;
        public string TargetMethod;

        protected UnityEngine.Object current
        {
            get
            {
                return UseGameObject && CurrentComponent != null ? CurrentComponent.gameObject : (UnityEngine.Object)CurrentComponent;
            }
        }

        public abstract Type DelegateType
        {
            get;
        }

        public abstract bool IsEntrySet
        {
            get;
        }

        public abstract void init();
        public abstract void reset();
    }
}
