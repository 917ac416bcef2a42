/*
 * Extension methods on StringBuilder that each write one LaTeX element. Paragraphs, equations and
 * figures are created and disposed at once inside using, so their closing text is written
 * immediately. NewTable instead returns the open table; the caller adds rows and must dispose it
 * to write \end{longtable}.
 */
using System.Text;

namespace LaTeX
{
    public static class LatexExtentions
    {
        public static void AddParagraph(this StringBuilder me, string content)
        {
            using (CLatexParagraph paragraph = new CLatexParagraph(me, content))
            { }
        }

        public static void AddEquation(this StringBuilder me, string content)
        {
            using (CLatexEquation equation = new CLatexEquation(me))
            { me.AppendLine(content); }
        }

        public static void AddFigure(this StringBuilder me, string caption, string filename)
        {
            using (CLatexFigure fig = new CLatexFigure(me, caption, filename))
            { }
        }

        public static CLatexTable NewTable(this StringBuilder me, string caption, string ColsDefinitions)
        {
            return new CLatexTable(me, caption, ColsDefinitions);
        }

        public static CLatexTable NewTable(this StringBuilder me, string caption, params double[] ColsWidths)
        {
            return new CLatexTable(me, caption, ColsWidths);
        }
    }
}
