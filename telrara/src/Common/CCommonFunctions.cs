using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using telrara.Buses;

namespace telrara.Common
{
    /// <summary> Number parsing and formatting, the program's file paths, and small helpers. </summary>
    public static partial class CCommonFunctions
    {
        /// <summary> Reads a number written with either '.' or ',' as the decimal separator, whatever the culture. </summary>
        public static bool TryStrToDouble(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            var clean = new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray()).Replace(',', '.');
            return double.TryParse(clean, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static string ToDoubleString(double value, string format)
        {
            return value.ToString(string.IsNullOrEmpty(format) ? "G" : format, CultureInfo.InvariantCulture);
        }

        /// <summary> The program's folder name: ParameterBus "ProgramName", else the name of the program file. </summary>
        public static string ProgramFolderName
        {
            get
            {
                var name = ParameterBus.getParameter("ProgramName", string.Empty);
                if (string.IsNullOrWhiteSpace(name))
                    name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location ?? "telrara");
                return name;
            }
        }

        /// <summary> The file under the program's folder of the common application data (shared by the users). </summary>
        public static string getFullFileNameFromCommonApp(string relativeFileName)
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(root, ProgramFolderName, localPath(relativeFileName));
        }

        /// <summary> The file under the folder of the program's executable. </summary>
        public static string getFullFileNameFromExeApp(string relativeFileName)
        {
            var exe = Assembly.GetEntryAssembly()?.Location;
            var folder = string.IsNullOrEmpty(exe) ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(exe);
            return Path.Combine(folder, localPath(relativeFileName));
        }

        /// <summary> Callers write relative paths with '\'; they are turned into this system's separator. </summary>
        private static string localPath(string relativeFileName)
        {
            return (relativeFileName ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar)
                .TrimStart(Path.DirectorySeparatorChar);
        }

        /// <summary> Copies the source over the target when the target is missing or its bytes differ. </summary>
        public static bool CheckFileAndReplaceIfDifferent(string sourceFileName, string targetFileName)
        {
            if (!File.Exists(sourceFileName))
                return false;
            if (File.Exists(targetFileName) && File.ReadAllBytes(sourceFileName).SequenceEqual(File.ReadAllBytes(targetFileName)))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetFileName)));
            File.Copy(sourceFileName, targetFileName, true);
            return true;
        }

        /// <summary> The name followed by " (n)" with the smallest n from 1 that no given name has. </summary>
        public static string GetNewNameWithCounter(string name, IEnumerable<string> names)
        {
            var taken = new HashSet<string>(names ?? Enumerable.Empty<string>());
            for (int i = 1; ; i++)
            {
                var candidate = string.Format("{0} ({1})", name, i);
                if (!taken.Contains(candidate))
                    return candidate;
            }
        }

        /// <summary> Equal within a relative tolerance (absolute near zero). </summary>
        public static bool EqualsApproximately(double a, double b, double tolerance = 1e-9)
        {
            if (a.Equals(b))
                return true;
            return Math.Abs(a - b) <= tolerance * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        /// <summary> 10 with the exponent in superscript digits: -5 gives "10⁻⁵". </summary>
        public static string ToPowerOfTenString(int exponent)
        {
            const string superscripts = "⁰¹²³⁴⁵⁶⁷⁸⁹";
            var text = new StringBuilder("10");
            if (exponent < 0)
                text.Append('⁻');
            foreach (var digit in Math.Abs((long)exponent).ToString(CultureInfo.InvariantCulture))
                text.Append(superscripts[digit - '0']);
            return text.ToString();
        }

        /// <summary>
        /// The value at x on the line through (x1, y1) and (x2, y2); with isLogarithmic the line runs
        /// through log10 of the y values. Without extrapolation x is held between x1 and x2.
        /// </summary>
        public static double InterpolateValue(double x1, double x2, double y1, double y2, double x, bool isExtrapolation = true, bool isLogarithmic = false)
        {
            if (!isExtrapolation)
                x = Math.Min(Math.Max(x, Math.Min(x1, x2)), Math.Max(x1, x2));
            if (x1 == x2)
                return y1;
            var t = (x - x1) / (x2 - x1);
            if (isLogarithmic && y1 > 0 && y2 > 0)
                return Math.Pow(10, Math.Log10(y1) + t * (Math.Log10(y2) - Math.Log10(y1)));
            return y1 + t * (y2 - y1);
        }
    }
}
