/*
 * String extensions that wrap text in Unity rich-text tags for color, bold, italics and size;
 * calls chain, each wrapping the result of the previous one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Extensions.RichString
{
    public static class RichString
    {
        /// <summary>
        /// Each named color passes a fixed six-digit hex value to colorize.
        /// </summary>
        public static string red(this string str) { return str.colorize("C92E36"); }
        public static string blue(this string str) { return str.colorize("18608C"); }
        public static string aqua(this string str) { return str.colorize("2196DE"); }
        public static string purple(this string str) { return str.colorize("4C1BA1"); }
        public static string orange(this string str) { return str.colorize("BA720D"); }
        public static string yellow(this string str) { return str.colorize("F2FF00"); }
        public static string green(this string str) { return str.colorize("35753C"); }
        public static string black(this string str) { return str.colorize("000000"); }
        public static string white(this string str) { return str.colorize("FFFFFF"); }

        /// <summary>
        /// color is a hex value without the leading #, which the tag adds; for example
        /// "Hi".colorize("FFFFFF").bold() gives
        /// &lt;b&gt;&lt;color="#FFFFFF"&gt;Hi&lt;/color&gt;&lt;/b&gt;.
        /// </summary>
        public static string colorize(this string str, string color) 
        {
            return string.Format("<color=\"#{0}\">{1}</color>", color, str);
        }
        public static string bold(this string str)
        {
            return string.Format("<b>{0}</b>", str);
        }
        public static string italics(this string str)
        {
            return string.Format("<i>{0}</i>", str);
        }
        public static string size(this string str, int size)
        {
            return string.Format("<size={0}>{1}</size>", size, str);
        }
            
    }
}
