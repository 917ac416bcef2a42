/*
 * Escapes LaTeX special characters by putting a backslash before each character in specificChars,
 * so "a_b & c" becomes "a\_b \& c". All other characters, backslash included, pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LaTeX
{
    public static class StringExtentions
    {
        static readonly HashSet<char> specificChars = new HashSet<char>() { '_', '{', '}', '$', '&', '#', '%' };

        public static string ToLatexValidString(this string str)
        {
            string result = string.Empty;
            for (int i = 0; i < str.Length; i++)
            {
                if (specificChars.Contains(str[i]))
                    result += @"\";
                result += str[i].ToString();
            }
            return result;
        }
    }
}
