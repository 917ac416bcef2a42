/*
 * Writes a \subsection heading with the caption at construction; Dispose adds nothing, because a
 * subsection needs no closing text.
 */
using System.Text;

namespace LaTeX
{
    public class CLatexSubSection : CLatexDocumentMember
    {
        public CLatexSubSection(StringBuilder latex, string caption) : base(latex)
        {
            _latex.AppendLine(@"\subsection{" + caption + "}");
        }

        public override void Dispose()
        {

        }
    }
}
