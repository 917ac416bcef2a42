/*
 * Display-math block: construction writes \[ and Dispose writes \], so text appended between them
 * becomes the equation.
 */
using System.Text;

namespace LaTeX
{
    public class CLatexEquation: CLatexDocumentMember
    {
        public CLatexEquation(StringBuilder latex) : base(latex)
        {
            _latex.AppendLine(@"\[");
        }
        public override void Dispose()
        {
            _latex.AppendLine(@"\]");
        }
    }
}
