/*
 * Base report object with a replacement key and a header; insert does nothing unless overridden.
 */
namespace telrara.Report
{
    public class CReportObject : IReportObject
    {
        public CReportObject()
        {

        }

        public string ReplaceKey { get; set; }

        public string Header { get; set; }

        public virtual void insert(IWordDocument wordDocument)
        {
        }

    }
}
