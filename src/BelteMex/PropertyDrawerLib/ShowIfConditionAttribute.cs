/*
 * Unity property attribute that holds a condition method name, a Not flag and an AdvancedMethod
 * flag, which one of four constructors sets. It also holds optional layout and button settings
 * given as named arguments.
 */
using UnityEngine;

namespace BelteMex.PropertyDrawerLib
{
    public class ShowIfConditionAttribute : PropertyAttribute
    {
        public float HeightOffset;
        public float Width = 1.0f;
        public float Left;
        public string Name;
        public string ButtonMethod;
        public string ButtonName;
        public float ButtonLeft;
        public float ButtonWidth;
        public string ButtonParam;
        public bool IncludeChildren;
        /// <summary>
        /// Same default as ListOperationButtonAttribute.EmptyHeight.
        /// </summary>
        public float EmptyHeight = -2f;

        /// <summary>
        /// With private setters, Not, Method and AdvancedMethod can only be set by a constructor;
        /// each constructor leaves any flag it does not take at false.
        /// </summary>
        public bool Not
        {
            get;
            private set;
        }

        public string Method
        {
            get;
            private set;
        }

        public bool AdvancedMethod
        {
            get;
            private set;
        }

        public ShowIfConditionAttribute(string method)
        {
            Not = false;
            Method = method;
            AdvancedMethod = false;
        }

        public ShowIfConditionAttribute(bool not, string method)
        {
            Not = not;
            Method = method;
            AdvancedMethod = false;
        }

        public ShowIfConditionAttribute(string method, bool advancedMethod)
        {
            Not = false;
            Method = method;
            AdvancedMethod = advancedMethod;
        }

        public ShowIfConditionAttribute(bool not, string method, bool advancedMethod)
        {
            Not = not;
            Method = method;
            AdvancedMethod = advancedMethod;
        }
    }
}
