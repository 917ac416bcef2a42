/*
 * Declares entry points into the native CalcHelper.dll and wraps the row-building one, so callers
 * pass only the column strings and get the built row back as a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace zennoren
{
    public static class CalcHelperDLL
    {
        [DllImport(@"CalcHelper.dll", CharSet = CharSet.Unicode)]
        public static extern int AddRow(string[] cols, int col_count, StringBuilder buffer, int length);
        [DllImport(@"CalcHelper.dll")]
        public static extern double Qd(double Pr);
        [DllImport(@"CalcHelper.dll")]
        public static extern double NormalCDF(double x);
        [DllImport(@"CalcHelper.dll")]
        public static extern double GetProtectRate(double distanceToTestPoint, double distanceToFlame, double shieldHeight, double flameHeight);
        [DllImport(@"CalcHelper.dll")]
        public static extern double Interpolate(double x, double x1, double x2, double y1, double y2);


        public static string AddRow(string[] cols)
        {


            int length = 0; Array.ForEach(cols, s => length += s.Length);
            // Capacity is the total text length plus 3 per column plus 15; for the columns "ab"
            // and "cde" that is 5 + 6 + 15 = 26 characters.
            StringBuilder b = new StringBuilder(3 * cols.Length + 15 + length);
            AddRow(cols, cols.Length, b, b.Capacity); return b.ToString();
        }
    }
}
