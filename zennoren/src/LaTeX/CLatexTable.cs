/*
 * Writes a longtable environment into the shared builder. A constructor emits the opening line,
 * the first AddRow becomes the head row, later rows go through zennoren.CalcHelperDLL.AddRow, and
 * Dispose writes \end{longtable}. The static helpers only build cell text to pass as AddRow
 * arguments.
 */
using System;
using System.Linq;
using System.Text;

namespace LaTeX
{
    public class CLatexTable: CLatexDocumentMember
    {
        /// <summary>
        /// False until the first AddRow, whose cells then become the head instead of a body row.
        /// </summary>
        bool IsHeadAdded = false;

        /// <summary>
        /// ColsDefinitions is used verbatim as the column spec, e.g. "|l|r|", and the caption goes
        /// inside the table.
        /// </summary>
        public CLatexTable(StringBuilder latex, string caption, string ColsDefinitions) : base(latex)
        {
            _latex.AppendLine(@"\begin{longtable} {" + ColsDefinitions + "}");
            _latex.AppendLine(@"\caption{" + caption + @"} \\");
        }
        
        /// <summary>
        /// Here the caption is not a \caption: each non-empty line of it is written before the
        /// table as its own paragraph, so "A\nB" gives A, blank line, B, blank line.
        /// </summary>
        public CLatexTable(StringBuilder latex, string caption, params double[] ColsWidths) : base(latex)
        {
            string[] paragraphs = caption.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if(paragraphs!=null&&paragraphs.Length>0)
            {
                foreach (var p in paragraphs)
                {
                    using (CLatexParagraph paragraph = new CLatexParagraph(latex, p))
                    { }
                }
            }
            // en-US keeps a dot separator whatever the current culture, so widths 0.3 and 0.7 give
            // \begin{longtable}{|p{0.3\linewidth}|p{0.7\linewidth}|}.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
            string ColsWidthsStr = @"\begin{longtable}{|";
            foreach (double widh in ColsWidths)
                ColsWidthsStr += @"p{" + widh.ToString(culture) + @"\linewidth}|";
            ColsWidthsStr += @"}";
            _latex.AppendLine(ColsWidthsStr);
        }

        public override void Dispose()
        {
            _latex.AppendLine(@"\end{longtable}");
        }

        /// <summary>
        /// Cells are joined with " &amp; " and framed by \hline; \endfirsthead closes the head
        /// block.
        /// </summary>
        protected void AddHead(params string[] cellsContent)
        {
            _latex.AppendLine(@"\hline");
            string str = string.Join(@" & ", cellsContent) + @" \\";
            _latex.AppendLine(str);
            _latex.AppendLine(@"\hline");
            _latex.AppendLine(@"\endfirsthead");
            IsHeadAdded = true;
        }

        public void AddRow(params string[] cellsContent)
        {
            if (!IsHeadAdded)
                AddHead(cellsContent);
            else
            {
                string row = zennoren.CalcHelperDLL.AddRow(cellsContent);
                _latex.AppendLine(row);
            }
        }

        public static string Multicolumn(int colspan, string content)
        {
            // Doubled braces are literal in string.Format, so Multicolumn(2, "A") gives
            // \multicolumn{2}{|c|}{A}.
            return string.Format(@"\multicolumn{{{0}}}{{|c|}}{{{1}}}", colspan, content);
        }

        public static string MulticolumnLeft(int colspan, string content)
        {
            return string.Format(@"\multicolumn{{{0}}}{{|l|}}{{{1}}}", colspan, content);
        }

        public static string Multirow(int rowspan, string content)
        {
            return string.Format(@"\multirow{{{0}}}{{*}}{{{1}}}", rowspan, content);
        }
    }
}
