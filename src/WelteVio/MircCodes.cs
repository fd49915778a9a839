/*
 * Defines the single control characters that mIRC uses to mark colour and text styling, and
 * removes them from text.
 */
namespace WelteVio.irc {
    using System;
    using System.Text.RegularExpressions;

    // mIRC color identifiers
    public class MircCodes {
        public static string Color = Convert.ToChar(3).ToString();
        public static string Bold = Convert.ToChar(2).ToString();
        public static string Reset = Convert.ToChar(15).ToString();
        public static string Reverse = Convert.ToChar(26).ToString();
        public static string Underline = Convert.ToChar(31).ToString();

        public static string StripTextCodes(string victim) {
            // A colour marker with its one or two digits is removed first, so Color followed by
            // 123 leaves 3; the chained Replace calls then drop any markers that are left.
            return Regex.Replace(victim, Color + @"[0-9]{1,2}", "").Replace(Color, "").Replace(Bold, "").Replace(Reset, "").Replace(Reverse, "").Replace(Underline, "");
        }
    }
}
