/*
 * Operations on an editable word-processing document: open, save and close; replace marker text
 * with text, images or table data; add report objects; clone tables; copy styles; and refresh the
 * table of contents. Several methods locate their target through a marker string, replacedText.
 */
using System.Collections.Generic;

namespace telrara.Report
{
    public interface IWordDocument
    {
        void open(string fileName);
        void save();
        void saveAs(string fileName);
        void close();

        void InsertTextFromFile(string fileName);
        void replaceText(string replacedText, string newText);
        void insertImage(string fileName, string replacedText);

        void add(IReportObject reportObject);
        void addTable(CReportTable table);
        void addImage(CReportImage image);

        void insertTableData(string replacedText, List<List<string>> tableData);

        void cloneTable(string replacedText);
        void insertText(string replacedText, string newText, int paragraphShift);

        void CopyStyle(string styleSourceText, string replacedText);
        void updateTableOfContents();

        void insertReportObject(CReportText obj);
    }
}
