using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Objects;
using telrara.Common;

namespace zennoren.BaseClasses.LaTeX
{
    public static class CLatexExtentions
    {
        /// <summary>
        /// Перевод из обычной строки в строку, пригодную для отображения в LaTeX формате. 
        /// Символы верхнего индекса (²,³,...) заменяем на "^{value}"
        /// Символ точки (·) заменяем на "\cdot "
        /// Символ запятой (,) заменяем на "{,}"
        /// </summary>
        public static String ToLatexEquationString(this String me)
        {
            // Maps Unicode superscript characters to their plain forms so a run of them can be
            // wrapped in one LaTeX ^{...} group.
            Dictionary<char, char> Sups = new Dictionary<char, char>
                {
                    { '⁻', '-' },
                    { '⁰', '0' },
                    { '¹', '1' },
                    { '²', '2' },
                    { '³', '3' },
                    { '⁴', '4' },
                    { '⁵', '5' },
                    { '⁶', '6' },
                    { '⁷', '7' },
                    { '⁸', '8' },
                    { '⁹', '9' },
                };

            string result = string.Empty;
            bool isSup = false;
            // Example: "м²·с⁻¹" gives "м^{2}·с^{-1}"; consecutive superscripts share one group.
            for (int i = 0; i < me.Length; i++)
            {
                char ch = me[i];
                if (Sups.Keys.Contains(ch))
                {
                    if (!isSup)
                        result += "^{";
                    isSup = true;
                    result += Sups[ch].ToString();
                }
                else
                {
                    if (isSup)
                        result += "}";
                    isSup = false;
                    result += ch.ToString();
                }
            }
            // Closes a group left open when the string ends on a superscript.
            if (isSup)
                result += "}";
            // Character 183 is the middle dot, written as \cdot; commas get braces so LaTeX does
            // not add space after a decimal comma, e.g. "1,5" gives "1{,}5".
            return string.Concat(from ch in result
                                 select ch == 183 ? "\\cdot " : (ch == ',' ? "{,}" : ch.ToString()));
        }

        /// <summary>
        /// Перевод значения свойства объекта в строку, пригодную для отображения в LaTeX формате.
        /// </summary>
        /// <param name="me">Объект</param>
        /// <param name="propertyName">Имя свойства</param>
        /// <returns>возвращает LaTeX строку или "StrERR", если свойство не найдено</returns>
        public static String Str(this IObject me, String propertyName)
        {
            IProperty prop = me.getProperty(propertyName);
            return prop != null ? prop.ToString().ToLatexEquationString() : "StrERR";
        }

        /// <summary>
        /// str is the bare value and strf adds the unit as upright text, e.g. "12{,}5~\text{кг}";
        /// the unit is left out for a NaN double property, and a missing property gives "StrERR" in
        /// both.
        /// </summary>
        public static void StrF(this IObject me, String propertyName, out String str, out String strf)
        {
            str = strf = me.Str(propertyName);

            IProperty prop = me.getProperty(propertyName);
            if (prop != null && !string.IsNullOrWhiteSpace(prop.MeasureUnit))
            {
                CDoubleProperty cdp = prop as CDoubleProperty;
                if (cdp == null || !double.IsNaN(cdp.getValue()))
                    strf = strf + String.Format("~\\text{{{0}}}", prop.MeasureUnit);
            }

        }

        public static String StrF(this IObject me, String propertyName)
        {
            String strf, str;
            me.StrF(propertyName, out str, out strf);
            return strf;
        }


        /// <summary>
        /// Перевод вещественного значения в строку по формату, пригодную для отображения в LaTeX формате.
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="format">Формат</param>
        /// <returns>возвращает LaTeX строку</returns>
        public static String ToStringExToLatex(this double value, String format)
        {
            // ToStringEx formats the number first, so any comma it produces is braced by
            // ToLatexEquationString.
            return value.ToStringEx(format).ToLatexEquationString();
        }
    }
}
