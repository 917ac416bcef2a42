/*
 * Shared base for LaTeX elements: each writes into the caller's StringBuilder, opening text on
 * construction and closing text in Dispose.
 */
using System;
using System.Text;

namespace LaTeX
{
    public abstract class CLatexDocumentMember : IDisposable
    {
        protected StringBuilder _latex;
        public CLatexDocumentMember(StringBuilder latex)
        { _latex = latex; }

        public void AddCustomCode(string custom)
        { _latex.AppendLine(custom); }

        public abstract void Dispose();
    }
}
