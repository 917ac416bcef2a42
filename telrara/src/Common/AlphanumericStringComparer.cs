using System;
using System.Collections.Generic;

namespace telrara.Common
{
    /// <summary> Natural order: runs of digits compare as numbers ("a2" before "a10"), the rest as text. </summary>
    public class AlphanumericStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                var xChunk = chunk(x, ref i);
                var yChunk = chunk(y, ref j);
                int result;
                if (char.IsDigit(xChunk[0]) && char.IsDigit(yChunk[0]))
                    result = compareNumbers(xChunk, yChunk);
                else
                    result = string.Compare(xChunk, yChunk, StringComparison.CurrentCultureIgnoreCase);
                if (result != 0)
                    return result;
            }
            return (x.Length - i).CompareTo(y.Length - j);
        }

        /// <summary> Digit runs of any length: fewer significant digits is smaller, else the digits decide. </summary>
        private static int compareNumbers(string x, string y)
        {
            x = x.TrimStart('0');
            y = y.TrimStart('0');
            return x.Length != y.Length ? x.Length.CompareTo(y.Length) : string.CompareOrdinal(x, y);
        }

        private static string chunk(string s, ref int index)
        {
            int start = index;
            bool isDigit = char.IsDigit(s[index]);
            while (index < s.Length && char.IsDigit(s[index]) == isDigit)
                index++;
            return s.Substring(start, index - start);
        }
    }
}
