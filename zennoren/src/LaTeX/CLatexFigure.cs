/*
 * Writes a complete figure environment in the constructor, with the image 16cm wide and, in the
 * first constructor, a caption only when it has visible text. Everything is written up front, so
 * Dispose adds nothing.
 */
using System.Text;

namespace LaTeX
{
    public class CLatexFigure: CLatexDocumentMember
    {
        public CLatexFigure(StringBuilder latex, string caption, string filename) : base(latex)
        {
            _latex.AppendLine(@"\begin{figure}[h]");
            _latex.AppendLine(@"\includegraphics[width=16cm]{"+filename+"}");
            if(!string.IsNullOrWhiteSpace(caption))
                _latex.AppendLine(@"\caption{"+caption+"}");
            _latex.AppendLine(@"\end{figure}");
        }

        public CLatexFigure(StringBuilder latex, string filename) : base(latex)
        {
            _latex.AppendLine(@"\begin{figure}[h]");
            _latex.AppendLine(@"\includegraphics[width=16cm]{" + filename + "}");
            _latex.AppendLine(@"\end{figure}");
        }

        public override void Dispose()
        {
            
        }
    }
}
