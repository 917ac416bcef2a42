/*
 * Builds LaTeX source in a StringBuilder. CLatexDocument writes the preamble on construction and
 * gives the caller the same builder through an out parameter. It writes \end{document} on Dispose,
 * so body content belongs inside a using block before disposal. Chapters, sections, paragraphs,
 * figures, equations and tables are objects that share the builder and write into it. The Add*
 * helpers create one and dispose it at once, so its text lands at the current end of the buffer.
 * COnlySingleFirstValue returns one string on the first read and another on every read after that.
 */
using System;
using System.Linq;
using System.Text;

namespace LaTeX
{
    /// <summary>
    /// The first read of Value returns firstValue and stores anotherValue, and later reads return
    /// anotherValue: ("a", "b") gives "a", "b", "b". If anotherValue is null, currentValue stays
    /// null, so every read returns firstValue.
    /// </summary>
    public class COnlySingleFirstValue
    {
        readonly string firstValue, anotherValue;
        string currentValue = null;
        public COnlySingleFirstValue(string firstValue, string anotherValue)
        {
            this.firstValue = firstValue;
            this.anotherValue = anotherValue;
        }

        public string Value
        {
            get
            {
                if (currentValue == null)
                {
                    currentValue = anotherValue;
                    return firstValue;
                }
                else
                    return currentValue;
            }
        }
    }


    public class CLatexChapter : CLatexDocumentMember
    {
        /// <summary>
        /// Writes \chapter{caption} at once when the object is constructed; the caption goes into
        /// the output unchanged, so LaTeX special characters act as markup.
        /// </summary>
        public CLatexChapter(StringBuilder latex, string caption) : base(latex)
        {
            _latex.AppendLine("\\chapter{" + caption + "}");
        }

        /// <summary>
        /// Writes nothing, because a chapter has no closing command.
        /// </summary>
        public override void Dispose()
        {

        }
    }

    public class CLatexDocument : IDisposable
    {
        /// <summary>
        /// The single buffer written by the document, by every member object it creates, and by the
        /// caller through the out parameter.
        /// </summary>
        System.Text.StringBuilder _latexCode = new System.Text.StringBuilder();


        /// <summary>
        /// The preamble sets up a 12pt report with UTF-8 input, Russian babel, longtable, math and
        /// graphics packages, and a 210×297 mm page with fixed margins, then opens
        /// \begin{document}.
        /// </summary>
        public CLatexDocument(out StringBuilder LatexCode)
        {
            LatexCode = _latexCode;
            _latexCode.AppendLine(@"\documentclass[12pt]{report}");
            _latexCode.AppendLine(@"\usepackage[utf8]{inputenc}");
            _latexCode.AppendLine(@"\usepackage[russian]{babel}");
            _latexCode.AppendLine(@"\usepackage{longtable}");
            _latexCode.AppendLine(@"\usepackage[left=25mm, top=20mm, right=10mm, bottom=20mm, nohead, nofoot]{geometry}");
            _latexCode.AppendLine(@"\geometry{papersize={210mm, 297mm}}");
            _latexCode.AppendLine(@"\usepackage{indentfirst}");
            _latexCode.AppendLine(@"\usepackage{amsmath, amsfonts}");
            _latexCode.AppendLine(@"\usepackage{graphicx}");
            _latexCode.AppendLine(@"\begin{document}");
        }


        /// <summary>
        /// Each call appends another \end{document}, so a document should be disposed once, after
        /// all content has been added.
        /// </summary>
        public void Dispose()
        {
            _latexCode.AppendLine(@"\end{document}");
        }

        public void AppendLine(string str) => _latexCode.AppendLine(str);
        public void Append(string str) => _latexCode.Append(str);

        /// <summary>
        /// The returned member writes into the same buffer, so text added afterwards follows its
        /// heading.
        /// </summary>
        public CLatexChapter NewChapter(string caption) => new CLatexChapter(_latexCode, caption);

        public CLatexSection NewSection(string caption) => new CLatexSection(_latexCode, caption);

        public CLatexSubSection NewSubSection(string caption) => new CLatexSubSection(_latexCode, caption);
        public CLatexSubSubSection NewSubSubSection(string caption) => new CLatexSubSubSection(_latexCode, caption);

        public CLatexParagraph NewParagraph(string content) => new CLatexParagraph(_latexCode, content);

        /// <summary>
        /// The empty using block means the paragraph writes whatever it writes on construction and
        /// on disposal, with nothing in between.
        /// </summary>
        public void AddParagraph(string content)
        {
            using (var paragraph = NewParagraph(content)) { }
        }

        /// <summary>
        /// Добавляет в текущую позицию текста местной рисунок
        /// __advice__ используйте относительные пути! __advice__
        /// </summary>
        /// <param name="caption">Подпись рисунка</param>
        /// <param name="filename">Имя файла</param>
        public void AddFigure(string caption, string filename) { using (var figure = new CLatexFigure(_latexCode, caption, filename)) { } }

        /// <summary>
        /// Добавляет в текущую позицию текста местной рисунок
        /// __advice__ используйте относительные пути! __advice__
        /// </summary>
        /// <param name="filename">Имя файла</param>
        public void AddFigure(string filename) { using (var figure = new CLatexFigure(_latexCode, filename)) { } }

        /// <summary>
        /// The content is appended after whatever the equation object writes when created and
        /// before what it writes when disposed.
        /// </summary>
        public void AddEquation(string content) { using (var equation = new CLatexEquation(_latexCode)) _latexCode.AppendLine(content); }

        /// <summary>
        /// Table constructor with caption
        /// </summary>
        /// <param name="caption">Caption</param>
        /// <param name="ColsDefinitions">Colls template. Use '|'-separator, 'l','r','c' - contents alignement. Please see latex doc.</param>
        public CLatexTable NewTable(string caption, string ColsDefinitions) => new CLatexTable(_latexCode, caption, ColsDefinitions);



        /// <summary>
        /// Table constructor with caption
        /// </summary>
        /// <param name="caption">Caption</param>
        /// <param name="ColsWidths">Collumns sizes</param>
        public CLatexTable NewTable(string caption, params double[] ColsWidths) => new CLatexTable(_latexCode, caption, ColsWidths);


    }
}
