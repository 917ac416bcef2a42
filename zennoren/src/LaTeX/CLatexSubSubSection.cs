/*
 * Writes a \subsubsection heading with the caption at construction; Dispose adds nothing, because
 * this heading needs no closing text.
 */
using System.Text;

namespace LaTeX
{
    public class CLatexSubSubSection : CLatexDocumentMember
    {
        public CLatexSubSubSection(StringBuilder latex, string caption) : base(latex)
        {
            _latex.AppendLine(@"\subsubsection{" + caption + "}");
        }

        public override void Dispose()
        {

        }
    }
}
