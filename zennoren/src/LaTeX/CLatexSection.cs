/*
 * Writes a \section heading with the caption at construction; Dispose adds nothing, because a
 * section needs no closing text.
 */
using System.Text;

namespace LaTeX
{
    public class CLatexSection : CLatexDocumentMember
    {
        public CLatexSection(StringBuilder latex, string caption) : base(latex)
        {
            _latex.AppendLine(@"\section{" + caption + "}");
        }

        public override void Dispose()
        {

        }
    }
}
