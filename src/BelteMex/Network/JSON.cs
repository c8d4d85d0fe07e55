/*
 * The JSON DOM the network code is written against: JSONClass (object, keys kept in insertion
 * order), JSONArray, JSONData (a scalar; strings keep their quotes, bare tokens their raw text) and
 * JSON.Parse. A missing key reads as a null node: Tag NullValue, Value "", equal to null. Output is
 * always compact JSON; numbers use the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BelteMex.Network
{
    /// <summary>
    /// NullValue is reported only by a JSONData whose data is null. Missing keys and JSON null both
    /// produce it.
    /// </summary>
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        NullValue = 4,
    }

    public abstract class JSONNode
    {
        public abstract JSONBinaryTag Tag { get; }

        /// <summary>
        /// Only JSONData overrides Value. So AsBool, AsInt and the other As… getters on an object,
        /// an array or a null node parse "" and give false or 0.
        /// </summary>
        public virtual string Value
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Only a JSONClass holds keys: on any other node a key reads as a null node.
        /// </summary>
        public virtual JSONNode this[string key]
        {
            // The getter returns a new null node each time, so a chain such as node["a"]["b"]
            // never throws and ends in a null node. Writing a key on a non-object throws.
            get { return new JSONData((string)null); }
            set { throw new InvalidOperationException("JSON " + Tag + " has no keys"); }
        }

        public bool AsBool
        {
            get
            {
                bool v;
                // bool.TryParse ignores case, so "True" also reads true. Any text that fails to
                // parse reads false.
                return bool.TryParse(Value, out v) && v;
            }
        }

        public int AsInt
        {
            get
            {
                int v;
                // Only plain integers parse. "3.5", "1e3" and values beyond the int range all give
                // 0, not a rounded value.
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
        }

        public float AsFloat
        {
            get
            {
                float v;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
            }
        }

        public double AsDouble
        {
            get
            {
                double v;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0d;
            }
        }

        public JSONClass AsObject
        {
            // AsObject is null for anything that is not a JSONClass, including arrays.
            get { return this as JSONClass; }
        }

        /// <summary>
        /// Compact JSON text; prefix (an indent level) is not used.
        /// </summary>
        public string ToJSON(int prefix)
        {
            // Every node writes itself into one shared StringBuilder, with no whitespace.
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

        public override string ToString()
        {
            return ToJSON(0);
        }

        /// <summary>
        /// A null string becomes a null node. Any other string becomes a quoted scalar.
        /// </summary>
        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        /// <summary>
        /// A scalar gives its Value, a null node null, an object or array its JSON text.
        /// </summary>
        public static implicit operator string(JSONNode d)
        {
            // The `is null` pattern bypasses the overloaded == below. Writing `d == null` here
            // would call back into operator ==.
            if (d is null || d.Tag == JSONBinaryTag.NullValue)
            {
                return null;
            }
            return (d is JSONData) ? d.Value : d.ToJSON(0);
        }

        /// <summary>
        /// A null node (missing key or JSON null) equals null.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            // This covers both arguments being null and the same instance being passed twice.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            bool aNull = a is null || a.Tag == JSONBinaryTag.NullValue;
            JSONNode nb = b as JSONNode;
            bool bNull = b == null || (!(nb is null) && nb.Tag == JSONBinaryTag.NullValue);
            // Two distinct non-null nodes are never equal, even with the same content: new
            // JSONData("a") == new JSONData("a") is false. Only null-like values match each other.
            return aNull && bNull;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // Equals follows the operator, so a null node's Equals(null) is true.
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            // Forward slash and non-ASCII characters are written unchanged.
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }

    public class JSONClass : JSONNode
    {
        /// <summary>
        /// m_Keys keeps the insertion order used for writing and enumerating, and m_Dict gives the
        /// lookups. Both must always hold the same set of keys.
        /// </summary>
        List<string> m_Keys = new List<string>();
        Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public override JSONBinaryTag Tag
        {
            get { return JSONBinaryTag.Class; }
        }

        /// <summary>
        /// Setting an existing key keeps its place; a C# null is stored as a null node.
        /// </summary>
        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                // A missing key yields a new null node that is not stored, so reading a key never
                // adds it.
                return m_Dict.TryGetValue(key, out node) ? node : new JSONData((string)null);
            }
            set
            {
                // A key is appended to the order only the first time. Resetting it replaces the
                // value in place, so a duplicate key in parsed text keeps its first position and
                // its last value.
                if (!m_Dict.ContainsKey(key))
                {
                    m_Keys.Add(key);
                }
                // Storing a null node instead of a C# null means Write and the enumerator never
                // see null.
                m_Dict[key] = value is null ? new JSONData((string)null) : value;
            }
        }

        public int Count
        {
            get { return m_Keys.Count; }
        }

        public void Add(string key, JSONNode item)
        {
            this[key] = item;
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            foreach (string key in m_Keys)
            {
                yield return new KeyValuePair<string, JSONNode>(key, m_Dict[key]);
            }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                WriteString(sb, m_Keys[i]);
                sb.Append(':');
                m_Dict[m_Keys[i]].Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        List<JSONNode> m_List = new List<JSONNode>();

        public override JSONBinaryTag Tag
        {
            get { return JSONBinaryTag.Array; }
        }

        public JSONNode this[int i]
        {
            // A bad index throws from the underlying List, unlike the string indexer, which
            // returns a null node.
            get { return m_List[i]; }
        }

        public int Count
        {
            get { return m_List.Count; }
        }

        public void Add(JSONNode item)
        {
            m_List.Add(item is null ? new JSONData((string)null) : item);
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                m_List[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    /// <summary>
    /// A scalar. A null string makes a null node (written as null); a string is written quoted,
    /// numbers and bools bare.
    /// </summary>
    public class JSONData : JSONNode
    {
        string m_Data;
        /// <summary>
        /// m_Quoted is set only by the string constructor. The bool and number constructors leave
        /// it false, so their text is written bare.
        /// </summary>
        bool m_Quoted;

        public JSONData(string value)
        {
            m_Data = value;
            m_Quoted = true;
        }

        public JSONData(bool value)
        {
            m_Data = value ? "true" : "false";
        }

        public JSONData(int value)
        {
            m_Data = value.ToString(CultureInfo.InvariantCulture);
        }

        public JSONData(float value)
        {
            // Invariant culture keeps the decimal point a dot, so 1.5f is written as 1.5 under any
            // locale.
            m_Data = value.ToString(CultureInfo.InvariantCulture);
        }

        public JSONData(double value)
        {
            m_Data = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The parser keeps numbers and bools as the exact token text, so 1e3 reads back and writes
        /// out as 1e3 rather than 1000.
        /// </summary>
        internal static JSONData Bare(string token)
        {
            JSONData d = new JSONData(token);
            d.m_Quoted = false;
            return d;
        }

        public override JSONBinaryTag Tag
        {
            get { return m_Data == null ? JSONBinaryTag.NullValue : JSONBinaryTag.Value; }
        }

        public override string Value
        {
            // A null node reads as "", so Value never returns null.
            get { return m_Data ?? string.Empty; }
        }

        internal override void Write(StringBuilder sb)
        {
            if (m_Data == null)
            {
                sb.Append("null");
            }
            else if (m_Quoted)
            {
                WriteString(sb, m_Data);
            }
            else
            {
                sb.Append(m_Data);
            }
        }
    }

    public static class JSON
    {
        /// <summary>
        /// Parses one JSON value; empty or blank text gives null, malformed text throws FormatException.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            // The result can be a C# null rather than a null node, so callers must check for null
            // before using members.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            // pos is shared by reference with every helper. Each helper leaves it just after what
            // it consumed.
            int pos = 0;
            JSONNode node = ParseValue(text, ref pos);
            SkipSpace(text, ref pos);
            // Anything after the first value is an error; for example, "1 2" fails at the 2.
            if (pos < text.Length)
            {
                throw Error(text, pos);
            }
            return node;
        }

        static FormatException Error(string text, int pos)
        {
            return new FormatException("Malformed JSON at " + pos + (pos < text.Length ? ": '" + text[pos] + "'" : ": end of text"));
        }

        static void SkipSpace(string text, ref int pos)
        {
            // Only space, tab, newline and carriage return are skipped.
            while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\t' || text[pos] == '\n' || text[pos] == '\r'))
            {
                pos++;
            }
        }

        static void Expect(string text, ref int pos, char c)
        {
            SkipSpace(text, ref pos);
            if (pos >= text.Length || text[pos] != c)
            {
                throw Error(text, pos);
            }
            pos++;
        }

        static JSONNode ParseValue(string text, ref int pos)
        {
            SkipSpace(text, ref pos);
            if (pos >= text.Length)
            {
                throw Error(text, pos);
            }
            switch (text[pos])
            {
                case '{':
                    {
                        JSONClass jc = new JSONClass();
                        pos++;
                        SkipSpace(text, ref pos);
                        // An empty object is handled before the loop, because the loop demands a
                        // quoted key.
                        if (pos < text.Length && text[pos] == '}')
                        {
                            pos++;
                            return jc;
                        }
                        while (true)
                        {
                            SkipSpace(text, ref pos);
                            if (pos >= text.Length || text[pos] != '"')
                            {
                                throw Error(text, pos);
                            }
                            string key = ParseString(text, ref pos);
                            Expect(text, ref pos, ':');
                            jc[key] = ParseValue(text, ref pos);
                            SkipSpace(text, ref pos);
                            // After a comma the loop demands another key. So {"a":1,} fails at the
                            // closing brace.
                            if (pos < text.Length && text[pos] == ',')
                            {
                                pos++;
                                continue;
                            }
                            Expect(text, ref pos, '}');
                            return jc;
                        }
                    }
                case '[':
                    {
                        JSONArray ja = new JSONArray();
                        pos++;
                        SkipSpace(text, ref pos);
                        // An empty array is handled here. A trailing comma, as in [1,], reaches
                        // ParseValue on ']', which gives an empty token and an error.
                        if (pos < text.Length && text[pos] == ']')
                        {
                            pos++;
                            return ja;
                        }
                        while (true)
                        {
                            ja.Add(ParseValue(text, ref pos));
                            SkipSpace(text, ref pos);
                            if (pos < text.Length && text[pos] == ',')
                            {
                                pos++;
                                continue;
                            }
                            Expect(text, ref pos, ']');
                            return ja;
                        }
                    }
                case '"':
                    return new JSONData(ParseString(text, ref pos));
                default:
                    {
                        int start = pos;
                        // A token runs until a structural character, whitespace or a quote.
                        while (pos < text.Length && "{}[],: \t\r\n\"".IndexOf(text[pos]) < 0)
                        {
                            pos++;
                        }
                        string token = text.Substring(start, pos - start);
                        if (token == "null")
                        {
                            return new JSONData((string)null);
                        }
                        double number;
                        // A number must start with '-' or a digit, so "+1", ".5", NaN and Infinity
                        // are rejected. double.TryParse still accepts forms such as "01" or "1E5".
                        // The literals are case-sensitive, so "True" fails.
                        if (token == "true" || token == "false"
                            || (token.Length > 0 && (token[0] == '-' || char.IsDigit(token[0]))
                                && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number)))
                        {
                            return JSONData.Bare(token);
                        }
                        // The error points at the start of the rejected token.
                        throw Error(text, start);
                    }
            }
        }

        static string ParseString(string text, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            // The caller has already checked that text[pos] is the opening quote.
            pos++;
            while (pos < text.Length)
            {
                char c = text[pos++];
                if (c == '"')
                {
                    return sb.ToString();
                }
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (pos >= text.Length)
                {
                    // A backslash at the very end of the text drops out to the unterminated-string
                    // error below.
                    break;
                }
                char e = text[pos++];
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (pos + 4 > text.Length || !int.TryParse(text.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        {
                            throw Error(text, pos);
                        }
                        sb.Append((char)code);
                        pos += 4;
                        break;
                    default:
                        // An unknown escape is reported at the character after the backslash.
                        throw Error(text, pos - 1);
                }
            }
            // Reached only when the text ends before the closing quote.
            throw Error(text, pos);
        }
    }
}
