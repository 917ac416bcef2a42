/*
 * Writes its content line at construction and a blank line on Dispose; in LaTeX that blank line
 * ends the paragraph.
 */
using System.Text;

namespace LaTeX
{
    public class CLatexParagraph: CLatexDocumentMember
    {
        public CLatexParagraph(StringBuilder latex, string content) : base(latex)
        {
            latex.AppendLine(content);
        }

        public override void Dispose()
        {
            _latex.AppendLine(@"");
        }
    }

}
