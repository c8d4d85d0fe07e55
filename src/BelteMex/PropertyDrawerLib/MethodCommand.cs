/*
 * Stores a serializable call to a public instance method on a component or on its GameObject,
 * together with its arguments, and performs that call by reflection. MethodCommandArgument keeps
 * one argument in a tagged set of fields, with the tag in ArgType, and can instead take its value
 * from another entry's return value. MethodCommand resolves the method lazily on the first Invoke
 * by matching the name and the signature text, then caches the MethodInfo. After any edit, call
 * reset so that the cache is rebuilt.
 */
using System;
using System.Reflection;
using UnityEngine;
namespace BelteMex.PropertyDrawerLib
{
    [Serializable]
    public class MethodCommandArgument
    {
        /// <summary>
        /// Selects which of the value fields below is meaningful; the others are ignored.
        /// </summary>
        public ArgType Type;

        /// <summary>
        /// Also holds booleans, as 0 or 1.
        /// </summary>
        public int IntValue;

        /// <summary>
        /// For an Object argument, ReductionDataType stores the assembly-qualified type name here
        /// instead of text.
        /// </summary>
        public string StrValue;

        /// <summary>
        /// Vector and colour components fill these four fields in order, with x or r first and w or
        /// a last.
        /// </summary>
        public float FloatValue;
        public float FloatValue2;
        public float FloatValue3;
        public float FloatValue4;

        public UnityEngine.Object ObjValue;

        /// <summary>
        /// When true, Invoke uses FunctionReturn's result instead of the stored value.
        /// </summary>
        public bool FromFunctionReturn;
        public MethodEntry.SingleReturnEntry FunctionReturn;

        /// <summary>
        /// Maps a parameter type to its ArgType tag. strVal is written only for types outside the
        /// fixed list; these all become Object, carrying the type's assembly-qualified name so that
        /// GetDataType can restore the type.
        /// </summary>
        public static ArgType ReductionDataType(Type type, ref string strVal)
        {
            if (type == typeof(string))
            {
                return ArgType.String;
            }
            else if (type == typeof(int))
            {
                return ArgType.Integer;
            }
            else if (type == typeof(bool))
            {
                return ArgType.Boolean;
            }
            else if (type == typeof(float))
            {
                return ArgType.Float;
            }
            else if (type == typeof(Vector2))
            {
                return ArgType.Vector2;
            }
            else if (type == typeof(Vector3))
            {
                return ArgType.Vector3;
            }
            else if (type == typeof(Color))
            {
                return ArgType.Color;
            }
            else if (type == typeof(Vector4))
            {
                return ArgType.Vector4;
            }
            else
            {
                strVal = type.AssemblyQualifiedName;
                return ArgType.Object;
            }
        }

        /// <summary>
        /// Inverse of ReductionDataType. Object uses Type.GetType on the stored name, which returns
        /// null when the type cannot be found, and an unrecognised tag also yields null.
        /// </summary>
        public static Type GetDataType(ArgType type, string strVal)
        {
            switch (type)
            {
                case ArgType.String:
                    return typeof(string);
                case ArgType.Integer:
                    return typeof(int);
                case ArgType.Boolean:
                    return typeof(bool);
                case ArgType.Float:
                    return typeof(float);
                case ArgType.Vector2:
                    return typeof(Vector2);
                case ArgType.Vector3:
                    return typeof(Vector3);
                case ArgType.Color:
                    return typeof(Color);
                case ArgType.Vector4:
                    return typeof(Vector4);
                case ArgType.Object:
                    return System.Type.GetType(strVal);
            }
            return null;
        }

        public System.Type DataType
        {
            get
            {
                return GetDataType(Type, StrValue);
            }
        }

        /// <summary>
        /// Builds the value from the fields for the current tag. For example, Color packs
        /// FloatValue to FloatValue4 as r, g, b, a, and Boolean is true for any nonzero IntValue.
        /// </summary>
        public object Value
        {
            get
            {
                switch (Type)
                {
                    case ArgType.Integer:
                        return IntValue;
                    case ArgType.String:
                        return StrValue;
                    case ArgType.Boolean:
                        return (IntValue == 0) ? false : true;
                    case ArgType.Float:
                        return FloatValue;
                    case ArgType.Vector2:
                        return new Vector2(FloatValue, FloatValue2);
                    case ArgType.Vector3:
                        return new Vector3(FloatValue, FloatValue2, FloatValue3);
                    case ArgType.Color:
                        return new Color(FloatValue, FloatValue2, FloatValue3, FloatValue4);
                    case ArgType.Vector4:
                        return new Vector4(FloatValue, FloatValue2, FloatValue3, FloatValue4);
                    case ArgType.Object:
                        return ObjValue;
                }
                return null;
            }
            // Set Type first. The setter unboxes value to the type of the current tag, so a
            // mismatched value throws InvalidCastException, while Object uses as and stores null
            // for anything that is not a UnityEngine.Object.
            set
            {
                switch (Type)
                {
                    case ArgType.Integer:
                        IntValue = (int)value;
                        break;
                    case ArgType.String:
                        StrValue = (string)value;
                        break;
                    case ArgType.Boolean:
                        IntValue = ((bool)value == true) ? 1 : 0;
                        break;
                    case ArgType.Float:
                        FloatValue = (float)value;
                        break;
                    case ArgType.Vector2:
                        {
                            Vector2 val = (Vector2)value;
                            FloatValue = val.x;
                            FloatValue2 = val.y;
                        }
                        break;
                    case ArgType.Vector3:
                        {
                            Vector3 val = (Vector3)value;
                            FloatValue = val.x;
                            FloatValue2 = val.y;
                            FloatValue3 = val.z;
                        }
                        break;
                    case ArgType.Color:
                        {
                            Color val = (Color)value;
                            FloatValue = val.r;
                            FloatValue2 = val.g;
                            FloatValue3 = val.b;
                            FloatValue4 = val.a;
                        }
                        break;
                    case ArgType.Vector4:
                        {
                            Vector4 val = (Vector4)value;
                            FloatValue = val.x;
                            FloatValue2 = val.y;
                            FloatValue3 = val.z;
                            FloatValue4 = val.w;
                        }
                        break;
                    case ArgType.Object:
                        ObjValue = value as UnityEngine.Object;
                        break;
                }
            }
        }
    }

    [Serializable]
    public class MethodCommand
    {
        /// <summary>
        /// When true, the call targets CurrentComponent.gameObject instead of the component itself.
        /// </summary>
        public bool UseGameObject;
        public Component CurrentComponent;

        public string TargetMethod;
        /// <summary>
        /// Must be true before a method that has generic type arguments is resolved or invoked;
        /// until then, init and Invoke do nothing for it.
        /// </summary>
        public bool IsGenericTypeMaked;
        public string[] GenericTypes;
        /// <summary>
        /// Signature text compared with MethodInfo.ToString() to choose one overload.
        /// </summary>
        public string MethodInfo;


        public MethodCommandArgument[] Arguments;

        public bool Folder;

        /// <summary>
        /// inited and mi cache the resolved method between calls.
        /// </summary>
        bool inited = false;
        MethodInfo mi;


        /// <summary>
        /// Drops the cached method and resolves it again at once, for use after the target, the
        /// name or the arguments change.
        /// </summary>
        public void reset()
        {
            inited = false;
            mi = null;
            init();
        }

        /// <summary>
        /// Resolves the method only when a component and a method name are set and the generic
        /// arguments are either absent or marked ready. It scans the public instance methods of the
        /// runtime target type for a matching name and signature text, and closes a generic
        /// definition with the types loaded from GenericTypes. inited becomes true even if nothing
        /// matched, so mi stays null and Invoke returns null until reset.
        /// </summary>
        void init()
        {

            if (this.CurrentComponent != null && !string.IsNullOrEmpty(this.TargetMethod))
            {
                if (GenericTypes.Length == 0 || IsGenericTypeMaked)
                {
                    Type[] types = new Type[Arguments.Length];
                    for (int i = 0; i < Arguments.Length; i++)
                    {
                        types[i] = Arguments[i].DataType;
                    }
                    object obj;
                    if (UseGameObject)
                    {
                        obj = this.CurrentComponent.gameObject;
                    }
                    else
                    {
                        obj = CurrentComponent;
                    }
                    MethodInfo[] minfos = obj.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public);

                    // Each name must load through Type.GetType, which normally needs an
                    // assembly-qualified name for types outside mscorlib and the calling assembly.
                    Type[] gtypes = new Type[GenericTypes.Length];
                    for (int i = 0; i < gtypes.Length; i++)
                    {
                        gtypes[i] = Type.GetType(GenericTypes[i]);
                    }

                    for (int i = 0; i < minfos.Length; i++)
                    {
                        MethodInfo mitem = minfos[i];
                        if (mitem.Name == TargetMethod &&
                            MethodInfo == mitem.ToString())
                        {
                            if (mitem.IsGenericMethodDefinition)
                            {

                                mitem = mitem.MakeGenericMethod(gtypes);
                            }
                            mi = mitem;
                            break;
                        }
                    }
                    inited = true;
                }
            }
        }


        /// <summary>
        /// Returns null when the command is incomplete or its generic arguments are not marked
        /// ready. Otherwise it resolves the method on first use and builds the argument array in
        /// order, taking each value either from the linked return entry or from the stored value.
        /// It then calls the method on the component or on its GameObject.
        /// </summary>
        public object Invoke()
        {
            if (this.CurrentComponent != null && !string.IsNullOrEmpty(this.TargetMethod))
            {
                if (GenericTypes.Length == 0 || IsGenericTypeMaked)
                {
                    if (this.inited == false)
                    {
                        init();
                    }
                    object[] invokeParams = new object[Arguments.Length];
                    for (int i = 0; i < Arguments.Length; i++)
                    {
                        if (Arguments[i].FromFunctionReturn)
                        {

                            invokeParams[i] = Arguments[i].FunctionReturn.Invoke();
                        }
                        else
                        {
                            invokeParams[i] = Arguments[i].Value;
                        }
                    }

                    object obj;
                    if (UseGameObject)
                    {
                        obj = this.CurrentComponent.gameObject;
                    }
                    else
                    {
                        obj = CurrentComponent;
                    }

                    // A void method gives null from MethodInfo.Invoke, as does an unresolved
                    // method here.
                    return mi != null ? mi.Invoke(obj, invokeParams) : null;
                }
            }
            return null;
        }


    }
}
