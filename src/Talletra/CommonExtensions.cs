using UnityEngine;

namespace Talletra
{
    /// <summary>
    /// Small helpers on numbers, rects and strings.
    /// </summary>
    public static class CommonExtensions
    {
        /// <summary>
        /// True when min &lt;= value &lt;= max (bounds included).
        /// </summary>
        public static bool Between(this float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// True when the two rects overlap; rects that only share an edge do not.
        /// </summary>
        public static bool IntersectsWith(this Rect a, Rect b)
        {
            return a.x < b.x + b.width && b.x < a.x + a.width
                && a.y < b.y + b.height && b.y < a.y + a.height;
        }

        /// <summary>
        /// string.Format with the string as format.
        /// </summary>
        public static string Fmt(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string ToUpperFirstLetter(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return char.ToUpper(text[0]) + text.Substring(1);
        }
    }
}
