/*
 * Common shape of report items: a replace key, a header, and insertion into a document.
 */
namespace telrara.Report
{
    public interface IReportObject
    {
        string ReplaceKey { get; set; }
        string Header { get; set; }

        void insert(IWordDocument wordDocument);
    }
}
