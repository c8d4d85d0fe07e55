/*
 * Two static helpers: lenient, culture-independent parsing of a double, and choosing a display
 * name for a component.
 */
using System;

namespace BelteMex.PropertyDrawerLib
{
    public class PropertyDrawerMethodTool
    {
        public PropertyDrawerMethodTool()
        {
        }

        public static double ParseDouble(string s)
        {
            // ",", "٫" ==> "."
            s = s.Replace(',', '.');
            // Both decimal marks become '.', so with InvariantCulture "1,5" parses to 1.5, while
            // "1,234.5" becomes "1.234.5" and fails to parse.
            s = s.Replace('٫', '.');
            // -123456.123456e-20
            double val;
            System.Globalization.NumberStyles style = System.Globalization.NumberStyles.Float
                | System.Globalization.NumberStyles.AllowLeadingWhite
                | System.Globalization.NumberStyles.AllowTrailingWhite
                | System.Globalization.NumberStyles.AllowLeadingSign
                | System.Globalization.NumberStyles.AllowThousands;

            double.TryParse(s, style, System.Globalization.CultureInfo.InvariantCulture, out val);
            // The TryParse result is ignored; a failed parse leaves val at 0, so text that cannot
            // be parsed returns 0.
            return val;
        }

        public static string HandleAnotherName(UnityEngine.Component c)
        {
            var anotherName = c as IAnotherNameComponent;
            var n = (anotherName != null && anotherName.AnotherName != null) ? anotherName.AnotherName.Trim() : null;
            // A null, empty or whitespace-only name falls back to the type name, or to "(missing)"
            // when the component itself is null.
            if (String.IsNullOrEmpty(n))
            {
                if (c != null)
                    return c.GetType().Name;
                else
                    return "(missing)";
            }

            return n;
        }
    }
}
