/*
 * Plain records for the saved form of a command program, plus the conversions that let a constant
 * live in fields Unity can save. Nodes point at each other only through CommandRef and
 * StatementRef pairs, a kind and a position in that kind's record list, so the node graph saves as
 * flat arrays and is rebuilt by resolving those pairs. DataValue is the one record with logic: its
 * Value property maps a live value onto StrValue, VecValue or ObjValue according to DataType and
 * back again, and GetDataType picks that DataType from a runtime type. TypeObject keeps a type as
 * its assembly-qualified name and resolves it only when asked.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace BelteMex.ProgramTool.Command
{
    // The saved form of a program: ObjectCommand writes each node into a record list and refers
    // to it by kind and index. Unity saves fields, so every record holds public fields.

    [Serializable]
    public class CommandRef
    {
        /// <summary>
        /// Picks, by node kind, the record list that Index is a position in.
        /// </summary>
        public RefType Type;
        public int Index;
    }

    [Serializable]
    public class StatementRef
    {
        /// <summary>
        /// Same pairing as CommandRef, over the statement record lists.
        /// </summary>
        public StatementType Type;
        public int Index;
    }

    [Serializable]
    public class BaseCommandValue
    {
        public int Index;

        /// <summary>
        /// Assembly-qualified name of the node's ReturnType.
        /// </summary>
        public string ReturnType;
    }

    /// <summary>
    /// A constant. Value packs the node's value into the saved fields chosen by DataType (set
    /// DataType and ReturnType first) and unpacks it into the exact type the DataNode setter
    /// takes. Empty, IList and SystemObject store nothing; for IList StrValue holds the index of
    /// the ListValue record.
    /// </summary>
    [Serializable]
    public class DataValue : BaseCommandValue
    {
        /// <summary>
        /// Runtime class of Type objects, the ReturnType of Type and TypeObject nodes.
        /// </summary>
        public static readonly System.Type MonoType = typeof(System.Type).GetType();

        /// <summary>
        /// Must be set before Value is read or written, since it alone decides which of the three
        /// storage fields is used.
        /// </summary>
        public DataType DataType;
        /// <summary>
        /// One text field shared by numbers, booleans, enums, strings and type names.
        /// </summary>
        public string StrValue;
        /// <summary>
        /// Shared by Vector2, Vector3, Vector4, Color and Rect; the setter writes 0 into components
        /// a type lacks.
        /// </summary>
        public Vector4 VecValue;
        public UnityEngine.Object ObjValue;

        public object Value
        {
            get
            {
                switch (DataType)
                {
                    case DataType.Integer:
                    case DataType.Boolean:
                    case DataType.Float:
                    case DataType.Double:
                        // Parsed with the invariant culture, so saved text reads the same on any
                        // locale: a Float written as "1.5" comes back as 1.5f even where the comma
                        // is the decimal mark; MapType gives the target type, e.g. float for
                        // Float.
                        return Convert.ChangeType(StrValue, DataNode.MapType(DataType), CultureInfo.InvariantCulture);
                    case DataType.String:
                        return StrValue;
                    case DataType.Enum:
                        // ReturnType must resolve to the enum type; StrValue holds the numeric
                        // form written by the setter, which Enum.Parse accepts, e.g. "2" for a
                        // member whose value is 2.
                        return Enum.Parse(System.Type.GetType(ReturnType), StrValue);
                    case DataType.Vector2:
                        return new Vector2(VecValue.x, VecValue.y);
                    case DataType.Vector3:
                        return new Vector3(VecValue.x, VecValue.y, VecValue.z);
                    case DataType.Vector4:
                        return VecValue;
                    case DataType.Color:
                        // Color packs r, g, b, a into x, y, z, w and Rect packs x, y, width,
                        // height the same way, mirroring the setter.
                        return new Color(VecValue.x, VecValue.y, VecValue.z, VecValue.w);
                    case DataType.Rect:
                        return new Rect(VecValue.x, VecValue.y, VecValue.z, VecValue.w);
                    case DataType.Type:
                        // A null or empty name stands for no type, and Type.GetType returns null
                        // for a name that does not resolve.
                        return string.IsNullOrEmpty(StrValue) ? null : System.Type.GetType(StrValue);
                    case DataType.TypeObject:
                        // Passing null skips the lookup in the constructor; the saved name is
                        // copied as is and only resolved when the Type property is read.
                        return new TypeObject(null) { TypeName = StrValue };
                    case DataType.Object:
                        return ObjValue;
                }
                // Empty, IList, SystemObject and any DataType without a case read back as null.
                return null;
            }
            set
            {
                // Each case casts value to the one type its DataType stands for, so a mismatched
                // value, such as a boxed Vector3 under Vector2, throws InvalidCastException
                // instead of being converted.
                switch (DataType)
                {
                    case DataType.Integer:
                    case DataType.Boolean:
                    case DataType.Float:
                    case DataType.Double:
                        // Booleans go out as "True" or "False", which Convert.ChangeType in the
                        // getter parses back.
                        StrValue = Convert.ToString(value, CultureInfo.InvariantCulture);
                        break;
                    case DataType.String:
                        StrValue = (string)value;
                        break;
                    case DataType.Enum:
                        // Format "D" writes the underlying number rather than the member name, so
                        // the saved value still reads back after a member is renamed.
                        StrValue = ((Enum)value).ToString("D");
                        break;
                    case DataType.Vector2:
                        var v2 = (Vector2)value;
                        VecValue = new Vector4(v2.x, v2.y, 0, 0);
                        break;
                    case DataType.Vector3:
                        var v3 = (Vector3)value;
                        VecValue = new Vector4(v3.x, v3.y, v3.z, 0);
                        break;
                    case DataType.Vector4:
                        VecValue = (Vector4)value;
                        break;
                    case DataType.Color:
                        var c = (Color)value;
                        VecValue = new Vector4(c.r, c.g, c.b, c.a);
                        break;
                    case DataType.Rect:
                        var r = (Rect)value;
                        VecValue = new Vector4(r.x, r.y, r.width, r.height);
                        break;
                    case DataType.Type:
                        // The assembly-qualified name lets Type.GetType in the getter find types
                        // outside the calling assembly.
                        StrValue = value == null ? null : ((System.Type)value).AssemblyQualifiedName;
                        break;
                    case DataType.TypeObject:
                        StrValue = ((TypeObject)value).TypeName;
                        break;
                    case DataType.Object:
                        ObjValue = (UnityEngine.Object)value;
                        break;
                }
            }
        }

        /// <summary>
        /// The DataType a DataNode holds a value of this type as, or Unknown when it can't.
        /// </summary>
        public static DataType GetDataType(System.Type type)
        {
            // Exact matches come first, so each of these types maps to its own DataType before any
            // broader test below.
            if (type == typeof(int)) return DataType.Integer;
            if (type == typeof(float)) return DataType.Float;
            if (type == typeof(double)) return DataType.Double;
            if (type == typeof(bool)) return DataType.Boolean;
            if (type == typeof(string)) return DataType.String;
            if (type == typeof(Vector2)) return DataType.Vector2;
            if (type == typeof(Vector3)) return DataType.Vector3;
            if (type == typeof(Vector4)) return DataType.Vector4;
            if (type == typeof(Color)) return DataType.Color;
            if (type == typeof(Rect)) return DataType.Rect;
            if (type.IsEnum) return DataType.Enum;
            // IsAssignableFrom also accepts the runtime subclasses of Type, which is what typeof
            // and GetType actually return.
            if (typeof(System.Type).IsAssignableFrom(type)) return DataType.Type;
            if (type == typeof(TypeObject)) return DataType.TypeObject;
            if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return DataType.Object;
            // string implements IEnumerable too but has already returned String above, so this
            // branch sees only other collections, and only those DataNode.GetListType recognises.
            if (typeof(IEnumerable).IsAssignableFrom(type) && DataNode.GetListType(type) != DataNode.ListType.Unknown) return DataType.IList;
            return DataType.Unknown;
        }
    }

    [Serializable]
    public class ListValue
    {
        /// <summary>
        /// Element refs in list order.
        /// </summary>
        public CommandRef[] List;
    }

    [Serializable]
    public class OperatorValue : BaseCommandValue
    {
        public OperatorType Operator;
        public CommandRef Item1, Item2, Item3;
    }

    [Serializable]
    public class MethodValue : BaseCommandValue
    {
        public CommandRef ObjectRef;
        public bool Static;
        public string MethodFullName;
        public string[] GenericTypes;
        public CommandRef[] ParametrRef;
    }

    [Serializable]
    public class VariableValue : BaseCommandValue
    {
        public string Name;
        public bool IsSet;
        public CommandRef ValueToSetRef;
    }

    [Serializable]
    public class VariableItem
    {
        public string Name;
        public CommandRef Data;
    }

    [Serializable]
    public class StatementValue
    {
        public int Index;
    }

    [Serializable]
    public class ActionValue : StatementValue
    {
        public CommandRef Action;
    }

    [Serializable]
    public class ControlValue : StatementValue
    {
        public ControlType Type;
    }

    [Serializable]
    public class OperationValue : StatementValue
    {
        public OperationType Type;
        public CommandRef Condition;
        public StatementRef Actions;
        public StatementRef ElseActions;
        public string ForeachItemName;
        public SwitchItemValue[] SwitchItems;
    }

    [Serializable]
    public class SwitchItemValue
    {
        public string Key;
        public StatementRef Actions;
    }

    [Serializable]
    public class StatementListValue : StatementValue
    {
        public StatementRef[] Actions;
    }

    /// <summary>
    /// A type kept by its assembly-qualified name, so that it can be saved.
    /// </summary>
    [Serializable]
    public class TypeObject
    {
        public string TypeName;

        public TypeObject(System.Type type)
        {
            // A null type saves as a null name, which the Type property reads back as null.
            TypeName = type == null ? null : type.AssemblyQualifiedName;
        }

        /// <summary>
        /// Null when the name does not resolve.
        /// </summary>
        public System.Type Type
        {
            get { return string.IsNullOrEmpty(TypeName) ? null : System.Type.GetType(TypeName); }
        }
    }
}
