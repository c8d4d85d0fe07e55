/*
 * Converts objects to and from JSON nodes by reflection. Serialize dispatches on the runtime
 * TypeCode: scalars become JSONData, lists become JSONArray, and dictionaries and other objects
 * become JSONClass. Deserialize walks the same cases against a requested target type. For plain
 * objects, the member list of each type is built once by create_serializeCacheList and kept in a
 * static dictionary used by both directions, so a type is written and read through the same
 * members under the same names. Each cache entry wraps one field or property and either recurses
 * into Serialize/Deserialize or hands the value to a custom serializer supplied by
 * SerializeAttribute.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
namespace BelteMex.Network
{
    public class JsonObjectSerializer
    {
        /// <summary>
        /// Used both to write DateTime values and to parse them back with TryParseExact, so strings
        /// written under a different format fail to parse and come back as the default DateTime.
        /// </summary>
        public static string DateTimeFormat = "yyyyMMdd HH:mm:ss";

        /// <summary>
        /// Ordered member entries for one type: fields first, then properties, each in the order
        /// reflection returns them.
        /// </summary>
        class serializeCacheList
        {
            public List<serializeCache> list = new List<serializeCache>();
        }
        /// <summary>
        /// One entry per included member: serialize adds the member under its own name to the
        /// output object, and deserialize reads that name back and assigns it on the target
        /// instance.
        /// </summary>
        abstract class serializeCache
        {
            public abstract void serialize(JSONClass jc, object obj);
            public abstract void deserialize(JSONClass jc, object obj);
        }
        class serializeCacheField : serializeCache
        {
            public FieldInfo info;
            public override void serialize(JSONClass jc, object obj)
            {
                jc.Add(info.Name, Serialize(info.GetValue(obj)));
            }
            public override void deserialize(JSONClass jc, object obj)
            {
                JSONNode node = jc[info.Name];
                // A node tagged NullValue leaves the member unchanged, so it keeps whatever value
                // the constructor gave it.
                if (node.Tag != JSONBinaryTag.NullValue)
                {
                    info.SetValue(obj, Deserialize(node, info.FieldType));
                }
            }
        }
        /// <summary>
        /// Same as the field entry but through PropertyInfo with no index arguments;
        /// create_serializeCacheList builds these only for properties that can be both read and
        /// written.
        /// </summary>
        class serializeCacheProperty : serializeCache
        {
            public PropertyInfo info;
            public override void serialize(JSONClass jc, object obj)
            {
                jc.Add(info.Name, Serialize(info.GetValue(obj, null)));
            }
            public override void deserialize(JSONClass jc, object obj)
            {
                JSONNode node = jc[info.Name];
                if (node.Tag != JSONBinaryTag.NullValue)
                {
                    info.SetValue(obj, Deserialize(node, info.PropertyType), null);
                }
            }
        }
        /// <summary>
        /// Chosen when the member's SerializeAttribute carries a custom serializer; the raw member
        /// value goes straight to it with no recursion into Serialize, and its node is stored under
        /// the member name.
        /// </summary>
        class serializeCacheCustomField : serializeCache
        {
            public FieldInfo info;
            public ICustomSerializer custom;
            public override void serialize(JSONClass jc, object obj)
            {
                jc.Add(info.Name, custom.Serialize(info.GetValue(obj)));
            }
            public override void deserialize(JSONClass jc, object obj)
            {
                JSONNode node = jc[info.Name];
                if (node.Tag != JSONBinaryTag.NullValue)
                {
                    info.SetValue(obj, custom.Deserialize(node));
                }
            }
        }
        class serializeCacheCustomProperty : serializeCache
        {
            public PropertyInfo info;
            public ICustomSerializer custom;
            public override void serialize(JSONClass jc, object obj)
            {
                jc.Add(info.Name, custom.Serialize(info.GetValue(obj, null)));
            }
            public override void deserialize(JSONClass jc, object obj)
            {
                JSONNode node = jc[info.Name];
                if (node.Tag != JSONBinaryTag.NullValue)
                {
                    info.SetValue(obj, custom.Deserialize(node), null);
                }
            }
        }

        /// <summary>
        /// Per-type member lists, filled on the first serializeObject or deserializeObject call for
        /// a type and never cleared afterwards.
        /// </summary>
        static Dictionary<Type, serializeCacheList> m_CacheList = new Dictionary<Type, serializeCacheList>();

        /// <summary>
        /// Fields of every access level are read. A field that passes the FieldAttributes.Private
        /// bit test is included only with [Serialize], and any other field is included unless it
        /// has [Ignore]. Properties must be public instance members that can be read and written,
        /// are not special-name and lack [Ignore]. On a property, [Serialize] only matters for
        /// picking a custom serializer. Private fields declared in base classes are not returned by
        /// GetFields with these flags.
        /// </summary>
        static serializeCacheList create_serializeCacheList(Type type)
        {
            var cacheList = new serializeCacheList();
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (var field in fields)
            {
                bool serialize = false;

                var serializeAttrs = field.GetCustomAttributes(typeof(SerializeAttribute), false);
                var serializeAttr = serializeAttrs.Length > 0 ? serializeAttrs[0] as SerializeAttribute : null;

                if ((field.Attributes & FieldAttributes.Private) != 0)
                {
                    if (serializeAttr != null)
                    {
                        serialize = true;
                    }
                }
                else
                {
                    var ignoreAttrs = field.GetCustomAttributes(typeof(IgnoreAttribute), false);
                    if (ignoreAttrs.Length == 0)
                    {
                        serialize = true;
                    }
                }

                if (serialize)
                {
                    // A SerializeAttribute whose type did not implement ICustomSerializer has a
                    // null CustomSerializer, so the member falls back to the plain entry.
                    if (serializeAttr != null && serializeAttr.CustomSerializer != null)
                    {
                        cacheList.list.Add(new serializeCacheCustomField() { info = field, custom = serializeAttr.CustomSerializer });
                    }
                    else
                    {
                        cacheList.list.Add(new serializeCacheField() { info = field });
                    }

                }
            }

            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var prop in props)
            {
                var serializeAttrs = prop.GetCustomAttributes(typeof(SerializeAttribute), false);
                var serializeAttr = serializeAttrs.Length > 0 ? serializeAttrs[0] as SerializeAttribute : null;

                if (prop.CanRead && prop.CanWrite && !prop.IsSpecialName && prop.GetCustomAttributes(typeof(IgnoreAttribute), false).Length == 0)
                {
                    if (serializeAttr != null && serializeAttr.CustomSerializer != null)
                    {
                        cacheList.list.Add(new serializeCacheCustomProperty() { info = prop, custom = serializeAttr.CustomSerializer });
                    }
                    else
                    {
                        cacheList.list.Add(new serializeCacheProperty() { info = prop });
                    }
                }
            }

            return cacheList;
        }

        /// <summary>
        /// Looks up or builds the cached member list for the runtime type and lets each entry add
        /// its key; a type with no included members yields an empty object.
        /// </summary>
        static JSONNode serializeObject(object obj, Type type)
        {
            var ret = new JSONClass();
            serializeCacheList cacheList;
            if (!m_CacheList.TryGetValue(type, out cacheList))
            {
                cacheList = create_serializeCacheList(type);
                m_CacheList.Add(type, cacheList);
            }
            foreach (var serializeMap in cacheList.list)
            {
                serializeMap.serialize(ret, obj);
            }
            return ret;
        }

        /// <summary>
        /// Each element is serialized by its own runtime type, so a list of mixed objects keeps
        /// per-element encoding.
        /// </summary>
        static JSONNode serializeArray(System.Collections.IList array)
        {
            var ret = new JSONArray();
            for (int i = 0; i < array.Count; i++)
            {
                ret.Add(Serialize(array[i]));
            }
            return ret;
        }

        /// <summary>
        /// Keys are written with ToString, so an enum key Color.Red is written as "Red".
        /// deserializeDic reads that back with Enum.Parse.
        /// </summary>
        static JSONNode serializeDic(System.Collections.IDictionary dic)
        {
            var ret = new JSONClass();
            foreach (object key in dic.Keys)
            {
                ret.Add(key.ToString(), Serialize(dic[key]));
            }
            return ret;
        }
        /// <summary>
        /// The type must be constructible by Activator.CreateInstance without arguments. Only
        /// cached members are read, so JSON keys with no matching member are ignored, and members
        /// without a key keep their constructor values.
        /// </summary>
        static object deserializeObject(JSONClass jc, Type type)
        {
            object ret = Activator.CreateInstance(type);
            serializeCacheList cacheList;
            if (!m_CacheList.TryGetValue(type, out cacheList))
            {
                cacheList = create_serializeCacheList(type);
                m_CacheList.Add(type, cacheList);
            }
            foreach (var serializeMap in cacheList.list)
            {
                serializeMap.deserialize(jc, ret);
            }
            return ret;
        }

        /// <summary>
        /// Handles one-dimensional arrays, sized to the JSON array count, and generic list types,
        /// which are created empty and take their element type from the first generic argument. Any
        /// other IList type, including multi-dimensional arrays, returns null.
        /// </summary>
        static System.Collections.IList deserializeArray(JSONArray jc, Type type)
        {
            System.Collections.IList arrData;
            Type ElementType;
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                ElementType = type.GetElementType();
                arrData = Array.CreateInstance(ElementType, jc.Count);
                for (int i = 0; i < jc.Count; i++)
                {
                    arrData[i] = Deserialize(jc[i], ElementType);
                }
            }
            else if (type.IsGenericType)
            {
                arrData = Activator.CreateInstance(type) as System.Collections.IList;
                ElementType = type.GetGenericArguments()[0];
                for (int i = 0; i < jc.Count; i++)
                {
                    arrData.Add(Deserialize(jc[i], ElementType));
                }
            }
            else
            {
                return null;
            }

            return arrData;
        }
        /// <summary>
        /// Only generic dictionaries are filled, with the first and second generic arguments as key
        /// and value types; non-generic ones return null. Enum keys are parsed by name, and other
        /// keys are converted by passing the key text through Deserialize.
        /// </summary>
        static System.Collections.IDictionary deserializeDic(JSONClass jc, Type type)
        {
            var dicData = Activator.CreateInstance(type) as System.Collections.IDictionary;
            Type keyType, valueType;
            if (type.IsGenericType)
            {
                keyType = type.GetGenericArguments()[0];
                valueType = type.GetGenericArguments()[1];
            }
            else
            {
                return null;
            }

            foreach (var pair in jc)
            {
                dicData.Add(keyType.IsEnum ? Enum.Parse(keyType, pair.Key) : Deserialize(pair.Key, keyType), Deserialize(pair.Value, valueType));
            }
            return dicData;
        }
        /// <summary>
        /// Enums resolve to their underlying integer TypeCode, so small enums are written as their
        /// integer value. Int64, UInt32 and UInt64 are written as decimal text, which Deserialize
        /// reads back with Parse. Decimal passes through double and keeps only double precision.
        /// </summary>
        public static JSONNode Serialize(object model)
        {
            if (model == null)
            {
                return new JSONData((string)null);
            }

            var type = model.GetType();
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return new JSONData((bool)model);
                case TypeCode.Char:
                    return new JSONData(((char)model).ToString());
                case TypeCode.DateTime:
                    return new JSONData(((DateTime)model).ToString(DateTimeFormat));
                case TypeCode.Decimal:
                    return new JSONData((double)((decimal)model));
                case TypeCode.Double:
                    return new JSONData((double)model);
                case TypeCode.Single:
                    return new JSONData((float)model);
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.SByte:
                case TypeCode.Int32:
                    return new JSONData(System.Convert.ToInt32(model));
                case TypeCode.Int64:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return new JSONData(model.ToString());
                case TypeCode.String:
                    return new JSONData((string)model);
                // Lists are checked before dictionaries, and anything that is neither, structs
                // included, is written member by member.
                case TypeCode.Object:
                    if (typeof(System.Collections.IList).IsAssignableFrom(type))
                    {//array
                        return serializeArray(model as System.Collections.IList);
                    }
                    else if (typeof(System.Collections.IDictionary).IsAssignableFrom(type))
                    {
                        return serializeDic(model as System.Collections.IDictionary);
                    }
                    else
                    {
                        return serializeObject(model, type);
                    }
                case TypeCode.Empty:
                case TypeCode.DBNull:
                default:
                    return new JSONData((string)null);
            }
        }

        public static T Deserialize<T>(JSONNode data)
        {
            return (T)Deserialize(data, typeof(T));
        }
        /// <summary>
        /// A NullValue node yields null only when the target can hold null; for a non-nullable
        /// value type it falls through to that type's case. Nullable targets are then unwrapped, so
        /// an int? is read exactly like an int.
        /// </summary>
        public static object Deserialize(JSONNode data, Type type)
        {
            if (data.Tag == JSONBinaryTag.NullValue && (!type.IsValueType || Nullable.GetUnderlyingType(type) != null))
            {
                return null;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return data.AsBool;
                case TypeCode.Char:
                    // An empty string yields '\0', and longer strings keep only their first
                    // character.
                    string str = data.Value;
                    if (str.Length > 0)
                    {
                        return str[0];
                    }
                    return '\0';
                case TypeCode.DateTime:
                    DateTime dt = new DateTime();
                    // The TryParseExact result is not checked: text that does not match
                    // DateTimeFormat (leading, inner and trailing whitespace allowed) leaves dt at
                    // default(DateTime).
                    DateTime.TryParseExact(data.Value, DateTimeFormat ,null ,System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowInnerWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite ,out dt);
                    return dt;
                case TypeCode.Decimal:
                    return (decimal)data.AsDouble;
                case TypeCode.Double:
                    return data.AsDouble;
                case TypeCode.Single:
                    return data.AsFloat;
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.SByte:
                case TypeCode.Int32:
                    // Enums are rebuilt from the integer with Enum.ToObject. Other small integer
                    // types go through Convert.ChangeType, which throws OverflowException when the
                    // value does not fit, for example 300 into a byte.
                    return type.IsEnum ? Enum.ToObject(type, data.AsInt) : System.Convert.ChangeType(data.AsInt, type);
                case TypeCode.Int64:
                    // These three types arrive as text from Serialize, and Parse throws on text
                    // that is not a number.
                    return long.Parse(data.Value);
                case TypeCode.UInt64:
                    return ulong.Parse(data.Value);
                case TypeCode.UInt32:
                    return uint.Parse(data.Value);
                case TypeCode.String:
                    return data.Value;
                case TypeCode.Object:
                    if (typeof(System.Collections.IList).IsAssignableFrom(type))
                    {//array
                        return deserializeArray(data as JSONArray, type);
                    }
                    else if (typeof(System.Collections.IDictionary).IsAssignableFrom(type))
                    {
                        return deserializeDic(data as JSONClass, type);
                    }
                    else
                    {
                        return deserializeObject(data as JSONClass, type);
                    }

                case TypeCode.Empty:
                case TypeCode.DBNull:
                default:
                    return null;
            }
        }
    }
}
